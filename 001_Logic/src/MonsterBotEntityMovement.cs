/*
 * Drives a computer-controlled monster by turning what it senses into movement paths and queued
 * one-shot actions. Events from MonsterController and its Data switch the state directly, and the
 * MonsterPathLogic coroutine runs once per frame on the current state. Each frame it scans for
 * survivors, footprints and totems, refreshes paths and picks powers to use. Decisions such as
 * teleporting, sprinting and power use are not carried out here: they are set as flags that the
 * overridden input members hand out once and then clear. Every path start goes through StartPath,
 * which stamps lastPathUpdate, and the refresh timers in the coroutine are measured from that
 * stamp.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using Lorrevia.Utils;

public class MonsterBotEntityMovement : BotEntityMovement, ICameraMovement
{
	
	/// <summary>
	/// Wandering, GoingToTotem, FollowingNoise, FollowingTotemSignal and FollowingSurvivor have
	/// work in MonsterPathLogic. The other states only hold the bot until an event handler moves it
	/// on, for example OnIdle, OnReleaseSurvivor or OnKillSurvivor, which reset it to wandering.
	/// </summary>
	public enum MonsterStates
	{
		Wandering,
		FollowingSurvivor,
		FollowingNoise,
		Teleporting,
		CaughtSurvivor,
		Flashed,
		PlacingTotem,
		GoingToTotem,
		FollowingTotemSignal,
		UsingPower
	}
		
	MonsterStates state     = MonsterStates.Wandering;
	/// <summary>
	/// Time the current state or its latest wander path began; the timeouts in MonsterPathLogic are
	/// measured from it.
	/// </summary>
	float 	stateStartTime;
	bool 	doSpeedBoost	= false;

	MonsterController monsterController;
	bool          cancelPath;
	SurvivorController targetSurvivor;
	TotemSpawn targetTotem;

	AIDifficulties difficulty;
		
	public MonsterStates State
	{
		get {return state;}
	}
	
	float lastDistToPlayer = 0;

	/// <summary>
	/// Set by StartPath on every new path, whatever the state, so the refresh intervals count from
	/// the most recent path of any kind.
	/// </summary>
	float lastPathUpdate   = 0;

	/// <summary>
	/// Also used as a plain number in distance comparisons below, where it means 15 units.
	/// </summary>
	const float GoToTotemTime 		      = 15;
	const float WanderPathUpdateTime      = 5;
	const float FollowSurvivorPathUpdateTime = 1;
	
	/// <summary>
	/// Works as a latch: reading it once returns true and clears the flag, so a second read in the
	/// same frame returns false.
	/// </summary>
	public override bool Sprint { get { 
			if(doSpeedBoost){
				doSpeedBoost = false;
				return true; 
			}
			return false;
		}
	}
	
	public MonsterController Controller
	{
		get { return monsterController;}
	}

	protected override void Awake ()
	{
		// The controller is fetched here because Start subscribes to its events and the coroutine
		// reads its Data from the first frame.
		base.Awake ();
		monsterController                                           = GetComponent<MonsterController>();
	}
	
	protected override void Start()
	{
		base.Start();

		// Difficulty is read once here, so every GameGlobals threshold based on it stays fixed for
		// this bot's lifetime.
		difficulty = StageScript.Instance.Difficulty;


		monsterController.OnNoiseDetected                          += BotEntityMovement_OnNoiseDetected;
		monsterController.OnTotemDetectedSurvivors                 += BotEntityMovement_OnTotemDetectedSurvivors;
		monsterController.Data.OnCatchSurvivor                     += Data_OnCatchSurvivor;
		monsterController.Data.OnReleaseSurvivor                   += Data_OnReleaseSurvivor;
		monsterController.Data.OnKillSurvivor 					   += Data_OnKillSurvivor;
		monsterController.Data.OnStartTeleport                     += BotEntityMovement_OnStartTeleport;
		monsterController.Data.OnStartUsePower                     += Data_OnStartUsePower;
		monsterController.Data.OnFlashed                           += Data_OnFlashed;
		monsterController.Data.OnStartPlaceTotem                   += Data_OnStartPlaceTotem;
		monsterController.Data.OnIdle                          	   += Data_OnIdle;

		monsterController.OnUseCompass                             += monsterController_OnUseRadar;

		// StartCoroutine runs the loop's first pass at once, before ResetState below, so that pass
		// sees the default Wandering state.
		StartCoroutine(MonsterPathLogic());

		// Enters Wandering and requests the first random path.
		ResetState();
	}

	void Data_OnStartUsePower (MonsterPowerIndices index, MonsterPowers obj)
	{
		// UsingPower has no case in MonsterPathLogic, so the bot makes no decisions until another
		// event changes the state.
		state = MonsterStates.UsingPower;
		stateStartTime = Time.time;
	}

	void monsterController_OnUseRadar ()
	{
		SurvivorController controller;
		// Only Hard and higher react to the radar. The scan passes checkDistance false, so every
		// living survivor counts, whatever its range or flashlight.
		if(difficulty >= AIDifficulties.Hard)
			if(LookForSurvivors(out controller, false)){
				StartFollowSurvivor(controller);
			}

	}
	
	void Data_OnStartPlaceTotem (TotemSpawn obj)
	{
		state = MonsterStates.PlacingTotem;
		stateStartTime = Time.time;
	}

	void Data_OnFlashed (SurvivorData mainSource)
	{
		// While Flashed the coroutine does nothing, so the bot stays passive until an event such
		// as OnIdle resets it.
		state = MonsterStates.Flashed;
		stateStartTime = Time.time;
	}
	
	void Data_OnKillSurvivor (SurvivorData obj)
	{
		ResetState();
	}
	
	void Data_OnReleaseSurvivor (SurvivorData obj)
	{
		ResetState();
	}
	
	void Data_OnCatchSurvivor (SurvivorData obj, bool wasLosingEndurance, SurvivorData.SurvivorStates previousState)
	{
		// CaughtSurvivor is left only through the release, kill or idle handlers, which all call
		// ResetState.
		state = MonsterStates.CaughtSurvivor;
		stateStartTime = Time.time;
	}
	
	void Data_OnIdle ()
	{
		ResetState();
	}
	
	void BotEntityMovement_OnStartTeleport (MonsterData.TeleportReason reason)
	{
		// Teleporting is entered only from this event. Setting doTeleport elsewhere does not
		// change state by itself.
		state = MonsterStates.Teleporting;
		stateStartTime = Time.time;

	}

	void BotEntityMovement_OnNoiseDetected (Vector3 arg1, NoiseTypes arg3, EntityController arg4)
	{
		// Noise interrupts only idle roaming and totem trips. Noises heard while chasing,
		// following another signal or in a busy state are ignored.
		switch(state)
		{
			case MonsterStates.Wandering:
			case MonsterStates.GoingToTotem:
				state = MonsterStates.FollowingNoise;

				// The path goes to the reported entity's current position; the arg1 position is
				// not used.
				StartPath(ABPath.Construct(transform.position, arg4.transform.position), arg4.transform.position);
				
				stateStartTime = Time.time;

				break;
		}
	}
	
	void BotEntityMovement_OnTotemDetectedSurvivors (Totem totem, List<SurvivorController> survivors)
	{
		switch(state)
		{
			case MonsterStates.Wandering:
			case MonsterStates.GoingToTotem:
				{
					//Find the closest survivor to follow
					SurvivorController nearestSurvivor = null;
					float nearestDist = float.MaxValue;

					// Straight-line distance picks the target, e.g. survivors at 12 and 30 units
					// away give the one at 12. An empty list leaves nearestSurvivor null, and the
					// state is left as it was.
					foreach (SurvivorController sc in survivors) {
						float dist = Vector3.Distance(sc.transform.position, transform.position);
						if(dist < nearestDist)
						{
							nearestDist = dist;
							nearestSurvivor = sc;
						}
					}

					if(nearestSurvivor != null)
					{
						state = MonsterStates.FollowingTotemSignal;

						StartPath(ABPath.Construct(transform.position, nearestSurvivor.transform.position), nearestSurvivor.transform.position);

						stateStartTime = Time.time;
					}

				break;
				}
		}
	}
	
	protected override void StartPath (Path p, Vector3? targetPosition = null)
	{
		base.StartPath (p, targetPosition);
		// Stamping here, after the base call, means any path start resets the refresh timer,
		// including noise, totem and chase paths.
		lastPathUpdate = Time.time;
	}

	private void ResetState ()
	{
		StartWander();
	}
		
	private void StartWander ()
	{
		state 								 = MonsterStates.Wandering;

		UpdateWanderPath ();
	}

	private void UpdateWanderPath ()
	{
		// Asks for a random path from the current position. A new random path replaces the old one
		// each time this runs.
		StartPath(RandomPath.Construct(transform.position, 50000), null);
			
		// Each refresh restarts stateStartTime, so the wander timeout in MonsterPathLogic counts
		// from the latest refresh, not from entering Wandering.
		stateStartTime = Time.time;
		
		float dist;
		SurvivorController target = Controller.GetNearestCatchableSurvivor(false, out dist);
		
		// A catchable survivor more than 40 units away flags a teleport. The flag stays set until
		// the Teleport property is read.
		if(target != null && dist > 40)
		{
						doTeleport = true;
		}
	}

	protected virtual IEnumerator MonsterPathLogic()
	{
		while (true) {

			switch(state)
			{
				
				case MonsterStates.Wandering:

					// A true result means a chase or totem path has just replaced wandering, so
					// this frame's wander logic is skipped.
					if(UpdateVisibility())
						break;
				
					// Past the difficulty's wander time the bot only flags a teleport. The power
					// checks in the else branch are skipped for that frame.
					if (Time.time - stateStartTime > GameGlobals.MonsterBot_WanderTime(difficulty))
					{
						doTeleport = true;

				}
					else {

						// Each power is checked on its own, so several can be queued in one frame,
						// e.g. at 35 units Decoy, EMP, TapeJump, Scarecrow and Cairn all qualify
						// if usable. Each check asks again for the nearest catchable survivor's
						// distance.
						MonsterPowerIndices monsterPowerIndex;

						if(monsterController.Data.CanUsePower(MonsterPowers.Decoy, out monsterPowerIndex))
						{
							float dist;
							monsterController.GetNearestCatchableSurvivor(false, out dist);
							if(GameMath.Between(30, 40, dist))
							{
								Debug.Log ("Monster Decoy");
								doPower[(int)monsterPowerIndex] = true;
							}
						}

						if(monsterController.Data.CanUsePower(MonsterPowers.EMP, out monsterPowerIndex))
						{
							float dist;
							SurvivorController target = monsterController.GetNearestCatchableSurvivor(false, out dist);
							if(GameMath.Between(30, 40, dist))
							{
								Debug.Log ("Monster EMP");
								doPower[(int)monsterPowerIndex] = true;
							}
						}

						if(monsterController.Data.CanUsePower(MonsterPowers.TapeJump, out monsterPowerIndex))
						{
							float dist;
							monsterController.GetNearestCatchableSurvivor(false, out dist);
							if(dist > 25)
							{
								Debug.Log ("Monster Tape Jump");
								doPower[(int)monsterPowerIndex] = true;
							}
						}

						if(monsterController.Data.CanUsePower(MonsterPowers.Scarecrow, out monsterPowerIndex))
						{
							float dist;
							monsterController.GetNearestCatchableSurvivor(false, out dist);
							if(GameMath.Between(20, 40, dist))
							{
								Debug.Log ("Monster Scarecrow");
								doPower[(int)monsterPowerIndex] = true;
							}
						}

						if(monsterController.Data.CanUsePower(MonsterPowers.Cairn, out monsterPowerIndex))
						{
							float dist;
							SurvivorController target = monsterController.GetNearestCatchableSurvivor(false, out dist);
							if(GameMath.Between(20, 60, dist))
							{
								Debug.Log ("Monster Cairn");
								doPower[(int)monsterPowerIndex] = true;
							}
						}

						if(monsterController.Data.CanUsePower(MonsterPowers.Spikes, out monsterPowerIndex))
						{
							float dist;
							SurvivorController target = monsterController.GetNearestCatchableSurvivor(false, out dist);
							if(GameMath.Between(20, 30, dist))
							{
								Debug.Log ("Monster Spikes");
								doPower[(int)monsterPowerIndex] = true;
							}
						}

						if(monsterController.Data.CanUsePower(MonsterPowers.SabotageBattery, out monsterPowerIndex))
						{
							float dist;
							SurvivorController target = monsterController.GetNearestCatchableSurvivor(false, out dist);
							if(dist > 20)
							{
								Debug.Log ("Monster Sabotage Battery");
								doPower[(int)monsterPowerIndex] = true;
							}
						}

						if(monsterController.Data.CanUsePower(MonsterPowers.Mandrake, out monsterPowerIndex))
						{
							float dist;
							SurvivorController target = monsterController.GetNearestCatchableSurvivor(false, out dist);
							if(dist > 20)
							{
								Debug.Log ("Monster Mandrake");
								doPower[(int)monsterPowerIndex] = true;
							}
						}

					}
				
				// Runs even when a teleport was just flagged, so a missing path is always replaced
				// with a new random one.
				if(currentPath == null || Time.time - lastPathUpdate > GameGlobals.MonsterBot_WanderPathUpdateTime(difficulty))
				{
					UpdateWanderPath();
				}

				break;

				case MonsterStates.GoingToTotem:

				if(UpdateVisibility())
					break;
				
				// A totem trip lasts at most GoToTotemTime seconds before the bot falls back to
				// wandering, whether or not it arrived.
				if(Time.time - stateStartTime > GoToTotemTime)
				{
					StartWander();
				}

				break;
				
				case MonsterStates.FollowingNoise:
				case MonsterStates.FollowingTotemSignal:

				if(UpdateVisibility())
					break;

				// A finished or dropped path (currentPath null) ends the search at once. Otherwise
				// it ends after the difficulty's follow-noise time.
				if(currentPath == null || Time.time - stateStartTime > GameGlobals.MonsterBot_FollowNoiseTime(difficulty))
				{
					StartWander();
				}

				break;
			
				case MonsterStates.FollowingSurvivor:
				{
				// The full path is rebuilt at most once a second. Between rebuilds only
				// targetPosition tracks the survivor's live position.
				if(currentPath == null || Time.time - lastPathUpdate > FollowSurvivorPathUpdateTime) 
				{
					UpdateFollowSurvivorPath();
				}
				else if(targetSurvivor != null)
				{
					targetPosition  = targetSurvivor.transform.position;
				}

				float dist;
				// Power choice uses the nearest catchable survivor, which need not be
				// targetSurvivor.
				SurvivorController target = Controller.GetNearestCatchableSurvivor(false, out dist);

				MonsterPowerIndices monsterPowerIndex;

				// The else-if chain queues at most one power per frame, the first usable one in
				// this order. For example, at dist 25 SpeedBoost (needs more than 30) and
				// Invisible (needs less than 20) fail, so Wisp is chosen if available.
				if(monsterController.Data.CanUsePower(MonsterPowers.SpeedBoost, out monsterPowerIndex) && dist > 30)
				{
						Debug.Log ("Monster using Speed Boost");
						doPower[(int)monsterPowerIndex] = true;
				} 
				else if(monsterController.Data.CanUsePower(MonsterPowers.Invisible, out monsterPowerIndex) && dist < 20)
				{
						Debug.Log ("Monster Invisible");
						doPower[(int)monsterPowerIndex] = true;
				}
				else if(monsterController.Data.CanUsePower(MonsterPowers.Wisp, out monsterPowerIndex) && dist < 40)
				{
						Debug.Log ("Monster Wisp");
						doPower[(int)monsterPowerIndex] = true;
				}
				else if(monsterController.Data.CanUsePower(MonsterPowers.LightsOut, out monsterPowerIndex) && dist < GoToTotemTime)
				{
						Debug.Log ("Monster Lights Out");
						doPower[(int)monsterPowerIndex] = true;
				}
				else if(monsterController.Data.CanUsePower(MonsterPowers.Assault, out monsterPowerIndex) && dist > 20)
				{
						Debug.Log ("Monster Assault");
						doPower[(int)monsterPowerIndex] = true;
				}
				else if(monsterController.Data.CanUsePower(MonsterPowers.Invulnerable, out monsterPowerIndex) && dist > GoToTotemTime)
				{
					Debug.Log ("Monster Invulnerable");
					doPower[(int)monsterPowerIndex] = true;
				}
				else if(monsterController.Data.CanUsePower(MonsterPowers.Scream, out monsterPowerIndex) && dist < GoToTotemTime)
				{
					Debug.Log ("Monster Scream");
					doPower[(int)monsterPowerIndex] = true;
				}
				else if(monsterController.Data.CanUsePower(MonsterPowers.Mourn, out monsterPowerIndex) && dist < GoToTotemTime)
				{
						Debug.Log ("Monster Mourn");
						doPower[(int)monsterPowerIndex] = true;
				}
				else if(monsterController.Data.CanUsePower(MonsterPowers.SwitchPlaces, out monsterPowerIndex) && dist > 30)
				{
						Debug.Log ("Monster Switch places");
						doPower[(int)monsterPowerIndex] = true;
				}
				else if(monsterController.Data.CanUsePower(MonsterPowers.Panic, out monsterPowerIndex) && dist < 20)
				{
						Debug.Log ("Monster Panic");
						doPower[(int)monsterPowerIndex] = true;
				}
				else if(monsterController.Data.CanUsePower(MonsterPowers.Innocence, out monsterPowerIndex) && dist < 20)
				{
						Debug.Log ("Monster Innocence");
						doPower[(int)monsterPowerIndex] = true;
				}
				else if(monsterController.Data.CanUsePower(MonsterPowers.Surge, out monsterPowerIndex) && dist < 9)
				{
						Debug.Log ("Monster Surge");
						doPower[(int)monsterPowerIndex] = true;
				}
				else if(monsterController.Data.CanUsePower(MonsterPowers.TotemJump, out monsterPowerIndex) && dist > 35)
				{
						Debug.Log ("Monster totem Jump");
						doPower[(int)monsterPowerIndex] = true;
				}
				else if(monsterController.Data.CanUsePower(MonsterPowers.PlaceTotem, out monsterPowerIndex) && dist > 20)
				{
						Debug.Log ("Monster Place Totem");
						doPower[(int)monsterPowerIndex] = true;
				}

				else if(monsterController.Data.CanUsePower(MonsterPowers.Terror, out monsterPowerIndex) && (dist < 20 && dist > 10))
				{
						Debug.Log ("Monster Terror");
						doPower[(int)monsterPowerIndex] = true;
				}
						


					break;
				}

				case MonsterStates.Teleporting:
					// Teleporting, Flashed and PlacingTotem deliberately do nothing here.
					// CaughtSurvivor and UsingPower fall through the switch the same way.
					break;

				case MonsterStates.Flashed:
					break;

				case MonsterStates.PlacingTotem:
					break;

			}
			
			// One state step per frame; the loop never exits while the component is running.
			yield return null; //Wait for next frame
		}
	}
	float lastVisibilityUpdate  = 0;
	float lastTeleportTime      = 0;

	/// <summary>
	/// Returns the survivor of the first visible footprint in range, scanning the children of
	/// FootprintsRoot in order.
	/// </summary>
	private bool LookForFootprints(out SurvivorController detectedSurvivor)
	{
		detectedSurvivor            = null;
		
		Vector3 pos                 = transform.position;

		var footprintsRoot          = FootprintsRoot.Instance;

		if(footprintsRoot != null)
		{

			int childCount              = footprintsRoot.transform.childCount;

			float detectionDistance     = GameGlobals.MonsterBot_FootprintDetectDistance(difficulty);
			// Squared distances avoid a square root per footprint, e.g. a detect distance of 8 is
			// compared as 64.
			float sqrDetectionDistance  = detectionDistance*detectionDistance;
			
			for (int i = 0; i < childCount; i++) {
			
				var child               = footprintsRoot.transform.GetChild(i);
				
				float sqrDist           = (pos - child.position).sqrMagnitude;
				
				// Distance is checked first, so the costlier CheckVisibility runs only for nearby
				// footprints.
				if(sqrDist < sqrDetectionDistance && CheckVisibility(child.position)){
						
					detectedSurvivor    = child.GetComponent<Footprint>().Survivor;

						// A footprint whose survivor is dead or gone does not stop the scan. The
						// out value may still hold that survivor when false is returned.
						if(detectedSurvivor != null && detectedSurvivor.Data.IsAlive)
						{
							Debug.Log ("Detected survivor footprint. Distance: " + Vector3.Distance(detectedSurvivor.transform.position, transform.position));
							return true;
						}
				}
				
			}
		}
			
		return false;
	}
	
	private bool UpdateVisibility()
	{
		// Scans are throttled to the difficulty's period. The order is sight first, then
		// footprints, then totems, so a seen survivor wins over a trail or a totem.
		if(Time.time - lastVisibilityUpdate >= GameGlobals.MonsterBot_VisibilityUpdatePeriod(difficulty))
			{
				SurvivorController detectedSurvivor;
				if(LookForSurvivors(out detectedSurvivor))
				{
					bool retStart = StartFollowSurvivor(detectedSurvivor);
					return retStart;
				}

				if(LookForFootprints(out detectedSurvivor))
				{
					bool retStart = StartFollowSurvivor(detectedSurvivor);
					return retStart;
				}
				
				// Totems are sought only while the monster is not losing endurance.
				if(!monsterController.Data.IsLosingEndurance)
				{
					TotemSpawn detectedTotem;
					if(LookForTotems(out detectedTotem)){
						bool retStart = StartGoToTotem(detectedTotem);
						return retStart;
					}
				}

				//No survivor found, reset update timer
				lastVisibilityUpdate = Time.time;
			}
			
			// The timer is reset only when nothing was found. When a target is found but no new
			// path starts, the next frame scans again.
			return false;
	}

	//Returns closest survivor
	private bool LookForSurvivors(out SurvivorController detectedSurvivor, bool checkDistance = true)
	{
		Vector3 pos               = transform.position;
		
		detectedSurvivor          = null;
		// With checkDistance true, a survivor qualifies only if its weighted distance is under 15.
		// Without it, every living survivor qualifies.
		float nearestSurvDist     = checkDistance ? GoToTotemTime : float.MaxValue;
		float lightDist           = 10f;

			foreach (var survivor in StageScript.Instance.Survivors)
			{
				if(survivor.Data.IsAlive)
				{
					var dist          = (pos - survivor.transform.position).magnitude;

					if(checkDistance)
					{
							// A survivor farther than 10 with the flashlight off is skipped
							// entirely, so only nearby or lit survivors can be picked up by
							// sight.
							if(!survivor.Data.FlashlightOn && dist > lightDist) continue; //can't see survivor

							// Distance is scaled by Stealth over Instinct. For example, dist 6
							// with Stealth 2 and Instinct 1 gives 12, which is under 15, so the
							// survivor is picked and nearestSurvDist becomes the raw 6 that later
							// survivors are weighed against.
							if(dist * (float)(survivor.Data.Stealth)/monsterController.Data.Instinct < nearestSurvDist){
								detectedSurvivor          = survivor;
								nearestSurvDist           = dist;
							}

					} else {

						// Only Instinct scales the distance here; stealth and flashlight are
						// ignored.
						if(dist/monsterController.Data.Instinct < nearestSurvDist){
								detectedSurvivor          = survivor;
								nearestSurvDist           = dist;
						}

					}
					
				}
			}



		return detectedSurvivor != null;
	}

	//Returns the first totem spawn in range
	private bool LookForTotems(out TotemSpawn detectedTotem)
	{
		Vector3 pos               = transform.position;
		
		detectedTotem          = null;
		// The base range of 35 is scaled by difficulty, e.g. a factor of 1 gives 35 units,
		// compared as 1225 squared.
		float        range        = 35f * GameGlobals.MonsterBot_TotemDetectionDistance(difficulty);
		float sqrRange            = range * range;
		// Spawns within 1.35 units are skipped, so a spawn the bot is already standing on is not
		// chosen again.
		float sqrAvoidDist        = 1.35f * 1.35f;
		
		// The loop variable iterates totem spawn previews despite its name. Only enabled previews
		// count, and the first match in list order is returned, not the nearest.
		foreach (var survivor in StageScript.Instance.TotemSpawnPreviews)
		{
			if(survivor.enabled)
			{
				var sqrdist          = (pos - survivor.transform.position).sqrMagnitude;
				
				if(sqrdist < sqrRange && sqrdist > sqrAvoidDist){
					detectedTotem = survivor;
					return true;
				}
			}
		}
		
		
		return false;
	}

	//Returns true if a path was started (follow a new survivor)
	private bool StartFollowSurvivor(SurvivorController target)
	{
		bool doNewPath = false;

		// Any roaming or signal-following state switches to the chase. Busy states such as Flashed
		// or CaughtSurvivor leave doNewPath false.
		switch(state)
		{
			
			case MonsterStates.Wandering:
			case MonsterStates.FollowingNoise:
			case MonsterStates.GoingToTotem:
			case MonsterStates.FollowingTotemSignal:
				doNewPath = true;
				break;
			
			case MonsterStates.FollowingSurvivor:
				//Check if it isn't the same survivor already being followed
				if(targetSurvivor == target) return false;
				
				// While chasing, switching targets needs the new survivor to be strictly closer
				// than the current one.
				float currDist = Vector3.Distance(transform.position, targetSurvivor.transform.position);
				float foundDist = Vector3.Distance(transform.position, target.transform.position);

				if(foundDist < currDist)
					doNewPath = true;
				
				break;
		}
		
		if(doNewPath)
		{
			Debug.Log ("Monster following survivor. Distance: " + Vector3.Distance(transform.position, target.transform.position));
			state = MonsterStates.FollowingSurvivor;
			stateStartTime = Time.time;
			targetSurvivor = target;
			StartPath(ABPath.Construct(transform.position, target.transform.position), target.transform.position);
		}

		// targetPosition moves to the found survivor on every call that gets this far, even when
		// no new path starts.
		targetPosition  = target.transform.position;
		
		return doNewPath;
	}
	
	//Returns true if a path was started (follow a new totem)
	private bool StartGoToTotem(TotemSpawn target)
	{
		bool doNewPath = false;
		
		// Totem trips start only from Wandering; any other state ignores the detected totem.
		switch(state)
		{
			
			case MonsterStates.Wandering:
				doNewPath = true;
				break;
			
		}

		if(doNewPath)
		{
			state = MonsterStates.GoingToTotem;
			stateStartTime = Time.time;
			targetTotem = target;
			StartPath(ABPath.Construct(transform.position, target.transform.position), target.transform.position);
		}

		return doNewPath;
	}

	private void UpdateFollowSurvivorPath()
	{
		// A lost target ends the chase and returns the bot to wandering.
		if(targetSurvivor == null)
		{
			StartWander();
			return;
		}
		
		float dist = Vector3.Distance(targetSurvivor.transform.position, transform.position);
		
		//If too far away, teleport
		if(dist > 40)
		{
			doTeleport = true;
		} else  //If followed for too long, teleport
		if(Time.time - stateStartTime > GameGlobals.MonsterBot_FollowSurvivorMaxTime(difficulty) && dist > 20)
		{
			doTeleport = true;
		}
		else
		{		
			//updating path
			StartPath(ABPath.Construct(transform.position, targetSurvivor.transform.position), targetSurvivor.transform.position);
		}
		
		
		
		
	}

	/// <summary>
	/// Set by the wander and chase logic and cleared only when the Teleport property is read.
	/// </summary>
	bool doTeleport = false;
	public override bool Teleport 
	{
		get {
				if(doTeleport){
					doTeleport = false;
					return true;
				}
					
				return false;
			}
	}

	/// <summary>
	/// One pending flag per power slot, indexed by MonsterPowerIndices.
	/// </summary>
	bool[] doPower = new bool[4];

	/// <summary>
	/// Hands out the lowest pending slot and clears it; other pending slots stay queued for later
	/// calls. With none pending it returns false, with slot One as a placeholder.
	/// </summary>
	public override bool MonsterPower (out MonsterPowerIndices powerIndex)
	{
		for(int i = 0; i < 4; i++)
		{
			if(doPower[i])
			{
				powerIndex = (MonsterPowerIndices)i;
				doPower[i] = false;
				return true;
			}
		}

		powerIndex = MonsterPowerIndices.One;
		return false;
	}

	public override bool Compass 
	{
		get {
			// The bot never uses the compass input itself.
			return false;
		}
	}
	
	public override bool Interact 
	{
		get {
			// Always reports interact as pressed.
			return true;
		}
	}
}
