/*
 * Throws a spawned piece with a random impulse and spin and removes it later. Awake computes the
 * force and torque. OnEnable starts a coroutine that applies them at the end of the frame, plus a
 * ten-second timer that destroys the object. Becoming invisible also destroys it once it sleeps or
 * more than three seconds after the throw.
 */
using UnityEngine;
using System.Collections;
using Lorrevia.Utils;

public class PhysicThrowScript : MonoBehaviour {

	public bool RotationOnly = false;
	public float Strength = 4f;
	public Vector3 StrengthScale = Vector3.one;
	public bool DisappearOnSleep = true;
	public Vector3 StartingForce = Vector3.zero;

	public const float MAX_VISIBLE_TIME = 3f;
	public const float LIMIT_VISIBLE_TIME = 10f;

	private float startTime;
	Vector3 force;
	Vector3 torque;

	private void Awake() {
		float randomAngle = GameMath.RandomAngle();
		// A random horizontal direction tilted 45 degrees up, normalized, then scaled by Strength
		// and the per-axis StrengthScale.
		force = new Vector3(Mathf.Sin(randomAngle), 1f, Mathf.Cos(randomAngle));
		force.Normalize();
		force *= Mathf.Abs(Strength);
		force.x *= StrengthScale.x;
		force.y *= StrengthScale.y;
		force.z *= StrengthScale.z;
		
		// The spin axis is horizontal and perpendicular to the throw. It is computed before
		// RotationOnly clears the force, so rotation-only pieces still spin.
		torque = Vector3.Cross(force, Vector3.up);

		if (RotationOnly) {
			force = Vector3.zero;
		}

		if (StartingForce.sqrMagnitude > 0.0f) {
			// StartingForce is added at 40 to 100% of its size on top of the random throw.
			force += StartingForce * GameMath.Random.NextFloat(0.4f, 1f);
		}
	}

	private IEnumerator EnableDelayed() {

		// Fix the rigidbody and gravity lock at our feet
		yield return new WaitForEndOfFrame();

		// The piece is detached before the impulse, so it moves independently of the object that
		// held it.
		transform.parent = null;

		Rigidbody rb = GetComponent<Rigidbody>();
		
		if (force.sqrMagnitude > 0f) {
			rb.AddForce(force, ForceMode.Impulse);
		}
		rb.AddRelativeTorque(torque, ForceMode.Impulse);

		// The three-second visibility limit counts from here, not from OnEnable.
		startTime = Time.time;

		AudioSource audio = GetComponent<AudioSource>();

		if (audio != null) {
			audio.pitch = GameMath.Random.NextFloat(0.9f, 1.15f);
			audio.Play();
		}
	}

	private IEnumerator DestroyAfterLimitTime() {
		yield return new WaitForSeconds(LIMIT_VISIBLE_TIME);

		Destroy(gameObject);
	}

	private void OnEnable() {
		StartCoroutine(EnableDelayed());
		StartCoroutine(DestroyAfterLimitTime());
	}

	private void OnBecameInvisible() {
		Rigidbody rb = GetComponent<Rigidbody>();

		if (rb == null) {
			return;
		}

		if (DisappearOnSleep) {
			
			// destroy after MAX time or sleep
			if (rb.IsSleeping() || Time.time - startTime > MAX_VISIBLE_TIME) {
				Destroy(gameObject);
			}
		}
	}

	// when the reset event triggers from : minigames, game progress
	public void OnAreaReset() {

		Destroy(gameObject);
	}
}
