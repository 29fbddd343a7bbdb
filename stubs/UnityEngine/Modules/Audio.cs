// Engine stand-in: audio sources keep their settings; clips hold only the samples set on them, and nothing sounds.
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>How a sound fades with distance.</summary>
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1
    }

    /// <summary>Base of the audio components.</summary>
    public class AudioBehaviour : Behaviour
    {
    }

    /// <summary>A sound asset; only clips made by Create hold samples.</summary>
    public class AudioClip : Object
    {
        internal int m_Samples;
        internal int m_Channels = 1;
        internal int m_Frequency = 44100;
        private float[] m_Data = new float[0];

        /// <summary>A silent clip of lengthSamples samples a channel, to be filled by SetData.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip { m_Samples = lengthSamples, m_Channels = channels, m_Frequency = frequency };
            clip.name = name;
            clip.m_Data = new float[lengthSamples * channels];
            return clip;
        }

        /// <summary>Writes interleaved samples from offsetSamples on; false when they do not fit.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (offsetSamples < 0 || offsetSamples * m_Channels + data.Length > m_Data.Length)
            {
                return false;
            }
            System.Array.Copy(data, 0, m_Data, offsetSamples * m_Channels, data.Length);
            return true;
        }

        /// <summary>Reads interleaved samples from offsetSamples on, as many as data holds or the clip has.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (offsetSamples < 0 || offsetSamples * m_Channels > m_Data.Length)
            {
                return false;
            }
            System.Array.Copy(m_Data, offsetSamples * m_Channels, data, 0, System.Math.Min(data.Length, m_Data.Length - offsetSamples * m_Channels));
            return true;
        }

        /// <summary>Length in seconds.</summary>
        public float length
        {
            get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; }
        }

        public int samples
        {
            get { return m_Samples; }
        }

        public int channels
        {
            get { return m_Channels; }
        }
    }

    /// <summary>The ears of the scene.</summary>
    public class AudioListener : AudioBehaviour
    {
    }

    /// <summary>A low-pass filter on a source.</summary>
    public class AudioLowPassFilter : AudioBehaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    /// <summary>A sound emitter: keeps its settings; playing lasts as long as the clip.</summary>
    public class AudioSource : AudioBehaviour
    {
        [System.NonSerialized] private bool playing;
        [System.NonSerialized] private bool paused;
        [System.NonSerialized] private float startTime;

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public float spread { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public float time { get; set; }
        public int timeSamples { get; set; }

        /// <summary>True from Play until the clip has run out (a looping clip with samples never does).</summary>
        public bool isPlaying
        {
            get
            {
                if (!playing || paused || clip == null || clip.length <= 0f)
                {
                    return false;
                }
                return loop || (Time.time - startTime) * Mathf.Abs(pitch) < clip.length;
            }
        }

        public void Play()
        {
            playing = true;
            paused = false;
            startTime = Time.time - time;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            time = 0f;
        }

        public void Pause()
        {
            if (playing && !paused)
            {
                paused = true;
                time = Time.time - startTime;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                paused = false;
                startTime = Time.time - time;
            }
        }

        /// <summary>Plays a clip over the current one; the stand-in keeps nothing of it.</summary>
        public void PlayOneShot(AudioClip clip)
        {
        }
    }
}
