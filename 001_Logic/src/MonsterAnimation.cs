/*
 * Drives a monster's animator parameters and particle effects from its data each frame. Start
 * finds the owning MonsterController, decides whether the local player is this monster, creates
 * effect objects from Resources according to the monster's powers and available bones or meshes,
 * and subscribes to data and controller events that spawn one-shot effects. Update reads the
 * monster's current state: the third-person branch sets face and body states, while the
 * first-person branch sets body or torso states and raises the upper-body layer weight. lastState
 * lets Update detect the first frame of a new state, so teleport effects fire once and stun
 * particles stop when Flashed ends.
 */
using UnityEngine;
using Lorrevia.Utils;

// monster-specific character animator
public class MonsterAnimation : CharacterAnimation
{
	// references
	private MonsterController monster;

	// particles
	private ParticleSystem stunParticles;
	/// <summary>
	/// These stay null unless Start creates them: invisible and sprint only in first person, the
	/// power-based ones only with the matching power, and stun only when a "full" skinned mesh
	/// exists. Every use checks for null.
	/// </summary>
	private ParticleSystem invisibleParticles;
	private ParticleSystem invulnerableParticles;
	private ParticleSystem terrorParticles;
	private ParticleSystem sprintParticles;
	private ParticleSystem lightBoostParticles;
	/// <summary>
	/// Attached to the LeftHand bone; null when the bone definition asset or that bone is not
	/// found.
	/// </summary>
	private ParticleGroup caughtParticles;

	// animator state values
	private const int IDLE = 0, GRAB = 1, DIZZY = 2, EXPLOIT = 3, INTRO = 4, OUTRO = 5, POWER = 6, TELEPORTED = 7, TELEPORTING = 8, USEPOWER = 9;

	// misc
	private MonsterData.MonsterStates lastState = MonsterData.MonsterStates.Flashed;
	/// <summary>
	/// Read only in Start, so it must be set before Start runs. When true, no particles are created
	/// and no events are subscribed, but monster is still looked up and Update still animates.
	/// </summary>
	private bool ignoreStage;
	/// <summary>
	/// Cached once in Start and left false when setup is skipped, so the explode face/body pose and
	/// the charge effect then never appear.
	/// </summary>
	private bool canExplode;

	public bool IgnoreStage { get { return ignoreStage; } set { ignoreStage = value; } }

	// opts out of animating face and head (to go back to face state idle)
	public void SetIdle()
	{
		// Update rewrites these parameters on every frame for the states it handles, so this call
		// holds only while no monster was found or the state is one Update leaves alone.
		anim.SetInteger(ParamFaceState, IDLE);
		anim.SetInteger(ParamBodyState, IDLE);		
	}

	// force transition into this state (for cinematic)
	public void SetGrab()
	{
		anim.SetInteger(ParamFaceState, IDLE);
		anim.SetInteger(ParamBodyState, GRAB);	
	}

	// event
	protected override void Start()
	{
		base.Start();

		// Looked up before the ignoreStage check so Update can animate even when the rest of setup
		// is skipped.
		monster = NGUITools.FindInParents<MonsterController>(gameObject);

		if(!ignoreStage && BaseStageScript.HasInstance) {
			// This choice fixes both which particles are created below and which animator branch
			// Update takes for the rest of the object's life.
			isFirstPerson = StageScript.Instance.HasLocalCharacter &&
				StageScript.Instance.LocalCharacter == monster;

			MonsterPowerIndices index;
			// Only the bool result is used; the out index is ignored and the same variable is
			// reused for every power lookup below.
			canExplode = monster.Data.CharacterDefinition.GetPower(MonsterPowers.Explode, out index);

			// first person only
			if(isFirstPerson) {
				// invisible particles
				if(monster.Data.CharacterDefinition.GetPower(MonsterPowers.Invisible, out index)) {
					GameObject prefabInvisible = Resources.Load<GameObject>("FX/MonsterInvisible");
					var goInvisible = (GameObject)Instantiate(prefabInvisible);
					goInvisible.name = prefabInvisible.name;
					goInvisible.transform.parent = transform;
					goInvisible.transform.Reset();
					invisibleParticles = (ParticleSystem)goInvisible.GetComponentInChildren<ParticleSystem>();
				}

				// sprint particles
				GameObject prefabSprint = Resources.Load<GameObject>("FX/MonsterSprint");
				// Sprint particles are created for every first-person monster, whatever its
				// powers.
				var goSprint = (GameObject)Instantiate(prefabSprint);
				goSprint.name = prefabSprint.name;
				goSprint.transform.parent = transform;
				goSprint.transform.Reset();
				sprintParticles = goSprint.GetComponentInChildren<ParticleSystem>();
			}

			// caught particles
			GameObject boneObject = null;
			// If the asset or the LeftHand bone is missing, caughtParticles stays null and the
			// catch, release and kill handlers do nothing.
			BoneNameDefinition boneDefinition = Resources.Load<BoneNameDefinition>("BoneNames");
			if(boneDefinition != null) {
				boneObject = boneDefinition.FindBone(anim.gameObject, "LeftHand");				
			}
			if(boneObject != null) {
				GameObject prefabCaught = Resources.Load<GameObject>("FX/MonsterCaught");
				var goCaught = (GameObject)Instantiate(prefabCaught);
				goCaught.name = prefabCaught.name;
				// Parented to the hand bone so the effect follows the hand during the grab
				// animation.
				goCaught.transform.parent = boneObject.transform;
				goCaught.transform.Reset();
				caughtParticles = goCaught.GetComponentInChildren<ParticleGroup>();
			}
				
			// stun particles
			GameObject fullObject = SceneUtils.GetChild(gameObject, "full", true, false);
			SkinnedMeshRenderer fullRenderer = null;
			if(fullObject != null) {
				fullRenderer = fullObject.GetComponent<SkinnedMeshRenderer>();
			}
			if(fullRenderer != null) {
				GameObject prefabStun = Resources.Load<GameObject>("FX/MonsterStun");
				var goStun = (GameObject)Instantiate(prefabStun);
				goStun.name = prefabStun.name;
				goStun.transform.parent = transform;
				goStun.transform.Reset();
				// Taken from the prefab root rather than its children; if the root has no
				// ParticleSystem, Flashed shows no stun particles.
				stunParticles = goStun.GetComponent<ParticleSystem>();
				if(stunParticles != null) {
					var shapeModule = stunParticles.shape;
					// The shape module emits from the monster's skinned mesh, so the stun
					// particles spread over its body.
					shapeModule.skinnedMeshRenderer = fullRenderer;
				}
			}

			// terror particles
			if(monster.Data.CharacterDefinition.GetPower(MonsterPowers.Terror, out index)) {
				GameObject prefabTerror = Resources.Load<GameObject>("FX/MonsterTerror");
				var goTerror = (GameObject)Instantiate(prefabTerror);
				goTerror.name = prefabTerror.name;
				goTerror.transform.parent = transform;
				goTerror.transform.Reset();
				terrorParticles = goTerror.GetComponentInChildren<ParticleSystem>();
			}

			// invulnerable particles
			if(monster.Data.CharacterDefinition.GetPower(MonsterPowers.Invulnerable, out index)) {
				GameObject prefabInvulnerable = Resources.Load<GameObject>("FX/MonsterInvulnerable");
				GameObject goInvulnerable = (GameObject)Instantiate(prefabInvulnerable);
				goInvulnerable.name = prefabInvulnerable.name;
				goInvulnerable.transform.parent = transform;
				goInvulnerable.transform.Reset();
				invulnerableParticles = goInvulnerable.GetComponentInChildren<ParticleSystem>();
			}

			// light boost particles
			if(monster.Data.CharacterDefinition.GetPower(MonsterPowers.Innocence, out index)) {
				GameObject prefabLightBoost = Resources.Load<GameObject>("FX/MonsterLightBoost");
				GameObject goLightBoost = (GameObject)Instantiate(prefabLightBoost);
				goLightBoost.name = prefabLightBoost.name;
				goLightBoost.transform.parent = transform;
				goLightBoost.transform.Reset();
				lightBoostParticles = goLightBoost.GetComponentInChildren<ParticleSystem>();
			}

			// events
			monster.Data.OnStartPlaceTotem += OnStartPlaceTotem;
			monster.Data.OnCatchSurvivor += OnCatchSurvivor;
			monster.Data.OnReleaseSurvivor += OnReleaseSurvivor;
			monster.Data.OnKillSurvivor += OnKillSurvivor;
			monster.Data.OnUsePower += OnUsePower;
			monster.Data.Power_OnExplode += OnExplode;
			monster.Data.OnStartUsePower += OnStartUsePower;

			// Totem explosions come from the controller, not from the monster's data.
			monster.OnTotemExplode += Monster_OnTotemExplode;
		}
	}

	private void Monster_OnTotemExplode(Totem totem)
	{
		// totem particles
		GameObject prefabTotemParticle = Resources.Load<GameObject>("FX/MonsterTotemExplode");
		// Spawned unparented at the totem's position, so it stays in place if the monster moves;
		// nothing here destroys it.
		GameObject goTotemParticle = (GameObject)Instantiate(prefabTotemParticle);
		goTotemParticle.transform.position = totem.transform.position;

	}

	private void OnStartUsePower(MonsterPowerIndices index, MonsterPowers power)
	{
		// blast start particles
		if(canExplode && power == MonsterPowers.Explode) {
			// Only for a monster that has Explode, and only when Explode is the power starting.
			GameObject prefabBlast = Resources.Load<GameObject>("FX/MonsterDollBlastCharge");
			GameObject goBlast = (GameObject)Instantiate(prefabBlast);
			// The object has no parent, so setting localPosition places it at the monster's world
			// position.
			goBlast.transform.localPosition = transform.position;
		}
	}

	private void OnExplode()
	{
		// blast particles
		GameObject prefabBlast = Resources.Load<GameObject>("FX/MonsterDollBlast");
		// No canExplode check here, since this handler is reached only through the explode event.
		GameObject goBlast = (GameObject)Instantiate(prefabBlast);
		goBlast.transform.localPosition = transform.position;
	}

	private void OnUsePower(MonsterPowerIndices index, MonsterPowers power)
	{
		// Only Mourn, Surge and Beacon spawn anything; every other power falls through with no
		// effect.
		switch(power) {
		case MonsterPowers.Mourn:
			// mourn
			GameObject prefabStunCancelParticles = Resources.Load<GameObject>("FX/MonsterStunCancel");
			GameObject goStunCancel = (GameObject)Instantiate(prefabStunCancelParticles);
			// Parented at the monster's origin so the effect moves with it.
			goStunCancel.transform.parent = transform;
			goStunCancel.transform.localPosition = Vector3.zero;
			break;
		case MonsterPowers.Surge:
			GameObject prefabSurgeParticles = Resources.Load<GameObject>("FX/MonsterSurge");
			GameObject goSurge = (GameObject)Instantiate(prefabSurgeParticles);
			goSurge.transform.parent = transform;
			goSurge.transform.localPosition = Vector3.zero;
			break;
		case MonsterPowers.Beacon:
			// The break effect plays only when the beacon's remaining time is exactly zero.
			if(monster.Data.BeaconTimeleft == 0) {
				GameObject prefabBreak = Resources.Load<GameObject>("FX/ScareCrowDestroyed");
				GameObject goBreak = (GameObject)Instantiate(prefabBreak);
				goBreak.transform.position = transform.position;
			}
			break;
		}
	}

	private void OnKillSurvivor(SurvivorData survivor)
	{
		// A kill ends the hold the same way a release does, so it also stops the caught particles.
		OnReleaseSurvivor(survivor);
	}

	private void OnReleaseSurvivor(SurvivorData survivor)
	{
		// caught particles
		if(caughtParticles != null) {
			caughtParticles.Stop();
		}
	}

	private void OnCatchSurvivor(SurvivorData survivor, bool wasLosingEndurance, SurvivorData.SurvivorStates previousState)
	{
		// caught particles
		if(!survivor.Controller.IsLocal && caughtParticles != null) {
			caughtParticles.Play();
		}
	}

	private void OnStartPlaceTotem(TotemSpawn spawn)
	{
		// totem particles
		GameObject prefabTotemParticle = Resources.Load<GameObject>("FX/TotemSummon");
		GameObject goTotemParticle = (GameObject)Instantiate(prefabTotemParticle);
		// Placed at the spawn point as soon as totem placement starts, before the state changes.
		goTotemParticle.transform.position = spawn.transform.position;
	}

	private void TeleportFx()
	{
		// teleport particles
		bool firstperson = StageScript.Instance.Monster.IsLocal;
		// The view is taken from the stage's monster rather than isFirstPerson. Both callers run
		// it only when stateChanged is true, so it fires once per teleport.
		string prefabName = firstperson ? "FX/MonsterTeleportFirstPerson" : "FX/MonsterTeleport";
		GameObject prefabTeleport = Resources.Load<GameObject>(prefabName);
		GameObject goTeleport = (GameObject)Instantiate(prefabTeleport);
		// Position and rotation are copied once and the effect is not parented, so it stays where
		// the teleport began.
		goTeleport.transform.position = transform.position;
		goTeleport.transform.rotation = transform.rotation;
	}

	private void OnDestroy()
	{
		// monster can be null when no controller was found in the parents.
		if(monster != null && monster.Data != null) {
			monster.Data.OnStartPlaceTotem -= OnStartPlaceTotem;
		}
	}

	// update
	protected override void Update()
	{
		// don't blend regular upper body animations
		targetUpperBodyLayerWeight = 0f;

		// stateChanged compares against the state saved at the end of the previous Update.
		// lastState starts as Flashed, so a monster first seen in Standard counts as a change on
		// its first frame and the stun stop check below runs once.
		bool stateChanged = false;
		if(monster != null) {
			stateChanged = lastState != monster.Data.State;
			setDefaultAnimation = false;

			if(!isFirstPerson) {
				// third person animator
				switch(monster.Data.State) {
				case MonsterData.MonsterStates.Standard:
					anim.SetInteger(ParamFaceState, IDLE);
					anim.SetInteger(ParamBodyState, IDLE);
					break;
				// Both teleported states share one body animation.
				case MonsterData.MonsterStates.Teleported:
				case MonsterData.MonsterStates.TeleportedLong:
					anim.SetInteger(ParamFaceState, IDLE);
					anim.SetInteger(ParamBodyState, TELEPORTED);
					break;
				case MonsterData.MonsterStates.Teleporting:
					anim.SetInteger(ParamFaceState, IDLE);
					anim.SetInteger(ParamBodyState, TELEPORTING);
					if(stateChanged) {
						TeleportFx();
					}
					break;
				case MonsterData.MonsterStates.UsingPower:
					// Explode uses the EXPLOIT face with the POWER body; any other power uses the
					// USEPOWER body.
					if(canExplode && monster.Data.GetPower(monster.Data.PowerBeingUsed) == MonsterPowers.Explode) {
						anim.SetInteger(ParamFaceState, EXPLOIT);
						anim.SetInteger(ParamBodyState, POWER);
					} else {
						anim.SetInteger(ParamFaceState, IDLE);
						anim.SetInteger(ParamBodyState, USEPOWER);
					}
					break;
				case MonsterData.MonsterStates.PlacingTotem:
					anim.SetInteger(ParamFaceState, IDLE);
					anim.SetInteger(ParamBodyState, POWER);
					break;
				case MonsterData.MonsterStates.Catch:
					anim.SetInteger(ParamFaceState, EXPLOIT);
					anim.SetInteger(ParamBodyState, GRAB);
					break;
				case MonsterData.MonsterStates.Flashed:
					anim.SetInteger(ParamFaceState, EXPLOIT);
					anim.SetInteger(ParamBodyState, DIZZY);
					// Started only in third person; it is stopped below on the frame the state
					// leaves Flashed.
					if(stunParticles != null && !stunParticles.isPlaying) {
						stunParticles.Play();
					}
					break;
				case MonsterData.MonsterStates.Intro:
					anim.SetInteger(ParamFaceState, IDLE);
					anim.SetInteger(ParamBodyState, INTRO);
					break;
				case MonsterData.MonsterStates.Ending:
					anim.SetInteger(ParamFaceState, IDLE);
					anim.SetInteger(ParamBodyState, OUTRO);
					break;
				}
			} else {
				// firstperson animator
				if(stateChanged && monster.Data.State == MonsterData.MonsterStates.Teleporting) {
					// Checked before the state switch, so the effect fires on the first
					// Teleporting frame.
					TeleportFx();
				}

				switch(monster.Data.State) {
				case MonsterData.MonsterStates.Intro:
					anim.SetInteger(ParamBodyState, INTRO);
					break;
				case MonsterData.MonsterStates.Catch:
					// First-person actions drive the torso state and need full upper-body weight,
					// since it was reset to 0 at the top of Update.
					anim.SetInteger(ParamTorsoState, GRAB);
					targetUpperBodyLayerWeight = 1;
					break;
				case MonsterData.MonsterStates.Ending:
					anim.SetInteger(ParamFaceState, IDLE);
					anim.SetInteger(ParamBodyState, OUTRO);
					break;
				case MonsterData.MonsterStates.PlacingTotem:
					anim.SetInteger(ParamTorsoState, 5);
					targetUpperBodyLayerWeight = 1;
					break;
				case MonsterData.MonsterStates.UsingPower:
					// Only the listed powers raise the torso layer; any other power leaves the
					// weight at 0.
					switch(monster.Data.GetPower(monster.Data.PowerBeingUsed)) {
					case MonsterPowers.Scarecrow:
					case MonsterPowers.Cairn:
					case MonsterPowers.Spikes:
					case MonsterPowers.SabotageBattery:
					case MonsterPowers.Beacon:
					case MonsterPowers.Mandrake:
					case MonsterPowers.Decoy:
					case MonsterPowers.EMP:
						anim.SetInteger(ParamTorsoState, 6);
						targetUpperBodyLayerWeight = 1;
						break;
					}
					break;
				default:
					// Reached by Standard, both teleported states, Teleporting and Flashed in
					// first person.
					anim.SetInteger(ParamBodyState, IDLE);
					break;
				}

				// invisible particles
				if(invisibleParticles != null) {
					// Play and Stop are called only when the flag and the playing state disagree,
					// so a running system is not restarted every frame.
					if(monster.Data.IsInvisible && !invisibleParticles.isPlaying) {
						invisibleParticles.Play();
					} else if(!monster.Data.IsInvisible && invisibleParticles.isPlaying) {
						invisibleParticles.Stop();
					}
				}

				// sprint particles
				if(sprintParticles != null) {
					if(monster.Data.SpeedBoost && !sprintParticles.isPlaying) {
						sprintParticles.Play();
					} else if(!monster.Data.SpeedBoost && sprintParticles.isPlaying) {
						sprintParticles.Stop();
					}
				}
			}

			// Runs after both view branches and in either view, so dizziness overrides any torso
			// state set above, unless the light speed-up is active.
			if(monster.Data.IsDizzy && !monster.Data.IsLightSpeedUp) {
				targetUpperBodyLayerWeight = 1;
				anim.SetInteger(ParamTorsoState, DIZZY);
			}

			// terror particles
			if(terrorParticles != null) {
				// The terror, invulnerable and light boost toggles run in both views.
				if(monster.Data.IsTerror && !terrorParticles.isPlaying) {
					terrorParticles.Play();
				} else if(!monster.Data.IsTerror && terrorParticles.isPlaying) {
					terrorParticles.Stop();
				}
			}

			// invulnerable particles
			if(invulnerableParticles != null) {
				if(monster.Data.IsInvulnerable && !invulnerableParticles.isPlaying) {
					invulnerableParticles.Play();
				} else if(!monster.Data.IsInvulnerable && invulnerableParticles.isPlaying) {
					invulnerableParticles.Stop();
				}
			}

			// light boost particles
			if(lightBoostParticles != null) {
				if(monster.Data.IsLightSpeedUp && !lightBoostParticles.isPlaying) {
					lightBoostParticles.Play();
				} else if(!monster.Data.IsLightSpeedUp && lightBoostParticles.isPlaying) {
					lightBoostParticles.Stop();
				}
			}

			// stop stuns
			if(stateChanged && lastState == MonsterData.MonsterStates.Flashed) {
				// Stops stun particles on the first frame after Flashed, whichever view started
				// them.
				if(stunParticles != null) {
					stunParticles.Stop();
				}
			}

			// Saved after every check so the next frame compares against this frame's state.
			lastState = monster.Data.State;					
		}

		// The base update runs last, after this frame's parameters and target upper-body weight
		// are set.
		base.Update();
	}
}
