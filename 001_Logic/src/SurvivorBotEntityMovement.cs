/*
 * Drives a survivor bot with an endless coroutine that picks a target, builds a pathfinding path
 * to it and follows it for a randomized think time. Start subscribes to three stage events and
 * launches the loop, and OnDestroy unsubscribes them. The event handlers set the shared stopPath
 * flag, which the loop checks each frame to replan early. The loop also replans when the monster
 * becomes visible or the path completes. GetNextBotPath chooses by priority and sets state and
 * sprint along with the path, and Sprint exposes that flag.
 */
using System.Collections;
using Lorrevia.Utils;
using UnityEngine;

public class SurvivorBotEntityMovement : BotEntityMovement, ICameraMovement
{
	/// <summary>
	/// Records which planner branch chose the current path; FindGoal plus targetGoal let the goal
	/// events recognise that this bot's own target was finished.
	/// </summary>
	public enum SurvivorStates
	{
		None,
		Ghost,
		SavePartner,
		Flee,
		FindGoal,
		FindBattery,
		Wander,
		FollowPartner,
		BreakTotem
	}

	public SurvivorBotEntityMovement.SurvivorStates State {
		get {
			return this.state;
		}
	}

	public SurvivorController Controller {
		get {
			return this.survivorController;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.survivorController = base.GetComponent<SurvivorController>();
	}

	/// <summary>
	/// Unsubscribes only when BaseStageScript reports an instance, so destroying the bot after the
	/// stage is gone skips StageScript.Instance.
	/// </summary>
	private void OnDestroy()
	{
		if (BaseStageScript.HasInstance)
		{
			StageScript.Instance.OnSurvivorCaught -= this.OnSurvivorCaught;
			StageScript.Instance.OnClearGoal -= this.OnClearGoal;
			StageScript.Instance.OnOpenFinaleKey -= this.OnOpenFinaleKey;
		}
	}

	/// <summary>
	/// StageScript.Instance is read directly here, so a stage instance must exist by Start.
	/// </summary>
	protected override void Start() {
		base.Start();
		StageScript.Instance.OnSurvivorCaught += this.OnSurvivorCaught;
		StageScript.Instance.OnClearGoal += this.OnClearGoal;
		StageScript.Instance.OnOpenFinaleKey += this.OnOpenFinaleKey;
		base.StartCoroutine(SurvivorPathLogic());
	}

	/// <summary>
	/// Replans when another survivor is caught within 30 units and this bot is not a ghost;
	/// GetNextBotPath uses the same 30-unit limit for SavePartner.
	/// </summary>
	private void OnSurvivorCaught(SurvivorController sc)
	{
		if (sc == this.survivorController)
			return;

		if (survivorController.Data.IsGhost)
			return;

		if (Vector3.Distance(transform.position, sc.transform.position) > 30f)
			return;

		this.stopPath = true;
	}

	/// <summary>
	/// Replans only if the cleared goal is the one this bot is heading to; other goals leave the
	/// path alone.
	/// </summary>
	private void OnClearGoal(SurvivorController sc, GoalInstance goal, bool wasMonsterTeleported)
	{
		if(this.state == SurvivorStates.FindGoal && this.targetGoal == goal.gameObject)
			this.stopPath = true;
	}

	private void OnOpenFinaleKey(SurvivorController sc, FinaleKeyInstance finaleKey)
	{
		if (this.state == SurvivorStates.FindGoal && this.targetGoal == finaleKey.gameObject)
			this.stopPath = true;
	}

	protected virtual IEnumerator SurvivorPathLogic()
	{
		for (;;)
		{
			// Reset before planning, so a flag set during the previous wait only shortens that
			// wait.
			this.stopPath = false;
			float thinkTime;
			Vector3? targetPosition;
			Pathfinding.Path p = GetNextBotPath(out thinkTime, out targetPosition);
			this.stateStartTime = Time.time;

			this.StartPath(p, targetPosition);

			// The wait is thinkTime plus 0 to 0.3 seconds, e.g. thinkTime 10 and Random.value 0.5
			// give 10.15. The enumerator is stepped by hand so the checks below run every frame.
			IEnumerator e = Coroutines.WaitForSeconds(Mathf.Lerp(thinkTime, thinkTime + 0.3f, Random.value));
			while (e.MoveNext()) {
				// Cuts the wait when a living bot sees the monster and is not already fleeing;
				// while the monster is in Catch this check is skipped and the current path
				// continues.
				if (!survivorController.Data.IsGhost &&
					survivorController.Data.CurrentMonsterVisibility > 0f &&
					!(this.lastAssignedPath is Pathfinding.FleePath) &&
					StageScript.Instance.Monster.Data.State != MonsterData.MonsterStates.Catch) {
					break;
				}
				if (stopPath) {
					break;
				}
				// A null currentPath with a complete lastAssignedPath means the end was reached,
				// so the next target is chosen without waiting out thinkTime.
				if (this.currentPath == null && this.lastAssignedPath != null && this.lastAssignedPath.CompleteState == PathCompleteState.Complete)
					// Path Complete
					break;
				yield return null;
			}
		}
	}

	/// <summary>
	/// Resets targetPosition and sprint, then returns from the first branch that matches; later
	/// branches run only when earlier ones fall through.
	/// </summary>
	private Pathfinding.Path GetNextBotPath(out float thinkTime, out Vector3? targetPosition)
	{
		targetPosition = null;
		this.sprint = false;
		if (survivorController.Data.IsGhost) {
			return GetNextGhostPath(out thinkTime, out targetPosition);
		}

		// Rescue applies only when the monster is catching someone else within 30 units; the bot
		// sprints toward the monster, not the partner.
		if (StageScript.Instance.Monster.Data.State == MonsterData.MonsterStates.Catch &&
			StageScript.Instance.Monster.Data.CaughtSurvivor != survivorController.Data) {
			float distanceToPartner = Vector3.Distance(StageScript.Instance.Monster.Data.CaughtSurvivor.Controller.transform.position, this.transform.position);
			if (distanceToPartner <= 30.0f) {
				this.sprint = true;
				thinkTime = 10;
				targetPosition = StageScript.Instance.Monster.transform.position;
				this.state = SurvivorStates.SavePartner;
				return Pathfinding.ABPath.Construct(this.transform.position, targetPosition.Value);
			}
		}

		if (survivorController.Data.CurrentMonsterVisibility > 0f) {
			this.sprint = true;
			thinkTime = 10;
			this.state = SurvivorStates.Flee;
			// FleePath is built away from the monster's position, and no targetPosition is set.
			return Pathfinding.FleePath.Construct(this.transform.position, StageScript.Instance.Monster.transform.position, 25000);
		}

		GameObject nearestBotGoal = StageScript.Instance.GetNearestBotGoal(this.transform.position);

		// A goal closer than 20 units is taken with the longest live think time, 20.
		if (nearestBotGoal != null && Vector3.Distance(this.transform.position, nearestBotGoal.transform.position) < 20f)
		{
			thinkTime = 20;
			targetPosition = nearestBotGoal.transform.position;
			this.state = SurvivorStates.FindGoal;
			this.targetGoal = nearestBotGoal;
			return Pathfinding.ABPath.Construct(this.transform.position, nearestBotGoal.transform.position);
		}

		PickableBattery nearestBattery = StageScript.Instance.GetNearestBattery(this.transform.position);
		// A battery is sought only when BatteryLife is below 0.5 and one lies within 10 units.
		if (nearestBattery != null &&
			(float)survivorController.Data.BatteryLife < 0.5f &&
			Vector3.Distance(this.transform.position, nearestBattery.transform.position) < 10.0f) {
			thinkTime = 10;
			targetPosition = nearestBattery.transform.position;
			this.state = SurvivorStates.FindBattery;
			return Pathfinding.ABPath.Construct(this.transform.position, nearestBattery.transform.position);
		}

		// UsedCompass is called even when nearestBotGoal is null, in which case planning falls
		// through to the random roll.
		if (survivorController.Data.CanUseCompass) {
			survivorController.UsedCompass();
			if (nearestBotGoal != null)
			{
				thinkTime = 10;
				targetPosition = nearestBotGoal.transform.position;
				this.state = SurvivorStates.FindGoal;
				this.targetGoal = nearestBotGoal;
				return Pathfinding.ABPath.Construct(this.transform.position, nearestBotGoal.transform.position);
			}
		}

		// One roll in 0..99 serves both checks: below 10 picks the goal (always during the
		// finale), below 30 wanders; e.g. 5 heads for the goal, 25 wanders, 40 follows a partner.
		int val = GameMath.Random.Next(100);

		if (nearestBotGoal != null) {
			if (val < 10 || StageScript.Instance.IsFinale) {
				thinkTime = 15;
				targetPosition = nearestBotGoal.transform.position;
				this.state = SurvivorStates.FindGoal;
				this.targetGoal = nearestBotGoal;
				return Pathfinding.ABPath.Construct(this.transform.position, nearestBotGoal.transform.position);
			}
		}

		// A lone survivor always wanders since there is no partner to follow.
		if(StageScript.Instance.Survivors.Count == 1 || val < 30) {
			thinkTime = 15;
			this.state = SurvivorStates.Wander;
			return Pathfinding.RandomPath.Construct(this.transform.position, 50000);
		}

		// Draws from Count - 1 slots and shifts past this bot's own index; e.g. with 3 survivors
		// and self at index 0, a draw of 0 becomes 1 and a draw of 1 becomes 2.
		int partnerIdx = GameMath.Random.Next(StageScript.Instance.Survivors.Count - 1);
		for (int i = 0; i <= partnerIdx; i++) {
			if (StageScript.Instance.Survivors[i] == survivorController)
				partnerIdx++;
		}
		SurvivorController partner = StageScript.Instance.Survivors[partnerIdx];
		thinkTime = 10;
		targetPosition = partner.transform.position;
		this.state = SurvivorStates.FollowPartner;
		this.sprint = true;
		return Pathfinding.ABPath.Construct(this.transform.position, partner.transform.position);
	}

	/// <summary>
	/// Ghosts head for the nearest goal during the finale until they have opened a finale key, then
	/// for the nearest totem, and otherwise wander in Ghost state.
	/// </summary>
	private Pathfinding.Path GetNextGhostPath(out float thinkTime, out Vector3? targetPosition)
	{
		targetPosition = null;
		this.sprint = false;
		if (StageScript.Instance.IsFinale && survivorController.Data.FinaleKeysOpened < 1) {
			GameObject nextObjective = StageScript.Instance.GetNearestBotGoal(this.transform.position);
			if (nextObjective != null) {
				thinkTime = 25;
				targetPosition = nextObjective.transform.position;
				this.state = SurvivorStates.FindGoal;
				this.targetGoal = nextObjective;
				return Pathfinding.ABPath.Construct(this.transform.position, nextObjective.transform.position);
			}
		}

		Totem nearestTotem = StageScript.Instance.GetNearestTotem(this.transform.position);
		if (nearestTotem != null) {
			thinkTime = 25;
			targetPosition = nearestTotem.transform.position;
			this.state = SurvivorStates.BreakTotem;
			this.targetGoal = nearestTotem.gameObject;
			return Pathfinding.ABPath.Construct(this.transform.position, nearestTotem.transform.position);
		}

		thinkTime = 15;
		state = SurvivorStates.Ghost;
		return Pathfinding.RandomPath.Construct(this.transform.position, 50000);
	}

	public override bool Sprint => this.sprint;

	public override bool Teleport => false;

	public override bool MonsterPower(out MonsterPowerIndices powerIndex) {
		powerIndex = MonsterPowerIndices.One;
		return false;
	}

	public override bool Compass => false;

	/// <summary>
	/// Interaction is suppressed only when the object in reach is a consumable pickup; anything
	/// else, including nothing, reports true.
	/// </summary>
	public override bool Interact {
		get {
			if (survivorController.Body.InteractableObject != null && survivorController.Body.InteractableObject.GetComponent<PickableConsumible>() != null)
				return false;
			return true;
		}
	}

	private SurvivorStates state;
	private float stateStartTime;
	private SurvivorController survivorController;
	/// <summary>
	/// Compared by reference against the goal or finale key in the stage events to detect that this
	/// bot's target was completed.
	/// </summary>
	private GameObject targetGoal;
	private bool stopPath;
	private bool sprint;
}
