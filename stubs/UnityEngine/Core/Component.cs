// Engine stand-in: components and behaviours (the parts of a game object).
using System;

namespace UnityEngine
{
    /// <summary>A part of a game object.</summary>
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);

        /// <summary>The game object became active in a loaded scene (scripts: Awake, then OnEnable).</summary>
        internal virtual void Activate() { }

        /// <summary>The enabled state or the object's activity changed (scripts: OnEnable/OnDisable).</summary>
        internal virtual void RefreshEnabled() { }

        /// <summary>Being destroyed: scripts get OnDisable if they were enabled.</summary>
        internal virtual void Deactivate() { }

        /// <summary>Being destroyed: scripts that woke get OnDestroy.</summary>
        internal virtual void Destroyed() { }

        /// <summary>Removes this component now (DestroyImmediate or the end-of-frame Destroy).</summary>
        internal void DestroyComponent()
        {
            if (this is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            Deactivate();
            Destroyed();
            m_GameObject?.m_Components.Remove(this);
            m_Destroyed = true;
        }
    }

    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                RefreshEnabled();
            }
        }
    }
}
