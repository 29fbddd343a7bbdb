// Makers' framework: scene hierarchy, naming-suffix and sound helpers.
using System;
using UnityEngine;

namespace Lorrevia.Utils {
    /// <summary>
    /// Hierarchy helpers, usable as extension methods. Object names carry suffixes after '_'
    /// ("Menu_Button_Ok": full suffix "Button_Ok", first suffix "Button", last suffix "Ok"); a name
    /// without '_' is its own last suffix.
    /// </summary>
    public static class SceneUtils {
        const char SuffixSeparator = '_';
        const int SoundSourceCount = 8;

        static readonly WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame( );
        static AudioSource[] soundSources;

        /// <summary>
        /// One shared instance, so coroutines can wait without allocating.
        /// </summary>
        public static WaitForEndOfFrame WaitForEndOfFrame {
            get { return waitForEndOfFrame; }
        }

        #region Suffixes

        public static string GetFullSuffix( this string name ) {
            int index = name.IndexOf( SuffixSeparator );
            return index < 0 ? string.Empty : name.Substring( index + 1 );
        }

        public static string GetFirstSuffix( this string name ) {
            string full = GetFullSuffix( name );
            int index = full.IndexOf( SuffixSeparator );
            return index < 0 ? full : full.Substring( 0, index );
        }

        public static string GetLastSuffix( this string name ) {
            int index = name.LastIndexOf( SuffixSeparator );
            return index < 0 ? name : name.Substring( index + 1 );
        }

        #endregion

        #region Hierarchy

        /// <summary>
        /// The first descendant, depth first, whose last suffix is suffix. Inactive objects and
        /// what lies under them are skipped unless includeInactive.
        /// </summary>
        public static GameObject GetChildWithSuffix( this GameObject parent, string suffix, bool includeInactive = false ) {
            return Find( parent.transform, includeInactive, true, t => GetLastSuffix( t.name ) == suffix );
        }

        /// <summary>
        /// The first child named name: among all descendants when recursive, else among the direct
        /// children only. Inactive objects are skipped unless includeInactive.
        /// </summary>
        public static GameObject GetChild( this GameObject parent, string name, bool includeInactive = false, bool recursive = true ) {
            return Find( parent.transform, includeInactive, recursive, t => t.name == name );
        }

        static GameObject Find( Transform parent, bool includeInactive, bool recursive, Func<Transform, bool> match ) {
            for ( int i = 0; i < parent.childCount; i++ ) {
                Transform child = parent.GetChild( i );
                if ( !includeInactive && !child.gameObject.activeSelf ) {
                    continue;
                }
                if ( match( child ) ) {
                    return child.gameObject;
                }
            }

            if ( recursive ) {
                for ( int i = 0; i < parent.childCount; i++ ) {
                    Transform child = parent.GetChild( i );
                    if ( !includeInactive && !child.gameObject.activeSelf ) {
                        continue;
                    }
                    GameObject found = Find( child, includeInactive, true, match );
                    if ( found != null ) {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The T on, or under, the descendant found by GetChildWithSuffix; null if either is
        /// missing.
        /// </summary>
        public static T GetComponentInChildWithSuffix<T>( this GameObject parent, string suffix, bool includeInactive = false ) where T : Component {
            GameObject child = GetChildWithSuffix( parent, suffix, includeInactive );
            return child != null ? GetComponentInChildren<T>( child, includeInactive ) : null;
        }

        /// <summary>
        /// The first T under parent (parent included) whose object's last suffix is suffix.
        /// </summary>
        public static T GetComponentInChildrenWithSuffix<T>( this GameObject parent, string suffix, bool includeInactive = false ) where T : Component {
            foreach ( T component in parent.GetComponentsInChildren<T>( includeInactive ) ) {
                if ( GetLastSuffix( component.gameObject.name ) == suffix ) {
                    return component;
                }
            }
            return null;
        }

        /// <summary>
        /// The first T on the object or under it, inactive ones too when includeInactive.
        /// </summary>
        public static T GetComponentInChildren<T>( GameObject go, bool includeInactive ) where T : Component {
            T[] components = go.GetComponentsInChildren<T>( includeInactive );
            return components.Length > 0 ? components[0] : null;
        }

        /// <summary>
        /// Back to the parent's origin: local position zero, no rotation, scale one.
        /// </summary>
        public static void Reset( this Transform transform ) {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Destroys every child, at once when immediate, else at the end of the frame. detach takes
        /// them out of the hierarchy right away, so the parent counts no children from now on.
        /// </summary>
        public static void DestroyChildren( this GameObject parent, bool immediate = false, bool detach = false ) {
            Transform transform = parent.transform;
            for ( int i = transform.childCount - 1; i >= 0; i-- ) {
                GameObject child = transform.GetChild( i ).gameObject;
                if ( detach ) {
                    child.transform.parent = null;
                }
                if ( immediate ) {
                    UnityEngine.Object.DestroyImmediate( child );
                } else {
                    UnityEngine.Object.Destroy( child );
                }
            }
        }

        /// <summary>
        /// Puts the object and everything under it on the layer.
        /// </summary>
        public static void PlantOnLayer( this GameObject go, int layer ) {
            go.layer = layer;
            Transform transform = go.transform;
            for ( int i = 0; i < transform.childCount; i++ ) {
                PlantOnLayer( transform.GetChild( i ).gameObject, layer );
            }
        }

        /// <summary>
        /// Sends the message to every active object of the scene, receivers optional.
        /// </summary>
        public static void BroadcastAll( string message ) {
            foreach ( GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>( ) ) {
                go.SendMessage( message, SendMessageOptions.DontRequireReceiver );
            }
        }

        /// <summary>
        /// Batches the meshes under source by material into root. Only a draw-call saving: the
        /// stand-in engine draws nothing, so the objects are left as they are.
        /// </summary>
        public static void SmartCombineByMaterial( GameObject source, GameObject root, Predicate<GameObject> filter = null, bool includeInactive = false ) {
        }

        #endregion

        #region Sounds

        /// <summary>
        /// Plays a 2D sound on a small pool of shared sources. When all are busy a plain sound is
        /// dropped, while an important one takes over the first source.
        /// </summary>
        public static void PlaySound( this AudioClip clip, float volume, float pitch, float pan, bool important = false ) {
            if ( clip == null ) {
                return;
            }

            AudioSource source = FreeSoundSource( important );
            if ( source == null ) {
                return;
            }

            source.clip = clip;
            source.volume = volume;
            source.pitch = pitch;
            source.panStereo = pan;
            source.Play( );
        }

        public static void PlaySound( this AudioClip clip, float volume, float pitch, bool important ) {
            PlaySound( clip, volume, pitch, 0f, important );
        }

        public static void PlaySound( this AudioClip clip, bool important ) {
            PlaySound( clip, 1f, 1f, 0f, important );
        }

        public static void PlaySound( this AudioClip clip ) {
            PlaySound( clip, 1f, 1f, 0f, false );
        }

        static AudioSource FreeSoundSource( bool important ) {
            if ( soundSources == null || soundSources[0] == null ) {
                GameObject go = new GameObject( "SceneUtils_Sounds" );
                UnityEngine.Object.DontDestroyOnLoad( go );
                soundSources = new AudioSource[SoundSourceCount];
                for ( int i = 0; i < SoundSourceCount; i++ ) {
                    soundSources[i] = go.AddComponent<AudioSource>( );
                    soundSources[i].spatialBlend = 0f;
                }
            }

            foreach ( AudioSource source in soundSources ) {
                if ( !source.isPlaying ) {
                    return source;
                }
            }
            return important ? soundSources[0] : null;
        }

        #endregion
    }
}
