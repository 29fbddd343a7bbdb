// Engine stand-in: coroutines and what they can wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of the engine's yield instructions.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>Waits the given scaled seconds.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>Waits until the frame's updates are done.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield a script writes: the coroutine waits while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>Waits the given unscaled seconds.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_Seconds;
        private float m_Until = -1f;

        public WaitForSecondsRealtime(float time) { m_Seconds = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0f) m_Until = Time.realtimeSinceStartup + m_Seconds;
                bool wait = Time.realtimeSinceStartup < m_Until;
                if (!wait) Reset();
                return wait;
            }
        }

        public override void Reset() { m_Until = -1f; }
    }

    /// <summary>A running coroutine; another coroutine can yield it to wait for its end.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private enum Wait { Frame, Seconds, EndOfFrame, Coroutine, Operation }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        private Wait m_Wait;
        private int m_ResumeFrame;
        private float m_ResumeTime;
        private object m_WaitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Stack.Push(routine);
        }

        internal bool IsDone { get; private set; }
        internal bool WaitsForEndOfFrame => !IsDone && m_Wait == Wait.EndOfFrame;

        internal void Stop() { IsDone = true; }

        /// <summary>Whether what it waits on is over, in the phase after Update.</summary>
        internal bool CanResume()
        {
            if (IsDone || Time.frameCount < m_ResumeFrame) return false;
            switch (m_Wait)
            {
                case Wait.Seconds: return Time.time >= m_ResumeTime;
                case Wait.EndOfFrame: return false;
                case Wait.Coroutine: return ((Coroutine)m_WaitFor).IsDone;
                case Wait.Operation: return ((AsyncOperation)m_WaitFor).isDone;
                default: return true;
            }
        }

        /// <summary>Runs the coroutine to its next yield.</summary>
        internal void Advance()
        {
            while (!IsDone)
            {
                if (Object.IsNull(m_Owner) || !m_Owner.gameObject.activeInHierarchy)
                {
                    IsDone = true;
                    return;
                }
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, m_Owner);
                    IsDone = true;
                    return;
                }
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) IsDone = true;
                    continue;
                }
                object yielded = top.Current;
                m_ResumeFrame = Time.frameCount + 1;
                m_WaitFor = yielded;
                if (yielded is IEnumerator nested)
                {
                    m_Stack.Push(nested);
                    continue;
                }
                if (yielded is WaitForSeconds seconds)
                {
                    m_Wait = Wait.Seconds;
                    m_ResumeTime = Time.time + seconds.m_Seconds;
                }
                else if (yielded is WaitForEndOfFrame)
                {
                    m_Wait = Wait.EndOfFrame;
                }
                else if (yielded is Coroutine)
                {
                    m_Wait = Wait.Coroutine;
                }
                else if (yielded is AsyncOperation)
                {
                    m_Wait = Wait.Operation;
                }
                else
                {
                    m_Wait = Wait.Frame;
                }
                return;
            }
        }
    }

    /// <summary>A load that completes over frames; a coroutine can yield it.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal AsyncOperation(bool done) { isDone = done; }

        public bool isDone { get; internal set; }
        /// <summary>
        /// Only stored in this stub, and isDone never waits on it. In Unity, a scene load with this
        /// set to false stops at 0.9 progress and is not done until it is set to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        internal void Finish() { isDone = true; }
    }

    /// <summary>A Resources.LoadAsync in progress; the stand-in loads at once.</summary>
    public class ResourceRequest : AsyncOperation
    {
        internal ResourceRequest(Object asset) : base(true) { this.asset = asset; }

        public Object asset { get; }
    }
}
