/*
 * Explosion variant whose light is black until a run starts, then fades from its start color to
 * black by ExplosionProgress of the run. Its sound plays once at full volume without the standard
 * fade.
 */
using UnityEngine;

public class ParticleGroupExplosion : ParticleGroup {
	[Range(0.01f, 1f)]
	public float ExplosionProgress = 0.5f;

	private float multiplier = 1f;

	public override void Awake() {
		base.Awake();

		if (audioSource != null) {
			audioSource.loop = false;
		}

		if (mainLight != null) {
			mainLight.color = Color.black;
		}
	}

	public override void Start() {
		base.Start();

		multiplier = 1f / ExplosionProgress;
	}

	public void OnDisable() {
		if (mainLight != null) {
			mainLight.color = Color.black;
		}
	}
	
	protected override void updateAudio() {
		audioSource.volume = BaseVolume;
	}

	protected override void updateLight() {
		
		// Example: ExplosionProgress 0.5 gives multiplier 2, so the light is half faded at
		// progress 0.25 and black from 0.5. Progress 0, including the start delay, keeps the light
		// black.
		float percentage = Mathf.Clamp01(Progress * multiplier);
		if (Progress <= 0f) {
			percentage = 1f;
		}

		if (mainLight != null) {
			mainLight.color = Color.Lerp(mainLightStartColor, Color.black, percentage);
		}
	}
}
