/*
 * Runs one survivor character in a Unity scene. Each frame it reads input from Movement and turns
 * it into calls on its SurvivorData. It reacts to the events SurvivorData raises by changing the
 * stage through StageScript, writing logs, recording GameStats and, when the game is online and
 * this survivor is not remote, sending the matching NetworkLogic message. Most actions have two
 * paths: a local one that acts and broadcasts, and a public past-tense method (CairnTeleported,
 * TapePicked, StartedReadingBook and similar) that repeats the effect for a remote copy without
 * sending again. SetSelection must run before Init, because Init subscribes to Data's events.
 * Start caches the flashlight from Body, and Update then runs the per-frame checks in a fixed
 * order.
 */
using Lorrevia;
using Lorrevia.Utils;

using System.Collections.Generic;

using UnityEngine;

public class SurvivorController : EntityController
{
	/// <summary>
	/// Typed reference to the entity data, assigned in SetEntityData; Data returns it, so it stays
	/// null until SetSelection has run.
	/// </summary>
	SurvivorData survivorData;
	/// <summary>
	/// Taken in Awake; GetFlashlightVisibility borrows its camera's vertical aim.
	/// </summary>
	MilkFirstPersonCamera firstPersonCamera;
	/// <summary>
	/// Child named "AliveLight", switched on in Awake and off by OnRespawnAsGhost; stays null if
	/// the child is absent, and every use checks for that.
	/// </summary>
	GameObject aliveLight;
	/// <summary>
	/// Child named "GhostLight", starts inactive and is switched on by OnRespawnAsGhost; may be
	/// null like aliveLight.
	/// </summary>
	GameObject ghostLight;
	/// <summary>
	/// Assigned in Start from Body.FlashlightInstance, so it is null before Start runs.
	/// </summary>
	FlashlightScript flashlight;

	/// <summary>
	/// Time.time of the last running noise; GameStarted sets it to the start time, so the first
	/// running noise waits at least one second.
	/// </summary>
	float lastNoiseEmission;
	/// <summary>
	/// Flips after every footprint attempt, which places steps alternately 0.2 units to the right
	/// and left and mirrors every other print.
	/// </summary>
	bool lastFootprintOffset;
	/// <summary>
	/// Position of the last footprint actually placed; a new print is tried only after moving at
	/// least 1 unit from here.
	/// </summary>
	Vector3 lastFootprintPos;

	public SurvivorController()
	{
	}

	public SurvivorData Data
	{
		get { return survivorData; }
	}

	/// <summary>
	/// Raised at the start of every Interact call, before the target is inspected.
	/// </summary>
	public event System.Action OnInteract;
	public event System.Action OnUseCompass;
	public event System.Action OnDropLightstick;
	public event System.Action OnDropGhostLight;
	/// <summary>
	/// Arguments are the survivor, the reason and two positions; the local cairn path passes
	/// (target, cairn position), while the replay paths pass (old position, new position).
	/// </summary>
	public event System.Action<SurvivorController, SurvivorData.TeleportReason, Vector3, Vector3> OnTeleport;

	/// <summary>
	/// Chooses what the character should look at from the current state: the monster's head while
	/// caught, or a point just above the object being used. For example, while charging, it is the
	/// battery's position raised 0.15 units. If the object for that state is null, or the state is
	/// not listed, it falls back to the base class point.
	/// </summary>
	public override Vector3? LookAtPoint
	{
		get
		{
			switch (Data.State)
			{
				case SurvivorData.SurvivorStates.Caught:
					if (StageScript.Instance.Monster != null)
					{
						return StageScript.Instance.Monster.Body.Head.transform.position;
					}
					break;
				case SurvivorData.SurvivorStates.Ghost_DisablingTotem:
					if (Data.TotemBeingDisabled != null)
					{
						return Data.TotemBeingDisabled.transform.position + new Vector3(0, 1.75f, 0);
					}
					break;
				case SurvivorData.SurvivorStates.UsingConsumibleItem:
					switch (Data.CurrentConsumibleItem)
					{
						case ConsumibleItems.Bait:
							// For bait, the point is 1.5 units in front of the survivor and 1.25
							// units up, roughly where the bait goes.
							return transform.position + transform.forward * 1.5f + new Vector3(0, 1.25f, 0);
					}
					break;
				case SurvivorData.SurvivorStates.ChargingBattery:
					if (Data.BatteryBeingUsed != null)
					{
						return Data.BatteryBeingUsed.transform.position + new Vector3(0, 0.15f, 0);
					}
					break;
				case SurvivorData.SurvivorStates.ReadingBook:
					if (Data.BookBeingRead != null)
					{
						return Data.BookBeingRead.transform.position + new Vector3(0, 0.15f, 0);
					}
					break;
				case SurvivorData.SurvivorStates.PerformingRitual:
					if (Data.PentagramBeingUsed != null)
					{
						return Data.PentagramBeingUsed.transform.position + new Vector3(0, 0.5f, 0);
					}
					break;
				case SurvivorData.SurvivorStates.PickingConsumible:
					if (Data.ConsumibleBeingPicked != null)
					{
						return Data.ConsumibleBeingPicked.transform.position + new Vector3(0, 0.15f, 0);
					}
					break;
				case SurvivorData.SurvivorStates.Ghost_OpeningFinaleKey:
				// Ghost and living survivors share the same look target for finale keys.
				case SurvivorData.SurvivorStates.OpeningFinaleKey:
					if (Data.FinaleKeyBeingOpened != null)
					{
						return Data.FinaleKeyBeingOpened.transform.position + new Vector3(0, 1.05f, 0);
					}
					break;
			}

			return base.LookAtPoint;
		}
	}

	/// <summary>
	/// Finds the two optional light children by name so that the survivor starts with the alive
	/// light on and the ghost light off.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		firstPersonCamera = GetComponent<MilkFirstPersonCamera>();

		Transform t = transform.Find("AliveLight");
		if (t != null)
		{
			aliveLight = t.gameObject;
			aliveLight.SetActive(true);
		}

		t = transform.Find("GhostLight");
		if (t != null)
		{
			ghostLight = t.gameObject;
			ghostLight.SetActive(false);
		}
	}

	/// <summary>
	/// Builds the survivor-specific data from the player's selection; the "as" cast gives null
	/// clothing if the selection's clothing is not a SurvivorClothingDefinition.
	/// </summary>
	public override void SetSelection(PlayerSelection ps)
	{
		base.SetSelection(ps);

		var survivorData = new SurvivorData(this, ps.Clothing as SurvivorClothingDefinition, ps.Flashlight);
		SetEntityData(survivorData);
	}

	/// <summary>
	/// Subscribes every SurvivorData event to its handler here; each extra call adds another
	/// subscription, so calling Init twice would run each handler twice.
	/// </summary>
	public override void Init()
	{
		base.Init();

		Data.OnRespawnAsGhost += new System.Action(OnRespawnAsGhost);
		Data.OnDisableTotem += new System.Action<Totem>(Data_OnDisableTotem);
		Data.OnPartnerSaved += new System.Action(Data_OnPartnerSaved);
		Data.OnStartDisableTotem += new System.Action<Totem>(Data_OnStartDisableTotem);
		Data.OnStartChargingBattery += new System.Action<PickableBattery>(Data_OnStartChargingBattery);
		Data.OnStartReadingBook += new System.Action<BookInstance>(Data_OnStartReadingBook);
		Data.OnStartPerformingRitual += new System.Action<RitualPentagramInstance>(Data_OnStartPerformingRitual);
		Data.OnBatteryCharged += new System.Action<SurvivorData, PickableBattery>(Data_OnBatteryCharged);
		Data.OnBookRead += new System.Action<BookInstance>(Data_OnBookRead);
		Data.OnRitualFinished += new System.Action<RitualPentagramInstance>(Data_OnRitualFinished);
		Data.OnStartPickingConsumible += new System.Action<PickableConsumible>(Data_OnStartPickingConsumible);
		Data.OnConsumiblePicked += new System.Action<SurvivorData, PickableConsumible, ConsumibleItems?>(Data_OnConsumiblePicked);
		Data.OnStartUsingConsumibleItem += new System.Action<ConsumibleItems>(Data_OnStartUsingConsumible);
		Data.OnUseConsumibleItem += new System.Action<ConsumibleItems>(Data_OnUseConsumible);
		Data.OnDropConsumibleItem += new System.Action<ConsumibleItems, bool>(Data_OnDropConsumibleItem);
		Data.OnUseFlashbang += new System.Action(Data_OnUseFlashbang);
		Data.OnStartOpeningFinaleKey += new System.Action<FinaleKeyInstance>(Data_OnStartOpeningFinaleKey);
		Data.OnFinaleKeyOpened += new System.Action<FinaleKeyInstance>(Data_OnFinaleKeyOpened);
		Data.OnScare += new System.Action<bool>(OnScare);
		Data.OnCaught += new System.Action(Data_OnCaught);
		Data.OnReleased += new System.Action(Data_OnReleased);
		Data.OnShout += new System.Action<bool, bool>(OnShout);
		Data.OnCrazy += new System.Action(OnCrazy);
		Data.OnDie += new System.Action(Data_OnDie);
		Data.OnPlaceBait += new System.Action(Data_OnPlaceBait);
	}

	/// <summary>
	/// Spawns the flashbang at the survivor's own position and facing, with this survivor passed as
	/// its owner.
	/// </summary>
	void Data_OnUseFlashbang()
	{
		StageScript.Instance.SpawnFlashbang(transform.position, transform.rotation, this);
	}

	/// <summary>
	/// After release, the survivor is moved to the nearest cairn. Only the non-remote copy does
	/// this, and other machines receive the result through CairnTeleported. If no cairn exists,
	/// nothing happens.
	/// </summary>
	void Data_OnReleased()
	{
		// search the closest cairn
		var cairn = StageScript.Instance.GetNearestSpecial<Cairn>(transform.position);
		if (cairn != null)
		{
			if (!IsRemote)
			{
				// limit the distance towards the cairn and pick a nearby recast position
				var target = cairn.transform.position;
				var dist = Vector3.Distance(target, transform.position);
				// Caps the jump: with a cairn 100 units away, the offset is shortened to 75 units
				// and the nearest recast navmesh node to that point becomes the target. If no node
				// is found, the target stays the cairn itself; under 75 units the cairn position
				// is always used.
				if (dist >= 75)
				{
					var mDir = target - transform.position;
					mDir = GameMath.VectorSetLength(mDir, 75);
					var nn = AstarPath.active.astarData.recastGraph.GetNearestForce(transform.position + mDir, Pathfinding.NNConstraint.Default);
					if (nn.node != null)
					{
						target = (Vector3)nn.node.position;
					}
				}

				// notice the teleport
				if (OnTeleport != null)
				{
					OnTeleport(this, SurvivorData.TeleportReason.Cairn, target, cairn.transform.position);
				}

				// rotate and teleport
				transform.rotation = Quaternion.AngleAxis(GameMath.RandomAngle() * Mathf.Rad2Deg, Vector3.up);
				transform.position = target;

				// notice the cairn
				cairn.Triggered(this);

				AddLog(LogEvent.Teleport);

				// notify the others
				if (StageScript.Instance.IsOnline && !IsRemote)
				{
					// The final position and the rotation are sent, so receivers reuse this exact
					// target and random yaw instead of recomputing them.
					StageScript.Instance.NetworkLogic.SendSurvivorCairnTeleport(this, cairn, target, transform.rotation);
				}

				// The cairn is used up by the teleport and removed from the stage's specials.
				var removed = StageScript.Instance.RemoveSpecial(cairn);
			}
		}
	}

	/// <summary>
	/// Replays a cairn teleport sent by another machine, using the position and rotation chosen
	/// there.
	/// </summary>
	public void CairnTeleported(Cairn c, Vector3 position, Quaternion rotation)
	{
		if (networkTransform != null)
		{
			// Tells the network transform about the jump before the transform moves.
			networkTransform.WasTeleported(position, rotation);
		}

		if (OnTeleport != null)
		{
			OnTeleport(this, SurvivorData.TeleportReason.Cairn, transform.position, position);
		}

		transform.position = position;
		transform.rotation = rotation;
		// Resets lastDistanceCheck to the new position, so the next distance measurement starts
		// here instead of spanning the jump.
		lastDistanceCheck = transform.position;

		// notice the cairn
		c.Triggered(this);

		AddLog(LogEvent.Teleport);

		var removed = StageScript.Instance.RemoveSpecial(c);
	}

	/// <summary>
	/// Replays a switch-places teleport; any action in progress is cancelled, because its target is
	/// no longer next to the survivor.
	/// </summary>
	public void SwitchPlacesTeleported(Vector3 position, Quaternion rotation)
	{
		if (networkTransform != null)
		{
			networkTransform.WasTeleported(position, rotation);
		}

		if (OnTeleport != null)
		{
			OnTeleport(this, SurvivorData.TeleportReason.SwitchPlaces, transform.position, position);
		}

		transform.position = position;
		transform.rotation = rotation;
		lastDistanceCheck = transform.position;
		if (Data.IsPerformingAction)
		{
			Data.CancelAction();
		}

		AddLog(LogEvent.Teleport);
	}

	void Data_OnPlaceBait()
	{
		Debug.Log("Survivor place bait");
		var dist = 1.5f;
		// Asks the stage for a spot 1.5 units away, passing 0.25 as its other distance argument,
		// so the bait is not placed inside geometry.
		var pos = StageScript.Instance.EnsurePlaceableDistance(this, dist, 0.25f);
		var bait = StageScript.Instance.PlaceBait(pos);
		// Bait strength follows the survivor's consumible effectiveness.
		bait.Modifier = Data.ConsumibleItemEffectiveness;
	}

	/// <summary>
	/// Removes the held model, then places the item. If the drop was manual in an online game, the
	/// non-remote copy only sends a request and nothing is placed here; the placement comes back
	/// through SurvivorDroppedConsumible. Offline, or on an automatic drop, the item is placed at
	/// once 1.4 units away.
	/// </summary>
	void Data_OnDropConsumibleItem(ConsumibleItems obj, bool manuallyDropped)
	{
		Body.RemoveConsumible();

		if (StageScript.Instance.IsOnline && manuallyDropped)
		{
			// dropped a consumible manually
			if (!IsRemote)
			{
				StageScript.Instance.NetworkLogic.SendSurvivorDropConsumible(this, obj);
			}
		}
		else
		{
			var dist = 1.4f;
			var pos = StageScript.Instance.EnsurePlaceableDistance(this, dist, 0.25f);

			// The new item's index equals the current consumible count, so with 3 consumibles on
			// the stage it becomes index 3.
			SurvivorDroppedConsumible(pos, (short)StageScript.Instance.Consumibles.Count, obj);
		}
	}

	/// <summary>
	/// Places a dropped consumible at a given position and index. On a remote copy, it first clears
	/// the held item in Data, which the local path has already done through Data's own drop.
	/// </summary>
	public void SurvivorDroppedConsumible(Vector3 position, short index, ConsumibleItems consumible)
	{
		if (IsRemote)
		{
			Data.DropConsumibleItem(true);
		}

		StageScript.Instance.PlaceConsumible(consumible, position, transform.rotation, index);
	}

	void Data_OnPartnerSaved()
	{
		if (IsLocal)
		{
			GameStats.Instance.PartnerSaved(Data);
		}
	}

	void Data_OnCaught()
	{
		AddLog(LogEvent.Caught);
	}

	/// <summary>
	/// Keeps the typed reference; data that is not SurvivorData leaves survivorData null.
	/// </summary>
	protected override void SetEntityData(EntityData data)
	{
		base.SetEntityData(data);

		survivorData = data as SurvivorData;
	}

	/// <summary>
	/// Completes a battery charge: the stage takes the battery, the interaction highlight is
	/// cleared, and stats count it only for the local player.
	/// </summary>
	void Data_OnBatteryCharged(SurvivorData survivor, PickableBattery obj)
	{
		Debug.Log("Survivor charged battery");

		StageScript.Instance.PickBattery(obj);

		Body.ClearInteractableObject();

		if (IsLocal)
		{
			GameStats.Instance.BatteryCharged(Data);
		}
	}

	void Data_OnConsumiblePicked(SurvivorData survivor, PickableConsumible obj, ConsumibleItems? previous)
	{
		Debug.Log("Survivor picked consumible");

		// A sabotaged pickup passes null instead of the previously held item to the stage.
		if (!obj.IsSabotaged)
		{
			StageScript.Instance.PickConsumible(obj, previous);
		}
		else
		{
			StageScript.Instance.PickConsumible(obj, null);
		}

		Body.ClearInteractableObject();

		// Only a pickup that is not sabotaged gets a held model, loaded from Resources by the item
		// type's model path, and only if the body has room for it.
		if (!obj.IsSabotaged && Body.CanPlaceConsumible)
		{
			string path = ConsumibleItemsHelper.GetConsumibleItemModelPath(obj.ConsumibleType);
			GameObject res = Resources.Load<GameObject>(path);
			Body.PlaceConsumible(res);
		}

		if (IsLocal)
		{
			GameStats.Instance.ConsumiblePicked(Data, obj);
		}
	}

	/// <summary>
	/// Finishing handlers follow one order: update the stage, clear the highlight, broadcast, log,
	/// then count stats locally.
	/// </summary>
	void Data_OnBookRead(BookInstance obj)
	{
		Debug.Log("Survivor read book");

		StageScript.Instance.ReadBook(this, obj);

		Body.ClearInteractableObject();

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorReadBook(this, obj);
		}

		AddLog(LogEvent.Book);

		if (IsLocal)
		{
			GameStats.Instance.FoundClue(Data);
		}
	}

	void Data_OnRitualFinished(RitualPentagramInstance obj)
	{
		Debug.Log("Survivor finished ritual");

		StageScript.Instance.RitualFinished(this, obj);

		Body.ClearInteractableObject();

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorFinishedRitual(this, obj);
		}

		AddLog(LogEvent.Ritual);

		if (IsLocal)
		{
			GameStats.Instance.FoundClue(Data);
		}
	}

	void Data_OnFinaleKeyOpened(FinaleKeyInstance obj)
	{
		Debug.Log("Survivor opened finale key");

		StageScript.Instance.FinaleKeyOpened(this, obj);

		Body.ClearInteractableObject();

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorOpenedFinaleKey(this, obj);
		}

		AddLog(LogEvent.FinaleKey);
	}

	void Data_OnUseConsumible(ConsumibleItems obj)
	{
		Debug.Log("Survivor used consumible");

		// The held model is removed as soon as the item is used.
		Body.RemoveConsumible();

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorUsedConsumible(this, obj);
		}
	}

	/// <summary>
	/// Start-of-action handlers only announce the start online; the action's state lives in Data,
	/// and remote copies enter it through the Started* methods.
	/// </summary>
	void Data_OnStartChargingBattery(PickableBattery obj)
	{
		Debug.Log("Survivor start charging battery");

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorStartChargeBattery(this, obj);
		}
	}

	void Data_OnStartReadingBook(BookInstance obj)
	{
		Debug.Log("Survivor start reading book");

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorStartReadingBook(this, obj);
		}
	}

	void Data_OnStartPerformingRitual(RitualPentagramInstance obj)
	{
		Debug.Log("Survivor start performing ritual");

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorStartPerformingRitual(this, obj);
		}
	}

	void Data_OnStartPickingConsumible(PickableConsumible obj)
	{
		Debug.Log("Survivor start picking consumible");

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorStartPickingConsumible(this, obj);
		}
	}

	void Data_OnStartOpeningFinaleKey(FinaleKeyInstance obj)
	{
		Debug.Log("Survivor start opening finale key");

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorStartOpeningFinaleKey(this, obj);
		}
	}

	void Data_OnStartUsingConsumible(ConsumibleItems obj)
	{
		Debug.Log("Survivor start picking consumible");

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorStartUsingConsumible(this, obj);
		}
	}

	void Data_OnStartDisableTotem(Totem obj)
	{
		Debug.Log("Survivor start disable totem");

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			// Totem messages go through the ghost-specific network calls, since only ghosts
			// disable totems.
			StageScript.Instance.NetworkLogic.SendGhostStartDisableTotem(this, obj);
		}
	}

	/// <summary>
	/// Completes a totem disable in the same order as the other finishing handlers.
	/// </summary>
	void Data_OnDisableTotem(Totem obj)
	{
		Debug.Log("Survivor disable totem");

		StageScript.Instance.DisableTotem(obj);

		Body.ClearInteractableObject();

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendGhostDisableTotem(this, obj);
		}

		AddLog(LogEvent.DisableTotem);

		if (IsLocal)
		{
			GameStats.Instance.DisableTotem(Data);
		}
	}

	/// <summary>
	/// Handles panic: it broadcasts, emits a shout-type noise that the monster and other survivors
	/// can hear, and logs it.
	/// </summary>
	void OnCrazy()
	{
		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorCrazy(this);
		}

		EmitNoise(NoiseTypes.Shout);

		AddLog(LogEvent.Panic);
	}

	/// <summary>
	/// Entry point for remote machines; it drives Data, which raises OnCrazy in turn.
	/// </summary>
	public void Crazy()
	{
		Data.Crazy();
	}

	/// <summary>
	/// Records the death on the stage, broadcasts it, logs, and adds a per-player stat for the
	/// local player.
	/// </summary>
	void Data_OnDie()
	{
		Debug.Log("Survivor dead");

		StageScript.Instance.SurvivorDead(this);

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorDead(this);
		}

		if (gameObject != null)
		{
			AddLog(LogEvent.Die);
		}

		if (IsLocal)
		{
			GameStats.Instance.AddDeath(Data);
		}

		// A detailed death record is added for every survivor copy, using the monster's character
		// and gamertag, so StageScript.Instance.Monster must exist here.
		GameStats.Instance.AddDeath(
			transform.position,
			Data.CharacterDefinition,
			StageScript.Instance.Monster.Data.CharacterDefinition,
			Selection.Gamertag,
			StageScript.Instance.Monster.Selection.Gamertag,
			Selection.Flashlight, Selection.FlashlightSkin,
			StageScript.Instance.CurrentLevelDefinition);
	}

	public void Dead()
	{
		Data.Die();
	}

	void OnScare(bool shout)
	{
		AddLog(LogEvent.Scare);

		// A scare emits noise only when it comes with a shout; the shout flag is sent over the
		// network too.
		if (shout)
		{
			EmitNoise(NoiseTypes.Shout);
		}

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorScare(this, shout);
		}
	}

	public void Scared(bool shout)
	{
		Data.Scare(shout);
	}

	/// <summary>
	/// Ghosts emit GhostShout and living survivors emit Shout; the network message does not carry
	/// either flag.
	/// </summary>
	void OnShout(bool isGhost, bool penalty)
	{
		if (!isGhost)
		{
			EmitNoise(NoiseTypes.Shout);
		}
		else
		{
			EmitNoise(NoiseTypes.GhostShout);
		}

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorShout(this);
		}

		if (IsLocal)
		{
			GameStats.Instance.AddShout(Data);
		}
	}

	/// <summary>
	/// Switches the body and lights to ghost form and hides the flashlight, which needs Start to
	/// have already cached it.
	/// </summary>
	void OnRespawnAsGhost()
	{
		Body.SetGhost();

		if (aliveLight != null)
		{
			aliveLight.SetActive(false);
		}

		if (ghostLight != null)
		{
			ghostLight.SetActive(true);
		}

		flashlight.gameObject.SetActive(false);

		StageScript.Instance.SurvivorRespawnAsGhost(this);
	}

	public FlashlightScript Flashlight
	{
		get { return flashlight; }
	}

	/// <summary>
	/// The flashlight is read from Body after base.Start, since the body's flashlight instance is
	/// needed.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		flashlight = Body.FlashlightInstance.GetComponent<FlashlightScript>();
	}

	/// <summary>
	/// Tests whether a point 0.875 units above this survivor is on the given camera's screen and
	/// not hidden by occluders. Distance is measured on the horizontal plane only, and anything
	/// beyond the far clip plane counts as not visible.
	/// </summary>
	public bool IsVisible(Camera cam)
	{
		var posL = transform.position + new Vector3(0, 0.875f, 0);
		var dirLC = posL - cam.transform.position;
		dirLC.y = 0;
		var distLC = dirLC.magnitude;

		if (distLC > cam.farClipPlane)
		{
			return false;
		}

		// distance check
		var distMul = 1.0f - Mathf.Clamp01(distLC / cam.farClipPlane);

		dirLC.y = 0;
		dirLC.Normalize();

		// if out of screen or something is blocking
		RaycastHit hit = new RaycastHit();
		bool visible = true;
		var posSC = cam.WorldToScreenPoint(posL);
		// On screen means in front of the camera (z > 0) and strictly inside the pixel rectangle.
		if (posSC.z > 0 && posSC.x > 0 && posSC.y > 0 && posSC.x < cam.pixelWidth && posSC.y < cam.pixelHeight)
		{
			// The occlusion ray runs level from the camera's position along the flattened
			// direction and is as long as the horizontal distance; any occluder hit hides the
			// survivor.
			if (Physics.Raycast(cam.transform.position, dirLC, out hit, distLC, 1 << GameGlobals.LayerOccluder))
			{
				visible = false;
			}
		}
		else
		{
			visible = false;
		}

		return visible;
	}

	/// <summary>
	/// Returns how strongly this survivor's flashlight lights the monster, from 0 to 1. It is 0
	/// unless the survivor is in the standard state, the light is on, and the survivor is not
	/// forced to run forward. The best score over all of the monster's visibility points is
	/// returned.
	/// </summary>
	public float GetFlashlightVisibility(MonsterController monster)
	{
		if (Data.State != SurvivorData.SurvivorStates.Standard)
		{
			return 0;
		}

		if (!Data.FlashlightOn)
		{
			return 0;
		}

		if (Data.IsForcedToRunForward)
		{
			return 0;
		}

		var survivorPos = Body.Head.transform.position;
		var monsterPos = monster.transform.position;
		var dist = Vector3.Distance(survivorPos, monsterPos);

		// Battery scales range from 70% to 100%; for example, range 10 at half battery gives 10 ×
		// 0.85 = 8.5.
		var range = Data.FlashlightRange * Mathf.Lerp(0.7f, 1f, Data.BatteryLife.Progress);

		// The cutoff distance is ten times that range: 85 units in the example, so a monster 60
		// units away gives 60 / 85 ≈ 0.706.
		var distNormality = dist / (10 * range);

		if (distNormality > 1)
		{
			return 0;
		}

		int len = monster.VisibilityTransform.Length;
		var forward = transform.forward;
		// Uses the body's yaw with the first-person camera's pitch, so looking up or down aims the
		// beam.
		forward.y = firstPersonCamera.Camera.transform.forward.y;
		forward.Normalize();

		var fov = 0.1f;
		fov *= Data.FlashlightArea;
		// Cone threshold on the dot product: FlashlightArea 1 gives 1 - 0.1 = 0.9, about 26
		// degrees either side of the aim.
		fov = (1 - fov);

		float flashlightVisibility = 0;

		for (int i = 0; i < len; ++i)
		{
			// Inside this loop, "transform" is the monster's visibility point and hides this
			// survivor's own transform.
			var transform = monster.VisibilityTransform[i];
			var tp = transform.transform.position;

			var direction = tp - survivorPos;
			direction.Normalize();

			var dotCameraForward = Mathf.Clamp01(Vector3.Dot(forward, direction));
			if (dotCameraForward < fov)
			{
				continue;
			}

			// is it in the screen
			var movement = characterMovement as ICameraMovement;
			if (movement != null)
			{
				var camera = movement.Camera;

				var screenPos = camera.WorldToScreenPoint(transform.transform.position);
				if (screenPos.z < 0 || screenPos.x < 0 || screenPos.y < 0 || screenPos.x > camera.pixelWidth || screenPos.y > camera.pixelHeight)
				{
					continue;
				}
			}

			// occluding the monster
			var hit = new RaycastHit();
			var visible = false;
			// The ray is limited to the distance to the monster's root, computed above, and checks
			// only the occluder layer.
			if (!Physics.Raycast(survivorPos, direction, out hit, dist, 1 << GameGlobals.LayerOccluder))
			{
				visible = true;
			}

			if (visible)
			{
				// Full strength up to half the cutoff, then fading to 0.25 at the cutoff. In the
				// example, InverseLerp(1, 0.5, 0.706) ≈ 0.588, giving 0.25 + 0.75 × 0.588 ≈ 0.69.
				flashlightVisibility = System.Math.Max(flashlightVisibility, Mathf.Lerp(0.25f, 1f, Mathf.InverseLerp(1, 0.5f, distNormality)));
			}
		}

		return flashlightVisibility;
	}

	/// <summary>
	/// Only non-remote survivors with a camera update what they see: monster visibility, the sum
	/// over all totems, and specials weighted by their InsanityFactor. SpecialCanScare is true if
	/// any visible special can scare.
	/// </summary>
	void updateVisibility()
	{
		if (!StageScript.HasInstance || StageScript.Instance.Monster == null)
		{
			return;
		}

		if (!IsRemote)
		{
			var movement = characterMovement as ICameraMovement;
			if (movement != null)
			{
				var monster = StageScript.Instance.Monster;
				Data.CurrentMonsterVisibility = monster.GetVisibility(movement.Camera, this);

				var totemVis = 0f;
				foreach (var t in StageScript.Instance.Totems)
				{
					totemVis += t.GetVisibility(movement.Camera);
				}

				Data.CurrentTotemVisibility = totemVis;

				var specialVis = 0f;
				var specialCanScare = false;
				foreach (var s in StageScript.Instance.Specials)
				{
					var vis = s.GetVisibility(movement.Camera, this);
					if (vis > 0f)
					{
						specialVis += vis * s.InsanityFactor;

						if (s.CanScare)
						{
							specialCanScare = true;
						}
					}
				}

				Data.CurrentSpecialVisibility = specialVis;
				Data.SpecialCanScare = specialCanScare;
			}
		}
	}

	/// <summary>
	/// Counts the other living survivors more than 20 units away; null entries in the list are
	/// skipped.
	/// </summary>
	void updateFarInvestigators()
	{
		// far away other survivor
		var count = StageScript.Instance.Survivors.Count;
		var far = 0;
		for (int i = 0; i < count; ++i)
		{
			var other = StageScript.Instance.Survivors[i];
			// it might be a remote one
			if (other == null || !other.Data.IsAlive)
			{
				continue;
			}

			// not me
			if (other == this)
			{
				continue;
			}

			var distance = Vector3.Distance(other.transform.position, transform.position);
			if (distance > 20f)
			{
				++far;
			}
		}

		Data.FarAwaySurvivors = far;
	}

	void updateFlashlight()
	{
		// A switch press toggles the light only while alive and idle.
		if (Data.IsAliveAndIdle && Movement.FlashlightSwitch)
		{
			Data.SetFlashlight(!Data.FlashlightOn);
		}
	}

	void updateShout()
	{
		if (Data.CanMove && Movement.Shout)
		{
			Data.Shout();
		}
	}

	public void Shout()
	{
		Data.Shout();
	}

	void updateRunning()
	{
		Data.IsRunning = Movement.IsRunning;
	}

	/// <summary>
	/// Finds the closest other survivor, living only when alive is true, by comparing squared
	/// distances and taking one square root at the end. With others at 3 and 5 units (9 and 25
	/// squared), it returns the first and distance 3. With no match, it returns null and distance
	/// 0.
	/// </summary>
	public SurvivorController GetNearestSurvivor(bool alive, out float distance)
	{
		var minSqmag = float.MaxValue;
		SurvivorController minObj = null;
		var position = transform.position;

		foreach (var s in StageScript.Instance.Survivors)
		{
			if (s == null)
			{
				continue;
			}

			if (s == this)
			{
				continue;
			}

			if (alive && !s.Data.IsAlive)
			{
				continue;
			}

			var obj = s.gameObject;
			var sqmag = Vector3.SqrMagnitude(obj.transform.position - position);
			if (sqmag < minSqmag)
			{
				minSqmag = sqmag;
				minObj = s;
			}
		}

		// Uses Unity's object truth test, which is false for null or destroyed objects.
		if (minObj)
		{
			distance = Mathf.Sqrt(minSqmag);
		}
		else
		{
			distance = 0;
		}

		return minObj;
	}

	/// <summary>
	/// Picks the object the survivor may interact with: the nearest candidate, if it is close
	/// enough for its kind and within 60 degrees of the survivor's horizontal facing (dot &gt;
	/// 0.5). Returns null otherwise.
	/// </summary>
	protected override GameObject CheckInteractableObject(Vector3 cameraPosition)
	{
		var position = transform.position + new Vector3(0, 0.875f, 0);

		if (Data.IsAliveAndIdle)
		{
			if (Data.CanInteract)
			{
				float distance;
				var go = StageScript.Instance.GetNearestSurvivorInteractable(position, out distance);
				if (go != null)
				{
					// Outer gate of 4 units, then a stricter per-kind limit: 2 for specials,
					// finale keys and combination locks, 4 for pentagrams, and 1.5 for everything
					// else.
					var _distance = 4f;
					if (distance <= _distance)
					{
						var gi = go.GetComponent<GoalInstance>();
						var distanceCheck = 1.5f;

						var specialInstance = go.GetComponent<Special>();
						var finaleKey = go.GetComponent<FinaleKeyInstance>();

						if (specialInstance != null)
						{
							distanceCheck = 2f;
						}
						else if (finaleKey != null)
						{
							distanceCheck = 2f;
						}
						else if (gi != null)
						{
							if (gi is CombinationLockInstance)
							{
								distanceCheck = 2f;
							}
							else if (gi is RitualPentagramInstance)
							{
								distanceCheck = 4f;
							}
						}

						if (IsBot)
						{
							// Bots get one extra unit, capped at 4; a plain object goes 1.5 → 2.5,
							// and a pentagram stays at 4. The strict "<" below means exactly 4
							// units is still too far.
							distanceCheck = System.Math.Min(distanceCheck + 1f, _distance);
						}

						if (distance < distanceCheck)
						{
							if (Vector2.Dot(transform.forward._XZ(), (go.transform.position - transform.position)._XZ().normalized) > 0.5f)
							{
								return go;
							}
						}
					}
				}
			}
		}
		else if (Data.IsGhostAndIdle)
		{
			float distance;
			var go = StageScript.Instance.GetNearestGhostInteractable(position, out distance);
			if (go != null)
			{
				var _distance = 3f;
				if (distance <= _distance)
				{
					var distanceCheck = 1.5f;

					var finaleKey = go.GetComponent<FinaleKeyInstance>();
					if (finaleKey != null)
					{
						if (!Data.CanOpenFinaleKeys)
						{
							return null;
						}

						distanceCheck = 2f;
					}
					else
					{
						var specialInstance = go.GetComponent<Special>();
						if (specialInstance != null)
						{
							distanceCheck = 2f;
						}
						else
						{
							var totem = go.GetComponent<Totem>();
							if (totem != null)
							{
								// Totems allow up to 3 units but are rejected closer than 1.35,
								// below.
								distanceCheck = 3f;
							}
						}
					}

					if (distance < distanceCheck)
					{
						if (Vector2.Dot(transform.forward._XZ(), (go.transform.position - transform.position)._XZ().normalized) > 0.5f)
						{
							// occlude in case of totem
							var totem = go.GetComponent<Totem>();
							if (totem != null)
							{
								if (distance < 1.35f)
								{
									// too close
									return null;
								}

								// Casts from the camera toward a point 1.75 units above the totem;
								// an occluder hit hides it only when the collider is not part of
								// the totem itself.
								var dir = (go.transform.position + new Vector3(0, 1.75f, 0) - cameraPosition);
								RaycastHit hit;
								var occluded = false;
								if (Physics.Raycast(new Ray(cameraPosition, Vector3.Normalize(dir)), out hit, dir.magnitude, 1 << GameGlobals.LayerOccluder))
								{
									if (hit.collider.GetComponentInParent<Totem>() == null)
									{
										occluded = true;
									}
								}

								if (occluded)
								{
									return null;
								}
							}

							return go;
						}
					}
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Running emits at most one noise a second, scaled by RunningNoiseFactor.
	/// </summary>
	void updateNoise()
	{
		// Running emits noise at most once a second.
		if (Movement.IsRunning && Time.time - lastNoiseEmission > 1)
		{
			lastNoiseEmission = Time.time;
			EmitNoise(NoiseTypes.Run, Data.RunningNoiseFactor);
		}
	}

	/// <summary>
	/// Sends a noise to the monster, with this survivor's Stealth and the factor scaled by the
	/// monster's Instinct, and to every other survivor, with stealth 1 and the factor scaled by
	/// that survivor's Hearing. Survivors react only to the types CanHearNoiseType allows.
	/// </summary>
	void EmitNoise(NoiseTypes type, float noiseFactor = 1)
	{
		// on the monster
		if (StageScript.Instance.Monster != null)
		{
			StageScript.Instance.Monster.CheckNoise(transform.position, type, this,
				Data.Stealth,
				noiseFactor * StageScript.Instance.Monster.Data.Instinct);
		}

		// on every survivor
		foreach (var s in StageScript.Instance.Survivors)
		{
			if (s != null && s != this)
			{
				s.CheckNoise(transform.position, type, this, 1, noiseFactor * s.Data.Hearing);
			}
		}
	}

	/// <summary>
	/// Local entry: remote copies ignore it, so only the owning machine applies the effect and
	/// broadcasts it; DidEnterPheromones is the receiving side.
	/// </summary>
	public void EnteredPheromones()
	{
		if(IsRemote)
		{
			return;
		}

		Data.EnteredPheromones();

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorEnteredPheromones(this);
		}
	}

	public void DidEnterPheromones()
	{
		Data.EnteredPheromones();
	}

	/// <summary>
	/// Leaves footprints only for a living survivor with the flashlight on, after each move of at
	/// least 1 unit. If the ground ray misses, lastFootprintPos is kept so the next frame tries
	/// again, but the side still flips.
	/// </summary>
	void updateFootprint()
	{
		if (!Data.IsGhost && Data.FlashlightOn)
		{
			var pos = transform.position;
			if (Vector3.Distance(lastFootprintPos, pos) >= 1)
			{
				var pp = pos + transform.right * (lastFootprintOffset ? 0.2f : -0.2f);

				// raycast the position to see if we are on the ground
				var onTheGround = Physics.Raycast(new Ray(pp + new Vector3(0, 0.1f, 0), Vector3.down), out RaycastHit hit, 2f, 1 << GameGlobals.LayerOccluder | 1 << GameGlobals.LayerCollider);
				if (onTheGround)
				{
					var footprint = Resources.Load<GameObject>("FX/Footprint");
					var instance = Instantiate(footprint,
						hit.point + new Vector3(0, 0.02f, 0), Quaternion.LookRotation(hit.normal, transform.forward));

					var footPrintsRoot = FootprintsRoot.Instance;
					instance.transform.parent = footPrintsRoot.transform;

					// flip every other
					if (!lastFootprintOffset)
					{
						instance.transform.localScale = new Vector3(-1, 1, 1);
					}

					var script = instance.GetComponent<Footprint>();
					// Lifetime grows with the monster's Instinct and shrinks with Stealth:
					// instinct 1 and stealth 1.5 give 30 × 1 / 1.5 = 20.
					script.Duration = 30 * StageScript.Instance.Monster.Data.Instinct / Data.Stealth;
					script.Survivor = this;
					lastFootprintPos = pos;
				}

				lastFootprintOffset = !lastFootprintOffset;
			}
		}
	}

	/// <summary>
	/// On a compass press, it updates Data, raises OnUseCompass, counts local stats, and
	/// broadcasts; UsedCompass is the replay that only updates Data.
	/// </summary>
	void updateCompass()
	{
		if (Data.CanUseCompass && Movement.Compass)
		{
			Data.UsedCompass();

			if (OnUseCompass != null)
			{
				OnUseCompass();
			}

			if (IsLocal)
			{
				GameStats.Instance.UseCompass(Data);
			}

			if (StageScript.Instance.IsOnline && !IsRemote)
			{
				StageScript.Instance.NetworkLogic.SendSurvivorUseCompass(this);
			}
		}
	}

	public void UsedCompass()
	{
		Data.UsedCompass();
	}

	/// <summary>
	/// Cancels the running action on input; online remote copies never cancel from here, since
	/// their cancel arrives through CancelAction.
	/// </summary>
	void updateCancel()
	{
		if (Data.IsPerformingAction && Data.CanCancelAction)
		{
			if (StageScript.Instance.IsOnline && IsRemote)
			{
				return;
			}

			if (Movement.Cancel)
			{
				Data.CancelAction();

				if (StageScript.Instance.IsOnline && !IsRemote)
				{
					StageScript.Instance.NetworkLogic.SendSurvivorCancelAction(this);
				}
			}
		}
	}

	/// <summary>
	/// Same cancel rules as updateCancel, without waiting for input.
	/// </summary>
	public void DoCancelAction()
	{
		if (Data.IsPerformingAction && Data.CanCancelAction)
		{
			if (StageScript.Instance.IsOnline && IsRemote)
			{
				return;
			}

			Data.CancelAction();

			if (StageScript.Instance.IsOnline && !IsRemote)
			{
				StageScript.Instance.NetworkLogic.SendSurvivorCancelAction(this);
			}
		}
	}

	public void CancelAction()
	{
		Data.CancelAction();
	}

	/// <summary>
	/// Dispatches on the components of the highlighted object in a fixed order, and the first match
	/// wins. An object with several of these components is handled by the earliest check. Living
	/// survivors also need CanInteract; the ghost branch has its own, shorter list.
	/// </summary>
	protected override void Interact()
	{
		if (OnInteract != null)
		{
			OnInteract();
		}

		if (Data.IsAliveAndIdle)
		{
			if (Data.CanInteract)
			{
				var tape = Body.InteractableObject.GetComponent<TapeInstance>();
				if (tape != null)
				{
					PickTape(tape);
					return;
				}

				var book = Body.InteractableObject.GetComponent<BookInstance>();
				if (book != null)
				{
					// Actions that run over time clear the highlight and hand over to Data;
					// instant ones go through helpers that clear it themselves.
					Body.ClearInteractableObject();
					Data.ReadBook(book);
					return;
				}

				var clockButton = Body.InteractableObject.GetComponent<CombinationLockButtonInstance>();
				if (clockButton != null)
				{
					PushCombinationButton(clockButton);
					return;
				}

				var clock = Body.InteractableObject.GetComponent<CombinationLockInstance>();
				if (clock != null)
				{
					PushCombinationLock(clock);
					return;
				}

				var ritualItem = Body.InteractableObject.GetComponent<RitualItemInstance>();
				if (ritualItem != null)
				{
					PickRitualItem(ritualItem);
					return;
				}

				var pentagram = Body.InteractableObject.GetComponent<RitualPentagramInstance>();
				if (pentagram != null)
				{
					Body.ClearInteractableObject();
					Data.PerformRitual(pentagram);
					return;
				}

				var battery = Body.InteractableObject.GetComponent<PickableBattery>();
				if (battery != null)
				{
					Body.ClearInteractableObject();
					Data.ChargeBattery(battery);
					return;
				}

				var item = Body.InteractableObject.GetComponent<PickableConsumible>();
				if (item != null)
				{
					Body.ClearInteractableObject();
					Data.PickConsumible(item);
					return;
				}

				var decoy = Body.InteractableObject.GetComponent<Decoy>();
				if (decoy != null)
				{
					RemoveDecoy(decoy);
					return;
				}

				var cairn = Body.InteractableObject.GetComponent<Cairn>();
				if (cairn != null)
				{
					RemoveCairn(cairn);
					return;
				}

				var scarecrow = Body.InteractableObject.GetComponent<Scarecrow>();
				if (scarecrow != null)
				{
					RemoveScarecrow(scarecrow);
					return;
				}

				var emp = Body.InteractableObject.GetComponent<EMP>();
				if (emp != null)
				{
					RemoveEMP(emp);
					return;
				}

				var finaleKey = Body.InteractableObject.GetComponent<FinaleKeyInstance>();
				if (finaleKey != null)
				{
					Body.ClearInteractableObject();
					Data.OpenFinaleKey(finaleKey);
					return;
				}

				var mandrake = Body.InteractableObject.GetComponent<Mandrake>();
				if (mandrake != null)
				{
					RemoveMandrake(mandrake);
					return;
				}
			}
		}
		else if (Data.IsGhost)
		{
			var totem = Body.InteractableObject.GetComponent<Totem>();
			if (totem != null)
			{
				Body.ClearInteractableObject();
				Data.DisableTotem(totem);
				return;
			}

			var decoy = Body.InteractableObject.GetComponent<Decoy>();
			if (decoy != null)
			{
				RemoveDecoy(decoy);
				return;
			}

			var cairn = Body.InteractableObject.GetComponent<Cairn>();
			if (cairn != null)
			{
				RemoveCairn(cairn);
				return;
			}

			var finaleKey = Body.InteractableObject.GetComponent<FinaleKeyInstance>();
			if (finaleKey != null)
			{
				Body.ClearInteractableObject();
				Data.OpenFinaleKey(finaleKey);
				return;
			}

			var spikes = Body.InteractableObject.GetComponent<Spikes>();
			if (spikes != null)
			{
				RemoveSpikes(spikes);
				return;
			}

			var emp = Body.InteractableObject.GetComponent<EMP>();
			if (emp != null)
			{
				RemoveEMP(emp);
				return;
			}

			var mandrake = Body.InteractableObject.GetComponent<Mandrake>();
			if (mandrake != null)
			{
				RemoveMandrake(mandrake);
				return;
			}
		}
	}

	/// <summary>
	/// The stage decides whether the tape counts; the highlight is cleared either way, and the rest
	/// happens only on success.
	/// </summary>
	void PickTape(TapeInstance tape)
	{
		var result = StageScript.Instance.FindTape(this, tape);
		Body.ClearInteractableObject();

		if (result)
		{
			Data.TapeFound();

			AddLog(LogEvent.Tape);

			if (StageScript.Instance.IsOnline)
			{
				StageScript.Instance.NetworkLogic.SendTapeFound(this, tape);
			}

			if (IsLocal)
			{
				GameStats.Instance.FoundClue(Data);
			}
		}
	}

	void PushCombinationButton(CombinationLockButtonInstance button)
	{
		bool final;
		// Pushed reports whether the press took effect and, through final, whether it was the last
		// one.
		var result = button.Pushed(out final);

		Body.ClearInteractableObject();

		if (result)
		{
			StageScript.Instance.CombinationLockButtonPushed(this, button, final);
			if (StageScript.Instance.IsOnline)
			{
				StageScript.Instance.NetworkLogic.SendCombinationButtonPushed(this, button);
			}
		}
	}

	/// <summary>
	/// Replay of a button press from another machine; it skips the highlight and the network.
	/// </summary>
	public void CombinationButtonPushed(CombinationLockButtonInstance button)
	{
		bool final;
		var result = button.Pushed(out final);
		if (result)
		{
			StageScript.Instance.CombinationLockButtonPushed(this, button, final);
		}
	}

	void PushCombinationLock(CombinationLockInstance cLock)
	{
		// Opening is tried only when the lock reports it can be opened; the stage's own result
		// then decides logging and broadcast.
		var result = cLock.CanBeOpen;

		Body.ClearInteractableObject();

		if (result)
		{
			result = StageScript.Instance.CombinationLockOpened(this, cLock);

			if (result)
			{
				AddLog(LogEvent.CombinationLock);

				if (StageScript.Instance.IsOnline)
				{
					StageScript.Instance.NetworkLogic.SendCombinationLockOpened(this, cLock);
				}
			}
			else
			{
				Debug.LogError("Something went wrong with combination locks!");
			}

			if (IsLocal)
			{
				GameStats.Instance.FoundClue(Data);
			}
		}
	}

	/// <summary>
	/// Replay of a lock opening; only logs on success.
	/// </summary>
	public void CombinationLockOpened(CombinationLockInstance cLock)
	{
		var result = StageScript.Instance.CombinationLockOpened(this, cLock);
		if (result)
		{
			AddLog(LogEvent.CombinationLock);
		}
	}

	void PickRitualItem(RitualItemInstance item)
	{
		var result = item.Pick();

		Body.ClearInteractableObject();

		if (result)
		{
			StageScript.Instance.RitualItemPicked(this, item);

			if (StageScript.Instance.IsOnline)
			{
				StageScript.Instance.NetworkLogic.SendRitualItemPicked(this, item);
			}
		}
	}

	/// <summary>
	/// Replay of a ritual item pickup, without the network send.
	/// </summary>
	public void RitualItemPicked(RitualItemInstance item)
	{
		var result = item.Pick();
		if (result)
		{
			StageScript.Instance.RitualItemPicked(this, item);
		}
	}

	/// <summary>
	/// Only the host judges egg breaking and broadcasts it; other machines apply it through
	/// BrokenEggNet.
	/// </summary>
	public void BrokenEgg(EggInstance egg)
	{
		if (!StageScript.Instance.IsHost)
		{
			return;
		}

		var result = StageScript.Instance.BrokenEgg(this, egg);

		if (result)
		{
			Debug.Log("Egg Broken");

			AddLog(LogEvent.Egg);

			if (StageScript.Instance.IsOnline)
			{
				StageScript.Instance.NetworkLogic.SendEggBroken(this, egg);
			}

			if (IsLocal)
			{
				GameStats.Instance.FoundClue(Data);
			}
		}
	}

	public void BrokenEggNet(EggInstance egg)
	{
		var result = StageScript.Instance.BrokenEgg(this, egg);
		if (result)
		{
			Debug.Log("Egg Broken");

			AddLog(LogEvent.Egg);

			if (IsLocal)
			{
				GameStats.Instance.FoundClue(Data);
			}
		}
	}

	/// <summary>
	/// Removing a decoy, cairn or spikes also reports a set-off trap to the monster's data;
	/// scarecrows, EMPs and mandrakes do not.
	/// </summary>
	public void RemoveDecoy(Decoy decoy)
	{
		if (decoy == null)
		{
			return;
		}

		var result = StageScript.Instance.RemoveSpecial(decoy);

		Body.ClearInteractableObject();

		// Broadcast and trap report happen only when the stage actually removed the special.
		if (result)
		{
			if (StageScript.Instance.IsOnline && !IsRemote)
			{
				StageScript.Instance.NetworkLogic.SendRemoveDecoy(this, decoy);
			}

			StageScript.Instance.Monster.Data.TrapSetOff();
		}
	}

	public void RemoveCairn(Cairn cairn)
	{
		if (cairn == null)
		{
			return;
		}

		var result = StageScript.Instance.RemoveSpecial(cairn);

		Body.ClearInteractableObject();

		if (result)
		{
			if (StageScript.Instance.IsOnline && !IsRemote)
			{
				StageScript.Instance.NetworkLogic.SendRemoveCairn(this, cairn);
			}

			StageScript.Instance.Monster.Data.TrapSetOff();
		}
	}

	public void RemoveSpikes(Spikes spikes)
	{
		if (spikes == null)
		{
			return;
		}

		var result = StageScript.Instance.RemoveSpecial(spikes);

		Body.ClearInteractableObject();

		if (result)
		{
			if (StageScript.Instance.IsOnline && !IsRemote)
			{
				StageScript.Instance.NetworkLogic.SendRemoveSpikes(this, spikes);
			}

			StageScript.Instance.Monster.Data.TrapSetOff();
		}
	}

	public void RemoveScarecrow(Scarecrow scarecrow)
	{
		if (scarecrow == null)
		{
			return;
		}

		var result = StageScript.Instance.RemoveSpecial(scarecrow);

		Body.ClearInteractableObject();

		if (result)
		{
			if (StageScript.Instance.IsOnline && !IsRemote)
			{
				StageScript.Instance.NetworkLogic.SendRemoveScarecrow(this, scarecrow);
			}
		}
	}

	public void RemoveEMP(EMP emp)
	{
		if (emp == null)
		{
			return;
		}

		var result = StageScript.Instance.RemoveSpecial(emp);

		Body.ClearInteractableObject();

		if (result)
		{
			if (StageScript.Instance.IsOnline && !IsRemote)
			{
				StageScript.Instance.NetworkLogic.SendRemoveEMP(this, emp);
			}
		}
	}

	public void RemoveMandrake(Mandrake mandrake)
	{
		if (mandrake == null)
		{
			return;
		}

		var result = StageScript.Instance.RemoveSpecial(mandrake);

		Body.ClearInteractableObject();

		if (result)
		{
			if (StageScript.Instance.IsOnline && !IsRemote)
			{
				StageScript.Instance.NetworkLogic.SendRemoveMandrake(this, mandrake);
			}
		}
	}

	/// <summary>
	/// Trigger* methods run only on the non-remote copy; the matching Triggered* methods do the
	/// work and also serve as the receiving side.
	/// </summary>
	public void TriggerEMP(EMP emp, List<SurvivorController> affected)
	{
		if (IsRemote)
		{
			return;
		}

		TriggeredEMP(emp, affected);
	}

	public void TriggeredEMP(EMP emp, List<SurvivorController> affected)
	{
		if (emp == null)
		{
			return;
		}

		// The EMP acts on the affected survivors before it is removed; the list is sent along so
		// other machines affect the same survivors.
		emp.Triggered(affected);

		var result = StageScript.Instance.RemoveSpecial(emp);

		if (result)
		{
			if (StageScript.Instance.IsOnline && !IsRemote)
			{
				StageScript.Instance.NetworkLogic.SendTriggerEMP(this, emp, affected);
			}
		}
	}

	public void TriggerMandrake(Mandrake mandrake)
	{
		if (IsRemote)
		{
			return;
		}

		TriggeredMandrake(mandrake);
	}

	public void TriggeredMandrake(Mandrake mandrake)
	{
		if (mandrake == null)
		{
			return;
		}

		// Unlike the other triggered specials, the mandrake is not removed here.
		mandrake.Triggered();

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendTriggerMandrake(this, mandrake);
		}
	}

	public void TriggerSpikes(Spikes spikes)
	{
		if (IsRemote)
		{
			return;
		}

		TriggeredSpikes(spikes);
	}

	public void TriggeredSpikes(Spikes spikes)
	{
		if (spikes == null)
		{
			return;
		}

		spikes.Triggered(this);

		var result = StageScript.Instance.RemoveSpecial(spikes);

		if (result)
		{
			if (StageScript.Instance.IsOnline && !IsRemote)
			{
				StageScript.Instance.NetworkLogic.SendTriggerSpikes(this, spikes);
			}
		}
	}

	public void TriggerScarecrow(Scarecrow sc, List<SurvivorController> affected)
	{
		if (IsRemote)
		{
			return;
		}

		TriggeredScarecrow(sc, affected);
	}

	public void TriggeredScarecrow(Scarecrow sc, List<SurvivorController> affected)
	{
		if (sc == null)
		{
			return;
		}

		sc.Triggered(affected);

		var result = StageScript.Instance.RemoveSpecial(sc);

		if (result)
		{
			if (StageScript.Instance.IsOnline && !IsRemote)
			{
				StageScript.Instance.NetworkLogic.SendTriggerScarecrow(this, sc, affected);
			}
		}
	}

	public void TapePicked(TapeInstance tape)
	{
		var result = StageScript.Instance.FindTape(this, tape);

		if (result)
		{
			Data.TapeFound();

			AddLog(LogEvent.Tape);
		}
	}

	public void DisabledTotem(Totem totem)
	{
		Data.DisabledTotem();
	}

	public void UsedConsumible(ConsumibleItems consumible)
	{
		Data.UsedConsumibleItem(consumible);
	}

	public void ChargedBattery(PickableBattery battery)
	{
		Data.ChargedBattery();
	}

	/// <summary>
	/// Online and not remote, it only sends the message; offline or remote, it applies
	/// Data.ChargedBattery directly.
	/// </summary>
	public void SendChargedBattery()
	{
		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorChargedBattery(this, Data.BatteryBeingUsed);
		}
		else
		{
			Data.ChargedBattery();
		}
	}

	public void BookRead(BookInstance book)
	{
		Data.BookRead();
	}

	public void RitualFinished(RitualPentagramInstance pentagram)
	{
		Data.RitualFinished();
	}

	public void ConsumiblePicked(PickableConsumible consumible)
	{
		Data.ConsumiblePicked();
	}

	/// <summary>
	/// Same split as SendChargedBattery, for consumible pickups.
	/// </summary>
	public void SendConsumiblePicked(PickableConsumible consumible)
	{
		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorPickedConsumible(this, consumible);
		}
		else
		{
			Data.ConsumiblePicked();
		}
	}

	public void OpenedFinaleKey(FinaleKeyInstance keyInstance)
	{
		Data.OpenedFinaleKey();
		AddLog(LogEvent.FinaleKey);
	}

	/// <summary>
	/// Survivors hear only shouts, from living survivors or ghosts; every other noise type is
	/// ignored.
	/// </summary>
	protected override bool CanHearNoiseType(NoiseTypes type)
	{
		switch (type)
		{
			case NoiseTypes.GhostShout:
			case NoiseTypes.Shout:
				return true;
			default:
				break;
		}

		return false;
	}

	/// <summary>
	/// Fills the battery and every cooldown bar back to full.
	/// </summary>
	public void ResetPowers()
	{
		Data.BatteryLife.MaxOut();
		Data.LightstickCooldown.MaxOut();
		Data.CompassCooldown.MaxOut();
		Data.ShoutCooldown.MaxOut();
		Data.GhostLightCooldown.MaxOut();
	}

	void updateLightStick()
	{
		// A lightstick is dropped 1 unit above the survivor, and the input decides whether it
		// drops in place. A ghost light is placed 1.5 units away through EnsurePlaceableDistance.
		if (Data.CanUseLightstick && Movement.Lightstick(out bool dropInPlace))
		{
			DropLightstick(transform.position + Vector3.up, transform.rotation, dropInPlace);
		}
		else if (Data.CanUseGhostLight && Movement.Lightstick(out dropInPlace))
		{
			var pos = StageScript.Instance.EnsurePlaceableDistance(this, 1.5f, 0.25f, false);
			DropGhostLight(pos, transform.rotation);
		}
	}

	void updateConsumibleItem()
	{
		// Dropping is checked first, so it takes priority over use in the same frame.
		if (Data.CanDropConsumibleItem && Movement.DropConsumibleItem)
		{
			Data.DropConsumibleItem(true);
		}
		else if (Data.CanUseConsumibleItem && Movement.ConsumibleItem)
		{
			Data.UseConsumibleItem();
		}
	}

	/// <summary>
	/// Serves both the local and the replay path: it spawns with the selected lightstick colour and
	/// updates Data. It broadcasts only when this copy is not remote and counts stats only when
	/// local.
	/// </summary>
	public void DropLightstick(Vector3 position, Quaternion rotation, bool dropInPlace)
	{
		StageScript.Instance.SpawnLightstick(position, rotation, dropInPlace, LightstickColorHelper.GetLightstickColor(Selection.LightstickColor));
		Data.LightstickDropped();

		if (OnDropLightstick != null)
		{
			OnDropLightstick();
		}

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorDropLightstick(this, position, rotation, dropInPlace);
		}

		if (IsLocal)
		{
			GameStats.Instance.LightstickThrown(Data);
		}
	}

	public void DropGhostLight(Vector3 position, Quaternion rotation)
	{
		StageScript.Instance.SpawnGhostLight(position, rotation);
		Data.GhostLightDropped();

		if (OnDropGhostLight != null)
		{
			OnDropGhostLight();
		}

		if (StageScript.Instance.IsOnline && !IsRemote)
		{
			StageScript.Instance.NetworkLogic.SendSurvivorDropGhostLight(this, position, rotation);
		}
	}

	/// <summary>
	/// Started* methods let a remote copy enter the same timed action that the owner started.
	/// </summary>
	public void StartedDisableTotem(Totem t)
	{
		Data.StartDisableTotem(t);
	}

	public void StartedUsingConsumible(ConsumibleItems consumible)
	{
		Data.StartUsingConsumibleItem();
	}

	public void DisableFlashlight(float duration)
	{
		Data.DisableFlashlight(duration);
	}

	public void ForceRunForward(float duration)
	{
		Data.ForceRunForward(duration);
	}

	public void DisableSanityRegeneration(float duration)
	{
		Data.DisableSanityRegeneration(duration);
	}

	public void StartedChargeBattery(PickableBattery pb)
	{
		Data.StartChargingBattery(pb);
	}

	public void StartedReadingBook(BookInstance b)
	{
		Data.StartReadingBook(b);
	}

	public void StartedPerformingRitual(RitualPentagramInstance r)
	{
		Data.StartPerformingRitual(r);
	}

	public void StartedPickingConsumible(PickableConsumible pb)
	{
		Data.StartPickingConsumible(pb);
	}

	public void StartedOpeningFinaleKey(FinaleKeyInstance pb)
	{
		Data.StartOpeningFinaleKey(pb);
	}

	public void SabotageSkills(float duration)
	{
		Data.SabotageSkills(duration);
	}

	/// <summary>
	/// Does nothing while paused (timeScale 0) or while the stage is not playing. Perception and
	/// movement-derived state update first, then base.Update, then the action inputs. Classic mode
	/// skips the compass, lightsticks and consumibles.
	/// </summary>
	protected override void Update()
	{
		if (Time.timeScale == 0 || !StageScript.Instance.IsPlaying)
		{
			return;
		}

		var isClassic = GameModesHelper.IsClassic(StageScript.Instance.GameMode);

		updateVisibility();
		updateFarInvestigators();
		updateRunning();
		updateFootprint();
		updateNoise();

		if (!isClassic)
		{
			updateCompass();
		}

		base.Update();

		updateFlashlight();

		if (!isClassic)
		{
			updateLightStick();
			updateConsumibleItem();
		}

		updateShout();
		updateCancel();
	}

	/// <summary>
	/// Lets the data release what it holds; Data is null if SetSelection never ran.
	/// </summary>
	void OnDestroy()
	{
		if (Data != null)
		{
			Data.OnDestroy();
		}
	}

	public override void GameStarted()
	{
		base.GameStarted();

		// Starts the running-noise timer from the game start.
		lastNoiseEmission = Time.time;

		Data.Start();
	}

	public override void GameEnded(StageScript.EndStageReasons endReason)
	{
		// Disabling the component stops Update, so no more input or perception runs after the end.
		enabled = false;

		if (IsLocal)
		{
			GameStats.Instance.EndSurvivorGame(Data, walkedDistance, StageScript.Instance.CurrentLevelDefinition, Time.time - StageScript.Instance.StartTime, StageScript.Instance.IsOnline, StageScript.Instance.InitialSurvivorCount, endReason);
		}
	}

	/// <summary>
	/// Bitmask combining the interaction, occluder and collider layers.
	/// </summary>
	static readonly int InteractionMask = 1 << GameGlobals.LayerInteraction | 1 << GameGlobals.LayerOccluder | 1 << GameGlobals.LayerCollider;
}
