/*
 * Drives a survivor's Animator from that survivor's state and events, layered on
 * CharacterAnimation. Start finds the owning SurvivorController, decides whether it is the local
 * first-person character, attaches a caught-effect prefab to the head bone, and subscribes
 * handlers before calling base.Start. The handlers record panic and lightstick-drop times, spawn
 * effects at item or teleport positions, and run coroutines for repeating caught particles and a
 * one-second scream face. Each Update turns the current state into animator integer parameters,
 * using separate tables for third-person and first-person views. It then overlays short torso
 * reactions from the recorded times, blends the hand layer weight and calls base.Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Animator))]
public class SurvivorAnimation : CharacterAnimation
{
	private SurvivorController survivor = null;

	private float handLayerWeight = 0.0f;
	private float targetHandLayerWeight = 0.0f;
	private ParticleGroup caughtParticles = null;

	/// <summary>
	/// Starting ten seconds in the past means the 2 s panic and 1 s throw windows have already
	/// passed when play starts.
	/// </summary>
	private float panicTime = -10.0f;
	private Coroutine caughtCoroutine = null;
	private float dropLightstickTime = -10.0f;

	/// <summary>
	/// Face shown by the states that use the idle face; SetScreamFace changes it for one second.
	/// </summary>
	private CharacterAnimation.FaceStates idleFace;

	/// <summary>
	/// Kept as the enumerator so a new scare can stop the running one and restart the one-second
	/// scream.
	/// </summary>
	private IEnumerator screamCoroutine = null;

	protected override void Start()
	{
		// Without a stage, survivor stays null, no events are hooked, and Update only runs the
		// base logic.
		if (BaseStageScript.HasInstance)
		{
			survivor = GetComponentInParent<SurvivorController>();
			isFirstPerson = StageScript.Instance.LocalCharacter == survivor;

			GameObject headObject = null;
			BoneNameDefinition bnd = Resources.Load<BoneNameDefinition>("BoneNames");
			if (bnd != null)
			{
				headObject = bnd.FindBone(anim.gameObject, "Head");
			}
			if (headObject != null)
			{
				GameObject caughtPrefab = Resources.Load<GameObject>("FX/SurvivorCaught");
				GameObject survivorCaughtObject = Instantiate<GameObject>(caughtPrefab);
				survivorCaughtObject.name = caughtPrefab.name;
				// Parented to the head and reset so the caught particles follow the head.
				survivorCaughtObject.transform.parent = headObject.transform;
				Lorrevia.Utils.SceneUtils.Reset(survivorCaughtObject.transform);
				caughtParticles = survivorCaughtObject.GetComponentInChildren<ParticleGroup>();
			}
		}

		if (survivor != null)
		{
			survivor.Data.OnScare += OnScare;
			survivor.OnDropLightstick += OnDropLightstick;
			survivor.Data.OnCaught += OnCaught;
			survivor.Data.OnReleased += OnReleased;
			survivor.Data.OnDie += OnDie;
			survivor.Data.OnRespawnAsGhost += OnRespawnAsGhost;
			survivor.OnTeleport += Survivor_OnTeleport;
			// Three different events all feed the same panic timestamp; their float argument is
			// not used.
			survivor.Data.OnFlashlightBreak += OnSurvivorPanic;
			survivor.Data.OnMovementDisabled += OnSurvivorPanic;
			survivor.Data.OnRunningDisabled += OnSurvivorPanic;
			survivor.Data.OnBatteryCharged += Data_OnBatteryCharged;
			survivor.Data.OnConsumiblePicked += Data_OnConsumiblePicked;
		}

		base.Start();
	}

	private void Data_OnConsumiblePicked(SurvivorData arg1, PickableConsumible arg2, ConsumibleItems? arg3)
	{
		if (arg2.IsSabotaged)
		{
			GameObject sabotageParticlesPrefab = Resources.Load<GameObject>("FX/BatterySabotaged");
			GameObject sabotageParticlesObject = GameObject.Instantiate<GameObject>(sabotageParticlesPrefab, arg2.transform.position, Quaternion.identity);
		}
	}
	private void Data_OnBatteryCharged(SurvivorData survivor, PickableBattery battery)
	{
		// Effects spawn only for sabotaged batteries, at the battery's position.
		if (battery != null && battery.IsSabotaged)
		{
			GameObject sabotageParticlesPrefab = Resources.Load<GameObject>("FX/BatterySabotaged");
			GameObject sabotageParticlesObject = GameObject.Instantiate<GameObject>(sabotageParticlesPrefab, battery.transform.position, Quaternion.identity);
		}
	}

	private void OnSurvivorPanic(float obj)
	{
		panicTime = Time.time;
	}
	private void Survivor_OnTeleport(SurvivorController sc, SurvivorData.TeleportReason reason, Vector3 fromPos, Vector3 toPos)
	{
		// The same effect marks both the departure point and the arrival point of a teleport.
		GameObject sabotageParticlesPrefab = Resources.Load<GameObject>("FX/ScareCrowDestroyed");
		Instantiate(sabotageParticlesPrefab, fromPos, Quaternion.identity);
		Instantiate(sabotageParticlesPrefab, toPos, Quaternion.identity);
	}

	private void OnRespawnAsGhost()
	{
		// The ghost effect's particle shapes emit from the body's skinned mesh; if there is no
		// "body" child or skinned renderer, nothing is spawned.
		GameObject bodyObject = Lorrevia.Utils.SceneUtils.GetChild(this.gameObject, "body");
		SkinnedMeshRenderer smr = null;
		if (bodyObject != null)
		{
			smr = bodyObject.GetComponent<SkinnedMeshRenderer>();
		}
		if (smr == null)
		{
			return;
		}

		GameObject ghostApppearEffectPrefab = Resources.Load<GameObject>("FX/GhostAppear");
		GameObject ghostApppearEffectObject = GameObject.Instantiate<GameObject>(ghostApppearEffectPrefab);
		ghostApppearEffectObject.transform.parent = this.transform;
		Lorrevia.Utils.SceneUtils.Reset(ghostApppearEffectObject.transform);
		ParticleSystem []pss = ghostApppearEffectObject.GetComponentsInChildren<ParticleSystem>();
		foreach (var ps in pss)
		{
			var shape = ps.shape;
			shape.skinnedMeshRenderer = smr;
		}
	}

	private void OnDie()
	{
		// Death stops the caught particles just as a release does.
		OnReleased();
	}

	private IEnumerator doCaught()
	{
		for (;;)
		{
			// The int overload gives 2 to 5 seconds between bursts, and the loop repeats until
			// OnReleased or OnDie stops it.
			yield return new WaitForSeconds(Random.Range(2, 6));
			if (caughtParticles != null)
			{
				caughtParticles.Play();
			}
		}
	}

	private void OnReleased()
	{
		if (caughtCoroutine != null)
		{
			StopCoroutine(caughtCoroutine);
		}
		caughtCoroutine = null;
	}

	private void OnCaught()
	{
		caughtCoroutine = StartCoroutine(doCaught());
	}

	private void OnDropLightstick()
	{
		dropLightstickTime = Time.time;
	}

	private void OnScare(bool shout)
	{
		// Only survivors below half sanity progress show the scream face when scared.
		if (survivor.Data.Sanity.Progress < 0.5f)
		{
			if (screamCoroutine != null)
			{
				StopCoroutine(screamCoroutine);
			}
			screamCoroutine = SetScreamFace();
			StartCoroutine(screamCoroutine);
		}
	}

	IEnumerator SetScreamFace()
	{
		idleFace = CharacterAnimation.FaceStates.Scream;
		yield return new WaitForSeconds(1.0f);
		idleFace = CharacterAnimation.FaceStates.Idle;
	}

	public void SetCorpse(SurvivorAnimation animation)
	{
		// Copies another animator's layer-0 state at the same normalized time, and Update(0)
		// applies that pose at once. Disabling the animator, this component and both IK solvers
		// then freezes the pose as a corpse.
		AnimatorStateInfo asi = animation.anim.GetCurrentAnimatorStateInfo(0);
		anim.Play(asi.fullPathHash, 0, asi.normalizedTime);
		anim.Update(0.0f);
		anim.enabled = false;
		this.enabled = false;

		bodyIK = GetComponent<RootMotion.FinalIK.FullBodyBipedIK>();
		grounderIK = GetComponent<RootMotion.FinalIK.GrounderFBBIK>();
		bodyIK.enabled = false;
		grounderIK.enabled = false;
	}

	override protected void Update()
	{
		if (survivor != null)
		{
			// Targets are reset every frame, so each state sets only the weights it needs.
			targetHandLayerWeight = 0.0f;
			targetUpperBodyLayerWeight = 0.0f;
			setDefaultAnimation = false;

			if (!isFirstPerson)
			{
				switch (survivor.Data.State)
				{
					case SurvivorData.SurvivorStates.Released:
						anim.SetInteger(ParamFaceState, (int)idleFace);
						anim.SetInteger(ParamBodyState, (int)CharacterAnimation.BodyStates.ReadyIdle);
						break;

					case SurvivorData.SurvivorStates.Standard:
						targetHandLayerWeight = 1.0f;
						anim.SetInteger(ParamFaceState, (int)idleFace);
						anim.SetInteger(ParamBodyState, (int)CharacterAnimation.BodyStates.Idle);
						break;

					case SurvivorData.SurvivorStates.Ghost_Standard:
						anim.SetInteger(ParamFaceState, (int)idleFace);
						anim.SetInteger(ParamBodyState, (int)CharacterAnimation.BodyStates.Idle);
						break;

					case SurvivorData.SurvivorStates.Ghost_Respawn:
						anim.SetInteger(ParamFaceState, (int)idleFace);
						anim.SetInteger(ParamBodyState, (int)CharacterAnimation.BodyStates.ReviveRecover);
						break;

					case SurvivorData.SurvivorStates.Dead:
						anim.SetInteger(ParamFaceState, (int)idleFace);
						anim.SetInteger(ParamBodyState, (int)CharacterAnimation.BodyStates.ReadyDeath);
						break;

					case SurvivorData.SurvivorStates.Crazy:
						anim.SetInteger(ParamFaceState, (int)CharacterAnimation.FaceStates.Scream);
						anim.SetInteger(ParamBodyState, (int)CharacterAnimation.BodyStates.Insane);
						break;

					case SurvivorData.SurvivorStates.Caught:
						anim.SetInteger(ParamFaceState, (int)CharacterAnimation.FaceStates.Scream);
						anim.SetInteger(ParamBodyState, (int)CharacterAnimation.BodyStates.FreezedCaptured);
						break;

					case SurvivorData.SurvivorStates.Ghost_DisablingTotem:
					case SurvivorData.SurvivorStates.Ghost_OpeningFinaleKey:
					case SurvivorData.SurvivorStates.OpeningFinaleKey:
					case SurvivorData.SurvivorStates.PerformingRitual:
						anim.SetInteger(ParamFaceState, (int)CharacterAnimation.FaceStates.Idle);
						anim.SetInteger(ParamBodyState, (int)CharacterAnimation.BodyStates.ReadyAction);
						break;

					case SurvivorData.SurvivorStates.Intro:
						anim.SetInteger(ParamFaceState, (int)CharacterAnimation.FaceStates.Idle);
						anim.SetInteger(ParamBodyState, (int)CharacterAnimation.BodyStates.Scanning);
						targetHandLayerWeight = 1.0f;
						break;

					case SurvivorData.SurvivorStates.ChargingBattery:
					case SurvivorData.SurvivorStates.PickingConsumible:
					case SurvivorData.SurvivorStates.ReadingBook:
						anim.SetInteger(ParamFaceState, (int)CharacterAnimation.FaceStates.Idle);
						anim.SetInteger(ParamBodyState, (int)CharacterAnimation.BodyStates.Action);
						break;

					case SurvivorData.SurvivorStates.UsingConsumibleItem:
						anim.SetInteger(ParamFaceState, (int)CharacterAnimation.FaceStates.Idle);
						// Consumables not listed here leave the body state as it was the frame
						// before.
						switch (survivor.Data.CurrentConsumibleItem)
						{
							case ConsumibleItems.Bait:
							case ConsumibleItems.Flashbang:
								anim.SetInteger(ParamBodyState, (int)CharacterAnimation.BodyStates.Action);
								break;

							case ConsumibleItems.Medkit:
							case ConsumibleItems.Transmitter:
							case ConsumibleItems.Incense:
								anim.SetInteger(ParamBodyState, (int)CharacterAnimation.BodyStates.Heal);
								break;

							case ConsumibleItems.Painkillers:
							case ConsumibleItems.EnergyBar:
								anim.SetInteger(ParamBodyState, (int)CharacterAnimation.BodyStates.Stimpack);
								break;
						}
						break;
				}
			}
			else
			{
				// First person drives the torso layer rather than the full body, and any state not
				// listed shows the idle hands.
				switch (survivor.Data.State)
				{
					case SurvivorData.SurvivorStates.Intro:
						targetHandLayerWeight = 1.0f;
						anim.SetInteger(ParamBodyState, (int)CharacterAnimation.BodyStates.Scanning);
						break;

					case SurvivorData.SurvivorStates.Dead:
						anim.SetInteger(ParamFaceState, (int)idleFace);
						anim.SetInteger(ParamBodyState, (int)CharacterAnimation.BodyStates.ReadyDeath);
						break;

					case SurvivorData.SurvivorStates.PickingConsumible:
					case SurvivorData.SurvivorStates.ChargingBattery:
						targetUpperBodyLayerWeight = 1.0f;
						anim.SetInteger(ParamTorsoState, (int)TorsoStates.Action);
						break;

					case SurvivorData.SurvivorStates.Ghost_OpeningFinaleKey:
					case SurvivorData.SurvivorStates.OpeningFinaleKey:
					case SurvivorData.SurvivorStates.UsingConsumibleItem:
					case SurvivorData.SurvivorStates.ReadingBook:
					case SurvivorData.SurvivorStates.PerformingRitual:
						targetUpperBodyLayerWeight = 1.0f;
						anim.SetInteger(ParamTorsoState, (int)TorsoStates.ReadyAction);
						break;

					case SurvivorData.SurvivorStates.Crazy:
						targetUpperBodyLayerWeight = 1.0f;
						anim.SetInteger(ParamTorsoState, (int)TorsoStates.Insane);
						break;

					default:
						targetHandLayerWeight = 1.0f;
						anim.SetInteger(ParamBodyState, (int)BodyStates.Idle);
						break;
				}
			}

			if (survivor.Data.State == SurvivorData.SurvivorStates.Standard)
			{
				float t = Time.time - panicTime;
				if (!isFirstPerson && t < 2.0f)
				{
					// The square root makes the weight fall fast and then slowly: t = 0.5 s gives
					// √0.25 = 0.5, so the weight is 0.5.
					t = Mathf.Sqrt(Mathf.Clamp01(t / 2.0f));
					targetUpperBodyLayerWeight = 1.0f - Mathf.Clamp01(t);
					// The panic torso state takes over only while its weight is at least the
					// current upper-body weight.
					if (targetUpperBodyLayerWeight >= upperBodyLayerWeight)
					{
						anim.SetInteger(ParamTorsoState, (int)TorsoStates.Panic);
						upperBodyLayerWeight = targetUpperBodyLayerWeight;
					}
				}
				else
				{
					// Reached in first person, or when the panic is over 2 s old; a lightstick
					// throw then fades linearly over one second.
					t = Time.time - dropLightstickTime;
					if (t < 1.0f)
					{
						targetUpperBodyLayerWeight = 1.0f - Mathf.Clamp01(t / 1.0f);
						if (targetUpperBodyLayerWeight >= upperBodyLayerWeight)
						{
							anim.SetInteger(ParamTorsoState, (int)TorsoStates.ThrowObject);
							upperBodyLayerWeight = targetUpperBodyLayerWeight;
						}
					}
				}
			}

			// Eases toward the target at 4 per second; at 60 fps that is about 6.7% of the gap
			// each frame, written to animator layer 3.
			handLayerWeight = Mathf.Lerp(handLayerWeight, targetHandLayerWeight, Time.deltaTime * 4.0f);
			anim.SetLayerWeight(3, handLayerWeight);
		}

		base.Update();
	}
}
