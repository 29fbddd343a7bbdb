/*
 * Holds the gameplay state of one survivor and advances it once per frame through Update. The
 * constructor builds the stats from the character, clothing and flashlight definitions. Init then
 * adds perks and classic-mode limits, and Start moves the survivor out of Intro. Each frame,
 * Update ticks sabotage timers and skill cooldowns, refreshes the far-away buff, and then runs the
 * handler for the current state. Action states fill actionProgress toward a fixed duration. Only
 * the local side completes an action; a remote copy waits for the result. Most transitions go
 * through ChangeState, and other components follow along through the many events.
 */
using System;
using System.Collections.Generic;

using Lorrevia.Utils;
using Lorrevia.Logic.Buffs;

using UnityEngine;

/// <summary>
/// Registered on the Survivors team; the controller handed to the base constructor is read back
/// through the Controller property as a SurvivorController.
/// </summary>
public class SurvivorData : EntityData
{
    public SurvivorData(SurvivorController controller, SurvivorClothingDefinition clothing, FlashlightDefinition flashlight)
        : base(Teams.Survivors, controller)
    {
        // The clothing's CharacterId picks the survivor definition, so the clothing decides the
        // character; this must run before the stat lines below read characterDefinition.
        characterDefinition = CharacterManager.GetSurvivor(clothing.CharacterId);

        clothingDefinition = clothing;
        flashlightDefinition = flashlight;

        // Stamina holds at most 6; running drains 1/Endurance per second, so with Endurance 1 a
        // full bar lasts 6 seconds.
        Stamina = new LimitedFloat(6f);
        Stamina.MaxOut();

        // Kept in a readonly field as the ceiling that Crazy and Painkillers can restore
        // Sanity.MaxValue up to, while Catch and updateSanity shrink MaxValue toward a 250 floor.
        initialMaxSanity = 1000;
        Sanity = new LimitedFloat(initialMaxSanity);
        Sanity.MaxOut();
        // An empty sanity bar drives the survivor Crazy through Sanity_OnEmpty, which acts only on
        // the local side.
        Sanity.OnEmpty += Sanity_OnEmpty;

        // While the light is on it drains 1/FlashlightBattery per second, so 360 lasts six minutes
        // at multiplier 1; Init raises the capacity to 750 in classic mode.
        BatteryLife = new LimitedFloat(360f);
        BatteryLife.MaxOut();

        // Each base stat multiplies a character-plus-clothing multiplier by a flashlight
        // multiplier. FlashlightArea uses only the flashlight, and Bravery and Vitality use only
        // the character.
        Speed.SetValue(GameGlobals.SurvivorSpeedMultiplier(characterDefinition.GetStat(SurvivorStats.Speed, clothingDefinition)) * GameGlobals.FlashlightSpeedMultiplier(flashlightDefinition.Speed));
        Endurance.SetValue(GameGlobals.SurvivorEnduranceMultiplier(characterDefinition.GetStat(SurvivorStats.Endurance, clothingDefinition)) * GameGlobals.FlashlightEnduranceMultiplier(flashlightDefinition.Endurance));
        Stealth.SetValue(GameGlobals.SurvivorStealthMultiplier(characterDefinition.GetStat(SurvivorStats.Stealth, clothingDefinition)) * GameGlobals.FlashlightStealthMultiplier(flashlightDefinition.Stealth));
        // FlashlightBattery and FlashlightRange both read the same Flashlight character stat; they
        // differ only in the GameGlobals curve and the flashlight field combined with it.
        FlashlightBattery.SetValue(GameGlobals.SurvivorFlashlightBatteryMultiplier(characterDefinition.GetStat(SurvivorStats.Flashlight, clothingDefinition)) * GameGlobals.FlashlightBatteryMultiplier(flashlightDefinition.Battery));
        FlashlightRange.SetValue(GameGlobals.SurvivorFlashlightRangeMultiplier(characterDefinition.GetStat(SurvivorStats.Flashlight, clothingDefinition)) * GameGlobals.FlashlightRangeMultiplier(flashlightDefinition.Range));
        FlashlightArea.SetValue(GameGlobals.FlashlightAreaMultiplier(flashlightDefinition.Clarity));
        Exploration.SetValue(GameGlobals.SurvivorExplorationMultiplier(characterDefinition.GetStat(SurvivorStats.Exploration, clothingDefinition)) * GameGlobals.FlashlightExplorationMultiplier(flashlightDefinition.Exploration));
        Bravery.SetValue(GameGlobals.SurvivorBraveryMultiplier(characterDefinition.GetStat(SurvivorStats.Bravery, clothingDefinition)));
        Vitality.SetValue(GameGlobals.SurvivorVitalityMultiplier(characterDefinition.GetStat(SurvivorStats.Vitality, clothingDefinition)));

        // The same BuffFloat objects are attached to several stats, so one Value change in
        // updateFarAwaySurvivors or SetAutoBalanceBoost affects all of them. Those methods call
        // UpdateFinalValue on each affected stat afterwards.
        Exploration.AddBuff(farAwaySurvivorsBuff);
        Bravery.AddBuff(farAwaySurvivorsBuff);

        Speed.AddBuff(autoBalanceBuff);
        Endurance.AddBuff(autoBalanceBuff);
        Stealth.AddBuff(autoBalanceBuff);
        FlashlightBattery.AddBuff(autoBalanceBuff);
        FlashlightRange.AddBuff(autoBalanceBuff);
        Exploration.AddBuff(autoBalanceBuff);
        Bravery.AddBuff(autoBalanceBuff);
        Vitality.AddBuff(autoBalanceBuff);

        // Update does nothing in Intro, so stamina, sanity and the flashlight stay frozen until
        // Start switches to Standard.
        state = SurvivorStates.Intro;
    }

    #region Data
    /// <summary>
    /// stateStartTime is set by ChangeState and times the automatic exits from Crazy (4 s),
    /// Released (2 s), Dead (5 s) and Ghost_Respawn (2.5 s), plus CanCancelAction.
    /// </summary>
    private SurvivorStates state;
    private float stateStartTime;

    /// <summary>
    /// Catch removes a life and Medkit adds one; Init cuts the maximum to 1 in classic mode.
    /// LivesLost compares the current value against MaxValue.
    /// </summary>
    private LimitedInt lives = new LimitedInt(3);
    public LimitedInt Lives { get { return lives; } }

    public SurvivorStates State { get { return state; } }

    private SurvivorDefinition characterDefinition;
    public SurvivorDefinition CharacterDefinition { get { return characterDefinition; } }
    public override CharacterDefinition Definition { get { return characterDefinition; } }

    private SurvivorClothingDefinition clothingDefinition;
    public SurvivorClothingDefinition ClothingDefinition { get { return clothingDefinition; } }
    private FlashlightDefinition flashlightDefinition;
    public FlashlightDefinition FlashlightDefinition { get { return flashlightDefinition; } }

    // General stats
    public LimitedFloat Sanity;
    public LimitedFloat Stamina;
    public LimitedFloat BatteryLife;
    /// <summary>
    /// Rises while running and falls after resting; EnergyBar sets it to 0, and ForceRunForward
    /// resets it.
    /// </summary>
    public LimitedFloat Tiredness = new LimitedFloat(0, 1);
    #endregion

    #region Perks
    /// <summary>
    /// Filled once by CreatePerks in Init, ticked after the state update in every Update, and
    /// destroyed and cleared in OnDestroy.
    /// </summary>
    private List<SurvivorPerkInstance> perks = new List<SurvivorPerkInstance>();
    #endregion

    #region Catch & Crazy
    /// <summary>
    /// timesCatched also gates the Medkit in CanUseConsumibleItem, so a medkit becomes usable after
    /// the first catch.
    /// </summary>
    private int timesCatched;
    private int timesCrazed;
    /// <summary>
    /// catchRescueTime keeps the value computed at the moment of capture, while caughtTimeLeft
    /// counts down from it in updateCaught.
    /// </summary>
    private float caughtTimeLeft;
    private float catchRescueTime;

    public int InitialLives { get { return lives.MaxValue; } }
    public int LivesLost { get { return lives.MaxValue - lives.Value; } }
    public int LivesLeft { get { return lives.Value; } }
    public int TimesCatched { get { return timesCatched; } }
    public int TimesCrazed { get { return timesCrazed; } }
    public float CaughtTimeLeft { get { return caughtTimeLeft; } }
    public float CatchRescueTime { get { return catchRescueTime; } }
    #endregion

    #region Skill helpers

    /// <summary>
    /// Maps a skill to its availability property; any skill value not listed reports false.
    /// </summary>
    public bool CanUseSkill(SurvivorSkills skill)
    {
        switch (skill)
        {
            case SurvivorSkills.Compass:
                return CanUseCompass;
            case SurvivorSkills.Lightstick:
                return CanUseLightstick;
            case SurvivorSkills.Shout:
                return CanShout;
            case SurvivorSkills.ConsumibleItem:
                return CanUseConsumibleItem;
            case SurvivorSkills.GhostLight:
                return CanUseGhostLight;
            default:
                return false;
        }
    }

    /// <summary>
    /// Timed skills report their cooldown Progress. The consumable slot reports 1 while an item is
    /// held and 0 otherwise; unlisted skills report 0.
    /// </summary>
    public float GetSkillProgress(SurvivorSkills skill)
    {
        switch (skill)
        {
            case SurvivorSkills.Compass:
                return CompassCooldown.Progress;
            case SurvivorSkills.Lightstick:
                return LightstickCooldown.Progress;
            case SurvivorSkills.ConsumibleItem:
                return currentConsumibleItem != null ? 1 : 0;
            case SurvivorSkills.Shout:
                return ShoutCooldown.Progress;
            case SurvivorSkills.GhostLight:
                return GhostLightCooldown.Progress;
            default:
                return 0;
        }
    }

    #endregion

    #region Action info
    /// <summary>
    /// Targets of the action in progress. Each is set when its action state is entered and cleared
    /// by the matching completion method or by CancelAction.
    /// </summary>
    private Totem totemBeingDisabled;
    private PickableBattery batteryBeingUsed;
    private BookInstance bookBeingRead;
    private RitualPentagramInstance pentagramBeingUsed;

    /// <summary>
    /// Same state list as IsPerformingAction but usable for any state value; a new action state has
    /// to be added to both lists.
    /// </summary>
    public static bool IsPerformActionState(SurvivorStates state)
    {
        return state == SurvivorStates.Ghost_DisablingTotem || state == SurvivorStates.Ghost_OpeningFinaleKey || state == SurvivorStates.OpeningFinaleKey || state == SurvivorStates.UsingConsumibleItem || state == SurvivorStates.PickingConsumible || state == SurvivorStates.ReadingBook || state == SurvivorStates.PerformingRitual || state == SurvivorStates.ChargingBattery;
    }

    public bool IsPerformingAction { get { return state == SurvivorStates.Ghost_DisablingTotem || state == SurvivorStates.Ghost_OpeningFinaleKey || state == SurvivorStates.OpeningFinaleKey || state == SurvivorStates.UsingConsumibleItem || state == SurvivorStates.PickingConsumible || state == SurvivorStates.ReadingBook || state == SurvivorStates.PerformingRitual || state == SurvivorStates.ChargingBattery; } }
    /// <summary>
    /// Cancelling is allowed only after 0.25 s in the current state. Because ChangeState restamps
    /// stateStartTime even when the state does not change, re-entering a state restarts this
    /// window.
    /// </summary>
    public bool CanCancelAction { get { return Time.time - stateStartTime > 0.25f;  } }


    /// <summary>
    /// Set when picking or opening begins, cleared on completion or cancel; ConsumiblePicked logs
    /// an error and does nothing if consumibleBeingPicked is already null.
    /// </summary>
    private PickableConsumible consumibleBeingPicked;
    private FinaleKeyInstance finaleKeyBeingOpened;
    #endregion

    #region Skill Data
    // Shout
    private int shoutCount;

    // Finale
    private int tapesFound;
    /// <summary>
    /// Counters are only incremented by the matching methods below and exposed through read-only
    /// properties.
    /// </summary>
    private int specialGoalsAccomplished;
    private int batteriesFound;
    private int finaleKeysOpened;

    // Consumible items
    private int usedConsumibleItems;

    // Lightstick
    private int lightsticksDropped;
    #endregion

    #region Compass
    /// <summary>
    /// The compass starts full (1 of 1), so it is usable at once; the lightstick, shout and ghost
    /// light cooldowns start empty.
    /// </summary>
    public LimitedFloat CompassCooldown = new LimitedFloat(1, 1);
    /// <summary>
    /// Starting at -1000 makes the time since the last use very large before the first real use.
    /// </summary>
    private float lastCompassUse = -1000;

    /// <summary>
    /// Needs movement (CanMove), an idle state (CanUseSkills), no sabotage and a full cooldown.
    /// </summary>
    public bool CanUseCompass { get { return !IsSabotaged && CanMove && CompassCooldown.IsMaxedOut && CanUseSkills; } }
    /// <summary>
    /// Seconds for a full recharge, since updateSkills adds deltaTime divided by this each frame. A
    /// higher Exploration shortens it, and the ghost flag picks a different base interval.
    /// </summary>
    public float CompassUseInterval { get { return GameGlobals.SurvivorCompassInterval(IsGhost) * GameGlobals.SurvivorSkillCooldownFactor(StageScript.Instance.CurrentSurvivorCount) / Exploration; } }
    public float LastCompassUse { get { return lastCompassUse; } }
    #endregion

    #region Lightstick
    /// <summary>
    /// Refilled by updateSkills only while alive, so a ghost never recharges it.
    /// </summary>
    public LimitedFloat LightstickCooldown = new LimitedFloat(0, 1);
    private float lastLightstickDropped = -1000;

    public bool CanUseLightstick { get { return !IsSabotaged && IsAliveAndIdle && LightstickCooldown.IsMaxedOut; } }
    /// <summary>
    /// Example: with a survivor-count factor of 1 and Exploration 1.25, the interval is 40 / 1.25 =
    /// 32 seconds.
    /// </summary>
    public float LightstickInterval { get { return 40 * GameGlobals.SurvivorSkillCooldownFactor(StageScript.Instance.CurrentSurvivorCount) / Exploration; } }
    public float LastLightstick { get { return lastLightstickDropped; } }
    #endregion

    #region Shout
    public LimitedFloat ShoutCooldown = new LimitedFloat(0, 1);
    /// <summary>
    /// Set by Shout when more than two other shouts fall within the last 60 seconds; it lengthens
    /// the next recharge.
    /// </summary>
    private bool shoutPenalty;

    /// <summary>
    /// Blocks only the monster, totem, special and additional sanity losses in updateSanity;
    /// running still shrinks max sanity, and the regeneration timer still ticks.
    /// </summary>
    public bool DisableSanityLoss { get { return disableSanityLoss; } set { disableSanityLoss = value; } }

    /// <summary>
    /// The cooldown check is repeated inside Shout; the sabotage check exists only here.
    /// </summary>
    public bool CanShout { get { return !IsSabotaged && ShoutCooldown.IsMaxedOut; } }
    /// <summary>
    /// 15 seconds normally, 135 seconds after spam. Example: shouts at 0, 15 and 30 followed by one
    /// at 45 set the penalty, so the next refill takes 135 s.
    /// </summary>
    public float ShoutInterval { get { return 15 + (shoutPenalty ? 120 : 0); } }
    #endregion

    #region Ghost Light
    public LimitedFloat GhostLightCooldown = new LimitedFloat(0, 1);
    private float lastGhostLightDropped = -1000;

    /// <summary>
    /// Only ghosts qualify; RespawnAsGhost restarts this cooldown, so the first ghost light is not
    /// ready on respawn.
    /// </summary>
    public bool CanUseGhostLight { get { return IsGhost && GhostLightCooldown.IsMaxedOut; } }
    /// <summary>
    /// Unlike the compass and the lightstick, this interval is not divided by Exploration.
    /// </summary>
    public float GhostLightInterval { get { return 30 * GameGlobals.SurvivorSkillCooldownFactor(StageScript.Instance.CurrentSurvivorCount); } }
    public float LastGhostLight { get { return lastGhostLightDropped; } }
    #endregion

    #region Consumible availability
    /// <summary>
    /// Dropping needs only a held item and an idle, unsabotaged living survivor; unlike use, it has
    /// no medkit rule.
    /// </summary>
    public bool CanDropConsumibleItem
    {
        get
        {
            if (IsSabotaged || !IsAliveAndIdle) return false;
            if (currentConsumibleItem == null) return false;
            return true;
        }
    }

    /// <summary>
    /// Medkit is the only item with an extra condition; every other held item can be used whenever
    /// the survivor is idle, alive and unsabotaged.
    /// </summary>
    public bool CanUseConsumibleItem
    {
        get
        {
            if (IsSabotaged || !IsAliveAndIdle) return false;
            if (currentConsumibleItem == null) return false;

            // A medkit is only useful once a life has been lost
            if (currentConsumibleItem.Value == ConsumibleItems.Medkit)
                return timesCatched > 0;

            return true;
        }
    }
    #endregion

    #region Buffed Stats
    /// <summary>
    /// Every stat starts at a base of 1. The constructor sets the first nine, and the rest stay at
    /// 1 unless buffs are attached to them.
    /// </summary>
    public BuffedFloat Speed = new BuffedFloat(1);
    public BuffedFloat Endurance = new BuffedFloat(1);
    public BuffedFloat Stealth = new BuffedFloat(1);
    public BuffedFloat FlashlightBattery = new BuffedFloat(1);
    public BuffedFloat FlashlightRange = new BuffedFloat(1);
    public BuffedFloat FlashlightArea = new BuffedFloat(1);
    public BuffedFloat Exploration = new BuffedFloat(1);
    public BuffedFloat Bravery = new BuffedFloat(1);
    public BuffedFloat Vitality = new BuffedFloat(1);
    public BuffedFloat InteractSpeed = new BuffedFloat(1);
    public BuffedFloat GhostTotemDetectionDistance = new BuffedFloat(1);
    public BuffedFloat Hearing = new BuffedFloat(1);
    public BuffedFloat RunningNoiseFactor = new BuffedFloat(1);
    public BuffedFloat SanityRecoveryRate = new BuffedFloat(1);
    public BuffedFloat TurnSpeed = new BuffedFloat(1);
    public BuffedFloat TirednessFactor = new BuffedFloat(1);
    public BuffedFloat ConsumibleItemEffectiveness = new BuffedFloat(1);
    public BuffedFloat GhostWalkSpeed = new BuffedFloat(1);
    public BuffedFloat MonsterPowerEffectFactor = new BuffedFloat(1);

    /// <summary>
    /// Multiplicative buffs at 1 leave their stats unchanged until updateFarAwaySurvivors or
    /// SetAutoBalanceBoost moves their Value.
    /// </summary>
    private BuffFloat farAwaySurvivorsBuff = new BuffFloat(BuffTypes.Multiplicative, 1f);
    private BuffFloat autoBalanceBuff = new BuffFloat(BuffTypes.Multiplicative, 1f);

    /// <summary>
    /// Looks a stat up by enum, for callers that pick the stat at runtime; a value with no case
    /// returns null.
    /// </summary>
    public BuffedFloat GetBuffedStat(BuffedStats stat)
    {
        switch (stat)
        {
            case BuffedStats.Speed:
                return Speed;
            case BuffedStats.Endurance:
                return Endurance;
            case BuffedStats.Stealth:
                return Stealth;
            case BuffedStats.FlashlightBattery:
                return FlashlightBattery;
            case BuffedStats.FlashlightRange:
                return FlashlightRange;
            case BuffedStats.FlashlightArea:
                return FlashlightArea;
            case BuffedStats.Exploration:
                return Exploration;
            case BuffedStats.Bravery:
                return Bravery;
            case BuffedStats.Vitality:
                return Vitality;
            case BuffedStats.InteractSpeed:
                return InteractSpeed;
            case BuffedStats.GhostTotemDetectionDistance:
                return GhostTotemDetectionDistance;
            case BuffedStats.Hearing:
                return Hearing;
            case BuffedStats.SanityRecoveryRate:
                return SanityRecoveryRate;
            case BuffedStats.RunningNoiseFactor:
                return RunningNoiseFactor;
            case BuffedStats.TurnSpeed:
                return TurnSpeed;
            case BuffedStats.TirednessFactor:
                return TirednessFactor;
            case BuffedStats.ConsumibleItemEffectiveness:
                return ConsumibleItemEffectiveness;
            case BuffedStats.GhostWalkSpeed:
                return GhostWalkSpeed;
            case BuffedStats.MonsterPowerEffectFactor:
                return MonsterPowerEffectFactor;
        }

        return null;
    }

    /// <summary>
    /// Selectors for GetBuffedStat; each name matches the field of the same name.
    /// </summary>
    public enum BuffedStats
    {
        Speed,
        Endurance,
        Stealth,
        FlashlightBattery,
        FlashlightRange,
        FlashlightArea,
        Exploration,
        Bravery,
        Vitality,
        InteractSpeed,
        GhostTotemDetectionDistance,
        Hearing,
        SanityRecoveryRate,
        RunningNoiseFactor,
        TurnSpeed,
        TirednessFactor,
        ConsumibleItemEffectiveness,
        GhostWalkSpeed,
        MonsterPowerEffectFactor
    }
    #endregion

    #region States
    /// <summary>
    /// Ghost_ states are used only after RespawnAsGhost. Intro precedes Start, and the action
    /// states sit between Standard and completion.
    /// </summary>
    public enum SurvivorStates
    {
        Standard,
        Crazy,
        ChargingBattery,
        Caught,
        Dead,
        Released,

        #region Ghost
        Ghost_Standard,
        Ghost_DisablingTotem,
        Ghost_Respawn,
        Ghost_OpeningFinaleKey
        #endregion
        ,
        Intro,
        OpeningFinaleKey,
        UsingConsumibleItem,
        PickingConsumible,
        ReadingBook,
        PerformingRitual
    }

    public enum TeleportReason
    {
        Cairn,
        SwitchPlaces
    }

    /// <summary>
    /// Set only by RespawnAsGhost; nothing in this class sets it back to false.
    /// </summary>
    private bool isGhost;

    /// <summary>
    /// Countdown timers in seconds, where a value above 0 means the effect is active. The
    /// flashlight timer ticks in updateFlashlight, the regeneration timer in updateSanity, and the
    /// others in updateSkills while alive.
    /// </summary>
    private float flashlightDisabledTimeleft;
    /// <summary>
    /// Remembers whether the light was on when it was forced off, so it can be turned back on when
    /// the disable ends.
    /// </summary>
    private bool flashlightStateBeforeDisable;
    private float forceRunForwardTimeleft;
    private float sanityRegenerationDisabledTimeleft;
    private float skillsSabotagedTimeleft;
    private float runningSabotagedTimeleft;
    private float movementSabotagedTimeleft;

    public bool IsFlashlightDisabled { get { return flashlightDisabledTimeleft > 0; } }
    public float FlashlightDisabledTimeLeft { get { return flashlightDisabledTimeleft; } }
    public bool IsForcedToRunForward { get { return forceRunForwardTimeleft > 0; } }
    public float ForceRunForwardTimeleft { get { return forceRunForwardTimeleft; } }
    public float SanityRegenerationDisabledTimeleft { get { return sanityRegenerationDisabledTimeleft; } }
    public bool IsSanityRegenerationDisabled { get { return sanityRegenerationDisabledTimeleft > 0; } }
    public bool IsSabotaged { get { return skillsSabotagedTimeleft > 0; } }
    public bool IsRunningSabotaged { get { return runningSabotagedTimeleft > 0; } }
    public bool IsMovementSabotaged { get { return movementSabotagedTimeleft > 0; } }


    private bool isRunning;
    private float lastRunTime;
    public bool IsRunning { get { return isRunning; } set { isRunning = value; } }
    /// <summary>
    /// Starting a sprint needs 2.5 stamina, but an ongoing run continues down to 0. Example: with
    /// 2.0 stamina a run cannot start, yet a run in progress at 0.5 keeps going. Forced running
    /// ignores stamina.
    /// </summary>
    public bool CanRun { get { return !IsGhost && !IsRunningSabotaged && (IsForcedToRunForward || ((isRunning && Stamina.Value > 0) || (Stamina.Value >= 2.5f))); } }

    public bool IsGhost { get { return isGhost; } }
    public bool IsCrazy { get { return state == SurvivorStates.Crazy; } }
    /// <summary>
    /// Only the two idle states allow skills, so any action, Caught, Crazy or Intro blocks them.
    /// </summary>
    public bool CanUseSkills { get { return state == SurvivorStates.Ghost_Standard || state == SurvivorStates.Standard; } }
    public bool IsFlashlightAvailable { get { return state == SurvivorStates.Standard; } }
    /// <summary>
    /// Idle means Standard for the living and Ghost_Standard for ghosts; IsIdle accepts either.
    /// </summary>
    public bool IsAliveAndIdle { get { return (!isGhost && state == SurvivorStates.Standard);  } }
    public bool CanInteract { get { return !IsForcedToRunForward; } }
    public bool IsGhostAndIdle { get { return isGhost && state == SurvivorStates.Ghost_Standard; } }
    public bool IsIdle { get { return state == SurvivorStates.Standard || state == SurvivorStates.Ghost_Standard; } }
    /// <summary>
    /// Covers every living state except Caught and Dead.
    /// </summary>
    public bool IsFree { get { return !isGhost && (state == SurvivorStates.Intro || state == SurvivorStates.Standard || state == SurvivorStates.UsingConsumibleItem || state == SurvivorStates.PickingConsumible || state == SurvivorStates.ReadingBook || state == SurvivorStates.Crazy || state == SurvivorStates.PerformingRitual || state == SurvivorStates.OpeningFinaleKey || state == SurvivorStates.ChargingBattery || state == SurvivorStates.Released); } }
    /// <summary>
    /// Caught still counts as alive, so sabotage timers and cooldowns keep ticking in updateSkills
    /// during capture.
    /// </summary>
    public bool IsAlive { get { return !isGhost && state != SurvivorStates.Dead; } }

    #region Events
    /// <summary>
    /// Every event is raised only after a null check, so having no subscribers is allowed.
    /// </summary>
    public event Action<bool> OnScare;
    public event Action OnCrazy;
    public event Action<bool, bool> OnShout;
    public event Action OnCaught, OnReleased;
    public event Action OnRespawnAsGhost;
    public event Action OnPlaceBait;
    public event Action OnUseFlashbang;
    public event Action OnUseIncense;
    public event Action OnUseTransmitter;
    public event Action OnDie;

    public event Action<bool> OnFlashlightSwitch;

    public event Action<Totem> OnStartDisableTotem;

    public event Action<PickableBattery> OnStartChargingBattery;
    public event Action<SurvivorData, PickableBattery> OnBatteryCharged;

    public event Action<BookInstance> OnStartReadingBook;
    public event Action<BookInstance> OnBookRead;

    public event Action<RitualPentagramInstance> OnStartPerformingRitual, OnRitualFinished;

    public event Action<PickableConsumible> OnStartPickingConsumible;
    public event Action<SurvivorData, PickableConsumible, ConsumibleItems?> OnConsumiblePicked;
    public event Action<ConsumibleItems, bool> OnDropConsumibleItem;

    public event Action<FinaleKeyInstance> OnStartOpeningFinaleKey;
    public event Action<FinaleKeyInstance> OnFinaleKeyOpened;

    public event Action<ConsumibleItems> OnStartUsingConsumibleItem;
    public event Action<ConsumibleItems> OnUseConsumibleItem;

    public event Action<float> OnFlashlightBreak;
    public event Action<float> OnSkillsSabotaged;
    public event Action<float> OnForcedToRunForward;
    public event Action<float> OnSanityRegenerationDisabled;
    public event Action<float> OnRunningDisabled;
    public event Action<float> OnMovementDisabled;

    public event Action<Totem> OnDisableTotem;

    /// <summary>
    /// OnCancelAction receives the state that was left, not the idle state entered.
    /// </summary>
    public event Action<SurvivorStates> OnStateChanged, OnCancelAction;
    public event Action OnPartnerSaved;
    #endregion

    #endregion

    #region State Data
    private readonly float initialMaxSanity;
    private bool disableSanityLoss;
    /// <summary>
    /// Written from outside each frame and read by updateSanity; each visibility in 0..1 picks a
    /// loss rate between two bounds.
    /// </summary>
    private float currentMonsterVisibility, currentTotemVisibility, currentSpecialVisibility;

    /// <summary>
    /// updateSanity uses this value for one frame and then zeroes it, so a caller wanting
    /// continuous loss must set it every frame.
    /// </summary>
    private float additionalSanityLossRate;
    private bool isLosingAdditionalSanity;
    /// <summary>
    /// Input to Survivor_FarAwayFactor in updateFarAwaySurvivors, which scales Bravery and
    /// Exploration.
    /// </summary>
    private int farAwaySurvivors;
    private bool specialCanScare;
    private float sanityVariation;
    /// <summary>
    /// Set by Catch and cleared by Release; Die uses it to notify the catching monster.
    /// </summary>
    private MonsterData caughtBy;
    /// <summary>
    /// Runs from 0 to 1; IncreaseActionProgress clamps it, and ChangeState resets it to 0.
    /// </summary>
    private float actionProgress;

    public float InitialMaxSanity { get { return initialMaxSanity; } }
    public float CurrentMonsterVisibility { get { return currentMonsterVisibility; } set { currentMonsterVisibility = value; } }
    public float CurrentTotemVisibility { get { return currentTotemVisibility; } set { currentTotemVisibility = value; } }
    public float CurrentSpecialVisibility { get { return currentSpecialVisibility; } set { currentSpecialVisibility = value; } }
    public float AdditionalSanityLossRate { get { return additionalSanityLossRate; } set { additionalSanityLossRate = value; } }
    public bool IsLosingAdditionalSanity { get { return isLosingAdditionalSanity; } }
    public int FarAwaySurvivors { get { return farAwaySurvivors; } set { farAwaySurvivors = value; } }
    public bool SpecialCanScare { get { return specialCanScare; } set { specialCanScare = value; } }

    public Totem TotemBeingDisabled { get { return totemBeingDisabled; } }
    public PickableBattery BatteryBeingUsed { get { return batteryBeingUsed; } }
    public BookInstance BookBeingRead { get { return bookBeingRead; } }
    public RitualPentagramInstance PentagramBeingUsed { get { return pentagramBeingUsed; } }
    public PickableConsumible ConsumibleBeingPicked { get { return consumibleBeingPicked; } }
    public FinaleKeyInstance FinaleKeyBeingOpened { get { return finaleKeyBeingOpened; } }
    public int ShoutCount { get { return shoutCount; } }
    public int TapesFound { get { return tapesFound; } }
    public int SpecialGoalsAccomplished { get { return specialGoalsAccomplished; } }
    public int BatteriesFound { get { return batteriesFound; } }
    public int FinaleKeysOpened { get { return finaleKeysOpened; } }
    
    public int UsedConsumibleItems { get { return usedConsumibleItems; } }
    public int LightsticksDropped { get { return lightsticksDropped; } }
    public int MonsterFlashes { get { return monsterFlashes; } }
    public int PartnerSaves { get { return partnerSaves; } }
    public int DisabledTotems { get { return disabledTotems; } }
    public int CompassActivations { get { return compassActivations; } }
    public bool LoseSanityWhenRunning { get { return loseSanityWhenRunning; } set { loseSanityWhenRunning = value; } }
    public bool DetectNearbyItems { get { return canDetectNearbyItems; } set { canDetectNearbyItems = value; } }
    public float DetectNearbyItemsDistance { get { return detectNearbyItemsDistance; } set { detectNearbyItemsDistance = value; } }
    public int CompassSlices { get { return compassSlices; } set { compassSlices = value; } }
    
    public bool TotemDetectionWithFlashlightOff { get { return totemDetectionWithFlashlightOff; } set { totemDetectionWithFlashlightOff = value; } }
    public bool FlashlightOffSlowdown { get { return flashlightOffSlowdown; } set { flashlightOffSlowdown = value; } }
    public float BackwardsMultiplier { get { return backwardsMultiplier; } set { backwardsMultiplier = value; } }

    private System.Nullable<ConsumibleItems> currentConsumibleItem;
    public System.Nullable<ConsumibleItems> CurrentConsumibleItem { get { return currentConsumibleItem; } }
    /// <summary>
    /// Hands an item over directly, with no state change and no sabotage check. The replaced item
    /// is reported to OnConsumiblePicked as the previous item.
    /// </summary>
    public void SetConsumibleItem(PickableConsumible item)
    {
        System.Nullable<ConsumibleItems> prevItem = currentConsumibleItem;

        currentConsumibleItem = item.ConsumibleType;

        if (OnConsumiblePicked != null)
            OnConsumiblePicked(this, item, prevItem);
    }
    #endregion

    #region Buffs
    /// <summary>
    /// Timestamps in ascending order; Shout drops those older than 60 seconds before counting.
    /// </summary>
    private List<float> recentShouts = new List<float>();

    /// <summary>
    /// Negative starts place the recovery-halving window and the scare gap already in the past when
    /// play begins.
    /// </summary>
    private float lastSanityLossTime = -2, lastRecover = -10;
    private float lastScareTime = -60;
    /// <summary>
    /// SetMarked only ever moves this later; IsMarked compares it to the current time.
    /// </summary>
    private float markEndTime = -1000;

    public bool IsMarked { get { return Time.time < markEndTime; } }

    #endregion

    #region Perks

    /// <summary>
    /// Perk-adjustable settings with their default behavior. Only loseSanityWhenRunning is read in
    /// this class; the others are exposed through properties.
    /// </summary>
    private bool loseSanityWhenRunning = true;
    private int compassSlices = 3;

    private bool totemDetectionWithFlashlightOff = true;
    private bool flashlightOffSlowdown = true;

    private bool canDetectNearbyItems = false;
    private float detectNearbyItemsDistance = 0;
    private float backwardsMultiplier = 1;

    #endregion

    /// <summary>
    /// Catch sets this to whether any life remains; updateCaught uses it to decide death at
    /// timeout.
    /// </summary>
    private bool canBeReleased = true;

    /// <summary>
    /// Operator precedence groups this as (Standard and not movement-sabotaged) or Ghost_Standard,
    /// so a movement sabotage never stops a ghost.
    /// </summary>
    public override bool CanMove { get { return state == SurvivorStates.Standard && !IsMovementSabotaged || state == SurvivorStates.Ghost_Standard; } }
    public override bool FreeLook { get { return state == SurvivorStates.Standard || state == SurvivorStates.Ghost_Standard; } }
    /// <summary>
    /// Excludes Intro, Released, Caught, Dead and every ghost state, so a just-released survivor
    /// cannot be caught again during its 2-second Released spell.
    /// </summary>
    public bool CanBeCaught { get { return !isGhost && (state == SurvivorStates.OpeningFinaleKey || state == SurvivorStates.UsingConsumibleItem || state == SurvivorStates.PickingConsumible || state == SurvivorStates.ReadingBook || state == SurvivorStates.PerformingRitual || state == SurvivorStates.Standard || state == SurvivorStates.Crazy || state == SurvivorStates.ChargingBattery); } }
    public bool CanBeReleased { get { return canBeReleased; } }

    /// <summary>
    /// Returns null if the base controller is not a SurvivorController.
    /// </summary>
    public SurvivorController Controller { get { return base.Controller as SurvivorController; } }

    /// <summary>
    /// The base is initialized first. In classic mode the battery grows to 750 and is refilled, and
    /// lives drop to a single one, so the first catch leaves none and canBeReleased becomes false.
    /// </summary>
    public override void Init()
    {
        base.Init();

        bool isClassic = GameModesHelper.IsClassic(StageScript.Instance.GameMode);
        CreatePerks(isClassic);

        if (isClassic)
        {
            BatteryLife.MaxValue = 750;
            BatteryLife.MaxOut();
            lives.MaxValue = 1;
        }
    }

    /// <summary>
    /// Null perk entries are skipped, and in classic mode so are perks that disallow it; each
    /// instance receives this survivor.
    /// </summary>
    private void CreatePerks(bool isClassic)
    {
        foreach (SurvivorPerk perk in characterDefinition.Perks)
        {
            if (perk != null)
            {
                if (isClassic && !perk.AllowInClassicMode) continue;

                perks.Add(perk.CreateInstance(this));
            }
        }
    }

    /// <summary>
    /// Assigns the state directly, without ChangeState, so OnStateChanged is not raised and
    /// stateStartTime is not touched.
    /// </summary>
    public void Start()
    {
        state = SurvivorStates.Standard;
    }

    /// <summary>
    /// The timestamp and progress are reset even when the new state equals the old one;
    /// OnStateChanged fires only on a real change. Leaving Caught for anything but Released or Dead
    /// is logged as an error, but the transition still happens.
    /// </summary>
    private void ChangeState(SurvivorStates newState)
    {
        stateStartTime = Time.time;
        actionProgress = 0;
        if (newState != state)
        {
            if (state == SurvivorStates.Caught && newState != SurvivorStates.Released && newState != SurvivorStates.Dead)
            {
                Debug.LogError("Unexpected transition! Exiting Caught state to " + newState);
            }
            state = newState;

            if (OnStateChanged != null)
                OnStateChanged(newState);
        }
    }

    /// <summary>
    /// Does nothing outside the action states. Otherwise it clears the action's target, returns to
    /// the matching idle state and reports the state that was cancelled. Cancelling item use keeps
    /// the held item.
    /// </summary>
    public void CancelAction()
    {
        if (IsPerformingAction)
        {
            switch (state)
            {
                case SurvivorStates.ChargingBattery:
                    batteryBeingUsed = null;
                    break;
                case SurvivorStates.ReadingBook:
                    bookBeingRead = null;
                    break;
                case SurvivorStates.PerformingRitual:
                    pentagramBeingUsed = null;
                    break;
                case SurvivorStates.Ghost_DisablingTotem:
                    totemBeingDisabled = null;
                    break;
                case SurvivorStates.Ghost_OpeningFinaleKey:
                case SurvivorStates.OpeningFinaleKey:
                    finaleKeyBeingOpened = null;
                    break;
                case SurvivorStates.PickingConsumible:
                    consumibleBeingPicked = null;
                    break;
                case SurvivorStates.UsingConsumibleItem:
                    break;
            }

            SurvivorStates oldState = state;
            if (isGhost)
            {
                ChangeState(SurvivorStates.Ghost_Standard);
            }
            else
            {
                ChangeState(SurvivorStates.Standard);
            }

            if (OnCancelAction != null)
                OnCancelAction(oldState);
        }
    }

    /// <summary>
    /// Refuses when CanBeCaught is false. Example: at 3 lives, a catch leaves 2, canBeReleased
    /// stays true, and max sanity 1000 drops to 900; a max of 300 would drop only to the 250 floor.
    /// </summary>
    public bool Catch(MonsterData monster)
    {
        if (!CanBeCaught) return false;

        caughtBy = monster;

        ChangeState(SurvivorStates.Caught);
        timesCatched++;
        lives.Value--;

        // The rescue window depends on lives left, initial lives, Vitality and the monster's
        // Strength; both fields start equal, and only caughtTimeLeft counts down.
        catchRescueTime = caughtTimeLeft = GameGlobals.SurvivorCatchRescueTime(LivesLeft, InitialLives, Vitality, monster.Strength);

        canBeReleased = LivesLeft > 0;

        Sanity.MaxValue = Mathf.Max(250f, Sanity.MaxValue - 100f);

        if (OnCaught != null)
            OnCaught();

        return true;
    }

    /// <summary>
    /// Ignored unless caught. Released is a short transit state, and Update calls Recover 2 seconds
    /// later to return to Standard.
    /// </summary>
    public void Release()
    {
        if (state != SurvivorStates.Caught) return;

        caughtBy = null;

        ChangeState(SurvivorStates.Released);

        if (OnReleased != null)
            OnReleased();
    }

    /// <summary>
    /// Remote copies ignore empty sanity and leave the Crazy transition to the local side; the
    /// float argument is not read.
    /// </summary>
    private void Sanity_OnEmpty(float obj)
    {
        if (Controller.IsRemote) return;
        Debug.Log("Sanity lost");
        Crazy();
    }

    /// <summary>
    /// Running drains stamina at 1/Endurance per second and adds tiredness. Example: Endurance 1.5
    /// spends about 0.67 stamina per second, and with TirednessFactor 1 and Endurance 1, tiredness
    /// rises by 1/15 per second. Regeneration starts only 1.2 s after the last run frame.
    /// </summary>
    private void updateStamina()
    {
        if (isRunning)
        {
            if (IsForcedToRunForward) return; // Ignore, has unlimited stamina while forced to run forward

            Stamina.Value -= Time.deltaTime * 1 / Endurance;
            Tiredness.Value += Time.deltaTime * (1f / 15f) * TirednessFactor / Mathf.Lerp(1, Endurance, 0.5f);
            lastRunTime = Time.time;

            // Ends the sprint once the bar reaches zero; CanRun then needs 2.5 stamina before
            // another run can start.
            if (Stamina.Value == 0)
            {
                isRunning = false;
            }
        }
        else if (Time.time - lastRunTime > 1.2f && !IsRunningSabotaged)
        {
            // Stamina regains 1 per second, so an empty bar refills in 6 seconds, while tiredness
            // falls at 1/30 per second; neither recovers while running is sabotaged.
            Stamina.Value += Time.deltaTime * 1f;

            Tiredness.Value -= Time.deltaTime * (1f / 30f);
        }
    }

    /// <summary>
    /// Builds a per-second target rate (negative for loss) from the sources below. It smooths the
    /// actual rate toward that target and applies it to both the sanity value and its maximum.
    /// </summary>
    private void updateSanity()
    {
        float sanityVariationGoal = 0;

        isLosingAdditionalSanity = false;

        if (!disableSanityLoss)
        {
            #region sanity loss caused by monster, totems, and special
            if (currentMonsterVisibility > 0)
            {
                lastSanityLossTime = Time.time;

                // Example: visibility 0.5 gives Lerp(50, 150) = 100 times the monster's Horror,
                // halved while the monster is catching or teleporting.
                float sanityLoss = Mathf.Lerp(50f, 150f, currentMonsterVisibility) * StageScript.Instance.Monster.Data.Horror;
                sanityLoss *= StageScript.Instance.Monster.Data.IsCatchingOrTeleporting ? 0.5f : 1;
                sanityVariationGoal -= sanityLoss;

                // A strong sighting above 0.2 scares the survivor at most once every 60 seconds,
                // because Scare restamps lastScareTime.
                if (currentMonsterVisibility > 0.2f && Time.time - lastScareTime > 60f)
                {
                    Scare();
                }
            }

            if (currentTotemVisibility > 0)
            {
                lastSanityLossTime = Time.time;

                // Totem loss uses a 40..120 range scaled by the monster's Totems value, and it
                // never triggers a scare.
                float sanityLoss = Mathf.Lerp(40f, 120f, currentTotemVisibility) * StageScript.Instance.Monster.Data.Totems;
                sanityVariationGoal -= sanityLoss;
            }

            if (currentSpecialVisibility > 0)
            {
                lastSanityLossTime = Time.time;

                float sanityLoss = Mathf.Lerp(40f, 120f, currentSpecialVisibility) * StageScript.Instance.Monster.Data.Horror;
                sanityVariationGoal -= sanityLoss;

                // Special sightings scare only while specialCanScare is set and share the same
                // 60-second gap with monster scares.
                if (specialCanScare && currentSpecialVisibility > 0.2f && Time.time - lastScareTime > 60f)
                {
                    Scare();
                }
            }

            if (additionalSanityLossRate > 0)
            {
                isLosingAdditionalSanity = true;
                // The rate is consumed here and zeroed, so it counts for this frame only.
                sanityVariationGoal -= additionalSanityLossRate;
                additionalSanityLossRate = 0;
                lastSanityLossTime = Time.time;
            }
            #endregion
        }

        // Monster power
        if (sanityRegenerationDisabledTimeleft > 0)
        {
            // The regeneration block ticks even when sanity loss is disabled, because it sits
            // outside that check.
            sanityRegenerationDisabledTimeleft = Math.Max(0, sanityRegenerationDisabledTimeleft - Time.deltaTime);
        }

        // Sanity recovery
        if (sanityVariationGoal >= 0)
        {
            // Recovery of 200 per second times SanityRecoveryRate starts only after 2 seconds with
            // no loss and while regeneration is not disabled.
            if (Time.time - lastSanityLossTime > 2f && sanityRegenerationDisabledTimeleft == 0)
            {
                sanityVariationGoal += 200f * SanityRecoveryRate;
            }
        }
        else
        {
            // Example: a loss of 100 with Bravery 2 becomes 50, and within 10 s of recovering from
            // Crazy it becomes 25.
            sanityVariationGoal /= Bravery;

            if (Time.time - lastRecover < 10f)
            {
                sanityVariationGoal /= 2f;
            }
        }

        // Sanity loss progression, increases loss speed while chasing
        if (sanityVariationGoal < sanityVariation)
        {
            // Deeper losses are eased in at 10 × deltaTime of the gap per frame, about one sixth
            // per frame at 60 fps, while gains and smaller losses apply at once.
            sanityVariation = Mathf.Lerp(sanityVariation, sanityVariationGoal, Time.deltaTime * 10f);
        }
        else
        {
            sanityVariation = sanityVariationGoal;
        }

        float maxSanityVariation = 0;

        // Max sanity shrinks while losing sanity
        if (sanityVariation < 0)
        {
            // Ongoing loss also erodes the maximum at 5% of its rate; example: losing 100 per
            // second takes 5 per second off MaxValue.
            maxSanityVariation = sanityVariation * 0.05f;
        }

        // Lose sanity by running
        if (isRunning && loseSanityWhenRunning)
        {
            // Running shrinks the maximum by another 3.4 per second, even when DisableSanityLoss
            // is set.
            maxSanityVariation -= 3.4f;
        }

        // The maximum never falls below 250, matching the floor used by Catch.
        Sanity.MaxValue = Mathf.Max(250f, Sanity.MaxValue + maxSanityVariation * Time.deltaTime);
        Sanity.Value += sanityVariation * Time.deltaTime;
    }

    /// <summary>
    /// While Crazy, sanity climbs at 200 per second, so the 4-second spell adds up to 800.
    /// </summary>
    private void updateCrazy()
    {
        sanityVariation = 200f;
        Sanity.Value += sanityVariation * Time.deltaTime;
    }

    /// <summary>
    /// A scare turns into a shout once max sanity falls below 65% of the initial value; with 1000
    /// initial, that means MaxValue under 650.
    /// </summary>
    public void Scare()
    {
        bool shout = Sanity.MaxValue / InitialMaxSanity < 0.65f;
        Scare(shout);
    }


    /// <summary>
    /// Also restarts the 60-second gap that updateSanity checks before scaring again.
    /// </summary>
    public void Scare(bool shout)
    {
        if (OnScare != null)
            OnScare(shout);

        lastScareTime = Time.time;
    }

    /// <summary>
    /// Restarts the scare gap without raising OnScare.
    /// </summary>
    public void ResetScare()
    {
        lastScareTime = Time.time;
    }

    /// <summary>
    /// The variable named now holds the cutoff 60 seconds back. A shout is recorded and counted
    /// only when the cooldown is full; the penalty looks at the earlier recent shouts before this
    /// one is added.
    /// </summary>
    public void Shout()
    {
        float time = Time.time;
        float now = Time.time - 60f;
        while (recentShouts.Count > 0 && recentShouts[0] < now)
        {
            recentShouts.RemoveAt(0);
        }

        if (ShoutCooldown.IsMaxedOut)
        {
            shoutPenalty = recentShouts.Count > 2;
            recentShouts.Add(time);

            shoutCount++;
            ShoutCooldown.Reset();

            if (OnShout != null)
                OnShout(isGhost, shoutPenalty);
        }
    }

    /// <summary>
    /// Ignored while caught or already crazy. It notifies the monster and returns 5% of the initial
    /// maximum capped at the initial value (600 becomes 650 out of 1000). Update calls Recover
    /// after 4 seconds.
    /// </summary>
    public void Crazy()
    {
        if (state == SurvivorStates.Caught) return;
        if (state == SurvivorStates.Crazy) return;

        timesCrazed++;

        StageScript.Instance.Monster.Data.SurvivorCrazed(this);

        Sanity.MaxValue = Math.Min(InitialMaxSanity, Sanity.MaxValue + InitialMaxSanity * 0.05f);

        ChangeState(SurvivorStates.Crazy);

        if (OnCrazy != null)
            OnCrazy();
    }

    /// <summary>
    /// The recovery time halves sanity loss for the next 10 seconds in updateSanity.
    /// </summary>
    private void Recover()
    {
        lastRecover = Time.time;
        ChangeState(SurvivorStates.Standard);
    }

    /// <summary>
    /// Only for living survivors. It records whether the light was on, forces it off and raises
    /// both events; the new duration replaces any remaining time instead of adding to it.
    /// </summary>
    public void DisableFlashlight(float duration)
    {
        if (!IsAlive) return;

        flashlightStateBeforeDisable = flashlightOn;
        flashlightOn = false;
        if (OnFlashlightSwitch != null)
            OnFlashlightSwitch(flashlightOn);

        flashlightDisabledTimeleft = duration;

        if (OnFlashlightBreak != null)
            OnFlashlightBreak(duration);
    }

    /// <summary>
    /// Clears the timer first so that SetFlashlight, which refuses while the timer runs, can switch
    /// the light back on.
    /// </summary>
    public void StopDisableFlashlight()
    {
        if (!IsAlive) return;

        if (flashlightDisabledTimeleft > 0)
        {
            flashlightDisabledTimeleft = 0;

            if (flashlightStateBeforeDisable)
            {
                SetFlashlight(true);
            }
        }
    }

    /// <summary>
    /// While the timer runs, CanRun is true, updateStamina skips all drain, and CanInteract is
    /// false; updateSkills counts the timer down.
    /// </summary>
    public void ForceRunForward(float duration)
    {
        if (!IsAlive) return;

        forceRunForwardTimeleft = duration;
        Stamina.Reset();
        Tiredness.Reset();

        if (OnForcedToRunForward != null)
            OnForcedToRunForward(duration);
    }

    public void StopForceRunForward()
    {
        if (!IsAlive) return;

        if (forceRunForwardTimeleft > 0)
        {
            forceRunForwardTimeleft = 0;
        }
    }

    /// <summary>
    /// Blocks the 200-per-second recovery in updateSanity until the timer, ticked there, reaches 0.
    /// </summary>
    public void DisableSanityRegeneration(float duration)
    {
        if (!IsAlive) return;

        sanityRegenerationDisabledTimeleft = duration;

        if (OnSanityRegenerationDisabled != null)
            OnSanityRegenerationDisabled(duration);
    }

    /// <summary>
    /// Sabotage blocks skills through the Can properties and stops cooldown refills in
    /// updateSkills.
    /// </summary>
    public void SabotageSkills(float duration)
    {
        if (!IsAlive) return;

        skillsSabotagedTimeleft = duration;
        if (OnSkillsSabotaged != null)
            OnSkillsSabotaged(duration);
    }

    /// <summary>
    /// Makes CanRun false and stops stamina regeneration in updateStamina for the duration.
    /// </summary>
    public void DisableRunning(float duration)
    {
        if (!IsAlive) return;

        runningSabotagedTimeleft = duration;
        Stamina.Reset();

        if (OnRunningDisabled != null)
            OnRunningDisabled(duration);
    }

    /// <summary>
    /// CanMove is false for a living Standard survivor while this timer runs.
    /// </summary>
    public void DisableMovement(float duration)
    {
        if (!IsAlive) return;

        movementSabotagedTimeleft = duration;

        if (OnMovementDisabled != null)
            OnMovementDisabled(duration);
    }

    /// <summary>
    /// Keeps the later end time. Example: with 25 s of mark left, SetMarked(10) leaves it at 25 s,
    /// while SetMarked(40) extends it.
    /// </summary>
    public void SetMarked(float duration)
    {
        markEndTime = Math.Max(markEndTime, Time.time + duration);
    }


    /// <summary>
    /// For 20 seconds the survivor is marked, has Bravery halved and cannot run.
    /// </summary>
    public void EnteredPheromones()
    {
        SetMarked(20f);
        AddTemporaryBuff(Bravery, pheromoneBuff, 20f);
        DisableRunning(20f);
    }

    /// <summary>
    /// One shared instance is reused for each pheromone entry instead of a new buff per call.
    /// </summary>
    private BuffFloat pheromoneBuff = new BuffFloat(BuffTypes.Multiplicative, 0.5f);
    #region Flashlight

    private bool flashlightOn = true;
    public bool FlashlightOn { get { return flashlightOn; } }

    /// <summary>
    /// Counts down the disable timer and restores the light if it was on before. The timer reaches
    /// exactly 0 before SetFlashlight, which requires that. While the light is on the battery
    /// drains at 1/FlashlightBattery per second.
    /// </summary>
    private void updateFlashlight()
    {
        if (flashlightDisabledTimeleft > 0)
        {
            flashlightDisabledTimeleft = Math.Max(0, flashlightDisabledTimeleft - Time.deltaTime);

            if (flashlightDisabledTimeleft == 0 && flashlightStateBeforeDisable)
            {
                SetFlashlight(true);
            }
        }

        if (FlashlightOn)
        {
            BatteryLife.Value -= Time.deltaTime * 1f / FlashlightBattery;
        }
    }


    #endregion

    /// <summary>
    /// Only the local side counts down. Sanity refills at 100 per second while caught. At timeout
    /// the survivor dies with no lives left, or in any game that started with more than one
    /// survivor; a lone survivor with lives left stays caught past timeout.
    /// </summary>
    private void updateCaught()
    {
        if (Controller.IsRemote) return;

        caughtTimeLeft = Math.Max(0, caughtTimeLeft - Time.deltaTime);

        sanityVariation = 100f;
        Sanity.Value += sanityVariation * Time.deltaTime;

        // Timeout to rescue, last chance when saved after timeout is before dying of eletric shock
        if (caughtTimeLeft <= 0)
        {
            if (!CanBeReleased || StageScript.Instance.InitialSurvivorCount > 1)
            {
                Die();
            }
        }
    }

    /// <summary>
    /// Repeated calls after death are ignored. A Released survivor is switched back to Caught, with
    /// the stage monster as catcher, so VictimDead still reaches a monster. Any other state only
    /// logs an error and dies anyway.
    /// </summary>
    public void Die()
    {
        // Check for dying
        if (state == SurvivorStates.Dead) return;

        // Override released to die directly
        if (state == SurvivorStates.Released)
        {
            caughtBy = StageScript.Instance.Monster.Data;
            state = SurvivorStates.Caught;
        }

        // Die
        if (state == SurvivorStates.Caught)
        {
            if (caughtBy != null)
            {
                caughtBy.VictimDead();
            }
            else
            {
                Debug.LogError("Victim is empty!");
            }
        }
        else
        {
            Debug.LogError("Survivor died but he wasn't being caught! State: " + state + " IsLocal: " + Controller.IsLocal);
        }

        // Sanity is refilled and any held item is dropped as a non-manual drop before the state
        // turns Dead.
        Sanity.MaxOut();

        // remove consumible item
        if (currentConsumibleItem != null)
            DropConsumibleItem(false);

        // Entering Dead starts the 5-second timer after which Update calls RespawnAsGhost; all
        // sabotage timers are cleared afterwards.
        ChangeState(SurvivorStates.Dead);

        flashlightDisabledTimeleft = 0;
        forceRunForwardTimeleft = 0;
        movementSabotagedTimeleft = 0;
        runningSabotagedTimeleft = 0;
        sanityRegenerationDisabledTimeleft = 0;
        skillsSabotagedTimeleft = 0;

        if (OnDie != null)
            OnDie();
    }

    /// <summary>
    /// Raises OnDropConsumibleItem only when an item is held, but clears the slot in every case.
    /// </summary>
    public void DropConsumibleItem(bool manuallyDropped)
    {
        ConsumibleItems? item = currentConsumibleItem;

        if (item != null)
        {
            if (OnDropConsumibleItem != null)
                OnDropConsumibleItem((ConsumibleItems)currentConsumibleItem, manuallyDropped);
        }

        currentConsumibleItem = null;
    }

    /// <summary>
    /// The ghost flag is set before the state change, so OnStateChanged handlers already see a
    /// ghost. Ghost_Respawn turns into Ghost_Standard after 2.5 seconds.
    /// </summary>
    private void RespawnAsGhost()
    {
        isGhost = true;
        ChangeState(SurvivorStates.Ghost_Respawn);
        Stamina.MaxOut();
        GhostLightCooldown.Reset();

        if (OnRespawnAsGhost != null)
            OnRespawnAsGhost();
    }

    #region DisableTotem

    /// <summary>
    /// Has no state check of its own; DisableTotem only calls it from Ghost_Standard.
    /// </summary>
    public void StartDisableTotem(Totem spawn)
    {
        ChangeState(SurvivorStates.Ghost_DisablingTotem);
        totemBeingDisabled = spawn;

        if (OnStartDisableTotem != null)
            OnStartDisableTotem(spawn);
    }

    /// <summary>
    /// Returns whether disabling started; only an idle ghost can begin.
    /// </summary>
    public bool DisableTotem(Totem totem)
    {
        // Check for conditions
        if (state == SurvivorStates.Ghost_Standard)
        {
            StartDisableTotem(totem);
            return true;
        }

        // Not disabed totem
        return false;
    }

    /// <summary>
    /// Falls back to Ghost_Standard if the target vanished. The local side completes after 6
    /// seconds at InteractSpeed 1.
    /// </summary>
    private void updateDisablingTotem()
    {
        if (totemBeingDisabled == null)
        {
            ChangeState(SurvivorStates.Ghost_Standard);
        }

        if (Controller.IsRemote) return;

        if (IncreaseActionProgress(6f))
        {
            DisabledTotem();
        }
    }

    /// <summary>
    /// Each frame adds deltaTime × InteractSpeed / duration, clamped at 1. Example: InteractSpeed
    /// 1.5 on a 6-second action finishes in 4 seconds.
    /// </summary>
    private bool IncreaseActionProgress(float actionDuration)
    {
        actionProgress = Math.Min(1, actionProgress + Time.deltaTime * InteractSpeed / actionDuration);
        return actionProgress >= 1;
    }

    public float ActionProgress { get { return actionProgress; } }

    /// <summary>
    /// The event fires before the target is cleared, so handlers still receive the totem.
    /// </summary>
    public void DisabledTotem()
    {  
        if (OnDisableTotem != null)
            OnDisableTotem(totemBeingDisabled);

        totemBeingDisabled = null;
        disabledTotems++;

        ChangeState(SurvivorStates.Ghost_Standard);
    }

    #endregion

    public void TapeFound()
    {
        tapesFound++;
    }

    public void SpecialGoalAccomplished()
    {
        specialGoalsAccomplished++;
    }

    #region Battery

    /// <summary>
    /// Charging starts only from Standard, the same check StartChargingBattery repeats.
    /// </summary>
    public void ChargeBattery(PickableBattery battery)
    {
        if (state == SurvivorStates.Standard)
        {
            StartChargingBattery(battery);
        }
    }

    public void StartChargingBattery(PickableBattery battery)
    {
        if (state != SurvivorStates.Standard) return;

        ChangeState(SurvivorStates.ChargingBattery);
        batteryBeingUsed = battery;

        if (OnStartChargingBattery != null)
            OnStartChargingBattery(battery);
    }

    /// <summary>
    /// Aborts if the battery disappears or is picked by someone. On completion the local side
    /// returns to Standard and sends the result through the controller. ChargedBattery, which
    /// applies it, reads batteryBeingUsed, and this path leaves that target set.
    /// </summary>
    private void updateChargingBattery()
    {
        if (batteryBeingUsed == null || batteryBeingUsed.IsPicked)
        {
            ChangeState(SurvivorStates.Standard);
            return;
        }

        if (Controller.IsRemote) return;

        if (IncreaseActionProgress(2.5f))
        {
            if (state == SurvivorStates.ChargingBattery)
            {
                ChangeState(SurvivorStates.Standard);
            }

            Controller.SendChargedBattery();
        }
    }

    /// <summary>
    /// A sabotaged battery marks the survivor, lowers BatteryLife.Progress by 0.25 and disables the
    /// flashlight. Both effects last 30 s scaled by MonsterPowerEffectDuration. A normal battery
    /// raises Progress by 0.5. Both cases count toward batteriesFound.
    /// </summary>
    public void ChargedBattery()
    {
        bool sabotaged = false;
        if (batteryBeingUsed != null)
        {
            if (batteryBeingUsed.IsSabotaged)
            {
                sabotaged = true;
                SetMarked(30f * GameGlobals.MonsterPowerEffectDuration(Stealth, MonsterPowerEffectFactor));
            }
        }

        // The event fires before batteryBeingUsed is cleared, so handlers receive the battery.
        if(OnBatteryCharged != null)
            OnBatteryCharged(this, batteryBeingUsed);

        batteryBeingUsed = null;
        batteriesFound++;
        if (!sabotaged)
        {
            BatteryLife.Progress += 0.5f;
        }
        else
        {
            BatteryLife.Progress -= 0.25f;
            DisableFlashlight(30f * GameGlobals.MonsterPowerEffectDuration(Stealth, MonsterPowerEffectFactor));
        }

        if (state == SurvivorStates.ChargingBattery)
        {
            ChangeState(SurvivorStates.Standard);
        }
    }

    #endregion

    #region Books

    /// <summary>
    /// Reading can begin only from Standard.
    /// </summary>
    public void ReadBook(BookInstance book)
    {
        if (state == SurvivorStates.Standard)
        {
            StartReadingBook(book);
        }
    }

    /// <summary>
    /// The book is told who started reading, unless it is null.
    /// </summary>
    public void StartReadingBook(BookInstance book)
    {
        if (state != SurvivorStates.Standard) return;

        ChangeState(SurvivorStates.ReadingBook);
        bookBeingRead = book;

        if (book != null)
            book.StartedReading(this);

        if (OnStartReadingBook != null)
            OnStartReadingBook(book);
    }

    /// <summary>
    /// Stops when the book is gone or already cleared; the local side finishes after 5 seconds at
    /// InteractSpeed 1.
    /// </summary>
    private void updateReadingBook()
    {
        if (bookBeingRead == null || bookBeingRead.IsCleared)
        {
            ChangeState(SurvivorStates.Standard);
            return;
        }

        if (Controller.IsRemote) return;

        if (IncreaseActionProgress(5f))
        {
            BookRead();
        }
    }

    /// <summary>
    /// The event carries the book before it is cleared, and the state returns to Standard only if
    /// still ReadingBook.
    /// </summary>
    public void BookRead()
    {
        if (OnBookRead != null)
            OnBookRead(bookBeingRead);

        bookBeingRead = null;

        if (state == SurvivorStates.ReadingBook)
        {
            ChangeState(SurvivorStates.Standard);
        }
    }

    #endregion

    #region Ritual

    /// <summary>
    /// A ritual can begin only from Standard.
    /// </summary>
    public void PerformRitual(RitualPentagramInstance pentagram)
    {
        if (state == SurvivorStates.Standard)
        {
            StartPerformingRitual(pentagram);
        }
    }

    /// <summary>
    /// Like StartReadingBook, it notifies the pentagram when one is given.
    /// </summary>
    public void StartPerformingRitual(RitualPentagramInstance pentagram)
    {
        if (state != SurvivorStates.Standard) return;

        ChangeState(SurvivorStates.PerformingRitual);
        pentagramBeingUsed = pentagram;

        if (pentagram != null)
            pentagram.StartedRitual(this);

        if (OnStartPerformingRitual != null)
            OnStartPerformingRitual(pentagram);
    }

    /// <summary>
    /// Stops when the pentagram is gone or cleared; the local side completes after 5 seconds at
    /// InteractSpeed 1.
    /// </summary>
    private void updatePerformingRitual()
    {
        if (pentagramBeingUsed == null || pentagramBeingUsed.IsCleared)
        {
            ChangeState(SurvivorStates.Standard);
            return;
        }

        if (Controller.IsRemote) return;

        if (IncreaseActionProgress(5f))
        {
            RitualFinished();
        }
    }

    /// <summary>
    /// The event fires before the target is cleared, and the state returns to Standard only if
    /// still in the ritual.
    /// </summary>
    public void RitualFinished()
    {
        if (OnRitualFinished != null)
            OnRitualFinished(pentagramBeingUsed);

        pentagramBeingUsed = null;

        if (state == SurvivorStates.PerformingRitual)
        {
            ChangeState(SurvivorStates.Standard);
        }
    }

    #endregion

    #region ConsumibleItem

    /// <summary>
    /// Picking can begin only from Standard.
    /// </summary>
    public void PickConsumible(PickableConsumible consumible)
    {
        if (state == SurvivorStates.Standard)
        {
            StartPickingConsumible(consumible);
        }
    }

    public void StartPickingConsumible(PickableConsumible consumible)
    {
        if (state != SurvivorStates.Standard) return;
        ChangeState(SurvivorStates.PickingConsumible);
        consumibleBeingPicked = consumible;

        if (OnStartPickingConsumible != null)
            OnStartPickingConsumible(consumible);
    }

    /// <summary>
    /// Stops if another survivor takes the item first. On completion the local side leaves the
    /// state and sends the pick through the controller, keeping consumibleBeingPicked set for
    /// ConsumiblePicked.
    /// </summary>
    private void updatePickingConsumible()
    {
        if (consumibleBeingPicked == null || consumibleBeingPicked.IsPicked)
        {
            ChangeState(SurvivorStates.Standard);
            return;
        }

        if (Controller.IsRemote) return;

        if (IncreaseActionProgress(2.5f))
        {
            if (state == SurvivorStates.PickingConsumible)
            {
                ChangeState(SurvivorStates.Standard);
            }

            Controller.SendConsumiblePicked(consumibleBeingPicked);
        }
    }

    /// <summary>
    /// A normal pickup replaces any held item. A sabotaged one gives nothing and marks the survivor
    /// and disables the flashlight for 30 s scaled by MonsterPowerEffectDuration. Either way the
    /// event reports the previous item.
    /// </summary>
    public void ConsumiblePicked()
    {
        if (consumibleBeingPicked == null)
        {
            Debug.LogError("ConsumiblePicked called, but consumibleBeingPicked is null!");
            return;
        }

        ConsumibleItems? prevItem = currentConsumibleItem;

        if (!consumibleBeingPicked.IsSabotaged)
        {
            currentConsumibleItem = consumibleBeingPicked.ConsumibleType;
        }
        else
        {
            SetMarked(30f * GameGlobals.MonsterPowerEffectDuration(Stealth, MonsterPowerEffectFactor));
            DisableFlashlight(30f * GameGlobals.MonsterPowerEffectDuration(Stealth, MonsterPowerEffectFactor));
        }

        if (OnConsumiblePicked != null)
            OnConsumiblePicked(this, consumibleBeingPicked, prevItem);

        consumibleBeingPicked = null;

        if (state == SurvivorStates.PickingConsumible)
        {
            ChangeState(SurvivorStates.Standard);
        }
    }

    #endregion

    #region Finale
    /// <summary>
    /// A living survivor can always open keys; a ghost is limited to one.
    /// </summary>
    public bool CanOpenFinaleKeys
    {
        get
        {
            return !isGhost || finaleKeysOpened < 1;
        }
    }

    /// <summary>
    /// Both the living and the ghost paths enter OpeningFinaleKey. Update skips stamina, sanity and
    /// flashlight for ghosts in that state.
    /// </summary>
    public void OpenFinaleKey(FinaleKeyInstance finaleKey)
    {
        if (state == SurvivorStates.Standard)
        {
            StartOpeningFinaleKey(finaleKey);
        }
        else if (isGhost && state == SurvivorStates.Ghost_Standard && FinaleKeysOpened < 1)
        {
            StartOpeningFinaleKey(finaleKey);
        }
    }

    /// <summary>
    /// Accepts either idle state, and the one-key ghost limit is enforced only by OpenFinaleKey.
    /// </summary>
    public void StartOpeningFinaleKey(FinaleKeyInstance finaleKey)
    {
        if (state != SurvivorStates.Standard && state != SurvivorStates.Ghost_Standard) return;

        ChangeState(SurvivorStates.OpeningFinaleKey);
        finaleKeyBeingOpened = finaleKey;

        if (OnStartOpeningFinaleKey != null)
            OnStartOpeningFinaleKey(finaleKey);
    }

    /// <summary>
    /// Returns to the correct idle state if the key is gone or taken; the local side finishes after
    /// 5 seconds at InteractSpeed 1.
    /// </summary>
    private void updateOpeningFinaleKey()
    {
        if (finaleKeyBeingOpened == null || finaleKeyBeingOpened.IsPicked)
        {
            ChangeState(isGhost ? SurvivorStates.Ghost_Standard : SurvivorStates.Standard);
            return;
        }

        if (Controller.IsRemote) return;

        if (IncreaseActionProgress(5f))
        {
            OpenedFinaleKey();
        }
    }

    /// <summary>
    /// The counter rises before the event, so handlers see the new count, which also ends a ghost's
    /// key opening.
    /// </summary>
    public void OpenedFinaleKey()
    {
        finaleKeysOpened++;

        if (OnFinaleKeyOpened != null)
            OnFinaleKeyOpened(finaleKeyBeingOpened);

        finaleKeyBeingOpened = null;

        if (state == SurvivorStates.OpeningFinaleKey)
        {
            if (!isGhost)
            {
                ChangeState(SurvivorStates.Standard);
            }
            else
            {
                ChangeState(SurvivorStates.Ghost_Standard);
            }
        }
    }
    #endregion

    #region Consumible Item
    /// <summary>
    /// Items with a positive duration go through the UsingConsumibleItem state, and the others
    /// apply instantly.
    /// </summary>
    public void UseConsumibleItem()
    {
        if (CanUseConsumibleItem)
        {
            float itemDuration = GameGlobals.SurvivorUseConsumibleItemDuration((ConsumibleItems)currentConsumibleItem);

            // Item with duration
            if (itemDuration > 0)
            {
                StartUsingConsumibleItem();
            }
            // Item with no duration
            else
            {
                UsedConsumibleItem((ConsumibleItems)currentConsumibleItem);
            }
        }
    }

    /// <summary>
    /// Entered only from Standard; the event passes the held item, or the enum default if the slot
    /// is empty.
    /// </summary>
    public void StartUsingConsumibleItem()
    {
        if (state != SurvivorStates.Standard) return;

        ChangeState(SurvivorStates.UsingConsumibleItem);

        if (OnStartUsingConsumibleItem != null)
            OnStartUsingConsumibleItem(currentConsumibleItem.GetValueOrDefault());
    }

    /// <summary>
    /// The duration is looked up again every frame from the held item, and the state ends if the
    /// item vanished.
    /// </summary>
    private void updateUsingConsumibleItem()
    {
        if (currentConsumibleItem == null)
        {
            ChangeState(SurvivorStates.Standard);
            return;
        }

        if (Controller.IsRemote) return;

        if (IncreaseActionProgress(GameGlobals.SurvivorUseConsumibleItemDuration((ConsumibleItems)currentConsumibleItem)))
        {
            UsedConsumibleItem((ConsumibleItems)currentConsumibleItem);
        }
    }

    /// <summary>
    /// Applies the item's effect. Several items only raise an event for others to handle. Example:
    /// with ConsumibleItemEffectiveness 1.6 a medkit adds round(1.6) = 2 lives, and any value up to
    /// 1 adds one.
    /// </summary>
    public void UsedConsumibleItem(ConsumibleItems item)
    {
        switch (item)
        {
            case ConsumibleItems.Transmitter:
                if (OnUseTransmitter != null)
                    OnUseTransmitter();
                break;
            case ConsumibleItems.Incense:
                if (OnUseIncense != null)
                    OnUseIncense();
                break;
            case ConsumibleItems.EnergyBar:
                Tiredness.Value = 0;
                Stamina.MaxOut();
                // EnergyBar doubles Endurance and adds 10% Speed for 30 s times effectiveness,
                // after clearing tiredness and refilling stamina.
                AddTemporaryBuff(Endurance, new BuffFloat(BuffTypes.Multiplicative, 2f), 30f * ConsumibleItemEffectiveness);
                AddTemporaryBuff(Speed, new BuffFloat(BuffTypes.Multiplicative, 1.1f), 30f * ConsumibleItemEffectiveness);
                break;
            case ConsumibleItems.Bait:
                if (OnPlaceBait != null)
                    OnPlaceBait();
                break;
            case ConsumibleItems.Flashbang:
                if (OnUseFlashbang != null)
                    OnUseFlashbang();
                break;
            case ConsumibleItems.Medkit:
                if (ConsumibleItemEffectiveness > 1)
                {
                    lives.Value += Mathf.RoundToInt(ConsumibleItemEffectiveness);
                }
                else
                {
                    lives.Value++;
                }
                break;
            case ConsumibleItems.Painkillers:
                // Painkillers raise the maximum by 400 times effectiveness, capped at the initial
                // value, then fill the bar and boost Bravery by 1.5 for 30 s times effectiveness.
                Sanity.MaxValue = Math.Min(initialMaxSanity, Sanity.MaxValue + 400f * ConsumibleItemEffectiveness);
                Sanity.MaxOut();
                AddTemporaryBuff(Bravery, new BuffFloat(BuffTypes.Multiplicative, 1.5f), 30f * ConsumibleItemEffectiveness);
                break;
        }

        // Every item counts, and the slot is emptied after the event, so handlers can still read
        // CurrentConsumibleItem.
        usedConsumibleItems++;

        if (OnUseConsumibleItem != null)
            OnUseConsumibleItem(item);

        currentConsumibleItem = null;

        if (state == SurvivorStates.UsingConsumibleItem)
        {
            ChangeState(SurvivorStates.Standard);
        }
    }
    #endregion

    #region Ghost Light

    /// <summary>
    /// Restarts the ghost light cooldown and records the drop time.
    /// </summary>
    public void GhostLightDropped()
    {
        GhostLightCooldown.Reset();
        lastGhostLightDropped = Time.time;
    }
    #endregion

    #region Lightstick

    /// <summary>
    /// Restarts the cooldown, counts the drop and records its time.
    /// </summary>
    public void LightstickDropped()
    {
        LightstickCooldown.Reset();
        lightsticksDropped++;
        lastLightstickDropped = Time.time;
    }
    #endregion

    #region Monster flash

    private int monsterFlashes;

    /// <summary>
    /// Only counts flashes; no other state changes.
    /// </summary>
    public void FlashedMonster()
    {
        monsterFlashes++;
    }
    #endregion

    #region Partner saves

    private int partnerSaves;

    /// <summary>
    /// Counts the rescue and lets listeners react.
    /// </summary>
    public void PartnerSaved()
    {
        partnerSaves++;
        if (OnPartnerSaved != null)
            OnPartnerSaved();
    }
    #endregion

    #region Compass

    private int disabledTotems, compassActivations;

    /// <summary>
    /// Restarts the cooldown from empty, counts the use and records the time.
    /// </summary>
    public void UsedCompass()
    {
        CompassCooldown.Reset();
        compassActivations++;
        lastCompassUse = Time.time;
    }
    #endregion

    #region Perks
    /// <summary>
    /// Requests are ignored while the flashlight is disabled, and the event fires only on an actual
    /// change.
    /// </summary>
    public void SetFlashlight(bool value)
    {
        if (flashlightDisabledTimeleft == 0 && flashlightOn != value)
        {
            flashlightOn = value;

            if (OnFlashlightSwitch != null)
                OnFlashlightSwitch(value);
        }
    }

    /// <summary>
    /// Runs after the state update in every Update, whatever the state.
    /// </summary>
    private void updatePerks()
    {
        foreach (SurvivorPerkInstance perk in perks)
        {
            perk.Update();
        }
    }

    /// <summary>
    /// Clears the list after destroying, so a second call finds nothing to destroy.
    /// </summary>
    private void destroyPerks()
    {
        foreach (SurvivorPerkInstance perk in perks)
        {
            perk.Destroy();
        }
        perks.Clear();
    }

    #endregion

    #region Skills
    /// <summary>
    /// While alive, including when caught, the sabotage timers tick, and cooldowns refill only
    /// without skill sabotage. Ghosts refill compass, ghost light and shout. A dead survivor not
    /// yet a ghost refills nothing.
    /// </summary>
    private void updateSkills()
    {
        if (IsAlive)
        {
            if (skillsSabotagedTimeleft > 0)
            {
                skillsSabotagedTimeleft = Math.Max(0, skillsSabotagedTimeleft - Time.deltaTime);
            }

            if (runningSabotagedTimeleft > 0)
            {
                runningSabotagedTimeleft = Math.Max(0, runningSabotagedTimeleft - Time.deltaTime);
            }

            if (movementSabotagedTimeleft > 0)
            {
                movementSabotagedTimeleft = Math.Max(0, movementSabotagedTimeleft - Time.deltaTime);
            }

            if (skillsSabotagedTimeleft == 0)
            {
                CompassCooldown.Value += Time.deltaTime / CompassUseInterval;
                LightstickCooldown.Value += Time.deltaTime / LightstickInterval;
                ShoutCooldown.Value += Time.deltaTime / ShoutInterval;
            }

            if (forceRunForwardTimeleft > 0)
            {
                forceRunForwardTimeleft = Math.Max(0, forceRunForwardTimeleft - Time.deltaTime);
            }
        }
        else if (IsGhost)
        {
            CompassCooldown.Value += Time.deltaTime / CompassUseInterval;
            GhostLightCooldown.Value += Time.deltaTime / GhostLightInterval;
            ShoutCooldown.Value += Time.deltaTime / ShoutInterval;
        }
    }
    #endregion

    /// <summary>
    /// Dead survivors and ghosts reset the buff to neutral; final values are recomputed only when
    /// the factor actually changes.
    /// </summary>
    private void updateFarAwaySurvivors()
    {
        float prevValue = farAwaySurvivorsBuff.Value;
        
        if (IsAlive)
        {
            farAwaySurvivorsBuff.Value = GameGlobals.Survivor_FarAwayFactor(farAwaySurvivors, StageScript.Instance.CurrentSurvivorCount, Stealth);
        }
        else
        {
            farAwaySurvivorsBuff.Value = 1;
        }

        // Update buffs
        if (farAwaySurvivorsBuff.Value != prevValue)
        {
            Bravery.UpdateFinalValue();
            Exploration.UpdateFinalValue();
        }
    }

    /// <summary>
    /// Adds a 15% boost to the eight stats that carry the buff, leaving FlashlightArea alone; final
    /// values are recomputed only on a change.
    /// </summary>
    public void SetAutoBalanceBoost(bool enabled)
    {
        float value = enabled ? 1.15f : 1;

        if (autoBalanceBuff.Value != value)
        {
            autoBalanceBuff.Value = value;
            Speed.UpdateFinalValue();
            Endurance.UpdateFinalValue();
            Exploration.UpdateFinalValue();
            FlashlightRange.UpdateFinalValue();
            FlashlightBattery.UpdateFinalValue();
            Bravery.UpdateFinalValue();
            Stealth.UpdateFinalValue();
            Vitality.UpdateFinalValue();
        }
    }

    /// <summary>
    /// Order matters: cooldowns and buffs update before the state handlers read them, and perks run
    /// after the state has advanced.
    /// </summary>
    public override void Update()
    {
        updateSkills();
        updateFarAwaySurvivors();

        #region State update
        switch (state)
        {
            case SurvivorStates.Intro:
                break;
            case SurvivorStates.Standard:
                updateStamina();
                updateSanity();
                updateFlashlight();
                break;
            case SurvivorStates.ChargingBattery:
                updateStamina();
                updateSanity();
                updateFlashlight();
                updateChargingBattery();
                break;
            case SurvivorStates.ReadingBook:
                updateStamina();
                updateSanity();
                updateFlashlight();
                updateReadingBook();
                break;
            case SurvivorStates.PerformingRitual:
                updateStamina();
                updateSanity();
                updateFlashlight();
                updatePerformingRitual();
                break;
            case SurvivorStates.PickingConsumible:
                updateStamina();
                updateSanity();
                updateFlashlight();
                updatePickingConsumible();
                break;
            case SurvivorStates.OpeningFinaleKey:
                if (!isGhost)
                {
                    updateStamina();
                    updateSanity();
                    updateFlashlight();
                }
                updateOpeningFinaleKey();
                break;
            case SurvivorStates.UsingConsumibleItem:
                updateStamina();
                updateSanity();
                updateFlashlight();
                updateUsingConsumibleItem();
                break;
            // Capture skips stamina and normal sanity; updateCaught handles sanity, while the
            // flashlight still drains.
            case SurvivorStates.Caught:
                updateFlashlight();
                updateCaught();
                break;
            case SurvivorStates.Crazy:
                updateFlashlight();
                updateCrazy();

                // Recover returns to Standard after 4 seconds of madness and starts the 10-second
                // loss-halving window.
                if (Time.time - stateStartTime > 4f)
                {
                    Recover();
                }
                break;
            case SurvivorStates.Released:
                updateFlashlight();

                if (Time.time - stateStartTime > 2f)
                {
                    Recover();
                }
                break;
            // Dead runs no per-frame updates; after 5 seconds it turns into a ghost.
            case SurvivorStates.Dead:
                if (Time.time - stateStartTime > 5f)
                {
                    RespawnAsGhost();
                }
                break;
            // Idle ghosts need no per-frame state work here, since updateSkills handles their
            // cooldowns.
            case SurvivorStates.Ghost_Standard:
                break;
            case SurvivorStates.Ghost_Respawn:
                if (Time.time - stateStartTime > 2.5f)
                {
                    ChangeState(SurvivorStates.Ghost_Standard);
                }
                break;
            case SurvivorStates.Ghost_DisablingTotem:
                updateDisablingTotem();
                break;
        }
        #endregion

        updatePerks();
        base.Update();
    }

    /// <summary>
    /// Perks are destroyed before the base teardown runs.
    /// </summary>
    public override void OnDestroy()
    {
        destroyPerks();
        base.OnDestroy();
    }
}
