// Engine stand-in: scripts (their life cycle messages and coroutines) and scriptable objects.
using System;
using System.Collections;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>The base of every script. The engine calls its messages (Awake, OnEnable, Start, Update, ...) by name.</summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_Started;
        /// <summary>OnEnable was the last of OnEnable/OnDisable called: the script takes updates.</summary>
        [NonSerialized] internal bool m_On;

        /// <summary>Runs a coroutine: its first step now, the rest as its yields say.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.IsLive || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            EngineLoop.AddCoroutine(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this) routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in EngineLoop.CoroutinesOf(this))
                if (c.m_Routine == routine) c.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineLoop.CoroutinesOf(this)) c.Stop();
        }

        internal override void Activate()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                EngineLoop.AddBehaviour(this);
                Messages.Send(this, "Awake");
                if (m_Destroyed) return;
            }
            RefreshEnabled();
        }

        internal override void RefreshEnabled()
        {
            bool on = m_Awoken && !m_Destroyed && enabled && gameObject.IsLive && gameObject.activeInHierarchy;
            if (on == m_On) return;
            m_On = on;
            if (on)
            {
                Messages.Send(this, "OnEnable");
                return;
            }
            if (!gameObject.activeInHierarchy) StopAllCoroutines();
            Messages.Send(this, "OnDisable");
        }

        internal override void Deactivate()
        {
            StopAllCoroutines();
            if (!m_On) return;
            m_On = false;
            Messages.Send(this, "OnDisable");
        }

        internal override void Destroyed()
        {
            if (!m_Awoken) return;
            m_Awoken = false;
            Messages.Send(this, "OnDestroy");
        }
    }

    /// <summary>A data object that lives outside scenes.</summary>
    public class ScriptableObject : Object
    {
        /// <summary>Makes an instance and sends it Awake and OnEnable, as the engine does.</summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = (T)NewOfType(typeof(T));
            instance.name = string.Empty;
            Messages.Send(instance, "Awake");
            Messages.Send(instance, "OnEnable");
            return instance;
        }
    }
}
