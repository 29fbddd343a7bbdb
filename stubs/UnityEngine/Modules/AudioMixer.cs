// Engine stand-in: audio mixers answer for the groups and snapshots asked and keep the parameters set.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    /// <summary>A mixer asset. Its groups and snapshots are made on first request by name.</summary>
    public class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        private readonly Dictionary<string, AudioMixerSnapshot> snapshots = new Dictionary<string, AudioMixerSnapshot>();
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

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
                snapshot = new AudioMixerSnapshot { name = name };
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

        /// <summary>An exposed parameter's value; false while it was never set.</summary>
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
        /// <summary>Makes this the mixer's current snapshot; the stand-in mixes nothing.</summary>
        public void TransitionTo(float timeToReach)
        {
        }
    }
}
