/*
 * Replays the attached ParticleGroup at random intervals for as long as the loop runs. Each cycle
 * waits the group's length plus a random extra time, then plays only if the main camera is within
 * the audio source's max distance.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ParticleGroup))]
public class ParticleGroupRandomPlay : MonoBehaviour {

	public float MinTime = 2f;
	public float MaxTime = 6f;

	private ParticleGroup group;
	
	private float distSq = -1f;

	private void Start() {
		group = GetComponent<ParticleGroup>();

		AudioSource source = GetComponentInChildren<AudioSource>();
		
		if (source != null) {
			distSq = source.maxDistance;
			// The distance is kept squared for comparison with sqrMagnitude. Without an
			// AudioSource it stays -1 and the group never plays.
			distSq *= distSq;
		}

		coroutine = RandomPlay();
		StartCoroutine(coroutine);
	}

	private IEnumerator coroutine = null;

	private void OnEnable() {
		if (coroutine != null) {
			// On first activation OnEnable runs before Start, while coroutine is still null, so
			// only Start begins the loop.
			StartCoroutine(coroutine);
		}
	}

	private IEnumerator RandomPlay() {
		float extraTime = 0f;
		// The main camera is read once, so a later change of main camera isn't seen.
		Camera mainCam = Camera.main;

		while (true) {

			extraTime = Mathf.Abs(Random.Range(MinTime, MaxTime));

			yield return new WaitForSeconds(group.Length + extraTime);

			if (mainCam == null || distSq < 0f || (transform.position - mainCam.transform.position).sqrMagnitude > distSq) {
				continue;
			}

			group.Play(transform.position);
		}
	}
}
