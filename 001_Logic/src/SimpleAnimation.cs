using System;
using System.Collections;
using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Simple animation that animates position, scale & rotation, based on current and end results.
/// </summary>
public class SimpleAnimation : MonoBehaviour
{

    /// <summary>
    /// Starting position of movement that would be applied on Reverse.
    /// </summary>
    public Vector3 StartPosition;

    /// <summary>
    /// Starting rotation (euler) of movement that would be applied on Reverse.
    /// </summary>
    public Vector3 StartRotation;

    /// <summary>
    /// Starting scale of movement that would be applied on Reverse.
    /// </summary>
    public Vector3 StartScale = Vector3.one;


    /// <summary>
    /// Target position of movement that would be applied on Play.
    /// </summary>
    public Vector3 EndPosition;

    /// <summary>
    /// Target rotation (euler) of movement that would be applied on Play.
    /// </summary>
    public Vector3 EndRotation;

    /// <summary>
    /// Target scale of movement that would be applied on Play.
    /// </summary>
    public Vector3 EndScale = Vector3.one;



    /// <summary>
    /// Randomize start delay, helps to spread animation over multiple instances. 
    /// </summary>
    public bool RandomizeStartDelay;

    /// <summary>
    /// Start delay. Delay that would take efect  before Play.
    /// </summary>
    public float StartDelay;

    /// <summary>
    /// Randomization range, if randomizing delays. Percentage from base value.
    /// </summary>
    [Range(0, 1)]
    public float RandomizationRange = 0.5f;


    
    /// <summary>
    /// Randomize play length, helps to spread animation over multiple instances. 
    /// </summary>
    public bool RandomizeLength;

    /// <summary>
    /// Randomization range, if randomizing lengths. Percentage from base value.
    /// </summary>
    [Range(0, 1)]
    public float RandomizationLengthRange = 0.25f;

    /// <summary>
    /// Length of animation on Play.
    /// </summary>
    public float Length = 5;

    /// <summary>
    /// End delay. Delay that would take efect after Play.
    /// </summary>
    public float EndDelay;

    /// <summary>
    /// Eased progress; for Bounce and Elastic it can leave the 0..1 range.
    /// </summary>
    private float progressLerped;

    /// <summary>
    /// Animate in reverse mode - current values to start values.
    /// </summary>
    public bool Reverse;

    /// <summary>
    /// Reset animation after it ends.
    /// </summary>
    public bool ResetAtEnd;

    /// <summary>
    /// Loop animation until Reset() is called.
    /// </summary>
    public bool Loop;

    /// <summary>
    /// Ping-Pong - start animation in reverse after it ends.
    /// </summary>
    public bool PingPong;


    /// <summary>
    /// Start playing immediately when object is setup active.
    /// </summary>
    public bool PlayOnStart;

    /// <summary>
    /// Start playing immediately when object is enabled.
    /// </summary>
    public bool PlayOnEnable;

    /// <summary>
    /// Interpolation type for linear interpolation used.
    /// </summary>
    public enum LerpType
    {
        /// <summary>
        /// Linear interpolation.
        /// </summary>
        Linear,

        /// <summary>
        /// X²
        /// </summary>
        Square,

        /// <summary>
        /// X½
        /// </summary>
        SquareRoot,

        /// <summary>
        /// Sin
        /// </summary>
        Sinerp,

        /// <summary>
        /// Cos
        /// </summary>
        Coserp,

        /// <summary>
        /// Hermite
        /// </summary>
        SmoothStep,

        /// <summary>
        /// Using simple easeOutBounce functions.
        /// </summary>
        Bounce,

        /// <summary>
        /// Using simple easeOutElastic functions.
        /// </summary>
        Elastic,

        /// <summary>
        /// Using simple easeInOutQuad functions.
        /// </summary>
        InOutQuad,

        /// <summary>
        /// Using simple easeInOutSine functions.
        /// </summary>
        InOutSine,
    }

    /// <summary>
    /// Choose method for interpolation. Can affect interpolation speed.
    /// </summary>
    public LerpType Interpolation;


    /// <summary>
    /// If true, will not exceed position bounderies from Reverse & Play.
    /// </summary>
    public bool ClampPosition = true;



    /// <summary>
    /// Game object that is spawned when animation is Played.
    /// </summary>
    public GameObject StartEffect;

    /// <summary>
    /// Game object that is spawned during animation playback.
    /// </summary>
    public GameObject LoopEffect;

    /// <summary>
    /// Game object that is spawned when animation completes.
    /// </summary>
    public GameObject EndEffect;


    /// <summary>
    /// Progress (0..1) of transformation.
    /// </summary>
    [Range(0, 1)]
    public float Progress = 1;

    /// <summary>
    /// Called when animation is Started. Also called when using Reverse.
    /// </summary>
    public event Action<bool> OnAnimationBegin;

    /// <summary>
    /// Time.time at which the current playback phase began, taken after the start delay.
    /// </summary>
    private float animationStart;

    /// <summary>
    /// Called when animation ends.
    /// </summary>
    public event Action<bool> OnAnimationEnd;
    
    /// <summary>
    /// Returns full animation length, with delays included.
    /// </summary>
    public float FullLength { get { return StartDelay + Length + EndDelay; } }

    void Start()
    {
        if (PlayOnStart)
            Play();
    }

    void OnEnable()
    {
        if (PlayOnEnable)
            Play();
    }

    /// <summary>
    /// Play animation. Uses forward or reverse values depending on Reverse field.
    /// This is also the variant being called from unity events.
    /// </summary>
    public void Play(bool reverse = false, bool applyDelay = true)
    {
        // Play overwrites Reverse, so a value set in the inspector only matters when Reset or
        // ApplyAnimation is called directly.
        Reverse = reverse;

        // Stops any running playback so two coroutines never drive the transform at once.
        StopAllCoroutines();
        // A negative Length would give negative progress; the sign is dropped permanently.
        Length = Mathf.Abs(Length);
        float startDelay = (applyDelay ? StartDelay : 0);
        float useLength = Length;
        
        // randomize values
        if (RandomizeLength)
            useLength = GameMath.Random.NextFloat(useLength * (1f - RandomizationLengthRange), useLength * (1f + RandomizationLengthRange));
        // The delay is randomized around its base, e.g. StartDelay 2 with range 0.5 gives 1..3
        // seconds; a zero base stays zero.
        if (applyDelay && RandomizeStartDelay)
            startDelay = GameMath.Random.NextFloat(startDelay * (1f - RandomizationRange), startDelay * (1f + RandomizationRange));

        StartCoroutine(AnimationUpdate(startDelay, useLength));
    }

    /// <summary>
    /// Resets animation back to its start position (either forward or reverse position).
    /// </summary>
    /// <param name="reverse">Start at start (false) or end (true) position?</param>
    public void Reset(bool reverse = false)
    {
        // Reset also changes Reverse, which decides which pair of values ApplyAnimation(0) uses.
        Reverse = reverse;
        StopAllCoroutines();
        ApplyAnimation(0);

        // In reverse, progress 0 is the end state, so the end effect marks arrival there.
        if (reverse)
            PlayEffects(EndEffect);
    }

    void OnDisable()
    {
        // Disabling cancels playback mid-way; the transform stays wherever it was and no end event
        // fires.
        StopAllCoroutines();
    }

    /// <summary>
    /// t is expected in 0..1; exactly 1 returns c without evaluating the last arc.
    /// </summary>
    public static float easeOutBounceHelper(float t, float c, float a)
    {
        if (t == 1f)
            return c;
        if (t < (4f / 11f))
            return c * (7.5625f * t * t);
        if (t < (8f / 11f))
        {
            t -= (6f / 11f);
            return -a * (1f - (7.5625f * t * t + .75f)) + c;
        }
        if (t < (10f / 11f))
        {
            t -= (9f / 11f);
            return -a * (1f - (7.5625f * t * t + .9375f)) + c;
        }
        t -= (21f / 22f);
        return -a * (1f - (7.5625f * t * t + .984375f)) + c;
    }

    /// <summary>
    /// a scales how far each bounce arc falls away from c.
    /// </summary>
    public static float easeOutBounce(float t, float a = 1.40158f) { return easeOutBounceHelper(t, 1, a); }

    /// <summary>
    /// t of exactly 0 or 1 returns the endpoints; between them the result oscillates around c and
    /// may exceed it.
    /// </summary>
    public static float easeOutElasticHelper(float t, float c, float a, float p)
    {
        if (t == 0) return 0f;
        if (t == 1) return c;
        float s;
        // When amplitude is below c it is raised to c, and the phase shift becomes a quarter
        // period.
        if (a < c)
        {
            a = c;
            s = p / 4;
        }
        else
        {
            s = p / (2 * Mathf.PI) * Mathf.Asin(c / a);
        }
        return (a * Mathf.Pow(2, -10 * t) * Mathf.Sin((t - s) * (2 * Mathf.PI) / p) + c);
    }

    /// <summary>
    /// With a 0.4 below c 1, amplitude becomes 1 and the phase shift 0.075.
    /// </summary>
    public static float easeOutElastic(float t) { return easeOutElasticHelper(t, 1, 0.4f, 0.3f); }


    /// <summary>
    /// Half cosine: 0 maps to start, 0.5 to the midpoint, 1 to end.
    /// </summary>
    public static float easeInOutSine(float value, float start = 0f, float end = 1f)
    {
        end -= start;
        return -end / 2f * (Mathf.Cos(Mathf.PI * value / 1f) - 1f) + start;
    }

    /// <summary>
    /// Doubling value splits the curve at 0.5: quadratic ease-in below, mirrored ease-out above;
    /// e.g. 0.25 gives 0.125.
    /// </summary>
    public static float easeInOutQuad(float value, float start = 0f, float end = 1f)
    {
        value /= .5f;
        end -= start;
        if (value < 1f) return end / 2f * value * value + start;
        value--;
        return -end / 2f * (value * (value - 2f) - 1f) + start;
    }

    /// <summary>
    /// Apply animation transformation at given scale progress (0..1).
    /// </summary>
    /// <param name="progress">Animation progress (0..1)</param>
    public void ApplyAnimation(float progress)
    {
        // Stores the raw progress; the coroutine's local Progress shadows this field.
        Progress = progress;
        progressLerped = progress;

        switch (Interpolation)
        {
            case LerpType.Linear:
                break;
            case LerpType.Square:
                progressLerped = progressLerped * progressLerped;
                break;
            case LerpType.SquareRoot:
                progressLerped = Mathf.Sqrt(progressLerped);
                break;
            case LerpType.Sinerp:
                progressLerped = Mathf.Sin(progressLerped * Mathf.PI * 0.5f);
                break;
            case LerpType.Coserp:
                progressLerped = 1.0f - Mathf.Cos(progressLerped * Mathf.PI * 0.5f);
                break;
            case LerpType.SmoothStep:
                // Quintic smootherstep 6t^5-15t^4+10t^3; zero slope at both ends, 0.5 maps to 0.5.
                progressLerped = progressLerped * progressLerped * progressLerped * (progressLerped * (6.0f * progressLerped - 15.0f) + 10.0f);
                break;
            case LerpType.InOutQuad:
                progressLerped = easeInOutQuad(progressLerped, 0, 1);
                break;
            case LerpType.InOutSine:
                progressLerped = easeInOutSine(progressLerped, 0, 1);
                break;
            case LerpType.Bounce:
                progressLerped = easeOutBounce(progressLerped);
                break;
            case LerpType.Elastic:
                progressLerped = easeOutElastic(progressLerped);
                break;
        }

        // Overshoot above 1 is folded back (1.2 becomes 0.8) so scale and rotation never pass
        // their targets; values below 0 are not folded.
        float progressFixed = progressLerped;
        if (progressFixed > 1f)
            progressFixed = 2f - progressFixed;

        if (Reverse)
        {
            // With ClampPosition, position uses the unfolded value, so Bounce and Elastic
            // overshoot show on position only; Vector3.Lerp itself clamps to 0..1.
            if (ClampPosition)
                transform.localPosition = Vector3.Lerp(EndPosition, StartPosition, progressLerped);
            else
                transform.localPosition = Vector3.Lerp(EndPosition, StartPosition, progressFixed);
            transform.localScale = Vector3.Lerp(EndScale, StartScale, progressFixed);
            transform.localRotation = Quaternion.Lerp(Quaternion.Euler(EndRotation), Quaternion.Euler(StartRotation), progressFixed);
        }
        else
        {
            if (ClampPosition)
                transform.localPosition = Vector3.Lerp(StartPosition, EndPosition, progressLerped);
            else
                transform.localPosition = Vector3.Lerp(StartPosition, EndPosition, progressFixed);
            transform.localScale = Vector3.Lerp(StartScale, EndScale, progressFixed);
            transform.localRotation = Quaternion.Lerp(Quaternion.Euler(StartRotation), Quaternion.Euler(EndRotation), progressFixed);
        }
    }

    /// <summary>
    /// Plays given effects at current transform position.
    /// </summary>
    /// <param name="go">Game object that has ParticleSystem or similar on it.</param>
    private void PlayEffects(GameObject go)
    {
        PlayEffects(go, true);
    }

    /// <summary>
    /// Plays given effects at current transform position.
    /// </summary>
    /// <param name="go">Game object that has ParticleSystem or similar on it.</param>
    /// <param name="play">Play or Stop animation?</param>
    private void PlayEffects(GameObject go, Boolean play)
    {
        // Effects are optional; a null slot is skipped.
        if (go == null)
            return;

        // The effect object is activated even for a stop request.
        if (!go.activeSelf)
            go.SetActive(true);

        // effects, audio
        ParticleGroup pg = go.GetComponent<ParticleGroup>();
        // A ParticleGroup is always played, even when play is false, and its presence hides every
        // other component on the object.
        if (pg != null)
        {
            pg.Play();
            return;
        }

        ParticleSystem ps = go.GetComponent<ParticleSystem>();
        if (ps != null)
        {
            if (play)
                ps.Play();
            else
                ps.Stop();
        }

        // An AudioGroup is only started; a stop request leaves it playing.
        AudioGroup ag = go.GetComponent<AudioGroup>();
        if (ag != null)
        {
            if (play)
                ag.Play();
            return;
        }

        AudioSource audioSource = go.GetComponent<AudioSource>();
        if (audioSource != null)
        {
            if (play)
                audioSource.Play();
            else
                if (audioSource.loop)
                    audioSource.Stop();
        }
    }

    /// <summary>
    /// Main animation coroutine. Calls all updates, etc.
    /// </summary>
    /// <param name="startDelay">Start delay.</param>
    /// <param name="length">Animation length before calling end effects, etc.</param>
    private IEnumerator AnimationUpdate(float startDelay, float length)
    {
        // Snaps to the start pose before the delay so the object does not sit at its previous
        // pose.
        ApplyAnimation(0f);

        if (startDelay > 0)
            yield return new WaitForSeconds(startDelay);

        // Timing begins after the delay, so the delay never counts toward progress.
        animationStart = Time.time;

        // Reverse swaps the roles of start and end effects.
        if (Reverse)
            PlayEffects(EndEffect);
        else
            PlayEffects(StartEffect);

        if (OnAnimationBegin != null)
            OnAnimationBegin(Reverse);

        float Progress = 0;  // 0-1

        PlayEffects(LoopEffect, true);

        do
        {
            // Clamp01 guarantees the loop ends; a zero length gives infinity or NaN, then 1 or 0;
            // a NaN result never reaches 1 and the loop keeps running.
            Progress = Mathf.Clamp01((Time.time - animationStart) / length);
            ApplyAnimation(Progress);
            yield return null;
        }
        while (Progress < 1);

        // Forces the exact final pose regardless of the last frame's timing.
        ApplyAnimation(1);
        PlayEffects(LoopEffect, false);

        if (Reverse)
        {
            if (StartEffect != null)
                PlayEffects(StartEffect);
        }
        else if (EndEffect != null)
            PlayEffects(EndEffect);

        if (OnAnimationEnd != null)
            OnAnimationEnd(Reverse);

        // Looping and ping-pong wait EndDelay between cycles; StartDelay is not applied again.
        if (EndDelay > 0)
            yield return new WaitForSeconds(EndDelay);

        // ResetAtEnd takes precedence over Loop, which takes precedence over PingPong.
        if (ResetAtEnd)
            ApplyAnimation(0);
        else if (Loop)
            Play(false, false);
        else if (PingPong)
            Play(!Reverse, false);
    }

    /// <summary>
    /// Records current transform as start position.
    /// </summary>
    public void SnapshotStart()
    {
        StartPosition = transform.localPosition;
        // Stored as Euler angles; a reconstructed rotation may use different but equivalent
        // angles.
        StartRotation = transform.localRotation.eulerAngles;
        StartScale = transform.localScale;
    }

    /// <summary>
    /// Records current transform as end position.
    /// </summary>
    public void SnapshotEnd()
    {
        EndPosition = transform.localPosition;
        EndRotation = transform.localRotation.eulerAngles;
        EndScale = transform.localScale;
    }
}
