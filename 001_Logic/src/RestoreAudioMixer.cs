/*
 * Re-routes AudioSources onto the shared mixer held in the static Mixer property: a group from
 * another mixer is replaced by the first same-named group in it. Awake does this for its own
 * source and then removes the component; RestoreMixer does it for a whole hierarchy.
 */
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent( typeof( AudioSource ) )]
public class RestoreAudioMixer : MonoBehaviour
{
	private static AudioMixer mixer;

	public static AudioMixer Mixer
	{
		get { return mixer; }
		set { mixer = value; }
	}

	private void Awake()
	{
		// Without a mixer nothing is changed and the component stays on the object.
		if( mixer == null )
		{
			Debug.LogWarning( "Mixer not set! " + NGUITools.GetHierarchy( gameObject ) );
			return;
		}

		var source = GetComponent<AudioSource>();
		if( source != null )
 		{
			var group = source.outputAudioMixerGroup;
			if( group != null && group.audioMixer != mixer )
			{
				var groups = mixer.FindMatchingGroups( group.name );
				// With several matches the first is still used, after a warning.
				if( groups.Length > 1 )
				{
					Debug.LogWarning( "Found more than one matching mixer group! " + NGUITools.GetHierarchy( gameObject ) );
				}
				if( groups.Length > 0 )
				{
					source.outputAudioMixerGroup = groups[0];
				}
				else
				{
					Debug.LogWarning( "Couldn't find a matching mixer group! " + NGUITools.GetHierarchy( gameObject ) );
				}
			}
		}

		Destroy( this );
	}

	public static void RestoreMixer( GameObject gameObject )
	{
		// Includes inactive children.
		var sources = gameObject.GetComponentsInChildren<AudioSource>( true );
		for( int j = 0; j < sources.Length; ++j )
		{
			var source = sources[j];
			var group = source.outputAudioMixerGroup;
			if( group == null )
			{
				Debug.LogWarning( "Audiosource doesn't have a mixer group! " + NGUITools.GetHierarchy( source.gameObject ) );
				// Sources with no group are given the first group matching Effects.
				var effectsGroups = mixer.FindMatchingGroups( "Effects" );
				if( effectsGroups.Length > 0 )
				{
					source.outputAudioMixerGroup = effectsGroups[0];
				}
				continue;
			}

			if( group.audioMixer == mixer )
			{
				continue;
			}

			var groups = mixer.FindMatchingGroups( group.name );
			if( groups.Length > 1 )
			{
				Debug.LogWarning( "Found more than one matching mixer group! " + NGUITools.GetHierarchy( source.gameObject ) );
			}
			if( groups.Length > 0 )
			{
				source.outputAudioMixerGroup = groups[0];
			}
			else
			{
				Debug.LogWarning( "Couldn't find a matching mixer group! " + NGUITools.GetHierarchy( source.gameObject ) + " " + group.name );
			}
		}
	}
}
