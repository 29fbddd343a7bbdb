using UnityEngine;

/// <summary>
/// This basically stops sample playback at random sample with random time delay.
/// </summary>
/// <remarks>
/// There are some issues that can happen:
/// a) AudioSamples must be loaded with LoadType = DecompressOnLoad
/// b) AudioSource play must be called AT LEAST once - this is a bug with siSamples uiltin...
/// </remarks>
[RequireComponent(typeof(AudioSource))]
public class AudioLoopHelper : DistanceBasedUpdate
{

    /// <summary>
    /// Optional - random pitch variation, prevents hearing same sample over and over again.
    /// </summary>
    [Range(0.0f, 0.5f)]
    public float PitchVariation = 0;

    /// <summary>
    /// Attached AudioSource component.
    /// </summary>
    private AudioSource audioSource;

    /// <summary>
    /// Start audio looping volume.
    /// </summary>
    private float startVolume;

    /// <summary>
    /// How much will this AudioSource artificially fade into distance if listener is behind it?
    /// Values of 0.85+ are recomended.
    /// </summary>
    /// <remarks>
    /// There is know bug with this object, when immediately after awaking (in Start phase) this is 
    /// still  set to 1.0 and is only clamped down after at least single frame.
    /// </remarks>
    [Range(0.0f, 1.0f)]
    public float BackFactor = 1.0F;

    /// <summary>
    /// Set in Awake; null before it.
    /// </summary>
    public AudioSource Audio { get { return audioSource; } }

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();

        // A source is started once on wake even if it is stopped right after.
        if (audioSource.enabled)
            audioSource.Play();

        // Captured before any fading so back-facing attenuation is relative to the authored
        // volume.
        startVolume = audioSource.volume;

        audioSource.loop = true;
        // The helper takes over playback control from the AudioSource's own settings.
        audioSource.playOnAwake = false;

        // Pitch is fixed once per instance; PitchVariation 0.1 gives 0.9..1.1.
        audioSource.pitch = Random.Range(1.0f - PitchVariation, 1.0f + PitchVariation);

        // default update - 15Hz/5Hz
        FastUpdateRate = 1f / 15f;
        SlowUpdateRate = 1f / 5f;
    }

    /// <summary>
    /// Distance updates stop mattering beyond the audible range of the source.
    /// </summary>
    protected override float MaxDistance { get { return audioSource.maxDistance; } }

    private static readonly Vector3 ForwardVector = new Vector3(0, 0, 1);

    protected virtual void Start()
    {
        UpdateListener();
    }

    /// <summary>
    /// Refreshes pointer to position of listener.
    /// Uses first audiolistener found in either main camera or its childs.
    /// </summary>
    public void UpdateListener()
    {
        // The first camera carrying a listener on itself or a child wins; with none found
        // RefTransform keeps its old value.
        foreach (var cam in Camera.allCameras)
        {
            var listener = cam.GetComponentInChildren<AudioListener>();
            if (listener != null)
            {
                RefTransform = listener.transform;
                break;
            }
        }

    }

    protected override void OnEnable()
    {
        // Distance updates are only switched on for sources with some 3D blend; a source already
        // playing keeps the previous setting.
        if (!audioSource.isPlaying)
        {
            audioSource.UnPause();
            EnableDistanceBasedUpdate = (audioSource.spatialBlend > 0);
        }

        base.OnEnable();
    }

    protected override void OnDisable()
    {
        // Stopping on disable means re-enabling resumes through CheckLoopConditions, not from the
        // paused position.
        audioSource.Pause();
        audioSource.Stop();
        base.OnDisable();
    }

    /// <summary>
    /// Disables/enables AudioSource based on specified condition.
    /// </summary>
    /// <param name="source">Target AudioSource to check.</param>
    /// <param name="enable">Condition to meet if we want to enable.</param>
    public static void CheckLoopConditions(AudioSource source, bool enable)
    {
        // Non-looping sources are left alone.
        if (!source.loop)
            return;

        if (enable && !source.isPlaying)
        {
            // resample onto different start sample so there is less check of sample repeating
            if (source.clip != null)
                source.timeSamples = Mathf.FloorToInt(Random.value * source.clip.samples);
            source.Play();
        }
        else if (!enable && source.isPlaying)
            source.Stop();

    }
	
	protected override void doUpdate ()
    {
        // No listener or a BackFactor of 1 leaves the volume untouched.
        if (BackFactor < 1f && RefTransform != null)
        {
            Vector3 offset = RefTransform.position - transform.position;
            offset.Normalize();

            // Maps the dot product from -1..1 to 0..1; 1 means the listener faces away from the
            // source, giving full BackFactor attenuation.
            float dot = (Vector3.Dot(offset, RefTransform.rotation * ForwardVector) + 1f) / 2f;
            // Smooths toward the target at a rate of 8 per second of unscaled time, so pause does
            // not freeze the fade.
            audioSource.volume = Mathf.Lerp(audioSource.volume, startVolume * Mathf.Lerp(1f, BackFactor, dot),
                Time.unscaledDeltaTime * 8f);
        }

        // if source is close or its volume is non zero, it means that alleged silence
        // is actually larger fadeout and lets play some complex stuff we have there
        CheckLoopConditions(audioSource, ((CurrentDist < MaxDistance) && audioSource.volume > 0));
    }
}
