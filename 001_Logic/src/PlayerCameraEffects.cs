/*
 * Drives the local player's camera post-processing, fog and on-screen highlights from the
 * survivor's state. Start caches the effect components, loads the survivor and ghost LUTs and sets
 * the fog. When a stage exists, it also subscribes to survivor, stage and monster events and
 * builds a hidden monster model parented to the camera. Scare and teleport handlers write a bright
 * spike straight into the bloom and color values and stamp lastScare, while other handlers enable
 * highlights. Each Update derives Fear, Insanity and Health, puts target values in the x of the
 * Vector2 fields and eases toward them with SmoothDamp, skipping that easing for JUMPSCARE_TIME
 * after a spike. colorGradingSettings is edited locally and assigned to tonemapping only when
 * ChangedSettings reports a difference.
 */
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using UnityStandardAssets.CinematicEffects;
using Lorrevia.Utils;
using Kino;
using AmplifyBloom;

public class PlayerCameraEffects : CameraEffects {
	
	/// <summary>
	/// Raised only on the frame the monster model switches from hidden to shown, not on every frame
	/// it stays visible.
	/// </summary>
	public event Action OnJumpscare;
	/// <summary>
	/// Seconds after lastScare during which Update leaves the spiked bloom and color values alone
	/// and holds the flash at full.
	/// </summary>
	private const float JUMPSCARE_TIME = 0.18f;
	/// <summary>
	/// The monster model is shown only while the countdown is between 0 and this value, so it
	/// flashes for about 0.125 s.
	/// </summary>
	private const float JUMPSCAREMONSTER_TIME = 0.125f;


	#region Properties

	/// <summary>
	/// Overwritten each Update from Sanity.MaxValue: a MaxValue of 1000 or more gives 0, and 250 or
	/// less gives 1.
	/// </summary>
	[Range(0, 1)]
	public float Insanity = 0f;

	/// <summary>
	/// Overwritten each Update as 1 minus sanity progress, plus up to 0.4 while caught, so it can
	/// reach 1.4 beyond the inspector range.
	/// </summary>
	[Range(0, 1)]
	public float Fear = 0f;

	[Range(0, 1)]
	public float Health = 1f;

	/// <summary>
	/// Replaced in Start by the emission rate the particle system was set up with, then scaled by
	/// Insanity in Update.
	/// </summary>
	private float insanityParticlesMaxRate = 30f;
	private readonly Color FearVignetteColor = new Color(0.043f, 0.058f, 0.035f, 1f);

	public ParticleSystem InsanityParticles;
	public ParticleSystem ChainParticles;

	#endregion


	#region Private Variables

	private LensAberrations aberration;
	private TonemappingColorGrading tonemapping;
	private Kino.AnalogGlitch glitch;
	/// <summary>
	/// The motion blur baselines that Update multiplies while running and that ResetEffects
	/// restores.
	/// </summary>
	private float defaultMotionScale;
	private int defaultQualitySteps;
	private AmplifyMotionEffect motionBlur;
	private AmplifyBloomEffect bloom;
	private CameraNoiseEffect noise;
	private CameraBloodEffect blood;
	private DepthOfField dof;
	private GlobalFog globalFog;
	/// <summary>
	/// The fog start distance as set up on the component, restored whenever the monster model is
	/// not showing.
	/// </summary>
	private float globalFogStartDistance;

	/// <summary>
	/// Working color grading values, edited every frame and written back to tonemapping as a whole.
	/// </summary>
	private TonemappingColorGrading.ColorGradingSettings colorGradingSettings;
	private TonemappingColorGrading.LUTSettings lutSettings;

	private float contrastVel;
	private SurvivorController survivor;

	private Texture survivorLUT;
	private Texture ghostLUT;

	private Camera _camera;

	/// <summary>
	/// x is the current flash strength driving aberration, distortion and vignette blur, y is its
	/// target and z is the SmoothDamp velocity.
	/// </summary>
	private Vector3 monsterFlashLerp = Vector3.zero;
	/// <summary>
	/// Seconds left during which the flash target stays at 0.5. Monster_OnFlashed sets it.
	/// </summary>
	private float monsterFlashTimeleft = 0f;

	/// <summary>
	/// Eased from 0 to 1 while caught, with caughtLerp holding its SmoothDamp velocity.
	/// </summary>
	private float caughtValue;
	private float caughtLerp;

	#region Vers 2
	private GameObject jumpscareMonster;
	private MonsterAnimation jumpscareMonsterAnimator;
	/// <summary>
	/// Countdown in unscaled seconds. It starts at 0, so the first eligible frame rolls a fresh
	/// interval.
	/// </summary>
	private float monsterJumpscareRemainingTime;
	#endregion

	/// <summary>
	/// Starts two windows in the past so that Update's easing runs from the first frame.
	/// </summary>
	private float lastScare = -JUMPSCARE_TIME * 2f;
	/// <summary>
	/// Each of these holds a target in x and a SmoothDamp velocity in y. The targets of
	/// bloomIntensity and colorGamma stay at 1.
	/// </summary>
	private Vector2 bloomThreshold;
	private Vector2 bloomIntensity = new Vector2(1, 0);
	private Vector2 colorValue;
	private Vector2 colorGain;
	private Vector2 colorGamma = new Vector2(1, 0);
	private Vector2 colorContrast;
	private Vector2 colorSaturation;



	#endregion


	#region Start

	public override void Start() {
		survivor = GetComponentInParent<SurvivorController>();
		
		// Event wiring and the monster model exist only inside a stage. Elsewhere only the effect
		// components are configured.
		if (BaseStageScript.HasInstance) {
			survivor.Data.OnScare += Data_OnScare;
			survivor.Data.OnUseTransmitter += Data_OnUseTransmitter;
			survivor.Data.OnUseIncense += Data_OnUseIncense;
			survivor.OnNoiseDetected += survivor_OnNoiseDetected;
			survivor.Data.OnRespawnAsGhost += Data_OnRespawnAsGhost;
			survivor.Data.OnDie += Data_OnDie;
			survivor.Data.OnRunningDisabled += OnRunningDisabled;

			survivor.OnTeleport += survivor_OnTeleport;
			StageScript.Instance.OnQuickChatReceived += Instance_OnQuickChatReceived;
			StageScript.Instance.OnContextualChatReceived += Instance_OnContextualChatReceived;
			StageScript.Instance.OnStageEnded += Instance_OnStageEnded;
			// Other survivors' teleports only clear their highlight, and the local survivor is
			// skipped.
			foreach (var s in StageScript.Instance.Survivors) {
				
				if (s == survivor)
					continue;

				s.OnTeleport += OnOtherSurvivorTeleport;
			}
			

			StageScript.Instance.Monster.Data.OnFlashed += Monster_OnFlashed;

			CreateMonsterDummy();
		}
		
		survivorLUT = Resources.Load<Texture>("LUT/Survivor");
		ghostLUT = Resources.Load<Texture>("LUT/Ghost");
		
		aberration = GetComponent<LensAberrations>();
		// Kept enabled at zero so that Update only has to drive the amount.
		aberration.chromaticAberration.enabled = true;
		aberration.chromaticAberration.amount = 0;
		
		tonemapping = GetComponent<TonemappingColorGrading>();
		colorGradingSettings = tonemapping.colorGrading;
		
		// The LUT settings are modified and then assigned back so that the change reaches the
		// component.
		lutSettings = tonemapping.lut;
		lutSettings.enabled = true;
		lutSettings.contribution = 1f;
		lutSettings.texture = survivorLUT;
		tonemapping.lut = lutSettings;

		glitch = GetComponent<Kino.AnalogGlitch>();

		noise = GetComponent<CameraNoiseEffect>();
		blood = GetComponent<CameraBloodEffect>();
		globalFog = GetComponent<GlobalFog>();
		globalFogStartDistance = globalFog.startDistance;
		dof = GetComponent<DepthOfField>();
		motionBlur = GetComponent<AmplifyMotionEffect>();
		bloom = GetComponent<AmplifyBloomEffect>();

		// Read before any Update scaling so the running multipliers apply to the unscaled values.
		defaultMotionScale = motionBlur.MotionScale;
		defaultQualitySteps = motionBlur.QualitySteps;

		_camera = GetComponent<Camera>();

		RenderSettings.fogColor = GameGlobals.SurvivorFogColor;
		_camera.clearFlags = CameraClearFlags.SolidColor;
		_camera.backgroundColor = GameGlobals.SurvivorFogColor;
		RenderSettings.fogDensity = 0.13f;

		if (InsanityParticles != null) {
			// Registers the particles with Amplify Motion so they receive motion blur.
			InsanityParticles.gameObject.AddComponent<AmplifyMotionObject>();
			insanityParticlesMaxRate = InsanityParticles.emission.rateOverTime.constant;
		}
		

		// Load settings
		base.Start();
	}

	/// <summary>
	/// Builds the monster's selected clothing prefab posed in its grab state with MonsterAnimation
	/// disabled. It places the model just below and in front of the camera, rotated 175 degrees to
	/// face it and scaled to 0.24. Dynamic bones are turned off and the glow is fixed at maximum,
	/// and the model starts inactive until Update shows it.
	/// </summary>
	private void CreateMonsterDummy() {
		var res = CharacterManager.LoadClothingResources(StageScript.Instance.Monster.Selection.Clothing);
		var char_def = CharacterManager.GetCharacter(StageScript.Instance.Monster.Selection.Clothing.CharacterId);
		var go = Instantiate(res.Prefab);
		var monsterAnimator = go.GetComponent<MonsterAnimation>();
		if (monsterAnimator != null) {
			monsterAnimator.IgnoreStage = true;
			monsterAnimator.SetGrab();
			monsterAnimator.enabled = false;
		}
		jumpscareMonsterAnimator = monsterAnimator;
		
		go.transform.Reset();
		go.transform.parent = transform;
		go.transform.localRotation = Quaternion.Euler(8, 175, 0);
		go.transform.localScale = Vector3.one * 0.240f;

		go.transform.localPosition = new Vector3(0, -0.305f, 0.365f);
		var pfb = Resources.Load<GameObject>("JumpscareMonsterLight");
		Instantiate(pfb, go.transform);
		go.AddComponent<AmplifyMotionObject>();

		var dbones = go.GetComponentsInChildren<DynamicBone>();
		for (int i = 0; i < dbones.Length; i++) {
			dbones[i].enabled = false;
		}

		var jslight = go.GetComponentInChildren<MonsterGlow>(true);
		if (jslight != null) {
			jslight.SetMaxIntensity();
			jslight.enabled = false;
		}
		

		go.SetActive(false);
		jumpscareMonster = go;
	}

	/// <summary>
	/// Hides the monster model directly, because Update returns early while the stage is Ending and
	/// its hide path would not run.
	/// </summary>
	private void Instance_OnStageEnded(StageScript.EndStageReasons obj) {
		jumpscareMonster.SetActive(false);
	}

	#endregion


	/// <summary>
	/// Used when opening Options screen.
	/// </summary>
	public override void ResetEffects() {
		// Returns every effect to its neutral value and restores the survivor LUT and fog.
		motionBlur.MotionScale = defaultMotionScale;
		motionBlur.QualitySteps = defaultQualitySteps;

		bloom.OverallThreshold = 1f;
		bloom.OverallIntensity = bloomIntensity.x;

		colorGradingSettings.basics.value = 1;
		colorGradingSettings.basics.gain = 1;
		colorGradingSettings.basics.contrast = 1;
		colorGradingSettings.basics.gamma = 1;
		colorGradingSettings.basics.saturation = 1;

		aberration.chromaticAberration.amount = 0;

		glitch.enabled = false;
		aberration.vignette.color = Color.black;
		aberration.distortion.amount = 0;
		colorGradingSettings.basics.temperatureShift = 0;

		// The final distortion amount of 10 and vignette intensity of 1 match what Update produces
		// at zero Insanity and no flash.
		aberration.distortion.amount = 10;
		aberration.distortion.scale = 1;
		aberration.distortion.centerX = 0;
		aberration.vignette.intensity = 1;
		aberration.vignette.blur = 0;

		if (ChangedSettings()) {
			tonemapping.colorGrading = colorGradingSettings;
		}

		if (noise != null)
			noise.OuterNoise = 0;

		if (blood != null)
			blood.enabled = false;

		if (InsanityParticles != null) {
			if (InsanityParticles.isPlaying)
				InsanityParticles.Stop();
		}

		lutSettings.texture = survivorLUT;
		tonemapping.lut = lutSettings;
		RenderSettings.fogColor = GameGlobals.SurvivorFogColor;
		_camera.backgroundColor = GameGlobals.SurvivorFogColor;
		RenderSettings.fogDensity = 0.13f;

		StopAllHighlights();
	}


	/// <summary>
	/// Applies the same spike as a scare (value 10, gamma 0.1, gain 2, bloom threshold 0.01,
	/// intensity 2). Update holds it for 0.18 s and then eases it back. Highlights are cleared and
	/// LODs refreshed for the new position.
	/// </summary>
	private void survivor_OnTeleport(SurvivorController sc, SurvivorData.TeleportReason reason, Vector3 arg1, Vector3 arg2) {

		colorGradingSettings.basics.value = 10f;
		colorGradingSettings.basics.gamma = 0.1f;
		colorGradingSettings.basics.gain = 2f;

		bloom.OverallThreshold = 0.01f;
		bloom.OverallIntensity = 2.0f;
		lastScare = Time.time;
		StopAllHighlights();

		MilkLOD.ForceUpdateLODs();
	}

	private void OnOtherSurvivorTeleport(SurvivorController sc, SurvivorData.TeleportReason reason, Vector3 arg1, Vector3 arg2) {
		StopHighlight(sc.gameObject);
	}

	private void OnRunningDisabled(float duration) {

		if (ChainParticles != null) {
			ParticleSystem.MainModule part = ChainParticles.main;

			// The chain particles live as long as running stays disabled.
			part.startLifetime = duration;

			ChainParticles.Play();
		}
	}

	/// <summary>
	/// Only a living survivor within 15 units of the flashed monster gets the 1.25 s flash.
	/// </summary>
	private void Monster_OnFlashed(SurvivorData flasher) {
		if (survivor.Data.IsGhost)
			return;

		var distance = Vector3.Distance(this.survivor.transform.position, StageScript.Instance.Monster.transform.position);
		if (distance < 15f) {
			monsterFlashTimeleft = 1.25f;
		}
	}

	private void Data_OnUseIncense() {
		if (!StageScript.Instance.Monster.Data.IsInvisible) {
			// The highlight lasts 30 s scaled by item effectiveness, so 1.5 gives 45 s. It is
			// skipped entirely while the monster is invisible.
			highlightPresets[(int)HighlightTypes.MonsterIncense].TurnOffAfterSecs = 30f * survivor.Data.ConsumibleItemEffectiveness;
			EnableHighlight(StageScript.Instance.Monster.gameObject, HighlightTypes.MonsterIncense);
		}
	}

	private void Data_OnUseTransmitter() {
		// Highlights the goal nearest the player, for the same effectiveness-scaled duration.
		var goal = StageScript.Instance.GetNearestGoal(survivor.transform.position);
		if (goal != null) {
			highlightPresets[(int)HighlightTypes.TapeTransmitter].TurnOffAfterSecs = 30f * survivor.Data.ConsumibleItemEffectiveness;
			EnableHighlight(goal.gameObject, HighlightTypes.TapeTransmitter);
		}
	}

	/// <summary>
	/// Another survivor chatting within 6 units gets a noise highlight, using the ghost variant if
	/// they are a ghost. The local survivor variable shadows the field, so this.survivor refers to
	/// the player.
	/// </summary>
	private void Instance_OnQuickChatReceived(EntityController obj, int msg) {
		if (obj.IsSurvivor) {
			var survivor = (SurvivorController)obj;
			if (obj != this.survivor) {
				if (Vector3.Distance(this.survivor.transform.position, obj.transform.position) < 6) {
					if (survivor.Data.IsGhost) {
						EnableHighlight(obj.gameObject, HighlightTypes.GhostNoise);
					} else {
						EnableHighlight(obj.gameObject, HighlightTypes.SurvivorNoise);
					}
				}
			}
		}
	}

	private void Instance_OnContextualChatReceived(EntityController obj, ContextualTypes type, MonoBehaviour item) {
		// Reuses the quick-chat highlight with message 0, which that method ignores. The
		// referenced item also gets a highlight when it is within 15 units.
		Instance_OnQuickChatReceived(obj, 0);
		if (item != null) {
			if (Vector3.Distance(this.survivor.transform.position, item.transform.position) < 15) {
				EnableHighlight(item.gameObject, HighlightTypes.SurvivorNoise);
			}
		}
	}


	#region Settings

	public override void ApplySettings() {
		base.ApplySettings();

		int shadowQuality = Config.GlobalConfig.GraphicsConfig.Quality;
		// Far clip grows with quality: 0 gives 25, 2 gives 37.5 and 4 gives 50. Mathf.Lerp clamps,
		// so higher levels stay at 50.
		_camera.farClipPlane = Mathf.Lerp(25, 50, shadowQuality / 4f);

		// The motion blur quality is re-read here so that Update's running multiplier scales the
		// newly applied value.
		defaultQualitySteps = motionBlur.QualitySteps;

	}

	#endregion

	#region Events

	private void Data_OnDie() {
		// The fade-out starts 2 s after death and lasts 2.5 s.
		StartCoroutine(Coroutines.DelayTask(2, () => {
			FadeOut(2.5f);
		}));
	}

	/// <summary>
	/// Cancels any fade and fades in over 3 s. It switches to ghost fog at density 0.09 and the
	/// ghost LUT, and empties the insanity particles, which Update does not restart for ghosts.
	/// </summary>
	private void Data_OnRespawnAsGhost() {
		StopFade();
		FadeIn(3f);

		RenderSettings.fogColor = GameGlobals.GhostFogColor;
		_camera.backgroundColor = GameGlobals.GhostFogColor;
		RenderSettings.fogDensity = 0.09f;

		lutSettings.texture = ghostLUT;
		tonemapping.lut = lutSettings;

		if (InsanityParticles != null) {
			InsanityParticles.Stop();
			InsanityParticles.Clear();
		}
	}

	private void survivor_OnNoiseDetected(Vector3 arg1, NoiseTypes arg3, EntityController entity) {
		EnableHighlight(entity.gameObject, arg3 == NoiseTypes.GhostShout ? HighlightTypes.GhostNoise : HighlightTypes.SurvivorNoise);
	}

	/// <summary>
	/// Writes the same spike as a teleport. The shout flag does not change it.
	/// </summary>
	private void Data_OnScare(bool shout) {

		colorGradingSettings.basics.value = 10f;
		colorGradingSettings.basics.gamma = 0.1f;
		colorGradingSettings.basics.gain = 2f;

		bloom.OverallThreshold = 0.01f;
		bloom.OverallIntensity = 2.0f;

		lastScare = Time.time;

	}

	#endregion


	#region Effects

	public virtual void Update() {
		// Nothing updates while the stage is ending, so the last frame's effects stay on screen.
		if (BaseStageScript.HasInstance && StageScript.Instance.State == StageScript.StageState.Ending)
			return;
		
		Fear = 1f - survivor.Data.Sanity.Progress;
		// For example, a MaxValue of 625 gives an InverseLerp of 0.5, so Insanity is 0.5.
		Insanity = 1 - Mathf.InverseLerp(250, 1000, survivor.Data.Sanity.MaxValue);
		Health = survivor.Data.Lives.Progress;

		var caught = survivor.Data.State == SurvivorData.SurvivorStates.Caught;
		caughtValue = Mathf.SmoothDamp(caughtValue, caught ? 1 : 0, ref caughtLerp, 0.25f);
		Fear += caughtValue * 0.4f;
		
		// Running multiplies the motion scale by 4 and the quality steps by 2.
		motionBlur.MotionScale = defaultMotionScale * (survivor.Data.IsRunning ? 4 : 1);
		motionBlur.QualitySteps = defaultQualitySteps * (survivor.Data.IsRunning ? 2 : 1);
		
		// Being crazy or forced to run pins the targets high and forces a full flash this frame.
		if (survivor.Data.IsCrazy || survivor.Data.IsForcedToRunForward) {
			bloomThreshold.x = 0.01f;
			colorValue.x = 10;
			colorGain.x = 3;
			colorContrast.x = 2;
			Fear = 1f;
			monsterFlashLerp.x = 1f;
		} else {
			// Pow(Fear, 0.1) makes the threshold drop quickly: a Fear of 0.1 gives 0.794, so the
			// threshold is about 0.60. Lerp clamps, so a Fear above 1 stays at 0.5.
			bloomThreshold.x = Mathf.Lerp(1, 0.5f, Mathf.Pow(Fear, 0.1f));
			colorValue.x = Mathf.Lerp(1, 6, Fear);
			colorGain.x = Mathf.Lerp(1, 3, Fear);
			colorContrast.x = Mathf.Lerp(1, 2, Fear);
		}
		
		// During the spike window the written spike values persist and the flash is held at 1.
		if (Time.time - lastScare > JUMPSCARE_TIME) {
			bloom.OverallThreshold = Mathf.SmoothDamp(bloom.OverallThreshold, bloomThreshold.x, ref bloomThreshold.y, 0.25f);
			bloom.OverallIntensity = Mathf.SmoothDamp(bloom.OverallIntensity, bloomIntensity.x, ref bloomIntensity.y, 0.25f);
			colorGradingSettings.basics.value = Mathf.SmoothDamp(colorGradingSettings.basics.value, colorValue.x, ref colorValue.y, 0.25f);
			colorGradingSettings.basics.gain = Mathf.SmoothDamp(colorGradingSettings.basics.gain, colorGain.x, ref colorGain.y, 0.25f);
			colorGradingSettings.basics.contrast = Mathf.SmoothDamp(colorGradingSettings.basics.contrast, colorContrast.x, ref colorContrast.y, 0.25f);
			colorGradingSettings.basics.gamma = Mathf.SmoothDamp(colorGradingSettings.basics.gamma, colorGamma.x, ref colorGamma.y, 0.25f);

			if (monsterFlashTimeleft > 0) {
				monsterFlashLerp.y = 0.5f;
				monsterFlashTimeleft = Mathf.Max(0f, monsterFlashTimeleft - Time.deltaTime);
			} else {
				monsterFlashLerp.y = 0f;
			}
			monsterFlashLerp.x = Mathf.SmoothDamp(monsterFlashLerp.x, monsterFlashLerp.y, ref monsterFlashLerp.z, 0.25f);
		} else {
			monsterFlashLerp.x = 1.0f;
		}

		// While caught with lives left, saturation falls from 1 to 0.2 as the rescue time runs
		// out, so half the time left gives 0.6.
		if (caught && survivor.Data.LivesLeft > 0) {
			colorSaturation.x = Mathf.Lerp(0.2f, 1, survivor.Data.CaughtTimeLeft / survivor.Data.CatchRescueTime);
		} else {
			// Otherwise the image is fully saturated only if alive and either caught, holding more
			// than one life or having lost none. With one life left after losing one, it is drawn
			// at 0.2.
			colorSaturation.x = (survivor.Data.IsAlive && (caught || survivor.Data.LivesLeft > 1 || survivor.Data.LivesLost == 0)) ? 1 : 0.2f;
		}

		colorGradingSettings.basics.saturation = Mathf.SmoothDamp(colorGradingSettings.basics.saturation, colorSaturation.x, ref colorSaturation.y, 0.25f);


		// Sums a base of 0.1, up to 4 from fear, 2 from insanity and 20 from the flash. For
		// example, a Fear of 0.5 with nothing else gives 2.1.
		aberration.chromaticAberration.amount = 0.1f + Mathf.Lerp(0, 4, Fear) + Mathf.Lerp(0, 2, Insanity) + monsterFlashLerp.x * 20;

		if (glitch != null) {
			// The glitch runs for any positive Fear, with every strength scaled linearly by it.
			glitch.enabled = Fear > 0;
			if (glitch.enabled) {
				glitch.scanLineJitter = Fear * 0.4f;
				glitch.horizontalShake = Fear * 0.12f;
				glitch.colorDrift = Fear * 0.2f;
			}
		}

		aberration.vignette.color = Color.Lerp(Color.black, FearVignetteColor, Fear);

		colorGradingSettings.basics.temperatureShift = Mathf.Lerp(0, -0.3f, Insanity);

		// Insanity is modulated by slow Perlin noise so that distortion drifts, and the flash adds
		// up to 40 on top.
		aberration.distortion.amount = Mathf.Lerp(10, 30, Insanity * Mathf.PerlinNoise(Time.time * 0.35f, 0)) + monsterFlashLerp.x * 40f;
		aberration.distortion.scale = Mathf.Lerp(1f, 1.15f, monsterFlashLerp.x);
		// The distortion centre wanders between -0.1 and 0.1, weighted by Insanity.
		aberration.distortion.centerX = Mathf.Lerp(0f,  Mathf.Lerp(-0.1f, 0.1f, Mathf.PerlinNoise(Time.time * 0.62f, 0)), Insanity);
		aberration.vignette.intensity = Mathf.Lerp(1f, 1.5f, Insanity);
		aberration.vignette.blur = monsterFlashLerp.x;


		if (caught) {

			// While caught, this forces a full flash whenever round(time × 20) is a multiple of
			// 60, about a 0.05 s pulse every 3 s. It takes effect through the next frame's values.
			monsterFlashLerp.x = Mathf.Max(monsterFlashLerp.x, Mathf.RoundToInt(Time.time * 20) % 60 == 0 ? 1 : 0);

		}

		if (noise != null)
			noise.OuterNoise = Fear;


		if (blood != null) {
			if (survivor.Data.State == SurvivorData.SurvivorStates.Caught) {
				blood.enabled = true;
				// While caught, the blood pulses as a clamped cosine with a period of π s and is
				// zero for half of each cycle.
				blood.Intensity = Mathf.Clamp01(Mathf.Cos(-Time.time * 2));
			} else {
				// Outside the caught state, blood tracks lost health and is never shown for
				// ghosts.
				blood.Intensity = 1f - Health;
				blood.enabled = blood.Intensity > 0 && !survivor.Data.IsGhost;
			}
		}


		if (BaseStageScript.HasInstance) {
			bool ghost = survivor.Data.IsGhost;
			if (!ghost && InsanityParticles != null) {
				var em = InsanityParticles.emission;
				var rate = em.rateOverTime;
				// The rate is zero in photo mode. Otherwise it ramps from Insanity 0.25 to about
				// 0.96, so an Insanity of 0.5 gives 35% of the max rate.
				rate.constant = PhotoMode ? 0f : (insanityParticlesMaxRate * Mathf.Clamp01((Insanity - 0.25f) * 1.4f));
				em.rateOverTime = rate;
				if (!InsanityParticles.isPlaying)
					InsanityParticles.Play();

			}

			if (jumpscareMonster != null) {
				
				bool jumpscareMonsterActive = false;
				// Counts down only while free and above 0.5 Insanity. Because Insanity × 2 exceeds
				// 1 here, the Lerp factor is always 0.7, so each interval is 42 to 84 s.
				if (survivor.Data.IsFree && Insanity > 0.5f) {
					monsterJumpscareRemainingTime -= Time.unscaledDeltaTime;
					if (monsterJumpscareRemainingTime <= 0f) {
						monsterJumpscareRemainingTime = GameMath.Random.NextFloat(60f, 120f) * Mathf.Lerp(1, 0.7f, Insanity * 2);
					}

					// Because the countdown is rerolled at or below 0, the model shows for the
					// final 0.125 s before the reroll, and only when the monster is more than 18
					// units away. The flash ramps from 0 at 0.0625 s left up toward 1.
					if (Vector3.Distance(StageScript.Instance.Monster.transform.position, survivor.transform.position) > 18f &&
						monsterJumpscareRemainingTime < JUMPSCAREMONSTER_TIME) {
						bloomThreshold.x = 0.5f;
						colorValue.x = 8;
						colorGain.x = 3;
						colorContrast.x = 2;
						Fear = 1f;
						monsterFlashLerp.x = Math.Max(0, 1f - (monsterJumpscareRemainingTime / (JUMPSCAREMONSTER_TIME / 2)));
						// Thick fog and disabled depth of field hold only while the model shows.
						// The branch below restores them.
						RenderSettings.fogDensity = 1f;
						globalFog.startDistance = 0.1f;
						dof.enabled = false;

						// True only on the first frame of an appearance, so the event fires and
						// the animation restarts once per appearance.
						var toogled = !jumpscareMonster.activeInHierarchy;
						jumpscareMonster.SetActive(true);
						jumpscareMonsterActive = true;

						if (toogled) {
							OnJumpscare?.Invoke();

							jumpscareMonsterAnimator.SetGrab();
							// A zero-delta update exposes the pending state. That state is then
							// played from time 0 and evaluated at once, so the first visible frame
							// starts the grab.
							var jumpscareMAnim = jumpscareMonsterAnimator.GetComponent<Animator>();
							jumpscareMAnim.Update(0);
							var hash = jumpscareMAnim.GetNextAnimatorStateInfo(0).fullPathHash;
							jumpscareMAnim.Play(hash, 0, 0);
							jumpscareMAnim.Update(0);
						}
					}
				} 
				
				// Runs on every frame the model is not shown, restoring the fog density for
				// survivor or ghost and depth of field from settings.
				if (!jumpscareMonsterActive) {
					jumpscareMonster.SetActive(false);
					globalFog.startDistance = globalFogStartDistance;
					RenderSettings.fogDensity = ghost ? 0.09f : 0.13f;
					dof.enabled = settings.DepthOfField != global::Config.DepthOfFieldLevel.Disabled;
				}
				
			}

			foreach (SurvivorController s in StageScript.Instance.Survivors) {

				if (s == survivor)
					continue;

				if (s == null)
					continue;

				// Caught or crazy survivors are highlighted as in danger for everyone. A ghost
				// also sees other survivors between 7.5 and 100 units away, split into dead and
				// alive variants.
				switch (s.Data.State) {
					case SurvivorData.SurvivorStates.Caught:
					case SurvivorData.SurvivorStates.Crazy:
						EnableHighlight(s.gameObject, HighlightTypes.SurvivorDanger);
						break;
					default:
						if (ghost) {
							if (GameMath.Between(7.5f, 100, Vector3.Distance(s.transform.position, survivor.transform.position))) {
								if (s.Data.IsGhost)
									EnableHighlight(s.gameObject, HighlightTypes.GhostSurvivorDead);
								else
									EnableHighlight(s.gameObject, HighlightTypes.GhostSurvivorAlive);
							}
						}
						break;
				}

			}

			if (ghost) {
				foreach (Totem t in StageScript.Instance.Totems) {
					// Ghosts see totems from 5 units out to 40 times their detection multiplier.
					if (GameMath.Between(5, 40f * survivor.Data.GhostTotemDetectionDistance, Vector3.Distance(t.transform.position, survivor.transform.position))) {
						EnableHighlight(t.gameObject, HighlightTypes.GhostTotem);
					}
				}
			}

			if (StageScript.Instance.IsFinale && StageScript.Instance.State == StageScript.StageState.Playing) {
				var gateControl = StageScript.Instance.FinalePortal;
				// The finale portal is highlighted only when the player is 15 or more units from
				// it.
				if (gateControl != null && Vector3.Distance(survivor.transform.position, gateControl.transform.position) >= 15) {
					EnableHighlight(gateControl, HighlightTypes.Interactable);
				}
			}
			
			// Illuminate nearby items
			if (survivor.Data.DetectNearbyItems) {
				// Unpicked batteries and consumables within the detection distance get the item
				// highlight through CheckItem.
				var d = survivor.Data.DetectNearbyItemsDistance;
				var pos = survivor.transform.position;

				foreach (var batt in StageScript.Instance.Batteries) {
					if (batt.IsPicked)
						continue;
					CheckItem(batt.transform, pos, d);
				}

				foreach (var cons in StageScript.Instance.Consumibles) {
					if (cons.IsPicked)
						continue;
					CheckItem(cons.transform, pos, d);
				}
			}

		}
		


		// Assigns the color grading only when it differs, including changes made by this frame's
		// spike or easing.
		if (ChangedSettings()) {
			tonemapping.colorGrading = colorGradingSettings;
		}
	}

	private void CheckItem(Transform t, Vector3 playerPos, float distance) {
		Vector3 dist = t.position - playerPos;
		// Uses a strict less-than, so an item exactly at the distance is not highlighted.
		if (Vector3.Magnitude(dist) < distance) {
			EnableHighlight(t.gameObject, HighlightTypes.MonsterGoal);
		}
	}

	/// <summary>
	/// Returns true if the contrast, gain, temperature shift, value or saturation differs from what
	/// the component holds.
	/// </summary>
	private bool ChangedSettings() {
		return
			tonemapping.colorGrading.basics.contrast != colorGradingSettings.basics.contrast ||
			tonemapping.colorGrading.basics.gain != colorGradingSettings.basics.gain ||
			tonemapping.colorGrading.basics.temperatureShift != colorGradingSettings.basics.temperatureShift ||
			tonemapping.colorGrading.basics.value != colorGradingSettings.basics.value ||
			tonemapping.colorGrading.basics.saturation != colorGradingSettings.basics.saturation;
	}

	#endregion



	#region Editor

	/// <summary>
	/// Lets the scare spike be triggered from the inspector's context menu.
	/// </summary>
	[ContextMenu("Scare!")]
	public virtual void Scare() {
		Data_OnScare(false);
	}

	#endregion

	#region Destroy

	/// <summary>
	/// Detaches the chat handlers from the stage before the base cleanup runs.
	/// </summary>
	protected override void OnDestroy() {
		if (BaseStageScript.HasInstance) {
			StageScript.Instance.OnQuickChatReceived -= Instance_OnQuickChatReceived;
			StageScript.Instance.OnContextualChatReceived -= Instance_OnContextualChatReceived;
		}

		base.OnDestroy();
	}

	#endregion
}
