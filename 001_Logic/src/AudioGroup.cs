using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Awake relies on this to find a source.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioGroup : MonoBehaviour
{
    /// <summary>
    /// Audioclips that this group contains.
    /// </summary>
    public AudioClip[] Clips;

    /// <summary>
    /// Attached AudioSource component.
    /// </summary>
    protected AudioSource audio;

    public AudioSource Audio { get { return audio; } }

    public virtual void Awake()
    {
        // A subclass may assign audio before base Awake runs.
        if (audio == null)
            audio = GetComponent<AudioSource>();
    }

    public virtual void Start()
    {
        if (audio == null || Clips == null || Clips.Length <= 0)
            return;

        // handle audioloop...
        AudioLoopHelper helper = GetComponent<AudioLoopHelper>();
        // With a loop helper the clip is chosen once and played at unchanged pitch, because the
        // helper manages looping.
        if (helper != null)
        {
            audio.clip = GameMath.Random.PickOne(Clips);
            audio.Play();
        }
        else
            if (audio.playOnAwake)
                Play();
    }

    /// <summary>
    /// Plays this audio group channel. The pitch will be randomized by +- 15%.
    /// </summary>
    public void Play()
    {
        // Pitch is spread uniformly between 0.85 and 1.15.
        Play(Random.Range(0.85f, 1.15f));
    }

    /// <summary>
    /// Plays this audio group channel with the given pitch.
    /// </summary>
    /// <param name="pitch">Playback pitch</param>
    public void Play(float pitch)
    {
        Play(audio, Clips, pitch);
    }

    public static void Play(AudioSource source, AudioClip[] clips)
    {
        Play(source, clips, Random.Range(0.85f, 1.15f));
    }

    public static void Play(AudioSource source, AudioClip[] clips, float pitch, bool force = false)
    {
        // A muted source plays nothing, which saves work for silent groups.
        if (source != null && clips != null && clips.Length > 0 && source.volume > 0)
            Play(source, GameMath.Random.PickOne(clips), pitch, force);
    }

    public static void Play(AudioSource source, AudioClip clip, float pitch, bool force = false)
    {
        if (source != null && clip != null && source.volume > 0)
        {
            // A busy source keeps its clip; the new one is layered as a one-shot at the source's
            // current pitch, ignoring the given pitch.
            if (!source.isPlaying || force)
            {
                source.clip = clip;
                source.pitch = pitch;
                source.Play();
            }
            else
                source.PlayOneShot(clip);
        }
    }
}
