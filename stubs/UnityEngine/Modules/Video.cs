// Engine stand-in: a video player that keeps its settings and has no decoder; a missing file reports an error.
using System;
using System.IO;

namespace UnityEngine.Video
{
    /// <summary>Where a video's sound goes.</summary>
    public enum VideoAudioOutputMode
    {
        AudioSource = 2
    }

    /// <summary>Where a video is drawn.</summary>
    public enum VideoRenderMode
    {
        CameraNearPlane = 1
    }

    /// <summary>Where a video comes from.</summary>
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    /// <summary>Plays videos: settings are kept; a file URL whose file is missing raises errorReceived.</summary>
    public class VideoPlayer : Behaviour
    {
        private string videoUrl;

        public event Action<VideoPlayer, string> errorReceived;
        public event Action<VideoPlayer> loopPointReached;

        public bool playOnAwake { get; set; } = true;
        public VideoRenderMode renderMode { get; set; }
        public VideoSource source { get; set; }
        public Camera targetCamera { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }

        /// <summary>The address played; setting it makes the source a URL.</summary>
        public string url
        {
            get { return videoUrl; }
            set
            {
                videoUrl = value;
                source = VideoSource.Url;
            }
        }

        public void EnableAudioTrack(ushort trackIndex, bool enabled)
        {
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
        }

        /// <summary>Starts the video; a file URL to a missing file raises errorReceived.</summary>
        public void Play()
        {
            if (source != VideoSource.Url || string.IsNullOrEmpty(videoUrl))
            {
                return;
            }
            const string FileScheme = "file://";
            if (videoUrl.StartsWith(FileScheme, StringComparison.OrdinalIgnoreCase) && !File.Exists(videoUrl.Substring(FileScheme.Length)))
            {
                errorReceived?.Invoke(this, "Cannot read file.");
            }
        }
    }
}
