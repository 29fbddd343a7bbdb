/*
 * Drives a rain scene effect from a coroutine that starts in OnEnable, stops in OnDisable and
 * repeats every 0.04 s. Each tick a downward raycast checks for a ceiling above a point one unit
 * ahead of the object, and the smoothed result sets the cutoff of the rain and thunder low-pass
 * filters. A second raycast, at the rain particles' X and Z, fades particle emission under a
 * ceiling and moves the particles onto the floor. The same loop schedules delayed thunder sounds
 * at random intervals and flashes the sky material and a child light. Awake must run first,
 * because it caches the components, the light's base intensity, the per-system emission rates and
 * the longest thunder clip that the loop reads.
 */
using UnityEngine;
using System.Collections;

public class RainFx : MonoBehaviour
{
	public Renderer SkyRenderer;
	public AudioSource RainSfx;
	public ParticleSystem RainParticles;
	public AudioGroup ThunderSfx;
	public int ThunderMinTime = 20;
	public int ThunderMaxTime = 50;
	public float ThunderEmission = 3.0f;

	public LayerMask CeilingLayer;
	/// <summary>
	/// Initial local Y of the rain particles, kept as their height above the floor hit point.
	/// </summary>
	private float rainParticlesYOffset = 0.0f;
	/// <summary>
	/// The three arrays run in parallel, with one entry per particle system under RainParticles.
	/// </summary>
	private ParticleSystem []rainPsList = null;
	private ParticleSystem.MinMaxCurve[] rainRateList = null;
	private float[] rainMaxEmissionList = null;

	public LayerMask FloorLayer;
	private Material skyMat;
	private int emissionId;
	private Light thunderLight;
	private float thunderLightIntensity;
	[Range(100,22000)]
	public float CeilingCutoff = 5000;
	private AudioLowPassFilter rainFilter;
	private AudioLowPassFilter thunderFilter;
	public bool CeilingBlocksRain = true;
	private float rainAmount = 0.0f;


	private void Awake()
	{
		thunderLight = GetComponentInChildren<Light>();
		if (thunderLight != null)
		{
			thunderLightIntensity = thunderLight.intensity;
		}

		// The sky flash writes this colour property, so the sky's tint is what brightens.
		emissionId = Shader.PropertyToID("_Color");
		if (SkyRenderer != null)
		{
			// Reading Renderer.material gives this renderer its own material instance, so tinting
			// it does not change the shared asset.
			skyMat = SkyRenderer.material;
		}

		if (RainSfx != null)
		{
			rainFilter = RainSfx.GetComponent<AudioLowPassFilter>();
		}

		if (ThunderSfx != null)
		{
			thunderFilter = ThunderSfx.GetComponent<AudioLowPassFilter>();
		}

		// Starting unfiltered with full rain means the first ticks ease from an open-sky state
		// toward the real one.
		lowPass = 0.0f;
		rainAmount = 1.0f;

		if (RainParticles != null)
		{
			rainParticlesYOffset = RainParticles.transform.localPosition.y;

			// Store Rain Emission Values for CeilingBlocksRain
			if (CeilingBlocksRain)
			{
				rainPsList = RainParticles.GetComponentsInChildren<ParticleSystem>();
				rainMaxEmissionList = new float[rainPsList.Length];
				rainRateList = new ParticleSystem.MinMaxCurve[rainPsList.Length];

				for (int i = 0; i < rainPsList.Length; ++i)
				{
					ParticleSystem.EmissionModule emissionModule = rainPsList[i].emission;
					rainRateList[i] = emissionModule.rateOverTime;
					// Constant mode is forced so that setting the constant value in the loop takes
					// effect.
					rainRateList[i].mode = ParticleSystemCurveMode.Constant;
					// The authored maximum rate becomes the full-rain target; for example, 200
					// particles per second gives 100 when rainAmount is 0.5.
					rainMaxEmissionList[i] = rainPsList[i].emission.rateOverTime.constantMax;
				}
			}
		}

		if (ThunderSfx != null)
		{
			foreach (AudioClip thunderClip in ThunderSfx.Clips)
			{
				// The longest clip is added to each thunder interval, so a new strike is scheduled
				// only after that much time has passed.
				if (thunderClip.length > thunderMaxLength)
				{
					thunderMaxLength = thunderClip.length;
				}
			}
		}
	}

	private void OnEnable()
	{
		lastThunderTime = Time.time;
		// With int arguments the maximum is excluded, so the first thunder comes 8 to 14 seconds
		// after enabling.
		nextThunderTime = Random.Range(8, 15);

		// Clearing coroutines first keeps a re-enable from running two update loops.
		StopAllCoroutines();
		StartCoroutine(doUpdate());
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}

	private float lowPass = 0.0f;
	private float thunderMaxLength = 0.0f;
	private float lastThunderTime;
	private float nextThunderTime;

	IEnumerator doUpdate()
	{
		RaycastHit hitInfo = new RaycastHit();
		for (;;)
		{
			bool checkCeiling;
			// The ray starts 20 units up and is 18 long, so it only hits ceilings from 2 to 20
			// units above the checked point.
			Vector3 checkPos = transform.position + transform.forward + Vector3.up * 20.0f;

			checkCeiling = Physics.Raycast(checkPos, -Vector3.up, 18.0f, CeilingLayer);
			// Each tick moves lowPass 4% toward its target, for example 0 → 0.04 → 0.0784 under a
			// roof.
			lowPass = Mathf.Clamp01(Mathf.Lerp(lowPass, checkCeiling ? 1.0f : 0.0f, 0.04f));
			if (rainFilter != null)
			{
				rainFilter.enabled = (lowPass < 1.0f);
				if (rainFilter.enabled)
				{
					// With CeilingCutoff 5000, lowPass 0 gives 22000 Hz and lowPass 0.5 gives
					// 13500 Hz.
					rainFilter.cutoffFrequency = Mathf.Lerp(22000.0f, CeilingCutoff, lowPass);
				}
			}

			if (thunderFilter != null)
			{
				// Thunder reuses the rain filter's values, so both sounds are muffled together.
				thunderFilter.cutoffFrequency = rainFilter.cutoffFrequency;
				thunderFilter.enabled = rainFilter.enabled;
			}

			// Rain Particles

			// Move to Rain Prticles X and Z position
			if (RainParticles != null)
			{
				// Only X and Z change here; the height 20 units above the object is kept for the
				// ray start.
				checkPos = new Vector3(RainParticles.transform.position.x, checkPos.y, RainParticles.transform.position.z);
			}
			else
			{
				checkPos = new Vector3(this.transform.position.x, checkPos.y, this.transform.position.z);
			}

			bool raincheckCeiling;
			raincheckCeiling = Physics.Raycast(checkPos, -Vector3.up, 18.0f, CeilingLayer);

			if (RainParticles != null)
			{
				// Rain eases 16% per tick toward zero under a ceiling, for example 1 → 0.84 →
				// 0.7056, and back toward one outside.
				rainAmount = Mathf.Clamp01(Mathf.Lerp(rainAmount, raincheckCeiling && CeilingBlocksRain ? 0.0f : 1.0f, (float)0.16));

				// If Rain over Level
				if (rainAmount > 0.0f)
				{
					// The ray starts at the particles' own X and Z, so only their height is
					// snapped to the floor plus the stored offset.
					if (Physics.Raycast(checkPos, -Vector3.up, out hitInfo, 50.0f, FloorLayer))
					{
						RainParticles.transform.position = new Vector3(checkPos.x, hitInfo.point.y + rainParticlesYOffset, checkPos.z);
					}
				}

				// Modify Emission by rain amount
				if (CeilingBlocksRain)
				{
					for (int i = 0; i < rainPsList.Length; ++i)
					{
						rainRateList[i].constant = Mathf.Lerp(0.0f, rainMaxEmissionList[i], rainAmount);
						// EmissionModule is a struct view onto the system, so the rate must be
						// assigned back through it to apply.
						rainPsList[i].Play();
						ParticleSystem.EmissionModule emissionModule = rainPsList[i].emission;
						emissionModule.rateOverTime = rainRateList[i];
					}
				}
			}

			// Thunder Sound
			if (ThunderSfx != null)
			{
				float timeSinceThunder = (Time.time - lastThunderTime);
				if (timeSinceThunder > nextThunderTime)
				{
					// With int arguments Random.Range(1, 2) returns 1, so the sound starts one
					// second after scheduling.
					float delay = Random.Range(1, 2);
					StartCoroutine(ThunderSoundDelayed(delay));
					lastThunderTime = Time.time;
					// Example: a 6 s longest clip with the 20–50 defaults gives a next interval of
					// 27 to 56 seconds.
					nextThunderTime = delay + thunderMaxLength + Random.Range(ThunderMinTime, ThunderMaxTime);

					// Random direction just inside the thunder's min distance
					int randomPosition = Random.Range(0, 359);
					// Inside minDistance an AudioSource is not attenuated, so only the thunder's
					// direction varies and not its loudness.
					float thunderPosition = ThunderSfx.Audio.minDistance - 0.1f;
					ThunderSfx.transform.localPosition = new Vector3(
						Mathf.Sin(randomPosition * Mathf.Deg2Rad) * thunderPosition,
						0.0f,
						Mathf.Cos(randomPosition * Mathf.Deg2Rad) * thunderPosition);
				}

				// Thunder Light
				if (thunderLight != null)
				{
					// Light the Sky
					if (skyMat != null)
					{
						// The flash is a sine bump over the first second after lastThunderTime,
						// peaking at 0.5 s; a random blend between half and full strength makes it
						// flicker.
						float dt = Mathf.Sin(Mathf.Clamp01(timeSinceThunder) * Mathf.PI);
						dt = Mathf.Lerp(dt * 0.5f, dt, UnityEngine.Random.value);
						// Example: dt 0.5 with ThunderEmission 3 gives a grey of 2.0 per channel.
						skyMat.SetColor(emissionId, Color.Lerp(Color.white, new Color(ThunderEmission, ThunderEmission, ThunderEmission), dt));
					}

					// Light the Scene
					if (thunderLight != null)
					{
						// The light fades linearly over 0.35 s, so at 0.1 s it is at about 71% of
						// its base intensity, and it stays off while the rain position is under a
						// ceiling.
						float dt = 1.0f - Mathf.Clamp01(timeSinceThunder / 0.35f);
						thunderLight.enabled = !raincheckCeiling && dt > 0.0f;
						thunderLight.intensity = dt * thunderLightIntensity;
					}
				}
			}

			// Update at low frequency
			yield return new WaitForSeconds(0.04f);
		}
	}

	/// <summary>
	/// Waits the given delay, then plays the thunder group.
	/// </summary>
	IEnumerator ThunderSoundDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);
		ThunderSfx.Play();
	}
}
