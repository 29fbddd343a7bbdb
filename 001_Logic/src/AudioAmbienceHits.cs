/*
 * Plays occasional one-shot ambience sounds at random spots around the main camera. Start sets up
 * the required AudioSource for 3D, non-looping, linear-rolloff playback and starts a coroutine
 * that runs forever. On each pass the coroutine waits a random time plus the previous clip's
 * scaled length, moves this object near the camera, picks a group and a clip, and plays it.
 */
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioAmbienceHits : MonoBehaviour {

	[System.Serializable]
    public class AmbienceHit
    {
        public string Name;
        public AudioClip[] Clips;
    }

    public AmbienceHit[] Hits;

    private const float Distance = 20f;
    private const float MinWaitTime = 8f;
    private const float MaxWaitTime = 30f;

    private Camera mainCam;
    private AudioSource audio;
    private AmbienceHit lastGroupSelected;

    private void Start()
    {
        audio = GetComponent<AudioSource>();

        audio.spatialBlend = 1f;
        audio.loop = false;
        audio.rolloffMode = AudioRolloffMode.Linear;

        StartCoroutine(doUpdate());
    }

    private System.Collections.IEnumerator doUpdate()
    {
        float lastClipLength = 0f;

        while (true)
        {
            // Example: Random.value 0.5 gives 19 s, plus the last clip's length times its pitch (0
            // before the first play).
            yield return new WaitForSeconds(Mathf.Lerp(MinWaitTime, MaxWaitTime, Random.value) + lastClipLength);

            //find the main camera if we haven't got one, or if for some reason it changed
            if (mainCam == null)
            {
                mainCam = Camera.main;
                // Once the camera is found, the first sound still waits for another full interval.
                continue;
            }

            //pick a random point on a circle around the main camera
            var pos = mainCam.transform.position;
            // A random horizontal direction at a radius of 16 to 25 units.
            var offset = Quaternion.AngleAxis(360f * Random.value, Vector3.up) * Vector3.right * Mathf.Lerp(Distance*0.8f, Distance*1.25f, Random.value);
            var selectedGroup = GameMath.PickOne(Hits);

            // This re-rolls only once, so the same group can still come twice in a row.
            if (selectedGroup == lastGroupSelected)
                selectedGroup = GameMath.PickOne(Hits);

            lastGroupSelected = selectedGroup;

            float soundDist = offset.magnitude;
            // The camera position lies just inside minDistance; for example, 20 units gives 21 and
            // 42.
            audio.minDistance = soundDist*1.05f;
            audio.maxDistance = soundDist*2f;

            audio.pitch = Mathf.Lerp(0.9f, 1.15f, Random.value);

            audio.clip = GameMath.PickOne(selectedGroup.Clips);
            lastClipLength = audio.clip.length*audio.pitch;

            pos += offset;
            transform.position = pos;
            audio.Play();
        }
    }
}
