// Engine stand-in: audio mixers keep their exposed values and answer for the groups and snapshots asked.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    /// <summary>A mixer asset. Its groups and snapshots are made on first request by name;
    /// exposed parameters keep what SetFloat stored.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        private readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        private readonly Dictionary<string, AudioMixerSnapshot> snapshots = new Dictionary<string, AudioMixerSnapshot>();

        /// <summary>The snapshot last transitioned to.</summary>
        internal AudioMixerSnapshot m_Current;

        /// <summary>Groups whose path matches (the last part of the path is the group's name).</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            string groupName = subPath ?? string.Empty;
            int slash = groupName.LastIndexOf('/');
            if (slash >= 0)
            {
                groupName = groupName.Substring(slash + 1);
            }
            AudioMixerGroup group = groups.Find(g => g.name == groupName);
            if (group == null)
            {
                group = new AudioMixerGroup { name = groupName, m_Mixer = this };
                groups.Add(group);
            }
            return new[] { group };
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            AudioMixerSnapshot snapshot;
            if (!snapshots.TryGetValue(name ?? string.Empty, out snapshot))
            {
                snapshot = new AudioMixerSnapshot { name = name, m_Mixer = this };
                snapshots[name ?? string.Empty] = snapshot;
            }
            return snapshot;
        }

        /// <summary>Sets an exposed parameter.</summary>
        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        /// <summary>Reads an exposed parameter: false if it was never set.</summary>
        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }
    }

    /// <summary>A group of a mixer that sources play into.</summary>
    public class AudioMixerGroup : Object
    {
        internal AudioMixer m_Mixer;

        public AudioMixer audioMixer
        {
            get { return m_Mixer; }
        }
    }

    /// <summary>A stored state of a mixer.</summary>
    public class AudioMixerSnapshot : Object
    {
        internal AudioMixer m_Mixer;

        /// <summary>Makes this the mixer's current snapshot (at once; the stand-in does not fade).</summary>
        public void TransitionTo(float timeToReach)
        {
            if (m_Mixer != null)
            {
                m_Mixer.m_Current = this;
            }
        }
    }
}
