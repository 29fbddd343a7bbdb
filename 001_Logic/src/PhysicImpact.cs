/*
 * Plays an impact sound and a particle burst when something collides with or enters the object.
 * The sound's volume follows impact speed and is capped at the volume found in Start.
 */
using UnityEngine;

public class PhysicImpact : MonoBehaviour {

	private ParticleGroup particles;
	private AudioGroup audioGroup;
	private float startVolume;
	
	private void Start() {
		particles = GetComponentInChildren<ParticleGroup>();
		audioGroup = GetComponentInChildren<AudioGroup>();

		if (audioGroup != null) {
			startVolume = audioGroup.Audio.volume;
		}
	}

	private void OnCollisionEnter(Collision other) {
		Play(other.relativeVelocity.magnitude);
	}

	[ContextMenu("Hit!")]
	public void TestHit() {
		OnTriggerEnter(null);
	}

	private void OnTriggerEnter(Collider other) {
		bool hit = true;
		// A hit is skipped while the sound is already playing past its start, or while the
		// particle group's isPlaying is true.
		if (audioGroup != null && audioGroup.Audio.isPlaying && audioGroup.Audio.time > 0f) {
			hit = false;
		}
		if (particles != null && particles.isPlaying) {
			hit = false;
		}

		// otherwise, you can hit it AFTER it's moving and it won't affect it the first time
		if (hit) {
			Rigidbody rb = null;

			if (other != null) {
				rb = other.GetComponent<Rigidbody>();
			}

			// Without a moving rigidbody, such as a kinematic body or the null that TestHit
			// passes, the volume is a random 50 to 100% of the start volume.
			if (rb == null || rb != null && rb.isKinematic) {
				Play(Lorrevia.Utils.GameMath.Random.NextFloat(0.5f, 1f) * startVolume);
			} else {
				Play(rb.velocity.magnitude);
			}
		}
	}

	public void Play(float magnitude) {
		if (audioGroup != null) {
			// Example: with a start volume of 0.8, a speed of 3 plays at 0.8 and a speed of 0.4
			// plays at 0.4.
			audioGroup.Audio.volume = Mathf.Min(magnitude, startVolume);
			audioGroup.Play();
		}

		if (particles != null) {
			particles.Play();
		}
	}
}
