/*
 * Plays a full-screen video on the panel's child camera and closes the panel through the
 * PanelManager when playback ends or fails. Awake builds the VideoPlayer and, if the panel has a
 * child AudioSource, routes the first audio track to it. Play(localPath, backupURL) points the
 * player at an .mp4 in the streaming assets folder and starts playback one frame later through a
 * stored coroutine, which OnEnable starts again if it is still pending. On a playback error, the
 * backup URL is opened if one is set, and Back runs a frame later to switch the audio mixer
 * snapshot and pop the panel.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Audio;
using UnityEngine.Video;

public class MilkVideoPanel : MonoBehaviour {

    public AudioMixerSnapshot EnterVideo;
    public AudioMixerSnapshot ExitVideo;

    public static int VideoWidth = 1920;
    public static int VideoHeight = 1080;

    private VideoPlayer videoPlayer;

    private string backupURL;

    private IEnumerator iEnum;

    void Awake()
    {
        videoPlayer = gameObject.AddComponent<VideoPlayer>();
        // Passing true also searches inactive children, so the camera is found even while its
        // object is disabled.
        videoPlayer.targetCamera = GetComponentInChildren<Camera>(true);
        videoPlayer.renderMode = VideoRenderMode.CameraNearPlane;
        videoPlayer.playOnAwake = false;
        // Reaching the loop point at the end of the clip pops the panel through Back, the same
        // path the error handler takes.
        videoPlayer.loopPointReached += videoEndEvent;
        videoPlayer.errorReceived += VideoPlayer_errorReceived;
        var audioOut = GetComponentInChildren<AudioSource>();
        if(audioOut)
        {
            audioOut.playOnAwake = false;
            videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            videoPlayer.EnableAudioTrack(0, true);
            videoPlayer.SetTargetAudioSource(0, audioOut);
        }
        videoPlayer.source = VideoSource.VideoClip;
    }

    private void VideoPlayer_errorReceived(VideoPlayer source, string message)
    {
        Debug.LogWarning("Error while playing video! " + message);
        if(!string.IsNullOrEmpty(backupURL))
            Lorrevia.Game.PlatformInterface.Instance.OpenURL(backupURL);
        // Back is deferred by one frame rather than called from inside the player's error
        // callback.
        StartCoroutine(delayedBack());
    }

    IEnumerator delayedBack()
    {
        yield return null;
        Back();
    }

    void videoEndEvent(VideoPlayer source)
    {
        Back();
    }

    [ContextMenu("Play")]
	public void Play()
    {
        if (EnterVideo != null)
            EnterVideo.TransitionTo(1.0f);
        videoPlayer.Play();
    }

    public void Play(string localPath, string backupURL)
    {
        videoPlayer.url = "file://" + Application.streamingAssetsPath + "/" + localPath + ".mp4";
        this.backupURL = backupURL;
        // The enumerator is kept so that OnEnable can start it again if the object was inactive
        // when Play was called. PlayDelayed clears it once playback has begun, so later enables do
        // nothing.
        iEnum = PlayDelayed();
        StartCoroutine(iEnum);
    }

    void OnEnable()
    {
        if (iEnum != null)
            StartCoroutine(iEnum);
    }

    IEnumerator PlayDelayed()
    {
        yield return null;
        videoPlayer.Play();
        if (EnterVideo != null)
            EnterVideo.TransitionTo(1.0f);
        iEnum = null;
    }

    public void Back()
    {
        if (ExitVideo != null)
            ExitVideo.TransitionTo(1.0f);
        PanelManager.Instance.Pop();
    }
}
