using System;
using System.Collections;
using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Playback goes through the AudioGroup.
/// </summary>
[RequireComponent(typeof(AudioGroup))]
[RequireComponent(typeof(AudioSource))]
public class AudioGroupRandom : MonoBehaviour
{
    /// <summary>
    /// Minimal time between random playback two plays.
    /// </summary>
    public float TimeMin = 4;

    /// <summary>
    /// Maximal time between random playback two plays.
    /// </summary>
    public float TimeMax = 6;

    private AudioGroup aGroup;
    /// <summary>
    /// Squared hearing range, compared with squared distance to avoid a square root.
    /// </summary>
    private float distSq;

    private Coroutine coroutine;

    private void Awake()
    {
        aGroup = GetComponent<AudioGroup>();
        coroutine = null;
    }


    void OnEnable()
    {
        if (aGroup != null && aGroup.Audio != null && coroutine == null)
        {
            // maxDistance is read once on enable; later changes need a disable and re-enable.
            distSq = aGroup.Audio.maxDistance;
            distSq *= distSq;
            coroutine = StartCoroutine(RandomPlay());
        }
    }

    void OnDisable()
    {
        if (coroutine != null)
            StopCoroutine(coroutine);
        // Cleared so the next OnEnable can start a fresh coroutine.
        coroutine = null;
    }

    private IEnumerator RandomPlay()
    {
        Camera mainCam = null;
        while (true)
        {
            // Clamps keep the wait at least 0.1 s and the range ordered, so bad inspector values
            // cannot busy-loop.
            TimeMin = Math.Max(0.1f, TimeMin);
            TimeMax = Math.Max(TimeMin, TimeMax);

            // The camera is looked up again only while missing, and before each wait.
            if (mainCam == null)
                mainCam = Camera.main;

            yield return new WaitForSeconds(Lorrevia.Utils.GameMath.Random.NextFloat(TimeMin, TimeMax));
            if (mainCam != null)
            {
                // Only plays when the main camera is within the source's max distance.
                if ((transform.position - mainCam.transform.position).sqrMagnitude < distSq)
                    aGroup.Play();
            }
        }
    }
}
