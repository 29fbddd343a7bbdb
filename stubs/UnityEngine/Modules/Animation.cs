// Engine stand-in: the animator keeps the state it was told to play.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>When an animator animates.</summary>
    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0
    }

    /// <summary>The state a layer of an animator is in.</summary>
    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal float m_NormalizedTime;

        /// <summary>Hash of the state's full path.</summary>
        public int fullPathHash
        {
            get { return m_FullPath; }
        }

        /// <summary>Time in the state, 1 a full cycle.</summary>
        public float normalizedTime
        {
            get { return m_NormalizedTime; }
        }
    }

    /// <summary>A state machine animator: nothing is animated.</summary>
    public class Animator : Behaviour
    {
        [System.NonSerialized] private readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();

        /// <summary>When the animator animates.</summary>
        public AnimatorCullingMode cullingMode { get; set; }

        /// <summary>The engine's hash of a name (CRC-32 of its UTF-8 bytes).</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return (int)~crc;
        }

        public void SetInteger(int id, int value)
        {
        }

        public void SetFloat(int id, float value)
        {
        }

        public void SetTrigger(string name)
        {
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
        }

        public void SetLookAtPosition(Vector3 lookAtPosition)
        {
        }

        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight)
        {
        }

        /// <summary>Enters the state at the given normalised time on a layer.</summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            states[layer] = new AnimatorStateInfo { m_FullPath = stateNameHash, m_NormalizedTime = normalizedTime };
        }

        /// <summary>Evaluates the animator by a time step; the stand-in animates nothing.</summary>
        public void Update(float deltaTime)
        {
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info;
            states.TryGetValue(layerIndex, out info);
            return info;
        }

        /// <summary>The state a transition leads to; the stand-in has no transitions.</summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return default(AnimatorStateInfo);
        }
    }
}
