/*
 * Takes over the local player's camera to play the end-of-stage cutscene. Start picks one of two
 * coroutines by end reason. If the survivors won, an optional portal orbit (non-classic modes
 * only) runs first, then an orbit around the dissolving monster, then the survivors posed at the
 * level's EndPose children. Any other reason waits 2.5 real seconds and poses the monster alone at
 * EndPose. Each phase feeds a 0-to-1 value into an UpdateValue method that orbits _camera around
 * an anchor using that phase's Start/End fields, and the last phase repeats value 1 every frame
 * forever.
 */
using System.Collections;
using System.Collections.Generic;
using RootMotion.FinalIK;
using UnityEngine;
using UnityStandardAssets.CinematicEffects;
using Lorrevia;
using Lorrevia.Utils;

internal class GameOverCamera : MonoBehaviour
{
	/// <summary>
	/// Portal phase settings: duration in seconds, height above the anchor, pitch and orbit angle
	/// in degrees, orbit radius, and a sideways shift along the camera's right axis.
	/// </summary>
	public float Duration = 6f;

	public float StartHeight = 0.4f;

	public float EndHeight = 1.5f;

	public float StartPitch = -5f;

	public float EndPitch = 5f;

    public float StartAngle = -30f;

	public float EndAngle;

	public float Distance = 1f;

	public float HorizontalOffset;

	/// <summary>
	/// Monster phase settings, like the portal ones but with a radius that moves from start to end
	/// distance.
	/// </summary>
	public float Monster_Duration = 6f;

	public float Monster_StartHeight = 0.4f;

	public float Monster_EndHeight = 1.5f;

	public float Monster_StartPitch = -5f;

	public float Monster_EndPitch = 5f;

	public float Monster_StartAngle = -30f;

	public float Monster_StartDistance = 3f;

	public float Monster_EndDistance = 1.5f;

	public float Monster_EndAngle;

	public float Monster_HorizontalOffset;

	/// <summary>
	/// Survivor end-pose settings, plus the field of view applied for that phase.
	/// </summary>
	public float EndPose_Duration = 6f;

	public float EndPose_StartHeight = 0.4f;

	public float EndPose_EndHeight = 1.5f;

	public float EndPose_StartPitch = -5f;

	public float EndPose_EndPitch = 5f;

	public float EndPose_StartAngle = -30f;

	public float EndPose_StartDistance = 5f;

	public float EndPose_EndDistance = 3f;

	public float EndPose_EndAngle;

	public float EndPose_HorizontalOffset;

	public float EndPose_FOV = 40f;

	/// <summary>
	/// Monster-only end-pose settings, used when the survivors did not win.
	/// </summary>
	public float EndPoseMonster_Duration = 6f;

	public float EndPoseMonster_StartHeight = 0.4f;

	public float EndPoseMonster_EndHeight = 1.5f;

	public float EndPoseMonster_StartPitch = -5f;

	public float EndPoseMonster_EndPitch = 5f;

	public float EndPoseMonster_StartAngle = -30f;

	public float EndPoseMonster_StartDistance = 5f;

	public float EndPoseMonster_EndDistance = 3f;

	public float EndPoseMonster_EndAngle;

	public float EndPoseMonster_HorizontalOffset;

	public float EndPoseMonster_FOV = 40f;

	/// <summary>
	/// Per-renderer material instances of the monster, filled by GrabMonsterMaterials and faded by
	/// UpdateValueMonster.
	/// </summary>
	private List<Material> materialList;

	private GameObject _camera;

	private MilkFirstPersonCamera _fpsCamera;

	private Light _light;

	/// <summary>
	/// Empty object created in each ending coroutine and moved to the camera position on every
	/// end-pose update.
	/// </summary>
	private GameObject endPoseCameraTarget;

	/// <summary>
	/// The level's "EndPose" child, which anchors the final phase and whose children hold the
	/// survivor slots.
	/// </summary>
	private GameObject endPoseObject;

	private void Awake()
	{
		_light = GetComponentInChildren<Light>();
	}

	public void Start()
	{
		_camera = StageScript.Instance.LocalCharacterMovement.Camera.gameObject;
		_fpsCamera = StageScript.Instance.LocalCharacterMovement.FPSCamera;
		// Every end reason other than SurvivorsWon takes the monster ending.
		if (StageScript.Instance.EndReason == StageScript.EndStageReasons.SurvivorsWon)
		{
			StartCoroutine(UpdateCoroutine());
		}
		else
		{
			StartCoroutine(UpdateMonsterCoroutine());
		}
	}

	private void UpdateValuePortal(float value)
	{
		GameObject finalePortal = StageScript.Instance.FinalePortal;
		if (finalePortal == null)
		{
			return;
		}

		// rotation
		float angle = Mathf.LerpAngle(StartAngle, EndAngle, value);
		float pitch = Mathf.Lerp(StartPitch, EndPitch, value);
		// The anchor rotation comes first, then a yaw of 180 + angle so the camera looks back
		// toward the anchor, then the pitch; at angle 0 the camera sits on the anchor's +Z axis
		// and faces -Z.
		_camera.transform.rotation = finalePortal.transform.rotation * Quaternion.AngleAxis(180f + angle, Vector3.up) * Quaternion.AngleAxis(pitch, Vector3.right);

		// position
		float height = Mathf.Lerp(StartHeight, EndHeight, value);
		// 0.017453292 converts degrees to radians, placing the camera on a circle in the anchor's
		// XZ plane; angle -30 with Distance 1 gives local x = -0.5, z ≈ 0.866.
		_camera.transform.position = finalePortal.transform.TransformPoint(new Vector3(Mathf.Sin(angle * 0.017453292f) * Distance, height, Mathf.Cos(angle * 0.017453292f) * Distance));
		// The offset is added after the rotation is set, so it moves along the camera's own right
		// axis, not the anchor's.
		_camera.transform.position += _camera.transform.right * HorizontalOffset;
	}

	private void UpdateValueEndPose(float value)
	{
		// Does nothing until endPoseObject is found; endPoseCameraTarget must also exist before
		// this runs.
		if (endPoseObject == null)
		{
			return;
		}

		// rotation
		float angle = Mathf.LerpAngle(EndPose_StartAngle, EndPose_EndAngle, value);
		float pitch = Mathf.Lerp(EndPose_StartPitch, EndPose_EndPitch, value);
		_camera.transform.rotation = endPoseObject.transform.rotation * Quaternion.AngleAxis(180f + angle, Vector3.up) * Quaternion.AngleAxis(pitch, Vector3.right);

		// position
		float height = Mathf.Lerp(EndPose_StartHeight, EndPose_EndHeight, value);
		// Unlike the portal phase, the radius is interpolated, so the defaults of 5 to 3 move the
		// camera closer over the phase.
		float distance = Mathf.Lerp(EndPose_StartDistance, EndPose_EndDistance, value);
		_camera.transform.position = endPoseObject.transform.TransformPoint(new Vector3(Mathf.Sin(angle * 0.017453292f) * distance, height, Mathf.Cos(angle * 0.017453292f) * distance));
		_camera.transform.position += _camera.transform.right * EndPose_HorizontalOffset;

		// Keeps the helper target at the camera each frame.
		endPoseCameraTarget.transform.position = _camera.transform.position;
	}

	private void UpdateValueEndPoseMonster(float value)
	{
		// Same orbit as UpdateValueEndPose, driven by the EndPoseMonster_ settings.
		if (endPoseObject == null)
		{
			return;
		}

		// rotation
		float angle = Mathf.LerpAngle(EndPoseMonster_StartAngle, EndPoseMonster_EndAngle, value);
		float pitch = Mathf.Lerp(EndPoseMonster_StartPitch, EndPoseMonster_EndPitch, value);
		_camera.transform.rotation = endPoseObject.transform.rotation * Quaternion.AngleAxis(180f + angle, Vector3.up) * Quaternion.AngleAxis(pitch, Vector3.right);

		// position
		float height = Mathf.Lerp(EndPoseMonster_StartHeight, EndPoseMonster_EndHeight, value);
		float distance = Mathf.Lerp(EndPoseMonster_StartDistance, EndPoseMonster_EndDistance, value);
		_camera.transform.position = endPoseObject.transform.TransformPoint(new Vector3(Mathf.Sin(angle * 0.017453292f) * distance, height, Mathf.Cos(angle * 0.017453292f) * distance));
		_camera.transform.position += _camera.transform.right * EndPoseMonster_HorizontalOffset;

		endPoseCameraTarget.transform.position = _camera.transform.position;
	}

	private void UpdateValueMonster(float value)
	{
		// the monster
		GameObject monster = StageScript.Instance.Monster.gameObject;

		// rotation
		float angle = Mathf.LerpAngle(Monster_StartAngle, Monster_EndAngle, value);
		float pitch = Mathf.Lerp(Monster_StartPitch, Monster_EndPitch, value);
		// Orbits the live monster's transform, so a moving monster carries the camera with it.
		_camera.transform.rotation = monster.transform.rotation * Quaternion.AngleAxis(180f + angle, Vector3.up) * Quaternion.AngleAxis(pitch, Vector3.right);

		// position
		float height = Mathf.Lerp(Monster_StartHeight, Monster_EndHeight, value);
		float distance = Mathf.Lerp(Monster_StartDistance, Monster_EndDistance, value);
		_camera.transform.position = monster.transform.TransformPoint(new Vector3(Mathf.Sin(angle * 0.017453292f) * distance, height, Mathf.Cos(angle * 0.017453292f) * distance));
		_camera.transform.position += _camera.transform.right * Monster_HorizontalOffset;

		// transparent effect
		foreach (var mat in materialList)
		{
			// Alpha goes from 1 to 0 as value rises, fading the monster out; materialList must
			// already be filled.
			mat.color = new Color(1,1,1,1-value);
		}
	}

	private void RemoveMonsterRenderers()
	{
		// Scheduled 4.5 s after the dissolve effect spawns, so the monster vanishes partway
		// through its 6 s default phase.
		Renderer[] renderers = StageScript.Instance.Monster.GetComponentsInChildren<Renderer>();
		foreach (Renderer rend in renderers)
		{
			rend.enabled = false;
		}
	}

	private void GrabMonsterMaterials()
	{
		materialList = new List<Material>();
		Renderer[] renderers = StageScript.Instance.Monster.GetComponentsInChildren<Renderer>();

		// modify the monster materials
		foreach (Renderer rend in renderers)
		{
			// Reading Renderer.material gives this renderer its own material instance, so the
			// colour and fade changes touch only this monster.
			var mat = rend.material;

			mat.SetColor("_DissolveColor", new Color(1.02f,1.7f,4f));

			materialList.Add(mat);
		}

		// activate the monster renderers
		Renderer[] localRenderers = StageScript.Instance.Monster.Body.BodyInstance.GetComponentsInChildren<Renderer>();
		// Enables every renderer found under the monster so the fade is visible.
		foreach (Renderer rend in renderers)
		{
			rend.enabled = true;
		}
	}


	/// <summary>
	/// Survivors-won ending. It runs the portal orbit in non-classic modes, then the monster
	/// dissolve orbit, then the score-ordered survivor end pose. It ends by holding the final
	/// camera pose.
	/// </summary>
	private IEnumerator UpdateCoroutine()
	{
		// reset camera
		_camera.GetComponent<CameraEffects>().ResetEffects();

		// update camera transform
		StageScript.Instance.LocalCharacterMovement.GetComponent<MilkFirstPersonCamera>().Update();

		// show the local character (why?)
		StageScript.Instance.LocalCharacter.Body.CheckStart();
		// Makes the local player's own body fully opaque for the cutscene.
		StageScript.Instance.LocalCharacter.Body.SetLocalRenderersAlpha(1);

		// artifact effects
		if (!GameModesHelper.IsClassic(StageScript.Instance.GameMode))
		{
			// Only non-classic modes get the portal orbit.
			_camera.GetComponent<CameraDepthOfField>().SetEnding(CameraDepthOfField.EndingTypes.Artifact);
			_camera.GetComponent<CameraEffects>().FadeValue = 1f;
			_camera.GetComponent<CameraEffects>().FadeIn();

			// update the camera each frame
			Vector3 cameraPos = StageScript.Instance.LocalCharacterMovement.Camera.transform.position;
			// Snapping to the start pose and refreshing LODs before the lerp lets the first
			// faded-in frame show the right framing.
			UpdateValuePortal(0);
			MilkLOD.ForceUpdateLODs();
			// The next phase starts only after this yielded routine completes.
			yield return Coroutines.LerpValue(0, 1, UpdateValuePortal, Coroutines.LerpType.SmoothStep, Duration);
		}

		// get the monster position
		transform.position = StageScript.Instance.Monster.transform.position;
		transform.rotation = StageScript.Instance.Monster.transform.rotation;
		// Must run before UpdateValueMonster(0), which iterates materialList.
		GrabMonsterMaterials();
		UpdateValueMonster(0);
		MilkLOD.ForceUpdateLODs();
		_camera.GetComponent<CameraDepthOfField>().SetEnding(CameraDepthOfField.EndingTypes.Monster);
		_camera.GetComponent<CameraEffects>().FadeValue = 1f;
		_camera.GetComponent<CameraEffects>().FadeIn();

		// spawn the monster disappearing effect
		GameObject monsterEndingCutscene = Resources.Load<GameObject>("MonsterEndingCutscene");
		Instantiate(monsterEndingCutscene, StageScript.Instance.Monster.transform.position, StageScript.Instance.Monster.transform.rotation);
		StartCoroutine(Coroutines.DelayTask(4.5f, RemoveMonsterRenderers));

		// update the monster each frame
		yield return Coroutines.LerpValue(0, 1, UpdateValueMonster, Coroutines.LerpType.SmoothStep, Monster_Duration);
		// Hides the in-game characters before the posed copies are spawned.
		HideCharacters();

		// get the end pose
		endPoseObject = SceneUtils.GetChild(StageScript.Instance.CurrentLevel.gameObject, "EndPose");

		// spawn the end pose cutscene
		GameObject endPoseCutscene = Resources.Load<GameObject>("EndingPoseCutscene");
		Instantiate(endPoseCutscene, endPoseObject.transform.position, endPoseObject.transform.rotation);
		// Created before UpdateValueEndPose, which writes its position every call.
		endPoseCameraTarget = new GameObject();

		// spawn the survivors
		List<SurvivorController> survivorList = new List<SurvivorController>(StageScript.Instance.Survivors);
		// Sorts descending by total score, so the top scorer takes EndPose child 0; scores 10 and
		// 30 put the 30-point survivor first.
		survivorList.Sort(CompareScore);

		// Survivor i uses EndPose child i, so EndPose needs at least as many children as the
		// survivor list; a null entry leaves its slot empty without shifting the others.
		for (int i = 0; i < survivorList.Count; i++)
		{
			SurvivorController sc = survivorList[i];
			if (sc == null)
			{
				continue;
			}

			SpawnSurvivor(sc.Data.ClothingDefinition, sc.Data.FlashlightDefinition, sc.Selection.FlashlightSkin, sc.Selection.Gamertag, sc.Data.IsAlive, endPoseObject.transform.GetChild(i).position, endPoseObject.transform.GetChild(i).rotation);
		}

		// update the survivors each frame
		UpdateValueEndPose(0);
		MilkLOD.ForceUpdateLODs();
		_camera.GetComponent<CameraDepthOfField>().SetEnding(CameraDepthOfField.EndingTypes.Survivors);
		// The FOV is written to the kick's default, its current value and the Camera itself so all
		// three agree.
		_fpsCamera.FovKick.SetDefaultFOV(EndPose_FOV);
		_fpsCamera.FovKick.FieldOfView = Mathf.RoundToInt(EndPose_FOV);
		_camera.GetComponent<Camera>().fieldOfView = EndPose_FOV;
		_camera.GetComponent<CameraEffects>().FadeValue = 1f;
		_camera.GetComponent<CameraEffects>().FadeIn();
		_camera.GetComponent<CameraEffects>().GetComponent<LensAberrations>().vignette.intensity = 1.5f;
		_camera.GetComponent<CameraEffects>().GetComponent<LensAberrations>().vignette.blur = .125f;
		yield return Coroutines.LerpValue(0, 1, UpdateValueEndPose, Coroutines.LerpType.SmoothStep, EndPose_Duration);
		// Holds value 1 every frame so the camera keeps following the anchor; the coroutine runs
		// until it is stopped or the object is destroyed.
		while (true)
		{
			UpdateValueEndPose(1);
			yield return null;
		}
	}

	/// <summary>
	/// Reports every pair as equal when there is no StageScore, and List.Sort is unstable, so
	/// survivor order is then not guaranteed.
	/// </summary>
	private int CompareScore(SurvivorController sc1, SurvivorController sc2)
	{
		if (StageScript.Instance.StageScore == null)
		{
			return 0;
		}
		// Compares sc2 to sc1, reversing the usual order to sort highest score first.
		return StageScript.Instance.StageScore.GetSurvivorScore(sc2.PlayerSlot).TotalScore.CompareTo(StageScript.Instance.StageScore.GetSurvivorScore(sc1.PlayerSlot).TotalScore);
	}

	/// <summary>
	/// Monster-wins ending. The wait uses real time, so it ignores Time.timeScale.
	/// </summary>
	private IEnumerator UpdateMonsterCoroutine()
	{
		yield return new WaitForSecondsRealtime(2.5f);
		// reset camera
		_camera.GetComponent<CameraEffects>().ResetEffects();

		HideCharacters();

		// update camera transform
		StageScript.Instance.LocalCharacterMovement.GetComponent<MilkFirstPersonCamera>().Update();

		// show the local character (why?)
		StageScript.Instance.LocalCharacter.Body.CheckStart();
		StageScript.Instance.LocalCharacter.Body.SetLocalRenderersAlpha(1);

		// camera effects
		_camera.GetComponent<CameraDepthOfField>().SetEnding(CameraDepthOfField.EndingTypes.Survivors);
		_camera.GetComponent<CameraEffects>().FadeValue = 1f;
		_camera.GetComponent<CameraEffects>().FadeIn();

		// update the camera each frame
		Vector3 cameraPos = StageScript.Instance.LocalCharacterMovement.Camera.transform.position;

		// get the end pose
		endPoseObject = SceneUtils.GetChild(StageScript.Instance.CurrentLevel.gameObject, "EndPose");

		// spawn the end pose cutscene
		GameObject endPoseCutscene = Resources.Load<GameObject>("EndingPoseCutscene");
		Instantiate(endPoseCutscene, endPoseObject.transform.position, endPoseObject.transform.rotation);
		endPoseCameraTarget = new GameObject();

		// spawn the monster
		SpawnMonster(StageScript.Instance.Monster.Data.ClothingDefinition, StageScript.Instance.Monster.Selection.Gamertag, endPoseObject.transform.position, endPoseObject.transform.rotation);

		// update the end pose each frame
		UpdateValueEndPoseMonster(0);
		MilkLOD.ForceUpdateLODs();
		_camera.GetComponent<CameraDepthOfField>().SetEnding(CameraDepthOfField.EndingTypes.Survivors);
		_fpsCamera.FovKick.SetDefaultFOV(EndPoseMonster_FOV);
		_fpsCamera.FovKick.FieldOfView = Mathf.RoundToInt(EndPoseMonster_FOV);
		_camera.GetComponent<Camera>().fieldOfView = EndPoseMonster_FOV;
		_camera.GetComponent<CameraEffects>().FadeValue = 1f;
		_camera.GetComponent<CameraEffects>().FadeIn();
		_camera.GetComponent<CameraEffects>().GetComponent<LensAberrations>().vignette.intensity = 1.5f;
		_camera.GetComponent<CameraEffects>().GetComponent<LensAberrations>().vignette.blur = .125f;
		// Same timing as the survivor end pose: one lerp, then the final pose held forever.
		yield return Coroutines.LerpValue(0, 1, UpdateValueEndPoseMonster, Coroutines.LerpType.SmoothStep, EndPoseMonster_Duration);
		while (true)
		{
			UpdateValueEndPoseMonster(1);
			yield return null;
		}
	}

	/// <summary>
	/// Builds a static victory-pose copy of a survivor with an optional lit flashlight and a
	/// floating name label, and returns the character root.
	/// </summary>
	private GameObject SpawnSurvivor(ClothingDefinition clothing, FlashlightDefinition flashlight, int flashlightSkin, string name, bool alive, Vector3 position, Quaternion rotation)
	{
		// spawn the character
		GameObject clothingPrefab = CharacterManager.LoadClothingResources(clothing).Prefab;
		GameObject character = (GameObject)Instantiate(clothingPrefab, position, rotation);

		// pose the character into victory animation
		Animator anim = character.GetComponentInChildren<Animator>();
		// AlwaysAnimate keeps the pose updating even when the animator is off-screen.
		anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		CharacterAnimation.Init();
		anim.SetInteger(CharacterAnimation.ParamBodyState, (int) CharacterAnimation.BodyStates.Victory);
		character.GetComponentInChildren<CharacterAnimation>().SetDefaultAnimation(CharacterAnimation.BodyStates.Victory);
		character.GetComponentInChildren<CharacterAnimation>().DoCullIK = false;
		anim.Update(1);
		// A random time advance makes each copy start at a different point in the victory
		// animation.
		anim.Update(GameMath.Random.NextFloat(1000f));

		// dead characters are shown as ghosts
		if (!alive)
		{
			// Dead survivors become ghosts and get no flashlight; the else branch below zeroes
			// layer 3.
			CharacterBody.SetGhost(character);
		}

		// fix scale
		SurvivorDefinition scDef = (SurvivorDefinition)CharacterManager.GetCharacter(clothing.CharacterId);
		// The clothing's character id must resolve to a SurvivorDefinition, or the cast throws.
		character.transform.localScale = scDef.Scale;

		// head look
		RootMotion.FinalIK.LookAtIK look = anim.gameObject.GetComponent<RootMotion.FinalIK.LookAtIK>();
		if (look != null)
		{
			// A zero weight disables the head look-at.
			look.solver.IKPositionWeight = 0f;
		}

		// hand ik
		FullBodyBipedIK ik = anim.GetComponent<FullBodyBipedIK>();
		if (alive)
		{
			// flashlight instance
			GameObject flashlightRoot = CharacterBody.GetFlashlightRoot(character, scDef);
			FlashlightResources flashlightResources = CharacterManager.LoadFlashlightResources(flashlight);
			GameObject flashlightInstance = (GameObject)Instantiate(flashlightResources.Prefab);
			flashlightInstance.transform.parent = flashlightRoot.transform;
			flashlightInstance.transform.Reset();

			// flashlight setup
			FlashlightScript flashlightScript = flashlightInstance.GetComponent<FlashlightScript>();
			// flashlightSkin indexes ColorVariations directly, so it must lie within that array.
			flashlightScript.SetSkin(flashlightResources.ColorVariations[flashlightSkin]);
			flashlightScript.SetLight(true, false);
			// The light is cut to 20% intensity and 40% range.
			flashlightScript.Light.intensity *= 0.2f;
			flashlightScript.Light.range *= 0.4f;

			// hand pose
			anim.SetInteger(CharacterAnimation.ParamGripState, (int) flashlightScript.Grip);
			// Animator layer 3 is weighted fully here and set to zero for dead survivors.
			anim.SetLayerWeight(3, 1f);
			GameObject target = new GameObject();
			target.transform.parent = character.transform;
			target.transform.Reset();
			// Grip types not listed leave the target at identity rotation.
			switch (flashlightScript.Grip)
			{
				case FlashlightScript.GripType.Default:
				{
					target.transform.localRotation = Quaternion.Euler(-33, -7.7f, 108);
					break;
				}
				case FlashlightScript.GripType.Handle:
					target.transform.localRotation = Quaternion.Euler(-2.0838f, -90.85513f, 137.7261f);
					break;
				case FlashlightScript.GripType.Vertical:
					target.transform.localRotation = Quaternion.Euler(-84.32f, -124.48f, -148.56f);
					break;
				case FlashlightScript.GripType.Angled:
					target.transform.localRotation = Quaternion.Euler(-73.819f, -19.8954f, 107.639f);
					break;
			}
			if (scDef.FixRightHandRotation)
			{
				// Characters flagged FixRightHandRotation get an extra 180° turn about Y and Z.
				target.transform.localRotation *= Quaternion.Euler(0f, 180f, 180f);
			}
			target.transform.localRotation *= Quaternion.Euler(0f, -5f, 0);
			target.transform.localPosition = new Vector3(0.3f, 1.1f, 0.35f);
			// Divides by the character's X scale on all three axes to cancel the parent scaling.
			target.transform.localScale = new Vector3(1f / scDef.Scale.x, 1f / scDef.Scale.x, 1f / scDef.Scale.x);
			ik.solver.rightHandEffector.target = target.transform;
			// Only the hand's rotation is driven; its position stays animated.
			ik.solver.rightHandEffector.positionWeight = 0;
			ik.solver.rightHandEffector.rotationWeight = 1;
		}
		else
		{
			anim.SetLayerWeight(3, 0f);
		}

		// name tag
		GameObject characterTargetObject = new GameObject("Target");
		characterTargetObject.transform.parent = character.transform;
		// The offset is divided by Scale.y because the parent is scaled. With Height 1.8 and
		// Scale.y 1.2, the local 2.05 / 1.2 ≈ 1.71 lands 2.05 m up in world space.
		characterTargetObject.transform.localPosition = new Vector3(0, (scDef.Height + 0.25f) / scDef.Scale.y, 0);
		characterTargetObject.transform.localRotation = Quaternion.identity;

		GameObject nameObject = Resources.Load<GameObject>("UI/Menu/LobbyPlayerName");
		// The label lives under the UI panel root and follows the target without rotating.
		nameObject = (GameObject)Instantiate(nameObject, PanelManager.Instance.transform);
		nameObject.transform.localScale = Vector3.one;
		nameObject.GetComponent<MilkUIFollowTarget>().target = characterTargetObject.transform;
		nameObject.GetComponent<MilkUIFollowTarget>().Rotate = false;
		nameObject.GetComponentInChildren<UILabel>().text = name;

		return character;
	}

	/// <summary>
	/// Monster counterpart of SpawnSurvivor: victory pose, scale and name label, without a
	/// flashlight and with a smaller 0.1 label offset.
	/// </summary>
	private GameObject SpawnMonster(ClothingDefinition clothing, string name, Vector3 position, Quaternion rotation)
	{
		// spawn the character
		GameObject clothingPrefab = CharacterManager.LoadClothingResources(clothing).Prefab;
		GameObject character = (GameObject)Instantiate(clothingPrefab, position, rotation);

		// pose the character into victory animation
		Animator anim = character.GetComponentInChildren<Animator>();
		anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		MonsterAnimation monstAnim = character.GetComponent<MonsterAnimation>();
		// IgnoreStage is set on the copy before posing.
		monstAnim.IgnoreStage = true;
		CharacterAnimation.Init();
		anim.SetInteger(CharacterAnimation.ParamBodyState, (int)CharacterAnimation.BodyStates.Victory);
		character.GetComponentInChildren<CharacterAnimation>().SetDefaultAnimation(CharacterAnimation.BodyStates.Victory);
		character.GetComponentInChildren<CharacterAnimation>().DoCullIK = false;
		anim.Update(1);
		anim.Update(GameMath.Random.NextFloat(1000f));

		// fix scale
		MonsterDefinition scDef = (MonsterDefinition)CharacterManager.GetCharacter(clothing.CharacterId);
		character.transform.localScale = scDef.Scale;

		// head look
		RootMotion.FinalIK.LookAtIK look = anim.gameObject.GetComponent<RootMotion.FinalIK.LookAtIK>();
		if (look != null)
		{
			look.solver.IKPositionWeight = 0f;
		}

		// hand ik
		FullBodyBipedIK ik = anim.GetComponent<FullBodyBipedIK>();

		// name tag
		GameObject characterTargetObject = new GameObject("Target");
		characterTargetObject.transform.parent = character.transform;
		characterTargetObject.transform.localPosition = new Vector3(0, (scDef.Height + 0.1f) / scDef.Scale.y, 0);
		characterTargetObject.transform.localRotation = Quaternion.identity;

		GameObject nameObject = Resources.Load<GameObject>("UI/Menu/LobbyPlayerName");
		nameObject = (GameObject)Instantiate(nameObject, PanelManager.Instance.transform);
		nameObject.transform.localScale = Vector3.one;
		nameObject.GetComponent<MilkUIFollowTarget>().target = characterTargetObject.transform;
		nameObject.GetComponent<MilkUIFollowTarget>().Rotate = false;
		nameObject.GetComponentInChildren<UILabel>().text = name;

		return character;
	}

	/// <summary>
	/// Hides each non-null survivor body and the monster body; the stage must have a monster.
	/// </summary>
	private void HideCharacters()
	{
		foreach (SurvivorController sc in StageScript.Instance.Survivors)
        {
			if (sc == null)
			{
				continue;
			}
			sc.Body.Hide();
        }
		StageScript.Instance.Monster.Body.Hide();
	}
}
