/*
 * Builds and drives the visible body of a character that shares its object with an
 * EntityController. Start instantiates the clothing prefab, footsteps and voice pack, and gives
 * survivors a flashlight hung from the right-hand bone. It then wires the FinalIK effectors and,
 * for the local player, hides head and shoulder renderers. Each frame Update blends the hand IK
 * weights and sets footstep pitch and volume from measured speed. EntityController fills Clothing,
 * Flashlight and FlashlightSkin in SetSelection, calls CheckStart from its own Start, and every
 * frame clears and then sets the interactable object that drives the left-hand weight and the
 * InteractionNode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(EntityController))]
public class CharacterBody : MonoBehaviour 
{
	/// <summary>
	/// Names of child objects created or searched for; ItemSlotName is matched as a name suffix
	/// anywhere under this object, and ItemRootName is looked up beneath the found slot.
	/// </summary>
	public const string FlashlightRootName = "FlashlightRoot";
	public const string FlashlightHandTransformName = "HandTransform";
	public const string ItemSlotName = "ItemSlot";
	public const string ItemRootName = "ItemRoot";

	public ClothingDefinition Clothing;
	public FlashlightDefinition Flashlight;
	/// <summary>
	/// Index into the flashlight's ColorVariations, read once in Start, so it must be a valid index
	/// there.
	/// </summary>
	public int FlashlightSkin;
	private ClothingResources clothingResources;
	public ClothingResources ClothingResources
	{
		get { return clothingResources; }
	}

	private EntityController entController;

	public GameObject InteractionNode;
	public GameObject LeftHandIK;
	public GameObject RightHandIK;
	public GameObject LookAtIK;

	private GameObject itemSlot;
	private GameObject itemRoot;

	private MilkFirstPersonController fpController;
	private MilkFirstPersonCamera fpCamera;
	private FullBodyBipedIK biped;
	private RootMotion.FinalIK.LookAtIK lookAtIK;
	/// <summary>
	/// Current IK weights and their SmoothDamp velocities; the velocity fields must keep their
	/// values between frames for the damping to work.
	/// </summary>
	private float leftHandIkWeight = 0;
	private float leftHandIkWeightVel = 0;
	private float rightHandIkWeight = 0;
	private float rightHandIkWeightVel = 0;
	private GameObject interactableObject;
	public event Action<GameObject> OnInteractableChange;
	private GameObject headGO;
	private GameObject flashlight;
	private CharacterFootsteps footsteps;
	/// <summary>
	/// Set at the end of Start so that CheckStart and the Unity-driven Start call run the setup
	/// only once.
	/// </summary>
	private bool started = false;

	private GameObject bodyInstance;
	/// <summary>
	/// Renderers hidden for the first-person view; SetLocalRenderersAlpha turns these back on or
	/// fades them.
	/// </summary>
	private List<Renderer> localRenderers = new List<Renderer>();

	/// <summary>
	/// Position from the previous Update, used to measure speed. On the first frame it is zero, so
	/// that speed is the distance from the origin, which InverseLerp clamps to full volume at most.
	/// </summary>
	private Vector3 lastControllerPosition = Vector3.zero;
	
	void Awake()
	{
		entController = GetComponent<EntityController>();
	}

    public GameObject ItemSlot
    {
        get { return itemSlot; }
    }

    public GameObject ItemRoot
    {
        get { return itemRoot; }
    }

    public bool CanPlaceConsumible
    {
        get { return itemRoot != null; }
    }

	public GameObject InteractableObject
	{
		get { return interactableObject; }
	}

	public GameObject Head
	{
		get { return headGO; }
	}

	public GameObject FlashlightInstance
	{
		get { return flashlight; }
	}

	public CharacterFootsteps FootstepsInstance
	{
		get { return footsteps; }
	}

	public GameObject BodyInstance
	{
		get { return bodyInstance; }
	}

	/// <summary>
	/// Lets EntityController force the setup before, or in place of, Unity's own Start call.
	/// </summary>
	public void CheckStart()
	{
		if (!started)
		{
			Start();
		}
	}

	/// <summary>
	/// Disables every renderer under the body instance, so it needs a body, which exists only when
	/// Clothing was set in Start.
	/// </summary>
	public void Hide()
	{
		var renderers = bodyInstance.GetComponentsInChildren<Renderer>();
		foreach (var r in renderers)
		{
			r.enabled = false;
		}
	}

	/// <summary>
	/// Gives the body ghost materials; for the local player it also removes the child named
	/// "Skybox" and spawns GhostParticles parented and reset under this object.
	/// </summary>
	public void SetGhost()
	{
		SetGhost(bodyInstance);

		if (entController.IsLocal)
		{
			GameObject skybox = SceneUtils.GetChild(gameObject, "Skybox", true, false);
			Destroy(skybox);

			var prefab = Resources.Load<GameObject>("FX/GhostParticles");
			var ps = Instantiate<GameObject>(prefab);
			ps.transform.parent = transform;
			SceneUtils.Reset(ps.transform);
		}
	}

	/// <summary>
	/// For every skinned and plain mesh renderer, this replaces the material with a new copy of the
	/// Ghost material, carrying over the old material's _BumpMap texture when there is one, and
	/// turns off shadow casting.
	/// </summary>
	public static void SetGhost(GameObject instance)
	{
		var ghostMat = Resources.Load<Material>("Materials/Ghost");

		var renderers = instance.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (var r in renderers)
		{
			if (r.material == null)
			{
				continue;
			}

			r.shadowCastingMode = ShadowCastingMode.Off;
			var tex = r.material.GetTexture("_BumpMap");
			var newMat = new Material(ghostMat);
			if (tex != null)
			{
				newMat.SetTexture("_BumpMap", tex);
			}
			r.material = newMat;
		}

		var renderers2 = instance.GetComponentsInChildren<MeshRenderer>();
		foreach (var r in renderers2)
		{
			if (r.material == null)
			{
				continue;
			}

			r.shadowCastingMode = ShadowCastingMode.Off;
			var tex = r.material.GetTexture("_BumpMap");
			var newMat = new Material(ghostMat);
			if (tex != null)
			{
				newMat.SetTexture("_BumpMap", tex);
			}
			r.material = newMat;
		}
	}

	/// <summary>
	/// At 0.01 or below each renderer is simply disabled. Otherwise it is re-enabled and, unless it
	/// sits on the TransparentFX layer, its material colour keeps RGB and takes the new alpha, e.g.
	/// 0.5 gives a half-transparent colour.
	/// </summary>
	public void SetLocalRenderersAlpha(float alpha)
	{
		foreach (var r in localRenderers)
		{
			if (alpha <= 0.01f)
			{
				r.enabled = false;
			}
			else
			{
				if (r.gameObject.layer != GameGlobals.LayerTransparentFX)
				{
					var mat = r.material;
					r.material.color = new Color(mat.color.r, mat.color.g, mat.color.b, alpha);
				}
				r.enabled = true;
			}

		}
	}

	public void Start()
	{
		if (started)
		{
			return;
		}

		// These two components are used without null checks once Clothing is set, so they must be
		// on this object.
		fpController = GetComponent<MilkFirstPersonController>();
		fpCamera = GetComponent<MilkFirstPersonCamera>();

		if (Clothing != null)
		{
			clothingResources = CharacterManager.LoadClothingResources(Clothing);

			bodyInstance = Instantiate<GameObject>(clothingResources.Prefab);
			bodyInstance.name = clothingResources.Prefab.name;
			bodyInstance.transform.parent = transform;
			SceneUtils.Reset(bodyInstance.transform);

			// Both cases drop the body by the controller's skinWidth; only the local player's body
			// is also moved 0.15 back along local z.
			if (entController.IsLocal)
			{
				bodyInstance.transform.localPosition = new Vector3(0, -fpController.CharacterController.skinWidth, -0.15f);
			}
			else
			{
				bodyInstance.transform.localPosition = new Vector3(0, -fpController.CharacterController.skinWidth, 0);
			}

			// Character scale and camera height come from the character definition;
			// UpdateCameraOrigin runs after the camera moves so the first-person camera picks up
			// the new height.
			var defintion = CharacterManager.GetCharacter(Clothing.CharacterId);
			transform.localScale = defintion.Scale;
			fpCamera.Camera.transform.localPosition = new Vector3(0, defintion.BaseCameraHeight, 0);
			fpCamera.UpdateCameraOrigin();

			// Footsteps are created for the local player of either team and for every remote
			// character that is not a monster.
			if (clothingResources.Footsteps != null && (entController.IsLocal || !entController.IsMonster))
			{
				var footstepsObj = Instantiate(clothingResources.Footsteps.gameObject);
				footstepsObj.name = clothingResources.Footsteps.gameObject.name;
				footstepsObj.transform.parent = transform;
				SceneUtils.Reset(footstepsObj.transform);
				footsteps = footstepsObj.GetComponent<CharacterFootsteps>();
			}

			if (clothingResources.VoicePack != null)
			{
				var voicePackObj = Instantiate(clothingResources.VoicePack);
				voicePackObj.name = clothingResources.VoicePack.name;
				voicePackObj.transform.parent = transform;
				SceneUtils.Reset(voicePackObj.transform);
				voicePackObj.transform.localPosition = new Vector3(0, 1.5f, 0);
			}

			if (entController.IsSurvivor)
			{
				var flashlResources = CharacterManager.LoadFlashlightResources(Flashlight);
				var flashlightInstance = Instantiate<GameObject>(flashlResources.Prefab);
				flashlightInstance.name = flashlResources.Prefab.name;

				var script = flashlightInstance.GetComponent<FlashlightScript>();
				// Skin texture chosen by FlashlightSkin and applied before the flashlight is
				// attached.
				var skinTex = flashlResources.ColorVariations[FlashlightSkin];
				script.SetSkin(skinTex);

				// Hand pose comes from the prefab's HandTransform child when present, otherwise
				// from a fixed pose per grip type. If neither applies, RightHandIK keeps its
				// current pose.
				var handTransformObj = SceneUtils.GetChild(flashlightInstance, FlashlightHandTransformName, false, false);
				if (handTransformObj != null)
				{
					RightHandIK.transform.localPosition = handTransformObj.transform.localPosition;
					RightHandIK.transform.localRotation = handTransformObj.transform.localRotation;
				}
				else if (script != null)//fallback
				{
					switch (script.Grip)
					{
						case FlashlightScript.GripType.Default:
							RightHandIK.transform.localPosition = new Vector3(0.326f, -0.294f, 0.347f);
							RightHandIK.transform.localRotation = Quaternion.Euler(-33.000f, -7.700f, 108.000f);
							break;
						case FlashlightScript.GripType.Handle:
							RightHandIK.transform.localPosition = new Vector3(0.272f, -0.25f, 0.281f);
							RightHandIK.transform.localRotation = Quaternion.Euler(-2.083800f, -90.85513f, 137.7261f);
							break;
						case FlashlightScript.GripType.Vertical:
							RightHandIK.transform.localPosition = new Vector3(0.214f, -0.31f, 0.27f);
							RightHandIK.transform.localRotation = Quaternion.Euler(-84.32f, -124.48f, -148.560f);
							break;
						case FlashlightScript.GripType.Angled:
							RightHandIK.transform.localPosition = new Vector3(0.227f, -0.412f, 0.189f);
							RightHandIK.transform.localRotation = Quaternion.Euler(-73.8190f, -19.89540f, 107.6390f);
							break;
					}
				}

				// Flashlight hangs from a new FlashlightRoot under the right-hand bone; see
				// GetFlashlightRoot for its scale and rotation.
				var root = GetFlashlightRoot(gameObject, (SurvivorDefinition)CharacterManager.GetCharacter(Clothing.CharacterId));
				flashlightInstance.transform.parent = root.transform;
				SceneUtils.Reset(flashlightInstance.transform);

				// Remote survivor flashlights cast no shadows. When the local player is a
				// survivor, remote survivor bodies fade once closer than 0.5, over 0.1, ignoring
				// TransparentFX.
				if (!entController.IsLocal && BaseStageScript.HasInstance)
				{
					var light = flashlightInstance.GetComponentInChildren<Light>();
					if (light != null)
					{
						light.shadows = LightShadows.None;
					}

					if (StageScript.Instance.HasLocalCharacter && !StageScript.Instance.LocalCharacter.IsMonster)
					{
						var trans = NGUITools.AddMissingComponent<TransparentWhenClose>(bodyInstance);
						trans.IgnoreLayer = LayerMask.GetMask(new string[] { "TransparentFX" });
						trans.FadeTime = 0.1f;
						trans.Distance = 0.5f;
					}
				}

				flashlight = flashlightInstance;

				// Consumable slot lookup; with no slot or no ItemRoot under it, CanPlaceConsumible
				// stays false and PlaceConsumible instantiates nothing.
				itemSlot = SceneUtils.GetChildWithSuffix(gameObject, ItemSlotName);

				if (itemSlot != null)
				{
					itemRoot = SceneUtils.GetChild(itemSlot, ItemRootName, false, false);

				}
			}
			else if (entController.IsMonster)
			{
				// Monsters get MonsterInvisible bound to their controller, which needs the
				// controller to be a MonsterController.
				MonsterInvisible mi = NGUITools.AddMissingComponent<MonsterInvisible>(bodyInstance);
				mi.SetMonster(entController as MonsterController);
				mi.IgnoreLayer = LayerMask.GetMask(new string[] { "TransparentFX" });
				mi.FadeTime = 0.1f;
			}

			{
				// Highlighting components are added to every character whose clothing was set up.
				NGUITools.AddMissingComponent<HighlightingSystem.Highlighter>(gameObject);
                NGUITools.AddMissingComponent<HighlighterHelper>(gameObject);
			}

			// Head bone is found through the BoneNames resource; without it headGO stays null and
			// the head-renderer step below is skipped.
			var boneNames = Resources.Load<BoneNameDefinition>("BoneNames");
			if (boneNames != null)
			{
				headGO = boneNames.FindBone(bodyInstance, "Head");
			}

			// Local player: head renderers and any renderer whose name contains "shoulder"
			// (case-sensitive) are hidden and remembered in localRenderers.
			if (entController.IsLocal)
			{
				if (headGO != null)
				{
					var renderers = headGO.GetComponentsInChildren<Renderer>();
					foreach (var r in renderers)
					{
						r.enabled = false;
						localRenderers.Add(r);
					}
				}

				var renderers2 = gameObject.GetComponentsInChildren<Renderer>();
				foreach (var r in renderers2)
				{
					if (r.gameObject.name.Contains("shoulder"))
					{
						r.enabled = false;
						localRenderers.Add(r);
					}
				}
            }

			// Dynamic bones all take the main camera as their reference object.
			var bones = GetComponentsInChildren<DynamicBone>();
			var cam = Camera.main;

			foreach (var b in bones)
			{
				b.m_ReferenceObject = cam.transform;
			}

            //Optimization stuff
            if (entController.IsLocal || !BaseStageScript.HasInstance)
            {
				// Local player or no stage: the animator keeps animating when off screen, no body
				// renderer casts shadows, and renderers whose lowercased name contains one of the
				// listed words are hidden and remembered.
				var anim = bodyInstance.GetComponent<Animator>();
                anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
				var bodyRenderers = bodyInstance.GetComponentsInChildren<Renderer>();

				foreach (var r in bodyRenderers)
				{
					r.shadowCastingMode = ShadowCastingMode.Off;
					var n = r.name.ToLower();
					if (n.Contains("eye") || n.Contains("cabeza") || n.Contains("head")
						|| n.Contains("hair") || n.Contains("beard"))
					{
						r.enabled = false;
						localRenderers.Add(r);
					}
				}
            }

			if (entController.IsLocal)
			{
				// Motion blur is added from a coroutine that waits until the end of the frame.
				StartCoroutine(AddMotionBlur());
			}
		}

		biped = GetComponentInChildren<FullBodyBipedIK>();
		lookAtIK = GetComponentInChildren<RootMotion.FinalIK.LookAtIK>();

		// Survivors only: the left-hand effector is wired only for the local player, the
		// right-hand effector for every survivor.
		if (entController.IsSurvivor)
		{
			if (entController.IsLocal)
			{
				if (LeftHandIK != null)
				{
					biped.solver.leftHandEffector.target = LeftHandIK.transform;
				}
			}

			if (RightHandIK != null)
			{
				// Inserts a child of RightHandIK turned 180 degrees on y and z, the same turn
				// GetFlashlightRoot gives the flashlight root under this flag.
				if(entController.Data.Definition.FixRightHandRotation)
				{
					var tmpObj = new GameObject("FixRotation");
					tmpObj.transform.parent = RightHandIK.transform;
					SceneUtils.Reset(tmpObj.transform);
					tmpObj.transform.localRotation = Quaternion.Euler(new Vector3(0f, 180f, 180f));
					biped.solver.rightHandEffector.target = tmpObj.transform;
				}
				else
				{
					biped.solver.rightHandEffector.target = RightHandIK.transform;
				}

				// Bend goal for the right elbow, 0.8 along +x and 0.8 along -z in the biped's
				// local space.
				GameObject bendGO = new GameObject("BendGoal");
				bendGO.transform.parent = biped.transform;
				SceneUtils.Reset(bendGO.transform);

				bendGO.transform.localPosition = new Vector3(0.8f, 0f, -0.8f);
				biped.solver.rightArmChain.bendConstraint.bendGoal = bendGO.transform;
			}
		}

		// Local player gets no look-at and 4 solver iterations. Remote characters aim look-at at
		// LookAtIK when it is assigned, disabling look-at otherwise, and use 2 iterations.
		if (entController.IsLocal)
		{
			if (lookAtIK != null)
			{
				lookAtIK.enabled = false;
			}
			biped.solver.iterations = 4;
		}
		else
		{
			if (lookAtIK != null)
			{
				if (LookAtIK != null)
				{
					lookAtIK.enabled = true;
					lookAtIK.solver.target = LookAtIK.transform;
				}
				else
				{
					lookAtIK.enabled = false;
				}
			}
			biped.solver.iterations = 2;
		}

		if (BaseStageScript.HasInstance)
		{
			// Subscribes to ghost respawns so a monster can react when the local survivor becomes
			// a ghost.
			StageScript.Instance.OnSurvivorRespawnAsGhost += OnSurvivorRespawnAsGhost;
		}

		started = true;
	}

	/// <summary>
	/// Finds the right-hand bone through BoneNames and adds a FlashlightRoot child with the inverse
	/// of the model's local scale. For a scale of 1.25 the root gets 0.8, cancelling the scale set
	/// in Start. Logs an error and returns null when the bone is not found.
	/// </summary>
	public static GameObject GetFlashlightRoot(GameObject characterModel, SurvivorDefinition definition)
	{
		GameObject rightHand = null;

		var boneNames = Resources.Load<BoneNameDefinition>("BoneNames");
		if (boneNames != null)
		{
			rightHand = boneNames.FindBone(characterModel, "RightHand");
		}

		if (rightHand == null)
		{
			Debug.LogError("No Right Hand found!");
			return null;
		}

		GameObject go = new GameObject(FlashlightRootName);
		go.transform.parent = rightHand.transform;
		SceneUtils.Reset(go.transform);
		go.transform.localScale = new Vector3(1f/characterModel.transform.localScale.x, 1f/characterModel.transform.localScale.y, 1f/characterModel.transform.localScale.z);
		// Offset comes from the survivor definition and is applied after the reset, so it is in
		// the hand bone's space.
		go.transform.localPosition = definition.FlashlightOffset;

		if(definition.FixRightHandRotation)
		{
			go.transform.localRotation = Quaternion.Euler(new Vector3(0f, 180f, 180f));
		}
			
		return go;
	}

    /// <summary>
    /// Activates the slot and replaces whatever is under ItemRoot with a fresh instance, reset to
    /// the root's origin.
    /// </summary>
    public void PlaceConsumible(GameObject prefab)
    {
        if(itemSlot != null)
        {
            itemSlot.SetActive(true);
        }

        if (itemRoot != null)
        {
            SceneUtils.DestroyChildren(itemRoot, false, false);
            var instance = Instantiate<GameObject>(prefab, ItemRoot.transform);
            SceneUtils.Reset(instance.transform);
        }
    }

    /// <summary>
    /// Hides the slot and destroys any placed item under ItemRoot.
    /// </summary>
    public void RemoveConsumible()
    {
        if (itemSlot != null)
        {
            itemSlot.SetActive(false);
        }

        if (itemRoot != null)
        {
            SceneUtils.DestroyChildren(itemRoot, false, false);
        }
    }

	/// <summary>
	/// Acts only when this character is a monster and the respawned survivor is the local player:
	/// the monster body's renderers are turned off and its MonsterInvisible component is disabled.
	/// </summary>
	void OnSurvivorRespawnAsGhost(SurvivorController survivor)
	{
		if (survivor.IsLocal && entController.IsMonster)
		{
			Hide();
			if (bodyInstance != null)
			{
				var mi = bodyInstance.GetComponent<MonsterInvisible>();
				if (mi != null)
				{
					mi.enabled = false; //Show if is survivor
				}
			}
		}
	}

	/// <summary>
	/// After waiting for the end of the frame, adds AmplifyMotionObject to body renderers whose
	/// name contains "body" or "head" (case-sensitive) and to the flashlight.
	/// </summary>
	IEnumerator AddMotionBlur()
	{
		yield return new WaitForEndOfFrame();
		if (bodyInstance == null)
		{
			yield break;
		}
		var renderers = bodyInstance.GetComponentsInChildren<Renderer>();
		foreach (var renderer in renderers)
		{
			if (renderer.name.Contains("body") || renderer.name.Contains("head"))
			{
				renderer.gameObject.AddComponent<AmplifyMotionObject>();
			}
		}
		if (flashlight != null)
		{
			flashlight.AddComponent<AmplifyMotionObject>();
		}
	}

	/// <summary>
	/// Right-hand target weight is 1 in free look and 0 otherwise. Sprinting sets it to 0.8, a
	/// ghost survivor to 0, and a survivor charging a battery to 1. The weight is damped toward
	/// that target over about 0.25 s.
	/// </summary>
	void updateBiped()
	{
		//Right Hand
		if (biped.solver.rightHandEffector.target != null)
		{
			float rightHandIkWeightTarget = entController.FreeLook ? 1 : 0;

			if (fpController.IsSprinting)
			{
				rightHandIkWeightTarget = 0.8f;
			}


			if (entController.IsSurvivor)
			{
				var surv = (entController as SurvivorController);
				if(surv.Data.IsGhost)
					rightHandIkWeightTarget = 0;
				else if (surv.Data.State == SurvivorData.SurvivorStates.ChargingBattery)
					rightHandIkWeightTarget = 1;//ik 100% pointing flashlight to battery.
			}
				

			rightHandIkWeight = Mathf.SmoothDamp(rightHandIkWeight, rightHandIkWeightTarget, ref rightHandIkWeightVel, 0.25f);

			{
				if(!entController.IsLocal)
				{
					// Remote characters get the weight scaled to 70% for position and 90% for
					// rotation; the local player uses it unscaled.
					biped.solver.rightHandEffector.positionWeight = rightHandIkWeight*(0.7f);
					biped.solver.rightHandEffector.rotationWeight = rightHandIkWeight*(0.9f);
				}
				else
				{
					biped.solver.rightHandEffector.positionWeight = rightHandIkWeight;
					biped.solver.rightHandEffector.rotationWeight = rightHandIkWeight;
				}

			}
				
			// Elbow bend constraint reaches full weight once the position weight is 0.1; a weight
			// of 0.05 gives 0.5.
			biped.solver.rightArmChain.bendConstraint.weight = Mathf.Clamp01(biped.solver.rightHandEffector.positionWeight * 10f);

			if (lookAtIK != null)
			{
				// Look-at weight is set directly with no damping: 1 when the character can move, 0
				// when not, and 0.5 whenever sprinting.
				float ikLookWeightTarget = entController.CanMove ? 1 : 0;
				if (fpController.IsSprinting)
				{
					ikLookWeightTarget = 0.5f;
				}
				lookAtIK.solver.IKPositionWeight = ikLookWeightTarget;
			}
		}


		//Left Hand
		if (biped.solver.leftHandEffector.target != null)
		{
			// Left hand reaches toward an interactable only while the character can move, damped
			// like the right hand.
			bool leftHandTarget = interactableObject != null && entController.CanMove;
			leftHandIkWeight = Mathf.SmoothDamp(leftHandIkWeight, leftHandTarget ? 1 : 0, ref leftHandIkWeightVel, 0.25f);
			biped.solver.leftHandEffector.positionWeight = leftHandIkWeight;
			biped.solver.leftHandEffector.rotationWeight = leftHandIkWeight;
		}
	}

	/// <summary>
	/// Raises OnInteractableChange with null on every call, even if nothing was set.
	/// </summary>
	public void ClearInteractableObject()
	{
		interactableObject = null;
		if (OnInteractableChange != null)
		{
			OnInteractableChange(null);
		}
	}

	/// <summary>
	/// Places InteractionNode on the camera-to-point line at min(0.5 × scale.x, distance), facing
	/// along it. At scale 1, a point 2 away puts it 0.5 out and a point 0.3 away puts it 0.3 out.
	/// When toPoint._XZ() is zero, transform.forward stands in. The event fires only when the
	/// object differs from the stored one.
	/// </summary>
	public void SetInteractableObject(GameObject gameObject, Vector3 point, Vector3 cameraPosition)
	{
		bool force = interactableObject != gameObject;
		if (InteractionNode != null)
		{
			Vector3 toPoint = point - cameraPosition;
			if (toPoint._XZ() == Vector2.zero)
			{
				toPoint = base.transform.forward;
			}
			float nodeDistance = Mathf.Min(0.5f * base.transform.localScale.x, toPoint.magnitude);
			toPoint.Normalize();
			this.InteractionNode.transform.position = cameraPosition + toPoint * nodeDistance;
			this.InteractionNode.transform.rotation = Quaternion.LookRotation(toPoint, Vector3.up);
		}
		interactableObject = gameObject;

		if (force && OnInteractableChange != null)
		{
			OnInteractableChange(gameObject);
		}
	}

	/// <summary>
	/// Footstep pitch is 1.2 while sprinting and 1 otherwise. Volume is speed over RunningSpeed,
	/// clamped to 0..1: moving 0.05 in 0.0167 s is 3 units/s, which gives 0.5 for a RunningSpeed of
	/// 6. A zero deltaTime gives volume 0.
	/// </summary>
	void Update()
	{
		if (biped != null)
		{
			updateBiped();
		}

		if (footsteps != null)
		{
			footsteps.BasePitch = fpController.IsSprinting ? 1.2f : 1f;

			//Running quick fix
			var pos = fpController.transform.position;

			float spd = 0;
			if (Time.deltaTime > 0)
			{
				spd = (pos - lastControllerPosition).magnitude / Time.deltaTime;
			}
			else
			{
				spd = 0;
			}

			lastControllerPosition = pos;

			footsteps.BaseVolume = Mathf.InverseLerp(0f, fpController.RunningSpeed, spd);
		}
	}
}
