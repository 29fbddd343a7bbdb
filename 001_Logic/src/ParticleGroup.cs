/*
 * Runs a pooled effect made of particle systems, an optional sound, a light and a projector as one
 * timed unit. Awake gathers the parts and takes the longest particle lifetime or clip length as
 * the effect's length. Play restarts the particles and sound and resets the clock. Update turns
 * elapsed time into progress from 0 to 1 and fades light, projector and volume in over the first
 * tenth and out over the last. It can disable sibling scripts partway through, and at the end
 * destroys, deactivates or disables itself as configured.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class ParticleGroup : PooledObject {

	public bool PlayOnEnable = true;
	public bool AutoDestroy = true;
	public bool AutoDisable = false;
	[Range(0f, 1f)]
	public float DisableScriptsAt = 1f;
	public float MinLength = 0f;

	protected List<ParticleSystem> particleList;

	private float maxDuration = 0.1f;
	private bool scriptsDisabled = false;

	public float StartTime {
		get {
			return startTime;
		}
	}
	public float Progress {
		get {
			return progress;
		}
	}
	/// <summary>
	/// Returns true while progress sits at 0 or 1, which includes the start delay and any time
	/// after a run ends, and false during a run.
	/// </summary>
	public bool isPlaying {
		get {
			return !(progress > 0f && progress < 1f);
		}
	}
	public float Length {
		get {
			return maxDuration;
		}
	}
	
	protected Light mainLight;
	protected Projector mainProjector;
	protected Color mainLightStartColor;
	protected float mainProjectorStartAlpha;
	
	private float startTime;
	private float progress = 0f;
	private float delay;

	protected float BaseVolume;
	protected AudioSource audioSource;
	protected AudioGroup audioGroup;

	public override void Awake() {
		// The length starts at 0.1 seconds, or at MinLength if that is larger. Update divides by
		// it, so it stays above zero.
		maxDuration = Mathf.Max(maxDuration, MinLength);
		particleList = new List<ParticleSystem>();

		ParticleSystem ps = GetComponent<ParticleSystem>();

		if (ps != null) {
			particleList.Add(ps);
			// delay starts as the root system's start delay and can only shrink toward the
			// smallest positive child delay. With no root system it stays 0.
			delay = ps.startDelay;
		}
		particleList.AddRange(GetComponentsInChildren<ParticleSystem>(false));

		if (particleList.Count > 0) {
			foreach (ParticleSystem particles in particleList) {
				if (particles.startDelay > 0f && delay > 0f) {
					delay = System.Math.Min(delay, particles.startDelay);
				}
				// Example: a system with duration 2 and start lifetime 1.5 makes the length at
				// least 3.5 seconds.
				maxDuration = System.Math.Max(maxDuration, particles.duration + particles.startLifetime);
			}
		}

		audioGroup = GetComponentInChildren<AudioGroup>();
		audioSource = GetComponentInChildren<AudioSource>();

		if (audioSource != null) {
			BaseVolume = audioSource.volume;

			if (audioSource.clip != null && !audioSource.loop) {
				maxDuration = System.Math.Max(maxDuration, audioSource.clip.length);
			}
		}
		mainLight = GetComponentInChildren<Light>();

		if (mainLight != null) {
			mainLightStartColor = mainLight.color;
		}

		mainProjector = GetComponentInChildren<Projector>();
		
		if (mainProjector != null) {
			// The copy keeps the alpha fade from changing the shared material asset.
			Material mat = new Material(mainProjector.material);
			mainProjector.material = mat;
			mainProjectorStartAlpha = mainProjector.material.color.a;
		}
	}

	public virtual void OnEnable() {
		if (PlayOnEnable) {
			if (particleList != null && particleList.Count > 0) {
				foreach (ParticleSystem ps in particleList) {
					// The systems are stopped here and restarted a frame later by PlayDelayed.
					ps.Stop();
				}
			}

			StartCoroutine(PlayDelayed());
		}
	}

	private IEnumerator PlayDelayed() {
		progress = 0f;
		startTime = Time.time;

		// The yield defers Play by one frame, so Play uses the position the object has by then.
		yield return null;

		Play(transform.position);
	}

	private IEnumerator PlaySound() {
		// The sound waits for the same start delay as the particles. An AudioGroup is used first;
		// a bare AudioSource gets a random pitch of 0.9 to 1.1.
		yield return new WaitForSeconds(delay);

		if (audioGroup != null) {
			audioGroup.Play();
		} else if (audioSource != null) {
			audioSource.pitch = Random.Range(0.9f, 1.1f);
			audioSource.Play();
		}
	}

	public void Burst() {
		if (particleList != null && particleList.Count > 0) {
			foreach (ParticleSystem ps in particleList) {
				ps.Play();
			}
		}
	}

	public void Stop() {
		if (particleList != null && particleList.Count > 0) {
			foreach (ParticleSystem ps in particleList) {
				ps.Stop();
			}
		}
	}

	public void Play() {
		Play(transform.position);
	}

	public virtual void Play(Vector3 position) {
		// With PlayOnEnable off, Update disables the component at the end of each run, so Play
		// switches it back on.
		if (!PlayOnEnable) {
			enabled = true;
		}

		progress = 0f;
		startTime = Time.time;

		transform.position = position;

		Burst();

		// Re-enables the child scripts that Update switched off during the previous run.
		if (scriptsDisabled) {
			scriptsDisabled = false;

			MonoBehaviour[] scripts = GetComponentsInChildren<MonoBehaviour>();
			foreach (MonoBehaviour script in scripts) {
				if (script != this) {
					script.enabled = true;
				}
			}
		}

		StartCoroutine(PlaySound());
	}

	private float standardFade = 0f;

	protected float StandardFade {
		get {
			return standardFade;
		}
	}

	/// <summary>
	/// Example: progress 0.05 gives 0.5, progress 0.5 gives 1, progress 0.95 gives 0.5 and progress
	/// 1 gives 0.
	/// </summary>
	protected void UpdateStandardFade() {
		if (progress < 0.1f) {
			standardFade = Mathf.Clamp01(progress * 10f);
		} else if (progress > 0.9f) {
			standardFade = Mathf.Clamp01(1f - ((progress - 0.9f) * 10f));
		} else {
			standardFade = 1f;
		}
	}
	
	protected virtual void updateLight() {
		mainLight.color = new Color(mainLightStartColor.r * StandardFade,
		                        	mainLightStartColor.g * StandardFade,
		                        	mainLightStartColor.b * StandardFade);
	}

	protected virtual void updateProjector() {
		mainProjector.material.color = new Color(mainProjector.material.color.r,
		                                         mainProjector.material.color.g,
		                                         mainProjector.material.color.b,
		                                         mainProjectorStartAlpha * StandardFade);
	}

	protected virtual void updateAudio() {
		audioSource.volume = StandardFade * BaseVolume;
	}

	public override void Update() {
		// Progress counts from startTime after the start delay, and time still inside the delay
		// clamps to 0.
		progress = Mathf.Clamp01((Time.time - startTime - delay) / maxDuration);

		// Once progress reaches a DisableScriptsAt below 1, every other MonoBehaviour on the
		// object and its children is disabled, once per run.
		if (!scriptsDisabled && DisableScriptsAt < 1f && Progress >= DisableScriptsAt) {
			scriptsDisabled = true;
			
			MonoBehaviour[] scripts = GetComponentsInChildren<MonoBehaviour>();
			foreach (MonoBehaviour script in scripts) {
				if (script != this) {
					script.enabled = false;
				}
			}
		}

		UpdateStandardFade();

		if (audioSource != null) {
			updateAudio();
		}

		if (mainLight != null) {
			updateLight();
		}

		if (mainProjector != null) {
			updateProjector();
		}

		// If both AutoDestroy and AutoDisable are set, both take effect. A reactivated object with
		// PlayOnEnable plays again through OnEnable.
		if (progress >= 1f) {
			if (AutoDestroy) {
				Destroy();
			}

			if (AutoDisable) {
				gameObject.SetActive(false);
			}

			if (!PlayOnEnable) {
				enabled = false;
			}
		}
	}
}
