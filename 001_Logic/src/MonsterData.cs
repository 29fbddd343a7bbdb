/*
 * Holds the live state of one monster and drives it once per frame. Update advances the cooldowns
 * and timed effects, then runs one handler for the current MonsterStates value, and that handler
 * may move the monster into another state. Light exposure raises endurance, a flash starts
 * endurance loss, and an empty endurance pool ends in a forced teleport. Catching, powers, totem
 * placement and teleports each pass through their own state before returning to Standard through
 * Standard(). Listeners learn of each change through the events, and on a remote controller most
 * of the update steps return early.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lorrevia.Utils;
using Lorrevia.Logic.Buffs;

public class MonsterData : EntityData
{
	private MonsterDefinition characterDefinition;
	private MonsterClothingDefinition clothingDefinition;
	private TotemDefinition totemDefinition;

	private List<MonsterPerkInstance> perks = new List<MonsterPerkInstance>();
	private List<TotemPerkInstance> totemPerks = new List<TotemPerkInstance>();

	/// <summary>
	/// Each stat starts at a base of 1; the constructor overwrites seven of them from the character
	/// and clothing definitions. SprintSpeed, CastSpeed and FlashDuration keep the base of 1, and
	/// DizzySpeed changes only in classic mode (see Init).
	/// </summary>
	public BuffedFloat Horror = new BuffedFloat(1f);
	public BuffedFloat Totems = new BuffedFloat(1f);
	public BuffedFloat Speed = new BuffedFloat(1f);
	public BuffedFloat Instinct = new BuffedFloat(1f);
	public BuffedFloat Resistance = new BuffedFloat(1f);
	public BuffedFloat Power = new BuffedFloat(1f);
	public BuffedFloat CastSpeed = new BuffedFloat(1f);
	public BuffedFloat Strength = new BuffedFloat(1f);
	public BuffedFloat SprintSpeed = new BuffedFloat(1f);
	public BuffedFloat DizzySpeed = new BuffedFloat(1f);
	public BuffedFloat FlashDuration = new BuffedFloat(1f);

	/// <summary>
	/// Mirrors the BuffedFloat fields one to one, so callers can pick a stat by value through
	/// GetBuffedStat.
	/// </summary>
	public enum BuffedStats
	{
		Horror,
		Totems,
		Speed,
		Instinct,
		Resistance,
		Power,
		CastSpeed,
		Strength,
		SprintSpeed,
		DizzySpeed,
		FlashDuration
	}

	/// <summary>
	/// Returns the live BuffedFloat instance and not a copy of its number, so buffs added through
	/// the result change the monster's stat. An enum value outside the listed ones falls through to
	/// null.
	/// </summary>
	public BuffedFloat GetBuffedStat(BuffedStats stat)
	{
		switch (stat)
		{
			case BuffedStats.Horror: return Horror;
			case BuffedStats.Totems: return Totems;
			case BuffedStats.Speed: return Speed;
			case BuffedStats.Instinct: return Instinct;
			case BuffedStats.Resistance: return Resistance;
			case BuffedStats.Power: return Power;
			case BuffedStats.CastSpeed: return CastSpeed;
			case BuffedStats.Strength: return Strength;
			case BuffedStats.SprintSpeed: return SprintSpeed;
			case BuffedStats.DizzySpeed: return DizzySpeed;
			case BuffedStats.FlashDuration: return FlashDuration;
		}
		return null;
	}


	/// <summary>
	/// Created in the constructor from the initial survivor count. StartFlashed can raise its
	/// maximum up to 15, flashlight exposure also raises it, and while losingEndurance is set
	/// updateLightResistance drains the value.
	/// </summary>
	public LimitedFloat Endurance;
	/// <summary>
	/// Set by StartFlashed and cleared by StopLosingEndurance. While it is set,
	/// updateLightResistance drains Endurance, flashlight flashes are held off, and some powers are
	/// barred.
	/// </summary>
	private bool losingEndurance;
	/// <summary>
	/// Records whether the current flash released a held survivor. checkCatch reads it to block a
	/// new catch during that same flash.
	/// </summary>
	private bool flashedWhileCatching;

	public enum MonsterStates
	{
		Standard,
		Flashed,
		Catch,
		Teleporting,
		Teleported,
		TeleportedLong,
		PlacingTotem,
		UsingPower,
		Intro,
		Ending
	}
	/// <summary>
	/// Written through the State property where listeners must hear of the change. The constructor
	/// and Start assign the field directly, so they raise no OnStateChange.
	/// </summary>
	private MonsterStates state;
	/// <summary>
	/// Time.time when the current state began. Timers for flash, casting, totem placement, teleport
	/// and catch all measure from here, so any code that changes state without resetting it lets
	/// the new state inherit the old elapsed time.
	/// </summary>
	private float stateStartTime;

	/// <summary>
	/// Builds the stat pipeline in this order: base values from the definitions, then the bot
	/// difficulty multiplier, then the shared auto-balance multiplier. The monster starts in Intro,
	/// and Start must be called before it becomes idle.
	/// </summary>
	public MonsterData(MonsterController controller, MonsterClothingDefinition clothing, TotemDefinition totem) : base(Teams.Monster, controller)
	{
		// Each power slot gets its own cooldown starting at 0. updateSkills fills it by deltaTime
		// divided by the power's cooldown time, so a slot is ready once the full cooldown time has
		// passed.
		powerCooldowns = new LimitedFloat[(int)MonsterPowerIndices.Count];
		for (var i = 0; i < (int)MonsterPowerIndices.Count; i++)
		{
			powerCooldowns[i] = new LimitedFloat(0, 1);
		}
		characterDefinition = CharacterManager.GetMonster(clothing.CharacterId);
		clothingDefinition = clothing;
		totemDefinition = totem;
		// The maximum endurance depends on how many survivors the match started with. MaxOut then
		// fills the pool so the monster begins at full endurance.
		Endurance = new LimitedFloat(GameGlobals.MonsterBaseEndurance(StageScript.Instance.InitialSurvivorCount));
		Endurance.MaxOut();
		Horror.SetValue(GameGlobals.MonsterHorrorMultiplier(characterDefinition.GetStat(MonsterStats.Horror, clothing)));
		Totems.SetValue(GameGlobals.MonsterTotemMultiplier(characterDefinition.GetStat(MonsterStats.Totems, clothing)));
		Speed.SetValue(GameGlobals.MonsterSpeedMultiplier(characterDefinition.GetStat(MonsterStats.Speed, clothing)));
		Instinct.SetValue(GameGlobals.MonsterInstinctMultiplier(characterDefinition.GetStat(MonsterStats.Instinct, clothing)));
		Resistance.SetValue(GameGlobals.MonsterResistanceMultiplier(characterDefinition.GetStat(MonsterStats.Resistance, clothing)));
		Power.SetValue(GameGlobals.MonsterPowerMultiplier(characterDefinition.GetStat(MonsterStats.Power, clothing)));
		Strength.SetValue(GameGlobals.MonsterStrengthMultiplier(characterDefinition.GetStat(MonsterStats.Strength, clothing)));

		// One multiplicative buff instance is shared by seven stats. With VeryHard, for example,
		// each of those stats is scaled by 1.125, and a difficulty not listed in the switch keeps
		// the neutral 1.
		if(controller.IsBot)
		{
			var botBoost = 1f;
			switch (StageScript.Instance.Difficulty)
			{
				case AIDifficulties.Easy: botBoost = 0.85f; break;
				case AIDifficulties.Normal: botBoost = 0.95f; break;
				case AIDifficulties.Hard: botBoost = 1f; break;
				case AIDifficulties.VeryHard: botBoost = 1.125f; break;
			}
			var botBuff = new BuffFloat(BuffTypes.Multiplicative, botBoost);
			Speed.AddBuff(botBuff);
			Totems.AddBuff(botBuff);
			Instinct.AddBuff(botBuff);
			Resistance.AddBuff(botBuff);
			Power.AddBuff(botBuff);
			Strength.AddBuff(botBuff);
			Horror.AddBuff(botBuff);
		}


		// autoBalanceBuff is a field initializer, so it already exists when the constructor body
		// runs. It starts at 1 and has no effect until SetAutoBalanceBoost changes its value.
		Speed.AddBuff(autoBalanceBuff);
		Totems.AddBuff(autoBalanceBuff);
		Instinct.AddBuff(autoBalanceBuff);
		Resistance.AddBuff(autoBalanceBuff);
		Power.AddBuff(autoBalanceBuff);
		Strength.AddBuff(autoBalanceBuff);
		Horror.AddBuff(autoBalanceBuff);

		state = MonsterStates.Intro;
	}

	/// <summary>
	/// The setter raises OnStateChange before it stores the value. Handlers therefore receive the
	/// new state as an argument while State still returns the old one, and nothing is raised when
	/// the value is unchanged.
	/// </summary>
	public MonsterStates State
	{
		get { return state; }
		protected set {
			if(state != value && OnStateChange != null)
				OnStateChange(value);
			state = value;
		}
	}
	public bool IsIdle
	{ get { return state == MonsterStates.Standard; } }

	/// <summary>
	/// Intro lasts until Start is called, and Ending is entered by StartEnding. Every other state
	/// counts as playable.
	/// </summary>
	public bool IsInPlayableState
	{
		get
		{
			return state != MonsterStates.Intro && state != MonsterStates.Ending;
		}
	}

	/// <summary>
	/// Flashed counts here only with Endurance at 0. That happens when SaveVictim released a held
	/// survivor during the flash, and updateFlashed will then teleport the monster out.
	/// </summary>
	public bool IsCatchingOrTeleporting
	{
		get
		{
			switch(state)
			{
				case MonsterStates.Catch:
				case MonsterStates.Teleporting:
					return true;
				case MonsterStates.Flashed:
					return Endurance.Value <= 0;
			}
			return false;
		}
	}

	public bool IsLosingEndurance
	{
		get { return losingEndurance; }
	}

	private bool emitRoamingSounds = true;
	public bool EmitRoamingSounds
	{
		get { return emitRoamingSounds; }
		set { emitRoamingSounds = value; }
	}

	/// <summary>
	/// True for the two states that CancelAction can interrupt.
	/// </summary>
	public bool IsPerformingAction
	{
		get
		{
			switch(state)
			{
				case MonsterStates.PlacingTotem:  return true;
				case MonsterStates.UsingPower: return true;
			}
			return false;
		}
	}
	public bool CanCancelAction
	{
		// give the monster just a quarter second to cancel an action if he wants to (instead of the big 2-2.5s)
		get { return Time.time - stateStartTime > 0.25f; }
	}
	public bool IsFlashed
	{
		get { return state == MonsterStates.Flashed; }
	}

	public event Action<TeleportReason> OnTeleport;
	public event Action OnIdle;
	public event Action<SurvivorData> OnFlashed;
	public event Action<TotemSpawn> OnPlaceTotem;
	public event Action<SurvivorData, bool, SurvivorData.SurvivorStates> OnCatchSurvivor;
	public event Action<MonsterStates> OnCancelAction;
	public event Action<SurvivorData> OnKillSurvivor, OnReleaseSurvivor;
	public event Action<MonsterStates> OnStateChange;

	public event Action<MonsterPowerIndices, MonsterPowers> OnStartUsePower, OnUsePower;
	public event Action<TeleportReason> OnStartTeleport;
	public event Action<TotemSpawn> OnStartPlaceTotem;
	public event Action<bool> OnSetInvisible;
	public event Action<bool> OnSetInvulnerable;
	public event Action<bool> OnSetTerror;
	public event Action<bool> OnSetLightSpeedUp;

	// generic power effects
	public event Action Power_OnLightsOut;
	public event Action Power_OnPanic;
	public event Action Power_OnSurge;
	public event Action Power_OnPlaceTotem;
	public event Action Power_OnPlaceDecoy;
	public event Action Power_OnPlaceScarecrow;
	public event Action Power_OnPlaceEMP;
	public event Action Power_OnPlaceMandrake;
	public event Action Power_OnPlacePheromones;
	public event Action Power_OnPlaceCairn;
	public event Action Power_OnPlaceSpikes;
	public event Action Power_OnExplode;
	public event Action Power_OnScream;
	public event Action Power_OnSabotageBattery;
	public event Action<SurvivorData> Power_OnTrack;
	public event Action Power_OnWisp;

	public MonsterDefinition CharacterDefinition
	{
		get { return characterDefinition; }
	}
	public override CharacterDefinition Definition
	{
		get { return characterDefinition; }
	}
	public MonsterClothingDefinition ClothingDefinition
	{
		get { return clothingDefinition; }
	}
	public TotemDefinition TotemDefinition
	{
		get { return totemDefinition; }
	}

	private float highlightingDisabledTimeLeft = 0;
	public bool HighlightingDisabled
	{
		get { return highlightingDisabledTimeLeft > 0; }
	}
	public event Action<bool> OnHighlightingDisabled;
	/// <summary>
	/// The timer keeps the longer of the time left and the new duration, so a shorter call never
	/// shortens an active disable. The event fires only when highlighting goes from enabled to
	/// disabled; updateActivePowers raises the matching false.
	/// </summary>
	public void DisableHighlighting(float duration)
	{
		var wasDisabled = HighlightingDisabled;
		highlightingDisabledTimeLeft = System.Math.Max(highlightingDisabledTimeLeft, duration);
		if (wasDisabled == false && OnHighlightingDisabled != null)
		{
			OnHighlightingDisabled(true);
		}
	}

	private float flashlightVisibility = 0;
	public float FlashlightVisibility
	{
		get { return flashlightVisibility; }
	}

	private float currentLightVisibility = 0;
	public float LightVisibility
	{
		get { return currentLightVisibility; }
	}
	/// <summary>
	/// currentLightVisibility takes the larger of its current value and flashlight plus lightstick.
	/// A rise in light shows at once, while a drop only shows as updateLightResistance drains it by
	/// 3 per second; for example 0.9 falls to 0 in 0.3 seconds.
	/// </summary>
	public void SetFlashlightVisibility(float value, SurvivorData mainSource)
	{
		flashlightVisibility = value;
		// The survivor stored here is the one credited by automatic flashlight flashes and by
		// victim releases during a teleport.
		flashlightVisibilitySource = mainSource;
		currentLightVisibility = System.Math.Max(currentLightVisibility, flashlightVisibility + lightstickVisibility);
	}
	private float lightstickVisibility = 0;
	public float LightstickVisibility
	{
		get { return lightstickVisibility; }
	}
	/// <summary>
	/// Uses the same rise-at-once, slow-decay rule as SetFlashlightVisibility.
	/// </summary>
	public void SetLightstickVisibility(float value)
	{
		lightstickVisibility = value;
		currentLightVisibility = System.Math.Max(currentLightVisibility, flashlightVisibility + lightstickVisibility);
	}
	private SurvivorData flashlightVisibilitySource;
	private SurvivorData flashSource;
	public SurvivorData FlashSource
	{
		get { return flashSource; }
	}

	private int timesFlashed = 0;
	public int TimesFlashed
	{
		get { return timesFlashed; }
	}

	private float invisibleTimeLeft = 0;
	public bool IsInvisible
	{
		get { return invisibleTimeLeft > 0; }
	}
	private bool immuneToLight = false;
	public bool ImmuneToLight
	{
		get { return immuneToLight; }
		set { immuneToLight = value; }
	}
	private float invulnerabilityTimeLeft = 0;
	public bool IsInvulnerable
	{
		get { return invulnerabilityTimeLeft > 0; }
	}
	private float terrorTimeLeft = 0;
	public bool IsTerror
	{
		get { return terrorTimeLeft > 0; }
	}

	private float beaconTimeLeft = 0;
	private Beacon beaconPlaced = null;
	public float BeaconTimeleft
	{
		get { return beaconTimeLeft; }
	}
	public Beacon BeaconPlaced
	{
		get { return beaconPlaced; }
	}

	private bool lightSpeedUp = false;
	public bool IsLightSpeedUp
	{
		// The speed-up counts only while endurance is being lost, even if the flag is still set.
		get { return lightSpeedUp && losingEndurance; }
	}
	private float dizzyImmunityTimeLeft = 0;
	public bool HasDizzyImmunity
	{
		get { return dizzyImmunityTimeLeft > 0; }
	}
	public event Action<bool> OnSetDizzyImmunity;
	/// <summary>
	/// Unlike DisableHighlighting this overwrites the timer, so a shorter duration can cut an
	/// active immunity short. Passing 0 ends it and raises the event with false.
	/// </summary>
	public void SetDizzyImmunity(float duration)
	{
		var prev = HasDizzyImmunity;
		dizzyImmunityTimeLeft = duration;
		var now = HasDizzyImmunity;
		if (prev != now && OnSetDizzyImmunity != null)
		{
			OnSetDizzyImmunity(now);
		}
	}
	private float speedBoostTimeleft = 0;
	public bool SpeedBoost
	{
		get { return speedBoostTimeleft > 0; }
	}

	private TotemSpawn totemBeingPlaced = null;
	public TotemSpawn TotemBeingPlaced
	{
		get { return totemBeingPlaced; }
	}

	public enum TeleportReason
	{
		Manual,
		Light,
		Kill,
		Goal,
		Flashbang,
		VictimRescued,
		Assault,
		TapeJump,
		SwitchPlaces,
		Explode,
		TotemJump,
		Beacon
	}
	/// <summary>
	/// Set before DoTeleport runs, because DoTeleport reads it to choose the cooldown resets and
	/// the arrival state.
	/// </summary>
	private TeleportReason teleportReason;

	private LimitedFloat[] powerCooldowns;
	/// <summary>
	/// The slot being cast. FreeLook, CanMove and updateUsingPower look up its power type to decide
	/// movement and cast time.
	/// </summary>
	private MonsterPowerIndices powerBeingUsed;

	private int totemsPlaced = 0;
	private int caughtSurvivors = 0;
	private int killedSurvivors = 0;
	private int crazedSurvivors = 0;
	private int trapsSetOff = 0;
	private int killedSurvivorsFirstAttempt = 0;

	private bool isDizzy;
	/// <summary>
	/// Dizziness applies only in Standard and UsingPower. In every other state the stored flag is
	/// ignored.
	/// </summary>
	public bool IsDizzy
	{
		get 
		{
			switch (state)
			{
				case MonsterStates.UsingPower:
				case MonsterStates.Standard:
					return isDizzy;
				default:
					return false;
			}
		}
	}
	private bool underDirectLight;
	public bool UnderDirectLight
	{
		get { return underDirectLight; }
	}
	/// <summary>
	/// Lets external code set both flags directly. updateLightResistance overwrites isDizzy on
	/// every local frame that reaches its end.
	/// </summary>
	public void SetDizzy(bool dizzy, bool directLight)
	{
		isDizzy = dizzy;
		underDirectLight = directLight;
	}

	public override bool FreeLook
	{
		get
		{
			// Free look is allowed while idle, and while casting only if the cast power may be
			// used on the move.
			return state == MonsterStates.Standard
				|| (
					state == MonsterStates.UsingPower
					&& GameGlobals.CanCastPowerWhileMoving(characterDefinition.GetPower(powerBeingUsed))
				);
		}
	}

	public override bool CanMove
	{
		get
		{
			return state == MonsterStates.Standard
				|| (
					state == MonsterStates.UsingPower
					&& GameGlobals.CanCastPowerWhileMoving(characterDefinition.GetPower(powerBeingUsed))
				);
		}
	}
	/// <summary>
	/// The branches are checked in order. The first lets any teleport start from idle or from an
	/// interruptible action. The second lets Goal and Flashbang teleports cut short a flash or a
	/// just-finished teleport. The third lets the monster leave a catch only if the held survivor
	/// still has lives left, so that survivor can be released.
	/// </summary>
	public bool CanTeleport(TeleportReason reason)
	{
		// manual teleport outside of any power or objective animations (or skill animation)
		if (state == MonsterStates.Standard
			|| state == MonsterStates.PlacingTotem
			|| state == MonsterStates.UsingPower)
		{
			return true;
		}
		// allow to break out of goal and flashbang teleports if just activated, so the player can cover more distance
		if (
			(reason == TeleportReason.Goal || reason == TeleportReason.Flashbang)
			&& (state == MonsterStates.Flashed || state == MonsterStates.Teleported || state == MonsterStates.TeleportedLong)
		)
		{
			return true;
		}

		// allow to break out of victim catch if the victim can be released, so the player can cover more distance
		if (state == MonsterStates.Catch
			&& caughtSurvivor != null && caughtSurvivor.LivesLeft > 0
		)
		{
			return true;
		}

		return false;
	}
	/// <summary>
	/// Starts empty, so a manual teleport is not available at match start. updateSkills refills it.
	/// </summary>
	public LimitedFloat TeleportCooldown = new LimitedFloat(0, 1);
	/// <summary>
	/// Starts full, so the compass is ready at once.
	/// </summary>
	public LimitedFloat CompassCooldown = new LimitedFloat(1, 1);
	private LimitedFloat sharedPowerCooldown = new LimitedFloat(0, 1);
	/// <summary>
	/// Seconds needed to refill the shared cooldown. It is overwritten after each power use and
	/// each teleport: 10 after a manual teleport, 7 after any other teleport, and the power's own
	/// value after a cast.
	/// </summary>
	private float sharedPowerCooldownTime = 15;


	public MonsterController Controller
	{
		get { return base.Controller as MonsterController; }
	}

	/// <summary>
	/// Perks are created here and not in the constructor, after base.Init. In classic mode,
	/// DizzySpeed is lowered and the two classic buffs are first computed from the current Power
	/// and Strength values.
	/// </summary>
	public override void Init()
	{
		base.Init();
		bool isClassic = GameModesHelper.IsClassic(StageScript.Instance.GameMode);
		CreatePerks(isClassic);

		if (isClassic)
		{
			DizzySpeed.SetValue(0.8f);


			classicPowerBuff.Value = GameGlobals.Classic_GetPowerBuffValue(Power.Value);
			classicStrengthBuff.Value = GameGlobals.Classic_GetStrengthBuffValue(Strength.Value);

			// The classic power buff scales Speed, Totems and Instinct, and the classic strength
			// buff scales Resistance and Horror. updateSkills recomputes both values every frame.
			Speed.AddBuff(classicPowerBuff);
			Totems.AddBuff(classicPowerBuff);
			Instinct.AddBuff(classicPowerBuff);

			Resistance.AddBuff(classicStrengthBuff);
			Horror.AddBuff(classicStrengthBuff);
		}
	}

	/// <summary>
	/// Null entries are skipped. In classic mode, perks whose AllowInClassicMode is false are left
	/// out, for both the character and the totem perk lists.
	/// </summary>
	private void CreatePerks(bool isClassic)
	{
		foreach (var perk in characterDefinition.Perks)
		{
			if (perk != null)
			{
				if (isClassic && !perk.AllowInClassicMode)
					continue;
				perks.Add(perk.CreateInstance(this));
			}
		}
		foreach (var totemPerk in totemDefinition.Perks)
		{
			if (totemPerk != null)
			{
				if (isClassic && !totemPerk.AllowInClassicMode)
					continue;
				totemPerks.Add(totemPerk.CreateInstance(this));
			}
		}
	}

	/// <summary>
	/// Ends the Intro state by assigning the field directly, so no OnStateChange or OnIdle is
	/// raised.
	/// </summary>
	public void Start()
	{
		state = MonsterStates.Standard;
	}

	public MonsterPowers GetPower(MonsterPowerIndices index)
	{
		return characterDefinition.GetPower(index);
	}

	/// <summary>
	/// Returns true only when a catch happened this frame. Update uses that result in the Flashed
	/// state to skip the rest of the frame.
	/// </summary>
	private bool checkCatch()
	{
		if (Controller.IsRemote)
			return false;

		if (IsInvisible)
			return false;

		if (state == MonsterStates.Flashed && flashedWhileCatching)
			return false;

		float distance;
		var catchableSurvivor = Controller.GetNearestCatchableSurvivor(false, out distance);
		// Catch reach is 1.2 units, or 0.7 while flashed. For example, a survivor at 0.9 units is
		// caught from Standard but not during a flash.
		var maxCatchDistance = 1.2f;
		if (state == MonsterStates.Flashed)
			maxCatchDistance = 0.7f;
		if (catchableSurvivor != null && distance < maxCatchDistance)
		{
			CatchSurvivor(catchableSurvivor.Data);
			return true;
		}
		return false;
	}
	private SurvivorData caughtSurvivor = null;
	public SurvivorData CaughtSurvivor
	{
		get { return caughtSurvivor; }
	}
	/// <summary>
	/// Whether the catch happens is decided by survivor.Catch, and nothing changes if it refuses.
	/// The survivor's state is captured before the call so OnCatchSurvivor can report what the
	/// survivor was doing when caught.
	/// </summary>
	public void CatchSurvivor(SurvivorData survivor)
	{
		if (state == MonsterStates.Catch)
			return;
		
		var prevState = survivor.State;

		if (survivor.Catch(this))
		{
			caughtSurvivors++;
			caughtSurvivor = survivor;
			State = MonsterStates.Catch;
			stateStartTime = Time.time;

			bool wasLosingEndurance = losingEndurance;
			StopLosingEndurance();
			StopInvulnerable();
			StopLightSpeedUp();
			StopTerror();

			// Flashlight damage needs more than 5 seconds since lastFlashlightDamage. Setting it
			// to now minus 4 lets a flashlight flash the monster again 1 second after the catch.
			lastFlashlightDamage = Time.time - 5f + 1.0f;

			if(OnCatchSurvivor != null)
				OnCatchSurvivor(survivor, wasLosingEndurance, prevState);
		}
	}
	/// <summary>
	/// OnKillSurvivor fires before caughtSurvivor is cleared, so handlers still receive the victim.
	/// A kill on the survivor's first catch (TimesCatched of 1) also counts toward
	/// killedSurvivorsFirstAttempt.
	/// </summary>
	public void VictimDead()
	{
		if (state != MonsterStates.Catch)
			return;
		
		if(OnKillSurvivor != null)
			OnKillSurvivor(caughtSurvivor);

		bool isFirstAttempt = caughtSurvivor.TimesCatched == 1;
		caughtSurvivor = null;
		killedSurvivors++;
		if (isFirstAttempt)
			killedSurvivorsFirstAttempt++;
		StartTeleport(TeleportReason.Kill);
	}
	public void SurvivorCrazed(SurvivorData survivor)
	{
		crazedSurvivors++;
	}
	public void TrapSetOff()
	{
		trapsSetOff++;
	}

	/// <summary>
	/// The flash lasts 2.5 seconds times FlashDuration, for example 2.5 seconds at the base of 1.
	/// If SaveVictim emptied endurance during the flash, the monster teleports out; otherwise it
	/// returns to Standard.
	/// </summary>
	private void updateFlashed()
	{
		if (Time.time - stateStartTime > 2.5f * FlashDuration)
		{
			if (Endurance.Value <= 0)
				StartTeleport(TeleportReason.VictimRescued);
			else
				Standard();
		}
	}

	/// <summary>
	/// The cast is dropped if the monster becomes dizzy and the power is not dizzy-safe. Otherwise
	/// it completes after MonsterUsePowerDuration divided by CastSpeed; for example a 2 second
	/// power at CastSpeed 1.25 takes 1.6 seconds.
	/// </summary>
	private void updateUsingPower()
	{
		if (Controller.IsRemote)
			return;

		var power = GetPower(powerBeingUsed);
		if(GameGlobals.CanUsePowerWhenDizzy(power) == false && IsDizzy)
		{
			Standard();
			return;
		}

		if ((Time.time - stateStartTime) > GameGlobals.MonsterUsePowerDuration(power) / CastSpeed)
		{
			// Usability is checked again at the end of the cast, because conditions such as a
			// nearby battery or a survivor in range can change while casting.
			if (IsPowerUsable(power))
			{
				// This resets the cast slot's cooldown and the shared cooldown, and the shared
				// refill time switches to the value for this power.
				powerCooldowns[(int)powerBeingUsed].Reset();
				sharedPowerCooldown.Reset();
				sharedPowerCooldownTime = GameGlobals.SharedPowerCooldown(power);
				UsedPower(powerBeingUsed);
			}
			else
			{
				Standard();
			}
		}
	}
	/// <summary>
	/// Returns to Standard first, so a power that itself changes state (Innocence flashes, teleport
	/// powers jump) overrides that. If the power is no longer usable, the method stops after this
	/// reset and raises no event.
	/// </summary>
	public void UsedPower(MonsterPowerIndices index)
	{
		Standard();
		var power = characterDefinition.GetPower(index);

		if (IsPowerUsable(power) == false)
			return;


		// Teleporting powers raise OnUsePower themselves before DoTeleport, so listeners see the
		// power before OnTeleport. This flag stops a second raise at the end.
		bool handlePowerUseOutside = true;


		switch (power)
		{
			case MonsterPowers.Decoy: if (Power_OnPlaceDecoy != null) Power_OnPlaceDecoy(); break;
			case MonsterPowers.Scarecrow: if (Power_OnPlaceScarecrow != null) Power_OnPlaceScarecrow(); break;
			case MonsterPowers.EMP: if (Power_OnPlaceEMP != null) Power_OnPlaceEMP(); break;
			case MonsterPowers.Mandrake: if (Power_OnPlaceMandrake != null) Power_OnPlaceMandrake(); break;
			case MonsterPowers.Cairn: if (Power_OnPlaceCairn != null) Power_OnPlaceCairn(); break;
			// The first cast places a beacon that lasts 30 seconds and refills the cooldowns, so
			// the return jump can follow at once. A second cast while the beacon stands teleports
			// the monster to it and removes the beacon.
			case MonsterPowers.Beacon:
				if(beaconTimeLeft > 0 && beaconPlaced != null)
				{
					if (!Controller.IsRemote)
					{
						handlePowerUseOutside = false;
						if (OnUsePower != null) OnUsePower(index, power);

						teleportReason = TeleportReason.Beacon;
						DoTeleport();
					}

					Controller.RemoveBeacon(beaconPlaced, false);
					beaconTimeLeft = 0;
				}
				else
				{
					powerCooldowns[(int)powerBeingUsed].MaxOut();
					sharedPowerCooldown.MaxOut();

					beaconTimeLeft = 30;
					beaconPlaced = Controller.PlaceBeacon();
				}
				break;
			case MonsterPowers.Spikes: if (Power_OnPlaceSpikes != null) Power_OnPlaceSpikes(); break;
			case MonsterPowers.SabotageBattery: if (Power_OnSabotageBattery != null) Power_OnSabotageBattery(); break;
			// Power_OnExplode fires on every side. Only a non-remote controller goes on to the
			// teleport.
			case MonsterPowers.Explode:
				if (Power_OnExplode != null) Power_OnExplode();
				if (Controller.IsRemote) break;
				handlePowerUseOutside = false;
				if (OnUsePower != null) OnUsePower(index, power);
				teleportReason = TeleportReason.Explode;
				DoTeleport();
				break;
			// Puts the monster into a flash with no flasher, so Endurance.MaxValue does not grow.
			// lastFlashlightDamage is set to now so the flashlight cannot flash it again for 5
			// seconds.
			case MonsterPowers.Innocence:
				lightSpeedUp = true;
				if (OnSetLightSpeedUp != null) OnSetLightSpeedUp(true);
				lastFlashlightDamage = Time.time;
				StartFlashed(null);
				break;
			// Invisibility lasts 20 seconds and clears all light visibility and dizziness. It also
			// ends any endurance loss, which fills endurance back to its maximum.
			case MonsterPowers.Invisible:
				invisibleTimeLeft = 20;
				currentLightVisibility = flashlightVisibility = lightstickVisibility = 0;
				lastDizzy = -0.1f;
				StopLosingEndurance();
				if (OnSetInvisible != null) OnSetInvisible(true);
				break;
			case MonsterPowers.LightsOut: if (Power_OnLightsOut != null) Power_OnLightsOut(); break;
			case MonsterPowers.SpeedBoost: speedBoostTimeleft = 10; break;
			case MonsterPowers.Scream: if (Power_OnScream != null) Power_OnScream(); break;
			// Terror lasts 15 seconds, scales Horror by 1.25 and Speed by 1.4, and makes the
			// monster immune to light. EndTerror removes these buffs again.
			case MonsterPowers.Terror:
				terrorTimeLeft = 15;
				terrorHorrorBuff.Value = 1.25f;
				terrorSpeedBuff.Value = 1.4f;
				Horror.AddBuff(terrorHorrorBuff);
				Speed.AddBuff(terrorSpeedBuff);
				immuneToLight = true;
				if (OnSetTerror != null) OnSetTerror(true);
				break;
			case MonsterPowers.Invulnerable:
				invulnerabilityTimeLeft = 15;
				if (OnSetInvulnerable != null) OnSetInvulnerable(true);
				break;
			case MonsterPowers.Wisp: if (Power_OnWisp != null) Power_OnWisp(); break;
			case MonsterPowers.Assault:
				if (Controller.IsRemote) break;
				teleportReason = TeleportReason.Assault;
				DoTeleport();
				break;
			case MonsterPowers.SwitchPlaces:
				if (Controller.IsRemote) break;
				teleportReason = TeleportReason.SwitchPlaces;
				DoTeleport();
				break;
			case MonsterPowers.TapeJump:
				if (Controller.IsRemote) break;
				teleportReason = TeleportReason.TapeJump;
				DoTeleport();
				break;
			case MonsterPowers.TotemJump:
				if (Controller.IsRemote) break;
				teleportReason = TeleportReason.TotemJump;
				DoTeleport();
				break;
			case MonsterPowers.PlaceTotem:
				if (Controller.IsRemote) break;
				if (Power_OnPlaceTotem != null) Power_OnPlaceTotem();
				break;
			case MonsterPowers.Panic: if (Power_OnPanic != null) Power_OnPanic(); break;
			case MonsterPowers.Mourn:
				// Setting lastFlashlightDamage to now minus 2.5 means the flashlight can flash the
				// monster again after 2.5 more seconds, because the check needs a gap of more than
				// 5 seconds.
				lastFlashlightDamage = Time.time - 5f + 2.5f;
				StopLosingEndurance();
				break;
			case MonsterPowers.Surge: if (Power_OnSurge != null) Power_OnSurge(); break;
			// Collects survivors that are present and alive, then lets PickOne choose the one to
			// track. No event is raised when none are left.
			case MonsterPowers.Track:
				if (Controller.IsRemote) break;
				var aliveSurvivors = new List<SurvivorData>(4);
				foreach (var survivor in StageScript.Instance.Survivors)
				{
					if (survivor == null)
						continue;
					if (!survivor.Data.IsAlive)
						continue;
					aliveSurvivors.Add(survivor.Data);
				}
				if (aliveSurvivors.Count > 0)
				{
					var survivorToTrack = aliveSurvivors.PickOne();
					if (Power_OnTrack != null) Power_OnTrack(survivorToTrack);
				}
				break;
			case MonsterPowers.Pheromones: if (Power_OnPlacePheromones != null) Power_OnPlacePheromones(); break;
		}

		if(OnUsePower != null && handlePowerUseOutside)
		{
			OnUsePower(index, power);
		}
	}
	public void UsedCompass()
	{
		CompassCooldown.Reset();
		lastCompassUse = Time.time;
	}
	/// <summary>
	/// Invulnerability, light immunity, invisibility, a remote controller and an ongoing teleport
	/// each make the flashbang do nothing. If the monster is already losing endurance or holding a
	/// survivor, it is forced to teleport; otherwise it is flashed, and the throwing survivor is
	/// credited when known.
	/// </summary>
	public void FlashbangHit(SurvivorController survivor)
	{
		if (IsInvulnerable)
			return;

		if (ImmuneToLight)
			return;

		if (IsInvisible)
			return;

		if (Controller.IsRemote)
			return;

		if (state == MonsterStates.Teleporting)
			return;

		if (IsLosingEndurance || state == MonsterStates.Catch)
			Teleport(true, TeleportReason.Flashbang);
		else
			StartFlashed(survivor != null ? survivor.Data : null);
	}

	/// <summary>
	/// Placement takes MonsterPlaceTotemDuration of the Totems stat divided by CastSpeed.
	/// OnPlaceTotem receives the spawn before the field is cleared.
	/// </summary>
	private void updatePlacingTotem()
	{
		if (Controller.IsRemote)
			return;

		if ((Time.time - stateStartTime) > GameGlobals.MonsterPlaceTotemDuration(Totems) / CastSpeed)
		{
			totemsPlaced++;
			if (OnPlaceTotem != null)
				OnPlaceTotem(totemBeingPlaced);
			totemBeingPlaced = null;
			Standard();
		}
	}
	/// <summary>
	/// Returns false without restarting when a placement is already running.
	/// </summary>
	public bool PlaceTotem(TotemSpawn spawn)
	{
		if (state != MonsterStates.PlacingTotem)
		{
			StartPlaceTotem(spawn);
			return true;
		}
		return false;
	}
	/// <summary>
	/// Completes a placement without the timer or the OnPlaceTotem event, and still counts it.
	/// </summary>
	public void PlacedTotem()
	{
		totemBeingPlaced = null;
		totemsPlaced++;
		Standard();
	}
	/// <summary>
	/// forced skips only the cooldown check. CanTeleport must still allow the teleport in the
	/// current state.
	/// </summary>
	public bool Teleport(bool forced, TeleportReason reason)
	{
		if (CanTeleport(reason))
		{
			if (forced || TeleportCooldown.IsMaxedOut)
			{
				StartTeleport(reason);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Starts at -5 so the first flashlight flash is possible as soon as play begins.
	/// </summary>
	private float lastFlashlightDamage = -5f;

	/// <summary>
	/// A teleport skill also needs a full TeleportCooldown, while a forced Teleport call does not.
	/// </summary>
	public bool CanUseSkill(MonsterSkills skill)
	{
		switch (skill)
		{
			case MonsterSkills.Compass: return CanUseCompass;
			case MonsterSkills.Teleport:
				return CanTeleport(TeleportReason.Manual) && TeleportCooldown.IsMaxedOut;
			case MonsterSkills.MonsterPower1:
				return CanUsePower(MonsterPowerIndices.One);
			case MonsterSkills.MonsterPower2:
				return CanUsePower(MonsterPowerIndices.Two);
			case MonsterSkills.MonsterPower3:
				return CanUsePower(MonsterPowerIndices.Three);
			case MonsterSkills.MonsterPower4:
				return CanUsePower(MonsterPowerIndices.Four);
		}
		return false;
	}
	/// <summary>
	/// Returns the cooldown fill level for a skill, and 0 for any skill not listed.
	/// </summary>
	public float GetSkillProgress(MonsterSkills skill)
	{
		switch (skill)
		{
			case MonsterSkills.Compass: return CompassCooldown.Progress;
			case MonsterSkills.Teleport: return TeleportCooldown.Progress;
			case MonsterSkills.MonsterPower1:
				return GetPowerCooldown(MonsterPowerIndices.One).Progress;
			case MonsterSkills.MonsterPower2:
				return GetPowerCooldown(MonsterPowerIndices.Two).Progress;
			case MonsterSkills.MonsterPower3:
				return GetPowerCooldown(MonsterPowerIndices.Three).Progress;
			case MonsterSkills.MonsterPower4:
				return GetPowerCooldown(MonsterPowerIndices.Four).Progress;
		}
		return 0;
	}
	public bool UsePower(MonsterPowerIndices power)
	{
		if (CanUsePower(power))
		{
			StartUsePower(power);
			return true;
		}
		return false;
	}
	/// <summary>
	/// Any totem that was being placed is dropped. The state returns to Standard without resetting
	/// stateStartTime or raising OnIdle, and OnCancelAction reports the interrupted state.
	/// </summary>
	public void CancelAction()
	{
		if (IsPerformingAction)
		{
			switch(state)
			{
				case MonsterStates.PlacingTotem: totemBeingPlaced = null; break;
			}
			var prev = state;
			State = MonsterStates.Standard;

			if (OnCancelAction != null)
				OnCancelAction(prev);
		}
	}

	/// <summary>
	/// This is the usual way back to idle. It also restarts the state timer, which CanCancelAction
	/// and the teleport arrival checks measure against.
	/// </summary>
	private void Standard()
	{
		State = MonsterStates.Standard;
		stateStartTime = Time.time;
		if (OnIdle != null)
			OnIdle();
	}

	/// <summary>
	/// Runs each local frame in most states. It handles light exposure, automatic flashlight
	/// flashes and endurance loss, then sets dizziness and decays visibility. An automatic flash
	/// returns early, which skips this frame's drain, dizziness update and decay.
	/// </summary>
	private void updateLightResistance()
	{
		if (Controller.IsRemote)
			return;
		if (!IsInvisible && !ImmuneToLight)
		{
			// Any light marks the monster dizzy for 0.1 seconds unless dizzy immunity is active.
			// Only the flashlight counts as direct light.
			if (currentLightVisibility > 0 && dizzyImmunityTimeLeft <= 0)
			{
				lastDizzy = Time.time;
				underDirectLight = flashlightVisibility > 0;
				if (flashlightVisibility > 0)
				{
					// when exposed to flashlight, gain a little bit of endurance
					var powResistance = Mathf.Pow(Resistance, 0.5f);
					Endurance.MaxValue += 0.05f / powResistance * Time.deltaTime;
				}
			}
				
			// The speed boost ends on any frame within 0.1 seconds of light exposure, including
			// while invisible or immune, if lastDizzy is still recent.
			if (Time.time - lastDizzy < 0.1f)
			{
				StopSpeedBoost();
			}

			// While holding a survivor who cannot be released, the flashlight cannot flash the
			// monster.
			if (state != MonsterStates.Catch || caughtSurvivor.CanBeReleased)
			{
				// flashlight damage
				if (state != MonsterStates.Flashed && !losingEndurance && !IsInvulnerable)
				{
					// A flash needs strong flashlight visibility above 0.6, more than 5 seconds
					// since the last one, and a known source survivor to credit.
					if (
						flashlightVisibility > 0.6f
						&& Time.time - lastFlashlightDamage > 5f
						&& flashlightVisibilitySource != null
					)
					{
						lastFlashlightDamage = Time.time;
						StartFlashed(flashlightVisibilitySource);
						return;
					}
				}
			}
		}

		// Draining pauses during a flash and a catch. Each second removes 1 divided by Resistance,
		// clamped so the value never goes below 0; for example Resistance 1.25 drains 0.8 per
		// second. Reaching 0 forces a Light teleport.
		if (state != MonsterStates.Flashed && state != MonsterStates.Catch && losingEndurance)
		{
			var damage = System.Math.Min(Endurance.Value, Time.deltaTime / Resistance);
			Endurance.Value -= damage;
			if (Endurance.Value <= 0)
			{
				StartTeleport(TeleportReason.Light);
			}
		}

		// Dizziness lasts 0.1 seconds after the last light frame. Resetting lastDizzy to -0.1
		// elsewhere clears it at once.
		isDizzy = dizzyImmunityTimeLeft <= 0 && Time.time - lastDizzy < 0.1f;

		currentLightVisibility = System.Math.Max(0, currentLightVisibility - 3.0f * Time.deltaTime);
	}
	/// <summary>
	/// Does nothing if the monster is already flashed. Only a flash with a known survivor raises
	/// the maximum endurance, capped at 15. Endurance is then refilled and starts draining, and any
	/// held survivor is released and credited to the flasher.
	/// </summary>
	public void StartFlashed(SurvivorData flasher)
	{
		if (state == MonsterStates.Flashed)
			return;

		timesFlashed++;

		if (flasher != null)
		{
			Endurance.MaxValue = System.Math.Min(15f, Endurance.MaxValue + GameGlobals.MonsterEnduranceGainOnFlashAmount(StageScript.Instance.CurrentSurvivorCount));
		}
		Endurance.MaxOut();

		losingEndurance = true;

		State = MonsterStates.Flashed;
		stateStartTime = Time.time;
		flashSource = flasher;
		StopTerror();

		if (flasher != null)
		{
			flasher.FlashedMonster();
		}

		if (OnFlashed != null)
			OnFlashed(flasher);

		// SaveVictim empties endurance when it releases someone, so updateFlashed teleports the
		// monster at the end of this flash instead of returning it to Standard.
		var saved = SaveVictim(flasher);
		flashedWhileCatching = saved;
	}
	/// <summary>
	/// Stopping endurance loss refills the pool and also ends the light speed-up, which depends on
	/// that loss.
	/// </summary>
	private void StopLosingEndurance()
	{
		losingEndurance = false;
		StopLightSpeedUp();
		Endurance.MaxOut();
	}

	/// <summary>
	/// Returns true if a survivor was held and has now been released. The savior may be null, and
	/// no one is credited then. Endurance is set to 0, and during a flash this leads to the
	/// VictimRescued teleport.
	/// </summary>
	public bool SaveVictim(SurvivorData savior)
	{
		// release from catch
		if(caughtSurvivor != null)
		{
			if (savior != null)
			{
				savior.PartnerSaved();
			}
			Endurance.Value = 0;
			caughtSurvivor.Release();
			if (OnReleaseSurvivor != null)
				OnReleaseSurvivor(caughtSurvivor);
			caughtSurvivor = null;
			return true;
		}
		return false;
	}
	/// <summary>
	/// Clears every timed effect, releases any held survivor, crediting the last flashlight source,
	/// and waits in Teleporting until updateTeleporting calls DoTeleport. A manual teleport
	/// restarts its cooldown here.
	/// </summary>
	public void StartTeleport(TeleportReason reason)
	{
		State = MonsterStates.Teleporting;
		stateStartTime = Time.time;
		teleportReason = reason;
		if (reason == TeleportReason.Manual)
			TeleportCooldown.Reset();
		
		StopInvisible();
		StopLightSpeedUp();
		StopInvulnerable();
		StopSpeedBoost();
		StopTerror();
		SaveVictim(flashlightVisibilitySource);
		
		if (OnStartTeleport != null)
			OnStartTeleport(reason);
	}
	/// <summary>
	/// Starting a cast ends invisibility and the speed boost. The power finishes later in
	/// updateUsingPower.
	/// </summary>
	public void StartUsePower(MonsterPowerIndices power)
	{
		State = MonsterStates.UsingPower;
		stateStartTime = Time.time;
		powerBeingUsed = power;
		StopInvisible();
		StopSpeedBoost();

		if (OnStartUsePower != null)
			OnStartUsePower(power, characterDefinition.GetPower(power));
	}
	public void StopInvisible()
	{
		if (invisibleTimeLeft > 0)
		{
			invisibleTimeLeft = 0;
			if (OnSetInvisible != null)
				OnSetInvisible(false);
		}
	}
	private void StopInvulnerable()
	{
		if (invulnerabilityTimeLeft > 0)
		{
			invulnerabilityTimeLeft = 0;
			if (OnSetInvulnerable != null)
				OnSetInvulnerable(false);
		}
	}
	/// <summary>
	/// EndTerror runs only if terror is active, so OnSetTerror(false) is not raised without a
	/// matching true.
	/// </summary>
	private void StopTerror()
	{
		if (terrorTimeLeft > 0)
		{
			EndTerror();
		}
	}
	/// <summary>
	/// Removes both terror buffs and clears light immunity, including any immunity that was set
	/// through the ImmuneToLight setter.
	/// </summary>
	private void EndTerror()
	{
		terrorTimeLeft = 0;
		Horror.RemoveBuff(terrorHorrorBuff);
		Speed.RemoveBuff(terrorSpeedBuff);
		immuneToLight = false;

		if (OnSetTerror != null)
			OnSetTerror(false);
	}
	private void StopLightSpeedUp()
	{
		if (lightSpeedUp)
		{
			lightSpeedUp = false;
			if (OnSetLightSpeedUp != null)
				OnSetLightSpeedUp(false);
		}
	}

	public event Action OnStopSpeedBoost;
	
	/// <summary>
	/// Unlike the other stop methods, this raises OnStopSpeedBoost even when no boost was active.
	/// updateLightResistance can therefore raise it on every light-exposed frame.
	/// </summary>
	private void StopSpeedBoost()
	{
		speedBoostTimeleft = 0;
		if (OnStopSpeedBoost != null)
			OnStopSpeedBoost();
	}

	/// <summary>
	/// Clears invisibility and the speed boost, like StartUsePower. updatePlacingTotem completes
	/// the placement later.
	/// </summary>
	public void StartPlaceTotem(TotemSpawn spawn)
	{
		State = MonsterStates.PlacingTotem;
		stateStartTime = Time.time;
		totemBeingPlaced = spawn;

		StopInvisible();
		StopSpeedBoost();

		if (OnStartPlaceTotem != null)
			OnStartPlaceTotem(spawn);
	}
	/// <summary>
	/// The teleport happens 2 seconds after StartTeleport, and only on the non-remote side.
	/// </summary>
	private void updateTeleporting()
	{
		if (Controller.IsRemote)
			return;

		if (Time.time - stateStartTime > 2f)
		{
			DoTeleport();
		}
	}
	/// <summary>
	/// Runs the arrival step at once with the given reason, without the Teleporting wait or the
	/// clean-up in StartTeleport.
	/// </summary>
	public void Teleported(TeleportReason reason)
	{
		teleportReason = reason;
		DoTeleport();
	}
	/// <summary>
	/// Performs the arrival. It clears light exposure, dizziness and endurance loss, and lets the
	/// flashlight act again at once because lastFlashlightDamage returns to -5. It then restarts
	/// the shared power cooldown and enters a short arrival state.
	/// </summary>
	private void DoTeleport()
	{
		if (teleportReason == TeleportReason.Manual)
			TeleportCooldown.Reset();
		lastDizzy = -0.1f;
		StopLosingEndurance();
		lastFlashlightDamage = -5f;
		currentLightVisibility = lightstickVisibility = flashlightVisibility = 0;

		if (OnTeleport != null)
			OnTeleport(teleportReason);

		// Most teleports refill the compass. Manual, Assault and TapeJump do not.
		if (
			teleportReason != TeleportReason.Manual
			&& teleportReason != TeleportReason.Assault
			&& teleportReason != TeleportReason.TapeJump
		)
		{
			CompassCooldown.MaxOut();
		}

		sharedPowerCooldown.Reset();
		if (teleportReason == TeleportReason.Manual)
			sharedPowerCooldownTime = 10;
		else
			sharedPowerCooldownTime = 7;
		
		// SwitchPlaces enters TeleportedLong, which Update holds for 2 seconds. Every other reason
		// enters Teleported, which lasts 1 second.
		if (teleportReason != TeleportReason.SwitchPlaces)
			State = MonsterStates.Teleported;
		else
			State = MonsterStates.TeleportedLong;
		stateStartTime = Time.time;
	}

	private void updatePerks()
	{
		foreach (var perk in perks)
		{
			perk.Update();
		}
		foreach (var totemPerk in totemPerks)
		{
			totemPerk.Update();
		}
	}
	/// <summary>
	/// Counts down the timed effects by deltaTime, clamped at 0. Invisibility ends as soon as a
	/// catchable survivor comes within 5.5 units, and the speed boost within 6. Terror stays active
	/// near survivors, but it drops light immunity while one is within 5.5 units.
	/// </summary>
	private void updateActivePowers()
	{
		if (invisibleTimeLeft > 0)
		{
			float distance;
			var catchableSurvivor = Controller.GetNearestCatchableSurvivor(false, out distance);
			if (catchableSurvivor != null
				&& distance < 5.5f)
			{
				// end early if close enough
				invisibleTimeLeft = 0;
			}
			invisibleTimeLeft = System.Math.Max(0, invisibleTimeLeft - Time.deltaTime);
			if (invisibleTimeLeft == 0 && OnSetInvisible != null)
				OnSetInvisible(false);
		}
		if (terrorTimeLeft > 0)
		{
			// Light immunity is set again each frame, so it comes back once the survivor moves
			// away.
			immuneToLight = true;
			float distance;
			var catchableSurvivor = Controller.GetNearestCatchableSurvivor(false, out distance);
			if (catchableSurvivor != null
				&& distance < 5.5f)
			{
				// turn off darkness pulse if close enough
				immuneToLight = false;
			}
			terrorTimeLeft = System.Math.Max(0, terrorTimeLeft - Time.deltaTime);
			if (terrorTimeLeft == 0)
			{
				EndTerror();
			}
		}
		if (invulnerabilityTimeLeft > 0)
		{
			invulnerabilityTimeLeft = System.Math.Max(0, invulnerabilityTimeLeft - Time.deltaTime);
			if (invulnerabilityTimeLeft == 0 && OnSetInvulnerable != null)
				OnSetInvulnerable(false);
		}
		if (dizzyImmunityTimeLeft > 0)
		{
			dizzyImmunityTimeLeft = System.Math.Max(0, dizzyImmunityTimeLeft - Time.deltaTime);
			if (dizzyImmunityTimeLeft == 0 && OnSetDizzyImmunity != null)
				OnSetDizzyImmunity(false);
		}
		if (speedBoostTimeleft > 0)
		{
			float distance;
			var catchableSurvivor = Controller.GetNearestCatchableSurvivor(false, out distance);
			if (catchableSurvivor != null
				&& distance < 6)
			{
				// turn off speed boost if close enough
				speedBoostTimeleft = 0;
			}
			speedBoostTimeleft = System.Math.Max(0, speedBoostTimeleft - Time.deltaTime);
			if (speedBoostTimeleft == 0)
			{
				StopSpeedBoost();
			}
		}
		if (highlightingDisabledTimeLeft > 0)
		{
			highlightingDisabledTimeLeft = System.Math.Max(0, highlightingDisabledTimeLeft - Time.deltaTime);
			if (highlightingDisabledTimeLeft == 0 && OnHighlightingDisabled != null)
				OnHighlightingDisabled(false);
		}
		// Beacon expiry runs only on the non-remote side. When the timer reaches 0, RemoveBeacon
		// is called with true, unlike the false used when the monster returns by teleport.
		if(beaconTimeLeft > 0 && Controller.IsRemote == false)
		{
			beaconTimeLeft = System.Math.Max(0, beaconTimeLeft - Time.deltaTime);
			if(beaconTimeLeft == 0)
			{
				Controller.RemoveBeacon(beaconPlaced, true);
				beaconPlaced = null;
			}
		}
	}
	/// <summary>
	/// Clears the beacon without calling RemoveBeacon.
	/// </summary>
	public void BeaconRemoved()
	{
		beaconPlaced = null;
		beaconTimeLeft = 0;
	}

	/// <summary>
	/// Fills every cooldown, so all skills and powers are ready at once, subject to the other
	/// checks in CanUsePower.
	/// </summary>
	public void ResetPowers()
	{
		sharedPowerCooldown.MaxOut();
		for (int i = 0; i < powerCooldowns.Length; i++)
		{
			powerCooldowns[i].MaxOut();
		}
		TeleportCooldown.MaxOut();
		CompassCooldown.MaxOut();
	}

	public MonsterPowerIndices PowerBeingUsed { get { return powerBeingUsed; } }

	private float lastCompassUse = -1000;
	public bool CanUseCompass
	{
		get 
		{
			return IsIdle
				&& CompassCooldown.IsMaxedOut;
		}
	}
	/// <summary>
	/// 20 seconds scaled by the survivor-count factor. updateSkills fills the compass cooldown over
	/// this many seconds.
	/// </summary>
	public float CompassUseInterval
	{
		get { return 20 * GameGlobals.MonsterSkillCooldownFactor(StageScript.Instance.CurrentSurvivorCount); }
	}

	public float LastCompassUse
	{
		get { return lastCompassUse; }
	}

	public LimitedFloat SharedPowerCooldown
	{
		get {return sharedPowerCooldown;}
	}
	public float SharedPowerCooldownTime
	{
		get {return sharedPowerCooldownTime;}
	}
	public LimitedFloat GetPowerCooldown(MonsterPowerIndices power)
	{
		return powerCooldowns[(int)power];
	}
	/// <summary>
	/// Base cooldown times the survivor-count factor divided by Power. For example, a base of 30
	/// with a factor of 1 and Power 1.2 gives 25 seconds.
	/// </summary>
	public float GetPowerCooldownTime(MonsterPowerIndices power)
	{
		var powerType = characterDefinition.GetPower(power);
		var baseCooldownTime = GameGlobals.GetPowerCooldown(powerType);
		return baseCooldownTime * GameGlobals.MonsterSkillCooldownFactor(StageScript.Instance.CurrentSurvivorCount) / Power;
	}
	/// <summary>
	/// Does nothing if this character does not have the power.
	/// </summary>
	public void RefillPower(MonsterPowers power)
	{
		MonsterPowerIndices pwr;
		if(characterDefinition.GetPower(power, out pwr))
		{
			var cooldown = GetPowerCooldown(pwr);
			cooldown.MaxOut();
		}
	}

	public int TotemsPlaced
	{
		get { return totemsPlaced; }
	}

	public int CaughtSurvivors
	{
		get { return caughtSurvivors; }
	}

	public int KilledSurvivors
	{
		get { return killedSurvivors; }
	}

	public int CrazedSurvivors
	{
		get { return crazedSurvivors; }
	}

	public int TrapsSetOff
	{
		get { return trapsSetOff; }
	}

	public int KilledSurvivorsFirstAttempt
	{
		get { return killedSurvivorsFirstAttempt; }
	}

	private float lastDizzy = -0.1f;

	public void StartEnding()
	{
		State = MonsterStates.Ending;
	}

	/// <summary>
	/// The checks run in order: invisibility, dizziness, endurance loss, state, usability, shared
	/// cooldown, and finally the slot's own cooldown. Each restriction applies only to powers that
	/// GameGlobals marks as restricted.
	/// </summary>
	public bool CanUsePower(MonsterPowerIndices power)
	{
		var powerType = GetPower(power);
		if (GameGlobals.CanUsePowerWhenInvisible(powerType) == false && IsInvisible)
			return false;
		if (GameGlobals.CanUsePowerWhenDizzy(powerType) == false && IsDizzy)
			return false;
		if (losingEndurance && GameGlobals.CanUsePowerWhenFlashed(powerType) == false)
			return false;
		if (state != MonsterStates.Standard)
			return false;
		if (IsPowerUsable(powerType) == false)
			return false;
		if (GameGlobals.CanUsePowerWithSharedCooldown(powerType) == false && !sharedPowerCooldown.IsMaxedOut)
			return false;
		return GetPowerCooldown(power).IsMaxedOut;
	}
	/// <summary>
	/// Checks the conditions of the world around the monster. Any power not listed here is usable.
	/// </summary>
	private bool IsPowerUsable(MonsterPowers power)
	{
		switch (power)
		{
			// dont use if no battery nearby
			case MonsterPowers.SabotageBattery:
				// Needs a battery within 8 units that has not been sabotaged yet.
				float dist;
				var item = Controller.GetNearestSabotageItem(out dist);
				if (item != null && item.IsSabotaged == false && dist <= 8)
				{
					return true;
				}
				return false;
			// explode and mourn are only usable while losing endurance
			case MonsterPowers.Explode:
			case MonsterPowers.Mourn:
				return losingEndurance;

			// allow beacon
			case MonsterPowers.Beacon:
				// With an active beacon the return jump is allowed even while losing endurance.
				// Placing a new beacon is not.
				if(beaconTimeLeft > 0 && beaconPlaced != null)
				{
					// cast cd applies to tp back

					return true;
				}
				return !losingEndurance;

			// check within distance
			case MonsterPowers.Surge:
				// Surge needs a survivor within 12.5 units, as reported by
				// GetNearestSurvivorSurge.
				var survivor = Controller.GetNearestSurvivorSurge(out dist);
				if (survivor != null && dist < 12.5f)
				{
					return true;
				}
				return false;

			// dont use when no survivors are near totems
			case MonsterPowers.TotemJump:
				// True as soon as any totem reports a detected survivor.
				foreach (var totem in StageScript.Instance.Totems)
				{
					if (totem.DetectedSurvivors.Count > 0)
						return true;
				}
				return false;

			// check within distance
			case MonsterPowers.PlaceTotem:
				var spawn = Controller.GetNearestTotemSpawn(out dist);
				return spawn != null && dist < 20;
		}
		return true;
	}
	/// <summary>
	/// Maps a power type to its slot index and checks that slot. index holds whatever GetPower
	/// wrote, even when this returns false.
	/// </summary>
	public bool CanUsePower(MonsterPowers power, out MonsterPowerIndices index)
	{
		if (characterDefinition.GetPower(power, out index))
		{
			return CanUsePower(index);
		}
		return false;
	}

	#region AutoBalance
	private Lorrevia.Logic.Buffs.BuffFloat autoBalanceBuff = new Lorrevia.Logic.Buffs.BuffFloat(
		Lorrevia.Logic.Buffs.BuffTypes.Multiplicative, 1
	);
	/// <summary>
	/// The buff is shared by seven stats, so after changing its value each of those stats must
	/// recompute its final value. Setting the value it already has does nothing.
	/// </summary>
	public void SetAutoBalanceBoost(bool enabled)
	{
		float value = enabled ? 1.1f : 1f;
		if (autoBalanceBuff.Value != value)
		{
			autoBalanceBuff.Value = value;
			Speed.UpdateFinalValue();
			Resistance.UpdateFinalValue();
			Totems.UpdateFinalValue();
			Power.UpdateFinalValue();
			Instinct.UpdateFinalValue();
			Horror.UpdateFinalValue();
			Strength.UpdateFinalValue();
		}
	}
	#endregion

	/// <summary>
	/// These stay on the stats only while terror is active. UsedPower adds them and EndTerror
	/// removes them.
	/// </summary>
	private Lorrevia.Logic.Buffs.BuffFloat terrorHorrorBuff = new Lorrevia.Logic.Buffs.BuffFloat(
		Lorrevia.Logic.Buffs.BuffTypes.Multiplicative, 1
	);
	private Lorrevia.Logic.Buffs.BuffFloat terrorSpeedBuff = new Lorrevia.Logic.Buffs.BuffFloat(
		Lorrevia.Logic.Buffs.BuffTypes.Multiplicative, 1
	);

	/// <summary>
	/// The values are set in Init and again every frame in updateSkills, but only in classic mode.
	/// </summary>
	private Lorrevia.Logic.Buffs.BuffFloat classicPowerBuff = new Lorrevia.Logic.Buffs.BuffFloat(
	Lorrevia.Logic.Buffs.BuffTypes.Multiplicative, 1
	   );
	private Lorrevia.Logic.Buffs.BuffFloat classicStrengthBuff = new Lorrevia.Logic.Buffs.BuffFloat(
		Lorrevia.Logic.Buffs.BuffTypes.Multiplicative, 1
		);

	/// <summary>
	/// Only in matches that started with one survivor: after holding a releasable survivor for 2
	/// seconds, the monster flashes itself. That releases the survivor and leads to a VictimRescued
	/// teleport once the flash ends.
	/// </summary>
	private void updateCatch()
	{
		if (caughtSurvivor != null && caughtSurvivor.CanBeReleased && StageScript.Instance.InitialSurvivorCount == 1)
		{
			if (Time.time - stateStartTime >= 2f)
			{
				if (!Controller.IsRemote)
				{
					StartFlashed(null);
				}
			}
		}
	}

	/// <summary>
	/// Cooldowns and timed effects advance before the state handler, and perks and the base update
	/// run after it. Intro, Ending and the arrival states only wait on their timers or do nothing.
	/// </summary>
	public override void Update()
	{
		updateSkills();
		updateActivePowers();
		switch (state)
		{
			case MonsterStates.Standard:
				updateLightResistance();
				checkCatch();
				break;
			case MonsterStates.Flashed:
				// A catch made during a flash ends this frame's Flashed handling. The new Catch
				// state is handled from the next frame on.
				if (checkCatch())
					break;
				updateLightResistance();
				updateFlashed();
				break;
			case MonsterStates.Catch:
				updateLightResistance();
				updateCatch();
				break;
			case MonsterStates.Teleporting:
				updateTeleporting();
				break;
			case MonsterStates.UsingPower:
				// Each step can move the monster out of UsingPower, by a flash, a completed cast
				// or a teleport, so the state is checked again before the next step.
				updateLightResistance();
				// abort generic flashlight damage processing if the monster is catching or whatever
				if (state != MonsterStates.UsingPower)
					break;
				updateUsingPower();
				// abort generic flashlight damage processing if the monster is catching or whatever
				if (state != MonsterStates.UsingPower)
					break;
				checkCatch();
				break;
			case MonsterStates.PlacingTotem:
				updateLightResistance();
				updatePlacingTotem();
				break;
			case MonsterStates.Teleported:
				if (Time.time - stateStartTime > 1)
					Standard();
				break;
			case MonsterStates.TeleportedLong:
				if (Time.time - stateStartTime > 2f)
					Standard();
				break;
		}
		
		updatePerks();
		

		base.Update();
	}

	private void updateSkills()
	{
		// Cooldowns fill by deltaTime divided by their refill time. TeleportCooldown takes 75
		// seconds times the survivor factor divided by Instinct; for example a factor of 1 and
		// Instinct 1.5 gives 50 seconds.
		CompassCooldown.Value += Time.deltaTime / CompassUseInterval;
		TeleportCooldown.Value += Time.deltaTime
			/ (75 * GameGlobals.MonsterSkillCooldownFactor(StageScript.Instance.CurrentSurvivorCount) / Instinct)
		;
		// The shared cooldown fills faster with a higher CastSpeed. At CastSpeed 1 and the 7
		// seconds set after a non-manual teleport, it takes 7 seconds.
		sharedPowerCooldown.Value += Time.deltaTime * CastSpeed.Value / sharedPowerCooldownTime;
		for (int i = 0; i < (int)MonsterPowerIndices.Count; i++)
		{
			powerCooldowns[i].Value += Time.deltaTime / GetPowerCooldownTime((MonsterPowerIndices)(i));
		}

		// The classic buffs follow the current Power and Strength values, which can themselves
		// change through other buffs. They are therefore recomputed every frame and the affected
		// stats are refreshed.
		if(GameModesHelper.IsClassic(StageScript.Instance.GameMode))
		{
			classicPowerBuff.Value = GameGlobals.Classic_GetPowerBuffValue(Power.Value);
			classicStrengthBuff.Value = GameGlobals.Classic_GetStrengthBuffValue(Strength.Value);

			Speed.UpdateFinalValue();
			Totems.UpdateFinalValue();

			Instinct.UpdateFinalValue();

			Resistance.UpdateFinalValue();
			Horror.UpdateFinalValue();
		}
	}
}
