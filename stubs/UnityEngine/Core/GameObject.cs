// Engine stand-in: game objects, their components, activation and messages.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>Options of SendMessage.</summary>
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }

    /// <summary>An object in a scene: a transform and other components.</summary>
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal int m_Scene;
        private bool m_ActiveSelf = true;
        private readonly Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, SceneManagement.SceneManager.ActiveHandle) { }

        internal GameObject(string name, int scene)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            tag = "Untagged";
            if (scene != 0) AttachToScene(scene);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here; Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when the tag is not defined in its
        /// tag list.
        /// </summary>
        public string tag { get; set; }
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.parent)
                    if (!t.gameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        /// <summary>In a loaded scene (not an asset): its scripts run.</summary>
        internal bool IsLive => m_Scene != 0 && !m_Destroyed;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            RefreshTree();
        }

        /// <summary>Finds an active game object by name, or by a path of names separated by '/'.</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/", StringComparison.Ordinal);
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in EngineLoop.SceneObjects())
            {
                if (go.name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
                Transform t = go.m_Transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = t != null && t.name == parts[i];
                }
                if (match && (!rooted || t.parent == null)) return go;
            }
            return null;
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            // Only m_Type0 is honoured here; Unity also adds the components named by m_Type1 and
            // m_Type2.
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (require.m_Type0 != null && GetComponent(require.m_Type0) == null) AddComponent(require.m_Type0);
            Component c = (Component)NewOfType(type);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (IsLive && activeInHierarchy && !EngineLoop.Deferring) c.Activate();
            return c;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T t) return t;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T t) found.Add(t);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        /// <summary>This object's and its descendants' components of type T, depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy) CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        private void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T t) found.Add(t);
            foreach (Transform child in m_Transform.m_Children)
                if (includeInactive || child.gameObject.m_ActiveSelf) child.gameObject.CollectInChildren(found, includeInactive);
        }

        /// <summary>The first component of type T on this active object or its ancestors.</summary>
        public T GetComponentInParent<T>()
        {
            if (!activeInHierarchy) return default(T);
            for (Transform t = m_Transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        // ---- Messages ----

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        /// <summary>Calls the method of that name on every script of this object.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !c.m_Destroyed)
                    received |= Messages.SendWithArgument(mb, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- The object model's own part ----

        /// <summary>Puts this tree in a scene (handle 0: an asset, whose scripts don't run).</summary>
        internal void AttachToScene(int scene)
        {
            if (m_Scene == 0 && scene != 0) EngineLoop.AddSceneObject(this);
            m_Scene = scene;
            foreach (Transform child in m_Transform.m_Children) child.gameObject.AttachToScene(scene);
        }

        /// <summary>Runs Awake/OnEnable/OnDisable for the components of this tree whose state changed.</summary>
        internal void RefreshTree()
        {
            if (m_Destroyed || EngineLoop.Deferring) return;
            bool active = IsLive && activeInHierarchy;
            foreach (Component c in m_Components.ToArray())
            {
                if (c.m_Destroyed) continue;
                if (active) c.Activate();
                else c.RefreshEnabled();
            }
            foreach (Transform child in m_Transform.m_Children.ToArray()) child.gameObject.RefreshTree();
        }

        /// <summary>Copies this tree, outside any scene; map gets each original and its copy.</summary>
        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name, 0) { m_ActiveSelf = m_ActiveSelf, layer = layer, tag = tag };
            map[this] = copy;
            map[m_Transform] = copy.m_Transform;
            copy.m_Transform.SetLocal(m_Transform.localPosition, m_Transform.localRotation, m_Transform.localScale);
            foreach (Component c in m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component cc = (Component)NewOfType(c.GetType());
                cc.m_GameObject = copy;
                copy.m_Components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in m_Transform.m_Children)
            {
                Transform childCopy = child.gameObject.CloneTree(map).transform;
                childCopy.m_Parent = copy.m_Transform;
                copy.m_Transform.m_Children.Add(childCopy);
            }
            return copy;
        }

        /// <summary>Destroys this tree now: OnDisable, then OnDestroy, then detaches it.</summary>
        internal void DestroyTree()
        {
            var tree = new List<GameObject>();
            CollectTree(tree);
            foreach (GameObject go in tree)
                foreach (Component c in go.m_Components.ToArray()) c.Deactivate();
            foreach (GameObject go in tree)
                foreach (Component c in go.m_Components.ToArray()) c.Destroyed();
            m_Transform.Detach();
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
                go.m_Destroyed = true;
            }
        }

        internal void CollectTree(List<GameObject> tree)
        {
            tree.Add(this);
            foreach (Transform child in m_Transform.m_Children) child.gameObject.CollectTree(tree);
        }
    }
}
