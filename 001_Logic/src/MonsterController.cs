/*
 * Drives the monster character in a stage by turning MonsterData events into scene effects, game
 * stats and network messages, and by offering public entry points that apply an action to the data
 * or the scene directly. SetSelection builds the MonsterData and stores it through SetEntityData,
 * and Init then subscribes handlers to its events, so Init depends on SetSelection having run
 * first. Start resolves the bones that GetVisibility samples. Each frame, Update feeds flashlight
 * and lightstick visibility into the data, reads teleport, power, compass and cancel input, and
 * runs the base update. Most handlers act through the StageScript singleton and send a message
 * only when the game is online and this controller is not remote; md_OnTeleport picks a
 * destination only on the non-remote side.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Lorrevia.Logic;
using Lorrevia.Utils;

using Pathfinding;

//MonoBehaviour für das Monster

public class MonsterController : EntityController
{
	//GameObjects, an denen das Monster auf dem Render-Screen kenntlich ist
	private GameObject[] visibilityTransforms;
	/// <summary>
	/// Typed copy of the entity data, filled in SetEntityData. Init subscribes to its events, so it
	/// must be set before Init runs.
	/// </summary>
	private MonsterData monsterData;
	
	//Ist das Monster innerhalb eines Lichtradius?
	private bool insideLight;
	/// <summary>
	/// Time.fixedTime of the last physics step in which OnTriggerStay touched a LightSource.
	/// updateLightstickRange compares it with the current fixed time to expire insideLight.
	/// </summary>
	private float insideLightTime;

	// Accessors

	public event Action OnUseCompass;

	/// <summary>
	/// Raised only from TotemDetectedSurvivors, which relays the totem and the survivors it found
	/// to listeners.
	/// </summary>
	public event Action< Totem, List<SurvivorController> > OnTotemDetectedSurvivors;

	/// <summary>
	/// Raised only from TotemDetectedGoals, which relays the totem and the goals it found.
	/// </summary>
	public event Action< Totem, List<GoalInstance> > OnTotemDetectedGoals;

	/// <summary>
	/// Raised from TotemExploded after the survivor effects are applied and before the totem is
	/// removed from the stage.
	/// </summary>
	public event Action< Totem > OnTotemExplode;

	/// <summary>
	/// Holds the bones resolved in Start. The array is null before Start, and an entry is null when
	/// its bone name was not found.
	/// </summary>
	public GameObject[] VisibilityTransform
	{
		get
		{
			return visibilityTransforms;
		}
	}

	// Properties

	public override Vector3? LookAtPoint
	{
		get
		{
			// Picks a head or object position from the monster's state. Each case that cannot
			// resolve its target breaks out and falls back to the base point. For example, in
			// Flashed with no FlashSource, base.LookAtPoint is returned.
			switch (Data.State)
			{
				case MonsterData.MonsterStates.Catch:
				{
					if (Data.CaughtSurvivor != null && Data.CaughtSurvivor.Controller != null)
					{
						return Data.CaughtSurvivor.Controller.Body.Head.transform.position;
					}

					break;
				}
				case MonsterData.MonsterStates.Flashed:
				{
					if (Data.FlashSource != null && Data.FlashSource.Controller != null)
					{
						return Data.FlashSource.Controller.Body.Head.transform.position;
					}

					break;
				}
				case MonsterData.MonsterStates.PlacingTotem:
				{
					if (Data.TotemBeingPlaced != null)
					{
						// Aims 1.75 above the totem's origin. This is the same height used for the
						// spawn aim below and for the occlusion ray in CheckInteractableObject.
						return Data.TotemBeingPlaced.transform.position + new Vector3(0f, 1.75f, 0f);
					}

					break;
				}
				case MonsterData.MonsterStates.UsingPower:
				{
					// The power slot in use is mapped to a concrete power through the character
					// definition, so the aim depends on which power sits in that slot.
					switch (Data.CharacterDefinition.GetPower(Data.PowerBeingUsed))
					{
						case MonsterPowers.Scarecrow:
						{
							// Looks at a point 1.7 units ahead of the monster and 1.25 units up.
							return transform.position + (transform.forward * 1.7f) + new Vector3(0f, 1.25f, 0f);
						}
						case MonsterPowers.SabotageBattery:
						{
							float distance;
							// Uses the same selection as md_OnSabotageBattery, so the monster
							// looks at the item the power acts on. The out distance is ignored
							// here, so an item beyond the 8 unit sabotage limit still draws the
							// look.
							PickableItem item = this.GetNearestSabotageItem(out distance);
							if (item != null)
							{
								return item.transform.position;
							}

							break;
						}
						case MonsterPowers.Explode:
						{
							// Explode has no aim point of its own and falls through to the base
							// value.
							break;
						}
						case MonsterPowers.PlaceTotem:
						{
							float distance;
							// Uses the same spawn md_Power_OnPlaceTotem would choose, but without
							// its 20 unit limit.
							TotemSpawn spawn = this.GetNearestTotemSpawn(out distance);
							if (spawn != null)
							{
								return spawn.transform.position + new Vector3(0f, 1.75f, 0f);
							}

							break;
						}
						default:
						{
							// Any other power looks at a low point 1.7 units ahead and 0.5 units
							// up.
							return transform.position + (transform.forward * 1.7f) + new Vector3(0f, 0.5f, 0f);
						}
					}

					break;
				}
			}

			return base.LookAtPoint;
		}
	}

	public MonsterData Data
	{
		get
		{
			return monsterData;
		}
	}


	//MonoBehaviour Callbacks

	protected override void Awake()
	{
		base.Awake();

	}

	public override void SetSelection(PlayerSelection ps)
	{
		base.SetSelection(ps);

		//erstelle monsterdata Klasse für dieses Monster
		MonsterData data = new MonsterData(this, ps.Clothing as MonsterClothingDefinition, ps.Totem);

		SetEntityData(data);
	}

	public override void Init()
	{
		base.Init();
		
		// Subscribes each MonsterData event to a handler in this class. monsterData must already
		// be set by SetSelection, otherwise this line throws.
		monsterData.OnTeleport += md_OnTeleport;
		monsterData.OnPlaceTotem += md_OnPlaceTotem;
		monsterData.OnUsePower += md_OnUsePower;
		monsterData.OnCatchSurvivor += md_OnCatchSurvivor;
		monsterData.OnKillSurvivor += md_OnKillSurvivor;
		monsterData.OnReleaseSurvivor += md_OnReleaseSurvivor;
		monsterData.OnFlashed += md_OnFlashed;
		monsterData.Power_OnScream += monsterData_OnScream;
		monsterData.OnStartTeleport += md_OnStartTeleport;
		monsterData.OnStartUsePower += md_OnStartUsePower;
		monsterData.OnStartPlaceTotem += md_OnStartPlaceTotem;
		monsterData.OnSetInvisible += md_OnSetInvisible;
		monsterData.Power_OnPlaceDecoy += md_OnPlaceDecoy;
		monsterData.Power_OnPlaceScarecrow += md_OnPlaceScarecrow;
		monsterData.Power_OnPlaceEMP += md_OnPlaceEMP;
		monsterData.Power_OnPlaceMandrake += md_OnPlaceMandrake;
		monsterData.Power_OnPlaceCairn += md_OnPlaceCairn;
		monsterData.Power_OnPlaceSpikes += md_OnPlaceSpikes;
		monsterData.Power_OnPlacePheromones += md_OnPlacePheromones;
		monsterData.Power_OnLightsOut += md_OnLightsOut;
		monsterData.Power_OnPanic += md_OnPanic;
		monsterData.Power_OnSurge += md_OnSurge;
		monsterData.Power_OnWisp += this.monsterData_Power_OnWisp;
		monsterData.Power_OnExplode += md_OnExplode;
		monsterData.Power_OnSabotageBattery += md_OnSabotageBattery;
		monsterData.Power_OnPlaceTotem += md_Power_OnPlaceTotem;
		monsterData.Power_OnTrack += this.md_OnTrack;
	}

	void md_OnSetInvisible(bool obj)
	{
		// Only the end of invisibility is reported over the network. Becoming invisible sends
		// nothing from here.
		if (!obj)
		{
			if (StageScript.Instance.IsOnline && !this.IsRemote)
			{
				StageScript.Instance.NetworkLogic.SendMonsterStopInvisible(this);
			}
		}
	}

	/// <summary>
	/// Only sets the flag and its physics time; updateLightstickRange clears it once a newer
	/// physics step has not set it.
	/// </summary>
	void OnTriggerStay(Collider collider)
	{
		if (collider.GetComponent< LightSource >() != null)
		{
			insideLight = true;
			insideLightTime = Time.fixedTime;
		}		
	}
	
	
	// EntityData Callbacks
	
	protected override void SetEntityData(EntityData data)
	{
		base.SetEntityData(data);
		// The as-cast leaves monsterData null when the data is not a MonsterData, while the base
		// still keeps the value.
		monsterData = data as MonsterData;
	}
	
	/// <summary>
	/// The log event comes from MonsterPower1 plus the power index, so the power log events must stay in
	/// index order.
	/// </summary>
	private void md_OnUsePower( MonsterPowerIndices index, MonsterPowers obj )
	{
		Debug.Log( "Monster use power " + obj );
		
		// Only a controller that is not remote reports the power, and only in online games.
		if( StageScript.Instance.IsOnline && !IsRemote )
		{
			StageScript.Instance.NetworkLogic.SendMonsterUsePower( this, index );
		}
		
		//Log Event für Monster
		AddLog( LogEvent.MonsterPower1 + (int)index );
		
		//Game Stats
		if( IsLocal )
		{
			GameStats.Instance.UsePower( obj );
		}
		
	}
	
	/// <summary>
	/// Announces the start of a power when online and not remote. The completed use is reported
	/// separately by md_OnUsePower.
	/// </summary>
	private void md_OnStartUsePower( MonsterPowerIndices index, MonsterPowers obj )
	{
		Debug.Log( "Monster start use power: " + obj );
		
		if( StageScript.Instance.IsOnline && !IsRemote )
		{
			StageScript.Instance.NetworkLogic.SendMonsterStartUsePower( this, index );
		}
	}
	
	/// <summary>
	/// Only records the kill in stats for the local monster; nothing is sent from here.
	/// </summary>
	private void md_OnKillSurvivor( SurvivorData obj )
	{
		Debug.Log( "Monster kill survivor" );
		
		//Game Stats
		if( IsLocal )
		{
			GameStats.Instance.AddKill( Data );
		}
	}
	
	private void md_OnStartTeleport( MonsterData.TeleportReason reason )
	{
		Debug.Log( "Monster start teleport" );
		
		if( StageScript.Instance.IsOnline && !IsRemote )
		{
			StageScript.Instance.NetworkLogic.SendMonsterStartTeleport( this, reason );
		}
	}
	
	private void md_OnStartPlaceTotem( TotemSpawn spawn )
	{
		Debug.Log( "Monster start place totem" );
		
		if( StageScript.Instance.IsOnline && !IsRemote )
		{
			StageScript.Instance.NetworkLogic.SendMonsterStartPlaceTotem( this, spawn );
		}
	}
	
	private void md_OnFlashed( SurvivorData survivor )
	{
		Debug.Log( "Monster flashed" );
		
		if( StageScript.Instance.IsOnline && !IsRemote )
		{
			// Sends the flasher's controller, or null when the flash has no survivor source.
			StageScript.Instance.NetworkLogic.SendMonsterFlashed( this, (survivor != null ? survivor.Controller : null) );
		}
		
		// Resets scare for every living survivor within 15 units of the monster, whether or not
		// that survivor caused the flash.
		foreach( SurvivorController controller in StageScript.Instance.Survivors )
		{
			if( controller == null )
			{
				continue;
			}

			if( !controller.Data.IsAlive )
			{
				continue;
			}

			float distance = Vector3.Distance( controller.transform.position, this.transform.position );
			if( distance < 15f )
			{
				controller.Data.ResetScare();
			}
		}
		
		// Stats go to the flashing survivor only when that survivor's controller is local.
		if( survivor != null && survivor.Controller.IsLocal )
		{
			GameStats.Instance.MonsterFlashed( survivor );
		}
	}

	private void monsterData_OnScream()
	{
		// Works on a copy of the stage's lightstick list, so the stage collection is not
		// enumerated directly while sticks within 10 units are destroyed.
		var lightsticks = new List<Lightstick>( StageScript.Instance.Lightsticks );

		foreach( var lightstick in lightsticks )
		{
			if( Vector3.Distance( lightstick.transform.position, this.transform.position ) < 10f )
			{
				GameObject.Destroy( lightstick.gameObject );
			}
		}

		// One multiplicative 0.6 buff instance is shared by every survivor's temporary turn speed
		// buff.
		var buff = new Lorrevia.Logic.Buffs.BuffFloat( Lorrevia.Logic.Buffs.BuffTypes.Multiplicative, 0.6f );

		foreach( var survivor in StageScript.Instance.Survivors )
		{
			if( survivor == null )
			{
				continue;
			}

			if( !survivor.Data.IsAlive )
			{
				continue;
			}

			// The duration factor comes from each survivor's stealth and effect factor. For
			// example, a factor of 0.8 disables running for 10.5 × 0.8 = 8.4 and holds turn speed
			// at 0.6 times for the same 8.4.
			float durationFactor = GameGlobals.MonsterPowerEffectDuration( (float)survivor.Data.Stealth, (float)survivor.Data.MonsterPowerEffectFactor );

			survivor.Data.DisableRunning( 10.5f * durationFactor );
			survivor.Data.AddTemporaryBuff( survivor.Data.GetBuffedStat( SurvivorData.BuffedStats.TurnSpeed ), buff, 10.5f * durationFactor );
		}
	}

	/// <summary>
	/// Thin wrappers that hand an action straight to MonsterData. Flashed reduces the flasher
	/// controller to its data, and passes null through.
	/// </summary>
	public void Flashed( SurvivorController flasher )
	{
		Data.StartFlashed( flasher != null ? flasher.Data : null );
	}
	
	public void StartedTeleport( MonsterData.TeleportReason reason )
	{
		Data.StartTeleport( reason );
	}
	
	public void StartedPlaceTotem( TotemSpawn ts )
	{
		Data.StartPlaceTotem( ts );
	}

	public void StopInvisible()
	{
		Data.StopInvisible();
	}
	
	public void StartedUsePower( MonsterPowerIndices index )
	{
		Data.StartUsePower( index );
	}
	
	/// <summary>
	/// Applies a teleport with an explicit pose. The data is told first, then the network transform
	/// is told of the jump, then the pose is set and logged. Unlike md_OnTeleport, nothing is sent
	/// from here.
	/// </summary>
	public void Teleported( Vector3 position, Quaternion rotation, MonsterData.TeleportReason reason )
	{
		Data.Teleported( reason );
		
		if( networkTransform != null )
		{
			networkTransform.WasTeleported( position, rotation );
		}
		
		transform.position = position;
		transform.rotation = rotation;
		
		AddLog( LogEvent.Teleport );
	}
	
	private void md_OnReleaseSurvivor( SurvivorData obj )
	{
		Debug.Log( "Survivor released" );
	}
	
	private void md_OnCatchSurvivor( SurvivorData survivor, bool wasLosingEndurance, SurvivorData.SurvivorStates previousState )
	{
		Debug.Log( "Survivor caught" );

		// On the non-remote side, the caught survivor is placed 1.2 units from the monster before
		// the catch is sent.
		if( !IsRemote )
		{
			StageScript.Instance.EnsureCharacterDistance( this, survivor.Controller, 1.2f );
		}

		if( StageScript.Instance.IsOnline && !IsRemote )
		{
			StageScript.Instance.NetworkLogic.SendSurvivorCaught( this, survivor.Controller );
		}
		
		if( IsLocal )
		{
			GameStats.Instance.CatchSurvivor( Data, survivor );
		}

		// The stage is told of the catch whether or not this controller is remote or local.
		StageScript.Instance.SurvivorCaught( survivor );
	}
	
	public void TotemDetectedSurvivors( Totem totem, List< SurvivorController > survivors )
	{
		// Relays the totem detections. With no subscribers, the call does nothing.
		if( OnTotemDetectedSurvivors != null )
		{
			OnTotemDetectedSurvivors( totem, survivors );
		}
	}
	
	public void TotemDetectedGoals( Totem totem, List< GoalInstance > goals )
	{
		if( OnTotemDetectedGoals != null )
		{
			OnTotemDetectedGoals( totem, goals );
		}
	}

	
	// MonsterPowers Callbacks
	
	public TotemSpawn GetNearestTotemSpawn( out float distance )
	{
		// Scans the enabled spawn previews by squared distance and takes the square root only
		// once, at the end.
		TotemSpawn nearest = null;
		float nearestSqrd = float.MaxValue;
		Vector3 pos = this.transform.position;
		
		foreach( TotemSpawn spawn in StageScript.Instance.TotemSpawnPreviews )
		{
			if( !spawn.enabled )
			{
				continue;
			}
			
			float sqrd = ( spawn.transform.position - pos ).sqrMagnitude;
			if( sqrd < nearestSqrd )
			{
				nearest = spawn;
				nearestSqrd = sqrd;
			}
		}
		
		// For example, a nearest spawn at squared distance 16 gives a distance of 4. When no spawn
		// is enabled, distance stays float.MaxValue instead of a root, so limits such as the 20
		// units in md_Power_OnPlaceTotem still reject it.
		if( nearest != null )
		{	
			distance = Mathf.Sqrt(nearestSqrd);
		}
		else
		{
			distance = nearestSqrd;
		}
		
		return nearest;
	}
	
	/// <summary>
	/// A battery wins when strictly closer than the nearest consumable, or when no consumable
	/// exists.
	/// </summary>
	public PickableItem GetNearestSabotageItem(out float distance)
	{
		float batteryDistance, consumibleDistance;
		
		PickableBattery battery = this.GetNearestBattery( out batteryDistance );
		PickableConsumible consumible = this.GetNearestConsumible( out consumibleDistance );
		
		// The comparison is strict. For example, a battery at 5 and a consumable at 5 gives the
		// consumable.
		if( battery != null && ( consumible == null || batteryDistance < consumibleDistance ) )
		{
			distance = batteryDistance;
			return battery;
		}
		
		// With neither item present, distance is the 0 from GetNearestConsumible and null is
		// returned. Callers must check the item before trusting the distance.
		distance = consumibleDistance;
		if( consumible != null )
		{
			return consumible;
		}
		
		return null;
	}
	
	public PickableBattery GetNearestBattery( out float distance )
	{
		// Distance stays 0 when the stage has no battery, so test the returned item rather than
		// the distance.
		distance = 0f;
		
		PickableBattery nearest = StageScript.Instance.GetNearestBattery( this.transform.position );
		if( nearest != null )
		{
			distance = Vector3.Distance( nearest.transform.position, this.transform.position );
		}

		return nearest;
	}
	
	public PickableConsumible GetNearestConsumible( out float distance )
	{
		// Same as GetNearestBattery: distance is 0 when no consumable exists.
		distance = 0f;
		
		PickableConsumible nearest = StageScript.Instance.GetNearestConsumible( this.transform.position );
		if( nearest != null )
		{
			distance = Vector3.Distance( nearest.transform.position, this.transform.position );
		}

		return nearest;
	}
	
	
	// Special items
	protected override float InteractionDistance
	{
		get
		{
			// CheckInteractableObject applies tighter limits of its own, capped at 3.
			return 4.6f;
		}
	}
	
	protected override GameObject CheckInteractableObject( Vector3 cameraPosition )
	{
		// Measures from 0.875 above the monster's origin and uses only the XZ part of the facing
		// for the direction test.
		Vector3 sPos = this.transform.position + new Vector3(0, 0.875f, 0);
		Vector3 monsterDir = GameMath._XZ(transform.forward);
		
		// Only the Standard state can pick an interactable; every other state returns null.
		if( Data.State == MonsterData.MonsterStates.Standard  )
		{
			float dist;
			GameObject specialItem = StageScript.Instance.GetNearestMonsterInteractable( sPos, out dist );
			if( specialItem != null )
			{
				const float MAX_INTERACT_DISTANCE = 3f;
				const float MIN_INTERACT_DISTANCE = 0f;
				const float TOTEM_SPAWN_MIN_INTERACT_DISTANCE = 1.35f;
				
				// Anything farther than 3 is rejected. Then a Special must be between 0 and 2, a
				// TotemSpawn between 1.35 and 3, and anything else between 0 and 1.5, as judged by
				// GameMath.Between. For example, a TotemSpawn at 1.0 fails as too close, while a
				// Special at 1.0 passes.
				if( dist <= MAX_INTERACT_DISTANCE )
				{
					float min = MIN_INTERACT_DISTANCE;
					float max = 1.5f;
					if( specialItem.GetComponent< Special >() != null )
					{
						max = 2f;
					}
					else if( specialItem.GetComponent< TotemSpawn >() != null )
					{
						max = MAX_INTERACT_DISTANCE;
						min = TOTEM_SPAWN_MIN_INTERACT_DISTANCE;
					}
	
					if( GameMath.Between( min, max, dist ) )
					{
						// With a unit facing, a dot above 0.5 means the item lies within 60
						// degrees either side of the monster's flat forward direction.
						if( Vector2.Dot( monsterDir, GameMath._XZ( (specialItem.transform.position - transform.position) ).normalized ) > 0.5f )
						{
							if( specialItem.GetComponent< TotemSpawn >() != null )
							{
								// A totem spawn also needs a clear line on the occluder layer from
								// the camera to 1.75 above the spawn. If the line is blocked, null
								// is returned even though the spawn is near and in front.
								Vector3 direction = specialItem.transform.position + new Vector3( 0, 1.75f, 0 ) - cameraPosition;
													
								RaycastHit info;
								bool raycastBlocked = false;

								if( Physics.Raycast( new Ray( cameraPosition, Vector3.Normalize( direction ) ), out info, direction.magnitude, 1 << GameGlobals.LayerOccluder ) )
								{
									raycastBlocked = true;
								}

								if( !raycastBlocked )
								{
									return specialItem;
								}
								else
								{
									return null;
								}
							}
							else
							{
								return specialItem;
							}
						}
					}
				}
			}
		}
		
		return null;
	}
	
	private void md_OnPlaceTotem( TotemSpawn totemSpawn )
	{
		Debug.Log( "Monster place totem" );

		// A null spawn only logs and changes nothing.
		if( totemSpawn == null )
		{
			return;
		}

		// The totem is placed first, then sent when online and not remote, then its spawn index is
		// disabled. TotemExploded later enables that index again.
		StageScript.Instance.PlaceTotem( totemSpawn.Index );
		
		if( StageScript.Instance.IsOnline && !IsRemote )
		{
			StageScript.Instance.NetworkLogic.SendMonsterPlaceTotem( this, totemSpawn );
		}
		
		StageScript.Instance.DisableTotemSpawn( totemSpawn.Index );
		
		AddLog( LogEvent.PlaceTotem );
		
		if( IsLocal )
		{
			GameStats.Instance.PlaceTotem( Data );
		}
	}

	public void PlacedTotem( int totemIndex )
	{
		// Applies a placement by index without sending it or counting stats. The data, the spawn
		// and the totem are updated in that order.
		Debug.Log( "Monster placed totem" );

		Data.PlacedTotem();
		StageScript.Instance.DisableTotemSpawn( totemIndex );
		StageScript.Instance.PlaceTotem( totemIndex );
		
		AddLog( LogEvent.PlaceTotem );
	}

	private void md_Power_OnPlaceTotem()
	{
		Debug.Log( "Monster Power Place totem" );
		
		float distance;
		TotemSpawn totemSpawn = GetNearestTotemSpawn( out distance );
		// This power uses the nearest enabled spawn instead of an interacted one. It does nothing
		// when no spawn exists (distance is float.MaxValue then) or when the spawn is beyond 20
		// units.
		if( totemSpawn == null || distance > 20f )
		{
			return;
		}
		
		StageScript.Instance.PlaceTotem( totemSpawn.Index );
		
		if( StageScript.Instance.IsOnline && !IsRemote )
		{
			StageScript.Instance.NetworkLogic.SendMonsterPlaceTotem( this, totemSpawn );
		}
		
		StageScript.Instance.DisableTotemSpawn( totemSpawn.Index );
		
		AddLog( LogEvent.PlaceTotem );
		
		if( IsLocal )
		{
			GameStats.Instance.PlaceTotem( Data );
		}
	}

	private void md_OnPlaceDecoy()
	{
		Debug.Log( "Monster place decoy" );

		// The decoy, beacon, EMP, mandrake, cairn and spikes all call EnsurePlaceableDistance with
		// the same arguments. The scarecrow differs only in 2.5 instead of 1.7.
		Vector3 decoyPosition = StageScript.Instance.EnsurePlaceableDistance( this, 1.7f, 0.25f, true );

		StageScript.Instance.PlaceDecoy( decoyPosition );
	}

	public Beacon PlaceBeacon()
	{
		// Unlike the power handlers, this returns the placed beacon to its caller.
		Debug.Log( "Monster place beacon" );

		Vector3 beaconPosition = StageScript.Instance.EnsurePlaceableDistance( this, 1.7f, 0.25f, true );
		
		Beacon beacon = StageScript.Instance.PlaceBeacon( beaconPosition );

		return beacon;
	}

	public void BeaconRemoved()
	{
		// Reads Data.BeaconPlaced to remove it from the stage, with no message sent, before
		// telling the data the beacon is gone.
		RemoveBeacon( Data.BeaconPlaced, false );
		Data.BeaconRemoved();
	}

	public void RemoveBeacon( Beacon beacon, bool sendMessage )
	{
		if (beacon == null)
		{
			return;
		}

		// The message goes out only when the stage actually removed the beacon, sendMessage is
		// true, the game is online and this controller is not remote. The interactable is cleared
		// in every non-null case.
		bool removed = StageScript.Instance.RemoveSpecial( beacon );

		Body.ClearInteractableObject();

		if( removed && sendMessage && StageScript.Instance.IsOnline && !IsRemote )
		{
			StageScript.Instance.NetworkLogic.SendRemoveBeacon( this );
		}
	}

	private void md_OnPlaceScarecrow()
	{
		Debug.Log( "Monster place scarecrow" );
		
		Vector3 scarecrowPosition = StageScript.Instance.EnsurePlaceableDistance( this, 2.5f, 0.25f, true );
		
		StageScript.Instance.PlaceScarecrow( scarecrowPosition );
	}

	private void md_OnPlaceEMP()
	{
		Debug.Log( "Monster place EMP" );

		Vector3 empPosition = StageScript.Instance.EnsurePlaceableDistance( this, 1.7f, 0.25f, true );
		
		StageScript.Instance.PlaceEMP( empPosition );
	}

	private void md_OnPlaceMandrake()
	{
		Debug.Log( "Monster place Mandrake" );
		
		Vector3 mandrakePosition = StageScript.Instance.EnsurePlaceableDistance( this, 1.7f, 0.25f, true );
		
		StageScript.Instance.PlaceMandrake( mandrakePosition );
	}

	private void md_OnPlaceCairn()
	{
		Debug.Log( "Monster place Cairn" );
		
		Vector3 cairnPosition = StageScript.Instance.EnsurePlaceableDistance( this, 1.7f, 0.25f, true );

		StageScript.Instance.PlaceCairn( cairnPosition );
	}

	private void md_OnPlaceSpikes()
	{
		Debug.Log( "Monster place Spikes" );
		
		Vector3 spikesPosition = StageScript.Instance.EnsurePlaceableDistance( this, 1.7f, 0.25f, true );

		StageScript.Instance.PlaceSpikes( spikesPosition );
	}

	private void md_OnPlacePheromones()
	{
		Debug.Log( "Monster place pheromones" );
		
		// Pheromones go 1 unit above the monster's own position, without EnsurePlaceableDistance.
		Vector3 pheromonesPosition = transform.position + new Vector3( 0f, 1f, 0f ) * 1;

		StageScript.Instance.PlacePheromones( pheromonesPosition );
	}
	
	private void md_OnLightsOut()
	{
		// Cuts every survivor's flashlight for 10 times that survivor's duration factor, with no
		// range or alive check.
		foreach( SurvivorController survivor in StageScript.Instance.Survivors )
		{
			survivor.DisableFlashlight( 10f * GameGlobals.MonsterPowerEffectDuration( (float)survivor.Data.Stealth, (float)survivor.Data.MonsterPowerEffectFactor ) );
		}
	}

	private void md_OnExplode()
	{
		foreach( SurvivorController survivor in StageScript.Instance.Survivors )
		{
			// Survivors within 15 units lose the flashlight for 20 × factor, are marked for 30 ×
			// factor, and get speed at 0.9 and turn speed at 0.6 for 20 × factor. For example, a
			// factor of 0.5 gives 10, 15 and 10.
			if( Vector3.Distance( survivor.transform.position, this.transform.position ) < 15f )
			{
				float durationFactor = GameGlobals.MonsterPowerEffectDuration( (float)survivor.Data.Stealth, (float)survivor.Data.MonsterPowerEffectFactor );
				survivor.DisableFlashlight( 20f * durationFactor );
				survivor.Data.SetMarked( 30f * durationFactor );

				survivor.Data.AddTemporaryBuff( survivor.Data.GetBuffedStat( SurvivorData.BuffedStats.Speed ), new Lorrevia.Logic.Buffs.BuffFloat( Lorrevia.Logic.Buffs.BuffTypes.Multiplicative, 0.9f ), 20f * durationFactor );
				survivor.Data.AddTemporaryBuff( survivor.Data.GetBuffedStat( SurvivorData.BuffedStats.TurnSpeed ), new Lorrevia.Logic.Buffs.BuffFloat( Lorrevia.Logic.Buffs.BuffTypes.Multiplicative, 0.6f ), 20f * durationFactor );
			}
		}
	}

	private void md_OnSabotageBattery()
	{
		Debug.Log( "Monster sabotage battery" );

		float distance;
		PickableItem item = this.GetNearestSabotageItem( out distance );
		// Sabotage needs an item within 8 units that is not already sabotaged. Otherwise an error
		// is logged and nothing changes.
		if( item != null && !item.IsSabotaged && distance <= 8f )
		{	
			item.Sabotage();
		}
		else
		{
			Debug.LogError( "No suitable item to sabotage!" );
		}
	}
	
	private void md_OnPanic()
	{
		// Interaction speed drops to 0.05 times for the panic duration.
		var buff = new Lorrevia.Logic.Buffs.BuffFloat( Lorrevia.Logic.Buffs.BuffTypes.Multiplicative, 0.05f );

		foreach( var survivor in StageScript.Instance.Survivors )
		{
			if( !survivor.Data.IsAlive )
			{
				continue;
			}

			var durationFactor = GameGlobals.MonsterPowerEffectDuration( (float)survivor.Data.Stealth, (float)survivor.Data.MonsterPowerEffectFactor );
			var effectDuration = durationFactor * 10f;

			survivor.ForceRunForward( effectDuration );
			survivor.SabotageSkills( effectDuration );

			// Cooldown progress is reduced by 0.2 × factor. For example, a factor of 1 takes 0.2
			// off both the compass and the lightstick cooldowns.
			survivor.Data.CompassCooldown.Progress -= 0.2f * durationFactor;
			survivor.Data.LightstickCooldown.Progress -= 0.2f * durationFactor;

			survivor.Data.AddTemporaryBuff( survivor.Data.InteractSpeed, buff, effectDuration );
		}
	}

	private void md_OnExplodeTotem( Totem totem )
	{
		if( totem != null )
		{	
			// Collects living survivors within 25 units of the totem, applies the effect here
			// through TotemExploded, then sends the totem and that same list when online and not
			// remote.
			List<SurvivorController> survivorsAffected = new List<SurvivorController>();
			foreach( SurvivorController surv in StageScript.Instance.Survivors )
			{
				if( surv == null )
				{
					continue;
				}

				if( !surv.Data.IsAlive )
				{
					continue;
				}

				if( Vector3.Distance( surv.transform.position, totem.transform.position ) 
					> 25f )
				{
					continue;
				}
				
				survivorsAffected.Add( surv );
			}

			this.TotemExploded( totem, survivorsAffected );

            if( StageScript.Instance.IsOnline && !IsRemote )
            {
				StageScript.Instance.NetworkLogic.SendMonsterExplodeTotem( this, totem, survivorsAffected );
			}
		}
	}

	public void TotemExploded( Totem totem, List<SurvivorController> affected )
	{
		// Each affected survivor is checked again for null and alive, then marked for 30 × factor
		// and loses the flashlight for 10 × factor.
		foreach( SurvivorController surv in affected )
		{
			if( surv == null )
			{
				continue;
			}

			if( !surv.Data.IsAlive )
			{
				continue;
			}

			float durationFactor = GameGlobals.MonsterPowerEffectDuration( (float)surv.Data.Stealth, (float)surv.Data.MonsterPowerEffectFactor );

			surv.Data.SetMarked( 30f * durationFactor );
			surv.Data.DisableFlashlight( 10f * durationFactor );
		}

		// Listeners run before removal, so the totem is still on the stage while they handle the
		// event.
		if( OnTotemExplode != null )
		{
			OnTotemExplode.Invoke( totem );
		}

		// Removing the totem and enabling its spawn index makes that spawn selectable again for
		// GetNearestTotemSpawn.
		StageScript.Instance.RemoveTotem( totem );
		StageScript.Instance.EnableTotemSpawn( totem.Index );
	}
	
	private void md_OnSurge()
	{
		// Gathers living survivors with the flashlight on within 12.5 units. This is the same
		// filter GetNearestSurvivorSurge uses. The list is applied here by Surge and then sent
		// when online and not remote.
		List<SurvivorController> survivors = new List<SurvivorController>();
		foreach( SurvivorController surv in StageScript.Instance.Survivors )
		{
			if( surv == null )
			{
				continue;
			}

			if( !surv.Data.IsAlive )
			{
				continue;
			}

			float distance = Vector3.Distance( surv.transform.position, this.transform.position );
			if( !surv.Data.FlashlightOn )
			{
				continue;
			}

			if( distance < 12.5f )
			{
				survivors.Add( surv );
			}
		}

		this.Surge( survivors );

		if( StageScript.Instance.IsOnline && !IsRemote )
		{
			StageScript.Instance.NetworkLogic.SendMonsterSurge( this, survivors );
		}
	}

	public void Surge( List<SurvivorController> survivors )
	{
		foreach( SurvivorController surv in survivors )
		{
			if( surv == null )
			{
				continue;
			}

			if( !surv.Data.IsAlive )
			{
				continue;
			}

			// For example, a factor of 0.4 cuts the flashlight for 12.5 × 0.4 = 5 and marks for 30
			// × 0.4 = 12.
			float durationFactor = GameGlobals.MonsterPowerEffectDuration( (float)surv.Data.Stealth, (float)surv.Data.MonsterPowerEffectFactor );

			surv.Data.DisableFlashlight( 12.5f * durationFactor );
			surv.Data.SetMarked( 30f * durationFactor );
		}
	}

	private void monsterData_Power_OnWisp()
	{
		// Wisps are placed around this machine's local character, so nothing happens without one,
		// and no positions are sent from here.
		if (!StageScript.Instance.HasLocalCharacter)
		{
			return;
		}

		EntityController ec = StageScript.Instance.LocalCharacter;
		Vector3 playerPos = ec.transform.position;

		// Creates twenty random offsets inside the unit sphere, flattened to the XZ plane. After
		// GetPointsAroundPoint is called with the recast graph, 35 and 8, the same list is read
		// back as the wisp points.
		var positions = new System.Collections.Generic.List<UnityEngine.Vector3>( 20 );
		for (int i = 0; i < 20; ++i)
		{
			var vec = UnityEngine.Random.insideUnitSphere;
			vec.y = 0f;
			positions.Add( vec );
		}

		ScriptingUtils.GetPointsAroundPoint(playerPos, AstarPath.active.astarData.recastGraph, positions, 35.0f, 8.0f);

		foreach (Vector3 point in positions)
		{
			RaycastHit hit;
			Vector3 position = point;
			// Casts 0.8 down from 0.2 above each point against the occluder and collider layers to
			// settle on a surface. If nothing is hit, the point is used unchanged.
			if( UnityEngine.Physics.Raycast( point + new Vector3(0f, 0.2f, 0f), new Vector3(0f, -1f, 0f), out hit, 0.8f, 1 << GameGlobals.LayerOccluder | 1 << GameGlobals.LayerCollider ) )
            {
				position = hit.point;
			}

			StageScript.Instance.PlaceWisp(position);
		}
    }

	private void md_OnTrack( SurvivorData victim )
	{
		// Mark time is 20 divided by stealth. For example, stealth 2 gives 10 and stealth 0.5
		// gives 40.
		victim.SetMarked( 20f / victim.Stealth );

		if( StageScript.Instance.IsOnline && !IsRemote )
		{
			StageScript.Instance.NetworkLogic.SendMonsterTrack( this, victim.Controller );
		}
	}

	public void Tracked( SurvivorData victim )
	{
		// Runs the same handler, so the track is also sent when online and not remote.
		md_OnTrack( victim );
	}

	public void UsedPower( MonsterPowerIndices index )
	{
		Debug.Log( "Monster used power " + index );
		
		// Forwards the finished power to the data without sending anything.
		Data.UsedPower( index );
	}
	
	private void md_OnTeleport( MonsterData.TeleportReason reason )
	{
		Debug.Log( "Monster teleport" );
		
		// Only the non-remote side chooses and applies a destination; remote copies do nothing
		// here.
		if (! IsRemote)
		{
			List< KeyValuePair< float, SurvivorController > > possibleTargets = new List< KeyValuePair< float, SurvivorController > >();

			bool isAssault = reason == MonsterData.TeleportReason.Assault;
			bool isManual = reason == MonsterData.TeleportReason.Manual;
			bool isSwitchPlaces = reason == MonsterData.TeleportReason.SwitchPlaces;
			bool isTapeJump = reason == MonsterData.TeleportReason.TapeJump;
			bool isTotemJump = reason == MonsterData.TeleportReason.TotemJump;
			bool isBeacon = reason == MonsterData.TeleportReason.Beacon;

			// Assault, tape jump and switch places first try only marked living survivors. If none
			// qualifies, or for any other reason, every living survivor is a candidate.
			bool hasPreferredTarget = isAssault || isTapeJump || isSwitchPlaces;

			if( hasPreferredTarget )
			{
				foreach (SurvivorController survivor in StageScript.Instance.Survivors)
				{
					if (survivor == null)
					{
						continue;
					}

					if (! survivor.Data.IsAlive)
					{
						continue;
					}

					if (! survivor.Data.IsMarked)
					{
						continue;
					}
					
					// Each candidate is paired with a value derived from its stealth, and
					// RandomSelect uses these pairs to choose the target.
					possibleTargets.Add( new KeyValuePair< float, SurvivorController >( GameGlobals.RandomPowerTarget_StealthFactor( (float)survivor.Data.Stealth ), survivor ) );
				}
			}

			if( possibleTargets.Count == 0 )
			{
				foreach (SurvivorController survivor in StageScript.Instance.Survivors)
				{
					if (survivor == null)
					{
						continue;
					}

					if (! survivor.Data.IsAlive)
					{
						continue;
					}
					
					possibleTargets.Add( new KeyValuePair< float, SurvivorController >( GameGlobals.RandomPowerTarget_StealthFactor( (float)survivor.Data.Stealth ), survivor ) );
				}
			}

			SurvivorController target = null;
			if (possibleTargets.Count > 0)
			{
				target = Lorrevia.Utils.GameMath.RandomSelect< SurvivorController >( possibleTargets );
			}
			
			// With no living survivor, an error is logged and the monster does not move.
			if (target == null)
			{
				Debug.LogError( "No suitable target to teleport to! Teleport Reason:" + reason );
				return;
			}

			if (isTapeJump)
			{
				// Tape jump lands near the survivors-team compass item nearest the chosen
				// survivor, not near the survivor itself.
				GameObject info = StageScript.Instance.GetNearestCompassItem( target.transform.position, Teams.Survivors );
				if (info == null)
				{
					Debug.LogError( "No suitable target item to teleport to! Teleport Reason:" + reason );
					return;
				}

				float maxDist = 5f;
				float maxSqrMagnitude = 18f;

				// For example, a random factor of 1.1 puts the point 5.5 units from the item in a
				// random direction. The graph then looks for a node with constraint value 18.
				float targetDist = Lorrevia.Utils.GameMath.Random.NextFloat( 0.8f, 1.2f ) * maxDist;

				float angle = Lorrevia.Utils.GameMath.RandomAngle();
				var pos = Lorrevia.Utils.GameMath.VectorFromAngle( angle, targetDist );

				var target_pos = info.transform.position + new Vector3( pos.x, 0f, pos.y );

				TeleportConstraint constraint = new TeleportConstraint( maxSqrMagnitude, false, maxSqrMagnitude );
				NNInfo nninfo = AstarPath.active.astarData.recastGraph.GetNearestForce( target_pos, constraint );
				
				// If no node is found, the monster stays put, and nothing is logged or sent.
				if (nninfo.node != null)
				{
					transform.position = (Vector3)nninfo.node.position;
					// lastDistanceCheck is moved together with the monster, as in each branch that
					// moves it.
					lastDistanceCheck = transform.position;
					
					Vector3 dir = target.transform.position - transform.position;
					dir.y = 0f;

					// Faces the chosen survivor on the horizontal plane.
					transform.rotation = Quaternion.LookRotation( dir.normalized );
				
					AddLog( LogEvent.Teleport );
					
					if (StageScript.Instance.IsOnline && !IsRemote)
					{
						StageScript.Instance.NetworkLogic.SendMonsterTeleport( this, transform.position, transform.rotation, reason );
					}
				}
			}
			else if (isTotemJump)
			{
				// Candidates are totems that have detected at least one survivor; PickOne chooses
				// among them.
				List< Totem > possibleTotems = new List< Totem >();
				SurvivorController survivorToTarget = null;
				foreach( var spawn in StageScript.Instance.Totems )
				{
					if( spawn.DetectedSurvivors.Count > 0 )
					{
						survivorToTarget = spawn.DetectedSurvivors[0];
						possibleTotems.Add( spawn );
					}
				}
				
				if (possibleTotems.Count == 0)
				{
					Debug.LogError( "No suitable target totem to teleport to! Teleport Reason:" + reason );
					return;
				}

				var totem = Lorrevia.Utils.GameMath.PickOne( possibleTotems );
				
				// The chosen totem explodes before the jump. Its effects apply and it is removed
				// even if no node is found near it.
				this.md_OnExplodeTotem( totem );

				// Lands on a node found near the totem's position with constraint value 6.
				float maxSqrMagnitude = 6f;
				var target_pos = totem.transform.position;

				TeleportConstraint constraint = new TeleportConstraint( maxSqrMagnitude, false, maxSqrMagnitude );
				NNInfo nninfo = AstarPath.active.astarData.recastGraph.GetNearestForce( target_pos, constraint );
				
				if (nninfo.node != null)
				{
					transform.position = (Vector3)nninfo.node.position;
					lastDistanceCheck = transform.position;
					
					Vector3 dir = survivorToTarget.transform.position - transform.position;
					dir.y = 0f;
					
					transform.rotation = Quaternion.LookRotation( dir.normalized );
				
					AddLog( LogEvent.Teleport );
					
					if (StageScript.Instance.IsOnline && !IsRemote)
					{
						StageScript.Instance.NetworkLogic.SendMonsterTeleport( this, transform.position, transform.rotation, reason );
					}
				}
			}
			else if (isBeacon)
			{
				// Lands on a node near the placed beacon and takes the beacon's horizontal facing.
				// Without a beacon, it logs an error and stays.
				var beacon = monsterData.BeaconPlaced;
				if (beacon == null)
				{
					Debug.LogError( "No beacon to teleport to! Teleport Reason:" + reason );
					return;
				}

				float maxSqrMagnitude = 6f;
				var target_pos = beacon.transform.position;

				TeleportConstraint constraint = new TeleportConstraint( maxSqrMagnitude, false, maxSqrMagnitude );
				NNInfo nninfo = AstarPath.active.astarData.recastGraph.GetNearestForce( target_pos, constraint );
				
				if (nninfo.node != null)
				{
					transform.position = (Vector3)nninfo.node.position;
					lastDistanceCheck = transform.position;
					
					Vector3 dir = beacon.transform.forward;
					dir.y = 0f;
					
					transform.rotation = Quaternion.LookRotation( dir.normalized );
				
					AddLog( LogEvent.Teleport );
					
					if (StageScript.Instance.IsOnline && !IsRemote)
					{
						StageScript.Instance.NetworkLogic.SendMonsterTeleport( this, transform.position, transform.rotation, reason );
					}
				}
			}
			else if (isSwitchPlaces)
			{
				// The monster takes the survivor's spot (the nearest node with constraint value 5,
				// or the exact position when there is none) and the survivor's rotation. The
				// survivor receives the monster's old pose.
				Vector3 oldPosition = transform.position;
				Quaternion oldRotation = transform.rotation;

				float maxSqrMagnitude = 5f;			
				
				TeleportConstraint constraint = new TeleportConstraint( maxSqrMagnitude, false, maxSqrMagnitude );
				NNInfo nninfo = AstarPath.active.astarData.recastGraph.GetNearestForce( target.transform.position, constraint );
				
				if (nninfo.node != null)
				{
					transform.position = (Vector3)nninfo.node.position;
				}
				else
				{
					transform.position = target.transform.position;
				}
				
				transform.rotation = target.transform.rotation;

				// If the old spot is more than 75 away, the survivor goes instead to a point 75
				// units from the new position in the old spot's direction, snapped to the graph.
				// For example, an old spot 100 away yields a point 75 along that line. Without a
				// node, the old spot is kept.
				if (Vector3.Distance( oldPosition, transform.position ) > 75)
				{
					Vector3 distance = oldPosition - transform.position;
					distance = GameMath.VectorSetLength( distance, 75f );
					
					NNInfo nninfoOld = AstarPath.active.astarData.recastGraph.GetNearestForce( transform.position + distance, NNConstraint.Default );
					
					if (nninfoOld.node != null)
					{
						oldPosition = (Vector3)nninfoOld.node.position;
					}
				}

				// The message carries the monster's new pose and the survivor's old pose, which
				// may have been shortened.
				target.SwitchPlacesTeleported( oldPosition, oldRotation );

				lastDistanceCheck = transform.position;
				
				AddLog( LogEvent.Teleport );
				
				if (StageScript.Instance.IsOnline && !IsRemote)
				{
					StageScript.Instance.NetworkLogic.SendMonsterTeleportSwitchPlaces( this, transform.position, transform.rotation, target, oldPosition, oldRotation, reason );
				}
			}
			else
			{
				// Makes up to three tries at a point around the target with shrinking ranges of
				// 75/65, 70/60 and 65/55. The first node found ends the loop; if every try fails,
				// the monster stays.
				for ( int i = 0; i < 3; ++i )
				{
					float maxDist;
					float maxSqrMagnitude;
					switch (i)
					{
						case 0:
						default:
						{
							maxDist = 75f;
							maxSqrMagnitude = 65f;
						} break;

						case 1:
						{
							maxDist = 70f;
							maxSqrMagnitude = 60f;
						} break;

						case 2:
						{
							maxDist = 65f;
							maxSqrMagnitude = 55f;
						} break;
					}

					// Assault and manual override the ranges on every try. Manual tries differ
					// only by their random angle, and assault tries differ only in the constraint
					// flag on the first try.
					if (isAssault)
					{
						maxDist = 5f;
						maxSqrMagnitude = 3f;
					}

					if (isManual)
					{
						maxDist = 32.5f;
						maxSqrMagnitude = 25f;
					}
					
					float angle = Lorrevia.Utils.GameMath.RandomAngle();
					if (isAssault)
					{
						// Assault aims opposite the target's flat facing, which puts the point 5
						// units behind the target.
						angle = Lorrevia.Utils.GameMath.VectorAngle( -Lorrevia.Utils.GameMath._XZ( target.transform.forward ) );
					}

					var pos = Lorrevia.Utils.GameMath.VectorFromAngle( angle, maxDist );

					var target_pos = target.transform.position + new Vector3( pos.x, 0f, pos.y );

					// The second argument is true only on the first assault try. The third
					// argument is 5 for assault and otherwise equals the first.
					TeleportConstraint constraint = new TeleportConstraint( maxSqrMagnitude, isAssault && i == 0, isAssault ? 5f : maxSqrMagnitude );
					NNInfo nninfo = AstarPath.active.astarData.recastGraph.GetNearestForce( target_pos, constraint );
					
					if (nninfo.node != null)
					{
						transform.position = (Vector3)nninfo.node.position;
						

						if (isAssault)
						{
							Vector3 dir = target.transform.position - transform.position;
							dir.y = 0f;

							transform.rotation = Quaternion.LookRotation( dir.normalized );
						}
						else
						{
							// Non-assault teleports get a random facing. RandomAngle is in radians
							// and is converted to degrees for AngleAxis.
							transform.rotation = Quaternion.AngleAxis( Lorrevia.Utils.GameMath.RandomAngle() * Mathf.Rad2Deg, Vector3.up );
						}
						lastDistanceCheck = transform.position;
						
						AddLog( LogEvent.Teleport );
						
						if (StageScript.Instance.IsOnline && !IsRemote)
						{
							StageScript.Instance.NetworkLogic.SendMonsterTeleport( this, transform.position, transform.rotation, reason );
						}

						break;
					}
				}
			}
		}
	}

	public void SurvivorCaught( SurvivorController controller, Vector3 monsterPos, Vector3 survivorPos )
	{
		// Applies a catch with given positions for both characters, then tells the data, without
		// the distance push or the send done in md_OnCatchSurvivor.
		transform.position = monsterPos;
		controller.transform.position = survivorPos;

		Data.CatchSurvivor( controller.Data );
	}
	
	protected override void Start()
	{
		base.Start();
		
		// Bones are found by name through the BoneNames resource. A missing bone stays null with
		// only a warning, and GetVisibility skips it.
		BoneNameDefinition boneNames = Resources.Load<BoneNameDefinition>( "BoneNames" );
		
		visibilityTransforms = new GameObject[ VisibilityTransformNames.Length ];
		for( int i = 0; i < VisibilityTransformNames.Length; ++i )
		{
			visibilityTransforms[i] = boneNames.FindBone( this.gameObject, VisibilityTransformNames[i] );
			if( visibilityTransforms[i] == null )
			{
				Debug.LogWarning( "Monster visibility bone not found: " + VisibilityTransformNames[i] );
			}
		}
	}

	private void updateCancel()
	{
		// Cancels only while an action runs, it can be cancelled and the cancel input is set. The
		// cancel is sent when online and not remote.
		if( Data.IsPerformingAction && Data.CanCancelAction && Movement.Cancel )
		{
			Data.CancelAction();

			if( StageScript.Instance.IsOnline && !IsRemote )
			{
				StageScript.Instance.NetworkLogic.SendMonsterCancelAction( this );
			}
		}
	}
	
	public void CancelAction()
	{
		// Cancels on the data without sending.
		Data.CancelAction();
	}

	protected override void Interact()
	{
		// A totem spawn has its collider turned off and the interactable cleared before
		// Data.PlaceTotem starts the placement. A bait is removed instead; other objects are
		// ignored.
		TotemSpawn spawn = Body.InteractableObject.GetComponent<TotemSpawn>();
		if (spawn != null)
		{
			spawn.GetComponent<Collider>().enabled = false;
			Body.ClearInteractableObject();

			Data.PlaceTotem( spawn );
			return;
		}

		Bait bait = Body.InteractableObject.GetComponent<Bait>();
		if (bait != null)
		{
			RemoveBait( bait );
			return;
		}
	}
	
	public void RemoveBait( Bait bait )
	{
		if (bait == null)
		{
			return;
		}

		// Unlike RemoveBeacon, this sends whenever the stage removed the bait, the game is online
		// and this controller is not remote.
		bool removed = StageScript.Instance.RemoveSpecial( bait );

		Body.ClearInteractableObject();

		if( removed && StageScript.Instance.IsOnline && !IsRemote )
		{
			StageScript.Instance.NetworkLogic.SendRemoveBait( this, bait );
		}
	}
	
	public float GetVisibility( Camera cam, EntityController survivor )
	{		
		// Returns 0 when the monster is inactive, invisible, beyond the camera's far clip on the
		// XZ plane, or more than 60 degrees off the camera's flat forward.
		if( !this.gameObject.activeSelf
			|| Data.IsInvisible )
		{
			return 0f;
		}

		Vector3 vecToMonster = this.transform.position - cam.transform.position;
		vecToMonster.y = 0f;

		float distance = vecToMonster.magnitude;
		if (distance > cam.farClipPlane)
		{
			return 0f;
		}
		
		float maxDistance = 15f;
		// p1 falls linearly from 1 at the camera to 0 at 15 units. For example, 6 units gives 0.6.
		float p1 = 1f - Mathf.Clamp01(distance / maxDistance);
		
		vecToMonster.y = 0;
		vecToMonster.Normalize();
		
		float dot = Vector3.Dot( Vector3.Scale( cam.transform.forward, new Vector3( 1f, 0f, 1f ) ).normalized, vecToMonster );
		float p2 = Mathf.Clamp01(dot);
		
		if( p2 < 0.5f )
		{
			return 0f;
		}
		
		// p3 rescales the facing dot from the range 0.5–1 to 0–1. For example, a dot of 0.8 gives
		// 0.6.
		float p3 = ( p2 - 0.5f ) * 2f;
		
		float screenVisibility = 1f;

		Vector3 screenPos;
		RaycastHit hit;
		hit = new RaycastHit();
		
		screenVisibility = 0f;
		// Counts bones that project in front of the camera and inside the pixel rectangle with no
		// occluder in between. The count is divided by the full array length, so null bones count
		// as hidden. For example, 3 of 6 gives 0.5.
		foreach (GameObject visTransform in visibilityTransforms)
		{
			if( visTransform == null )
			{
				continue;
			}

			screenPos = cam.WorldToScreenPoint( visTransform.transform.position );
			if( screenPos.z > 0f && screenPos.x > 0f && screenPos.y > 0f && screenPos.x < cam.pixelWidth && screenPos.y < cam.pixelHeight )
			{
				Vector3 hitDir = visTransform.transform.position - cam.transform.position;
				float hitDist = hitDir.magnitude;
				hitDir.Normalize();

				if (! Physics.Raycast( cam.transform.position, hitDir, out hit, hitDist, 1 << GameGlobals.LayerOccluder))
				{
					screenVisibility += 1f;
				}
			}
		}

		if( screenVisibility > 0f )
		{
			screenVisibility /= visibilityTransforms.Length;
		}
		
		// Within 1 unit, any visible bone counts as fully seen.
		if( screenVisibility > 0f && distance <= 1f )
		{
			screenVisibility = 1f;
		}

		// For example, p1 0.6, p3 0.6 and screen visibility 0.5 give 0.36 × 0.5 = 0.18.
		float visibility = Mathf.Clamp01(p1 * p3) * screenVisibility;

		return visibility;
	}
	
	private void updateFlashlightVisibility()
	{
		// Sums each survivor's flashlight visibility of the monster and passes the total together
		// with the survivor that sees it most. That survivor is null when every value is 0.
		float totalVisibility = 0f;

		SurvivorController controller = null;
		
		var bestVisibility = 0f;
		foreach( SurvivorController survivor in StageScript.Instance.Survivors )
		{
			if( survivor == null )
			{
				continue;
			}

			float visibility = survivor.GetFlashlightVisibility( this );
			if( visibility > bestVisibility )
			{
				controller = survivor;
				bestVisibility = visibility;
			}

			totalVisibility += visibility;
		}

		Data.SetFlashlightVisibility(totalVisibility, controller != null ? controller.Data : null );
	}
	
	private void updateLightstickRange()
	{
		float visibility = 0f;
		
		Vector3 pos = this.transform.position;
		// A squared range of 16 means 4 units. Each lightstick within it adds 0.25, and being
		// inside a light adds another 0.25, with no cap. For example, two sticks and a light give
		// 0.75.
		float rangeSqrd = 16f;//4f*4f;
		
		foreach( Lightstick lightstick in StageScript.Instance.Lightsticks )
		{
			float distSqrd = (lightstick.transform.position - pos).sqrMagnitude;
			if( distSqrd < rangeSqrd )
			{
				visibility += 0.25f;
			}
		}
		
		// Cleared when the latest physics step did not set it, because OnTriggerStay sets it again
		// each physics step while the monster stays in a light; leaving the trigger stops the refresh.
		if (insideLight && insideLightTime < Time.fixedTime)
		{
			insideLight = false;
		}

		if (insideLight)
		{
			visibility += 0.25f;
		}

		monsterData.SetLightstickVisibility( visibility );
	}
	
	public SurvivorController GetNearestCatchableSurvivor( bool useStealth, out float distance )
	{
		// Ranks by distance times stealth when useStealth is set, but returns the unscaled
		// distance. For example, A at 10 with stealth 0.5 ranks as 5 and beats B at 6 with stealth
		// 1, and the out distance is 10. With no catchable survivor, it returns null and
		// float.MaxValue.
		var survivors = StageScript.Instance.Survivors;
		
		float minDist = float.MaxValue;
		float retDist = float.MaxValue;
		SurvivorController retSurv = null;
		foreach (SurvivorController surv in survivors)
		{
			if ( !surv.Data.CanBeCaught )
			{
				continue;
			}

			float dist = Vector3.Distance( surv.transform.position, this.transform.position );
			float origDist = dist;

			if (useStealth)
			{    
				dist *= surv.Data.Stealth;
			}
			
			if (dist < minDist)
			{
				minDist = dist;
				retDist = origDist;
				retSurv = surv;
			}
		}
		
		distance = retDist;
		return retSurv;
	}
	
	public SurvivorController GetNearestSurvivorSurge( out float distance )
	{
		// Returns the nearest living survivor with the flashlight on within 12.5 units, or null
		// and float.MaxValue when there is none.
		var survivors = StageScript.Instance.Survivors;
		
		float minDist = float.MaxValue;
		float retDist = float.MaxValue;
		SurvivorController retSurv = null;
		foreach (SurvivorController surv in survivors)
		{
			if( !surv.Data.IsAlive )
			{
				continue;
			}

			if( !surv.Data.FlashlightOn )
			{
				continue;
			}

			float dist = Vector3.Distance( surv.transform.position, this.transform.position );
			float origDist = dist;

			if (dist < 12.5f && dist < minDist)
			{
				minDist = dist;
				retDist = origDist;
				retSurv = surv;
			}
		}
		
		distance = retDist;
		return retSurv;
	}
	
	private void updateRadar()
	{
		// The compass needs both the data's permission and the input. Listeners run after the data
		// records the use.
		if (Data.CanUseCompass && Movement.Compass)
		{
			Data.UsedCompass();
			
			if( OnUseCompass != null )
			{
				OnUseCompass();
			}
		}
	}
	
	private void updatePowers(bool isClassic)
	{
		// Teleport input takes priority. Powers are read only when teleport is not pressed and the
		// mode is not classic. A manual teleport passes false, where ForceTeleport passes true.
		if (characterMovement.Teleport)
		{
			Data.Teleport(false, MonsterData.TeleportReason.Manual);
		}
		else
		{
			MonsterPowerIndices powerIndex;
			if ( !isClassic && characterMovement.MonsterPower( out powerIndex ) )
			{					
				Data.UsePower( powerIndex	);
			}
		}
	}
	
	public void ForceTeleport( MonsterData.TeleportReason reason )
	{
		// Remote copies ignore forced teleports; only the non-remote side starts one.
		if (IsRemote)
		{
			return;
		}
		
		Data.Teleport(true, reason);
	}

	// MonoBehaviour callbacks
	
	protected override bool CanHearNoiseType( NoiseTypes type )
	{
		// The monster hears every noise type except GhostShout.
		switch( type )
		{
			case NoiseTypes.GhostShout:
			{
				return false;
			}

			default:
			{
				return true;
			}
		}
	}
	
	protected override void Update()
	{
		// Nothing runs while time is paused with timeScale 0 or while the stage is not playing.
		if( Time.timeScale == 0 || !StageScript.Instance.IsPlaying )
		{
			return;
		}

		bool isClassic = GameModesHelper.IsClassic( StageScript.Instance.GameMode );
		
		// Visibility is refreshed before input and the base update. Classic mode skips powers and
		// the compass but still allows teleport and cancel.
		updateFlashlightVisibility();
		updateLightstickRange();
		updatePowers( isClassic );
		if( !isClassic )
		{
			updateRadar();
		}

		base.Update();

		updateCancel();
	}

	public override void GameEnded( StageScript.EndStageReasons endReason )
	{
		// Disabling this component stops Update. The ending starts only when the survivors won,
		// and end stats are recorded for the local monster with the time since the stage start.
		base.enabled = false;
		
		if( endReason == StageScript.EndStageReasons.SurvivorsWon )
		{
			Data.StartEnding();
		}
		
		//Game Stats als lokales Monster
		if( IsLocal )
		{
			GameStats.Instance.EndMonsterGame( Data, walkedDistance, StageScript.Instance.CurrentLevelDefinition, Time.time - StageScript.Instance.StartTime, StageScript.Instance.IsOnline, StageScript.Instance.InitialSurvivorCount, endReason );
		}
	}

	public override void GameStarted()
	{
		// The base start runs before the data starts.
		base.GameStarted();
		Data.Start();
	}

	public void SwitchWithAI( bool isHost )
	{
		// On the host, the player input and movement are replaced with bot components, and the
		// camera and controller are pointed at the bot input. On other sides, only the selection
		// changes. Both sides use slot 110 and copy the current selection's fields.
		if( isHost )
		{
			MilkFirstPersonInput input = this.gameObject.GetComponent< MilkFirstPersonInput >();
			GameObject.Destroy( characterMovement );
			if( input != null )
			{
				GameObject.Destroy( input );
			}

			this.gameObject.AddComponent< Seeker >();
			this.gameObject.AddComponent< FunnelModifier >();
			WhiteNoiseBotFirstPersonInput botInput = this.gameObject.AddComponent< WhiteNoiseBotFirstPersonInput >();
			characterMovement = this.gameObject.AddComponent< MonsterBotEntityMovement >();
			GetComponent< MilkFirstPersonCamera >().SetInput( botInput );
			GetComponent< MilkFirstPersonController >().SetInput( botInput );

			playerSlot = 110;
			playerSelection = new AIPlayerSelection( playerSlot, Selection.Team, Selection.Rank, Selection.Clothing, Selection.Flashlight, Selection.FlashlightSkin, Selection.Totem, Selection.TotemSkin, Selection.LightstickColor, Selection.SpawnPoint );
		}
		else
		{
			playerSlot = 110;
			playerSelection = new NetworkPlayerSelection( 110, Selection.Team, Selection.Rank, Selection.Clothing, Selection.Flashlight, Selection.FlashlightSkin, Selection.Totem, Selection.TotemSkin, Selection.LightstickColor, Selection.SpawnPoint );
		}
	}

	/// <summary>
	/// Bone names resolved in Start. Their count is the divisor for screen visibility in
	/// GetVisibility.
	/// </summary>
	private static readonly string[] VisibilityTransformNames = new string[]{ "Head", "LeftHand", "RightHand", "LeftKnee", "RightKnee", "Chest" };
}
