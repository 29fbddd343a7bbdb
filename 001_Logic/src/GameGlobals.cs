/*
 * Keeps the game's tuning values in one static class: distances, durations, rates, score awards
 * and version numbers, mostly as compile-time constants. The only writable state is six Unity
 * layer indices, which keep their default 0 until Init runs, so Init must be called before
 * anything reads them. The helper methods are pure lookups or small formulas that scale values by
 * survivor count, game mode, AI difficulty, a stat enum or a monster power. GoalSpawnCount is the
 * only one that draws random numbers. Some constants are defined from others, so editing one value
 * can shift values elsewhere.
 */
using UnityEngine;

public static class GameGlobals
{
	/// <summary>
	/// Being static readonly, this string is read at run time. NETWORK_VERSION is a const, so its
	/// value is copied into every assembly that uses it when that assembly is compiled.
	/// </summary>
	public static readonly string GAME_VERSION = "v89";
	public const int NETWORK_VERSION = 89;

    public const int BotBaseSlot = 100;
    /// <summary>
    /// Holds 110, which is BotBaseSlot plus 10.
    /// </summary>
    public const int ReplacementMonsterBotSlot = 110;
    public const int INVISIBLE_SESSION_OFFSET = 1000;

	/// <summary>
	/// These six layer indices are plain mutable statics. Init fills them, and until then each one
	/// reads 0.
	/// </summary>
	public static int LayerInteraction;
	public static int LayerCollider;
	public static int LayerIK;
	public static int LayerOccluder;
	public static int LayerCharacter;
	public static int LayerTransparentFX;

	/* Controls */
	public const float MinMouseSensitivity = 0.1f;
	public const float MaxMouseSensitivity = 12f;
	/// <summary>
	/// These two speed limits and the gamepad range are given as raw literals. Nothing in the shown
	/// code derives them.
	/// </summary>
	public const float MaxMouseSpeed = 315.1268f;
	public const float MaxMouseSpeedSprint = 128.91551f;

	public const float MinGamepadSensitivity = 68.75494f;
	public const float MaxGamepadSensitivity = 257.83102f;

	/* Object states */
	public const float PlayerPickItemDistance = 1.50f;
	public const float FinaleKeyInteractionDistance = 2f;
	public const float CombinationLockInteractionDistance = 2f;
	public const float RitualPentagramInteractionDistance = 4f;
	public const float SpecialInteractionDistance = 2f;
	public const float PlayerMaxInteractionDistance = 4f;

	/* Pickables */
	public const float PickableSize = 0.25f;

	/* Survivor */
	public const int MaxSurvivorCount = 4;

	/* UI */
	public const float LogInterval = 1;
	public const int Ping_Good = 75;
	public const int Ping_Medium = 175;

	public const float SurvivorHeight = 1.75f;
	public const float NameLabelDistance = 4f;
	public const float MinNameLabelDistance = 1.5f;

	/* Goals */
	public const int GoalCount = 8;
	public const int MinGoalsOutsideLandmarks = 2;
	public const int MinGoalsOutsideLandmarks_Classic = 1;
	public const int MaxGoalsOutsideLandmarks = 5;
	public const int MaxGoalsOutsideLandmarks_Classic = 2;
	/// <summary>
	/// Holds 45, a distance in the same world units as the other distance constants.
	/// </summary>
	public const float GoalsOutsideLandmarks_MinDistance = 45f;

	/* PowerBuff in Classic mode */
	public const float Classic_MonsterDizzySpeedFactor = 0.8f;

	/* Auto balance */
	public const float AutoBalance_SlowGoalClearTime = 120f;
	public const float AutoBalance_SurvivorBoostValue = 1.15f;
	public const float AutoBalance_SlowGrabTime = 100f;
	public const float AutoBalance_MonsterBoostValue = 1.1f;

	/* GHOST MODE */
	public const int GhostFinaleKeysAllowed = 1;
	public const int ConsumibleSpawnCount = 19;
	public const float ItemSpawnDistance = 4f;

	public const float SurvivorMonsterStunAudioDistanceFactor = 0.3f;

	public const float FootprintDistance = 1f;
	public const float FootprintDuration = 30f;

	public const float BotHearTapeRadius = 20f;
	public const float BotHearBatteryRadius = 10f;

	public const float BotSearchBatteriesThreshold = 0.5f;
	public const float BotSavePartnerAttemptRadius = 30f;
	public const float PlayerSpawn_MinDistanceToGoal = 25f;

	/* Pickables */
	public const float PickableBatteryRechargeAmount = 0.5f;
	public const float PickableBatterySabotagedBatteryLossAmount = 0.25f;
	public const float PickableBatterySabotagedMarkDuration = 30f;
	public const float PickableBatterySabotagedDisableDuration = 30f;

	/* Sanity */
	public const float PlayerBaseSanity = 1000f;
	public const float PlayerBaseBatteryLife = 360f;
	public const float PlayerBaseBatteryLife_Classic = 750f;

	public const int SurvivorLives = 3;
	public const float PlayerSanityRecoverDelay = 2f;
	public const float PlayerSanityRecoverRate = 200f;
	public const float PlayerSanityRecoverRateWhileCrazy = 200f;
	public const float PlayerSanityRecoverRateWhileCaught = 100f;
	public const float PlayerMaxSanityRecoverOnCrazy = 0.05f;
	public const float MonsterSanityLossFactorWhenTeleportingOrCatching = 0.5f;
	public const float PlayerBraveryBonusAfterCrazy = 2f;
	public const float PlayerBraveryBonusAfterCrazyDuration = 10f;

	public const float SurvivorSanityMinLossRate_Monster = 50f;
	public const float SurvivorSanityMaxLossRate_Monster = 150f;
	public const float SurvivorSanityMinLossRate_Totem = 40f;
	public const float SurvivorSanityMaxLossRate_Totem = 120f;
	public const float SurvivorSanityMinLossRate_Special = 40f;
	public const float SurvivorSanityMaxLossRate_Special = 120f;

	public const float MinCancelActionDelay = 0.25f;

	public const float PlayerBaseStamina = 6f;
	public const float PlayerStaminaLossRate = 1f;
	public const float PlayerStaminaRecoverRate = 1f;
	public const float PlayerStaminaMinForRunning = 2.5f;
	public const float PlayerStaminaRecoverDelay = 1.2f;
	public const float PlayerMaxStaminaCap = 2.5f;
	public const float PlayerMaxStaminaRecoverRate = 0.08f;
	public const float PlayerTirednessRate = 0.06666667f;
	public const float PlayerTirednessRecoverRate = 0.033333335f;
	public const float PlayerTirednessRateEnduranceFactor = 0.5f;

	public const float PlayerBatteryLossRate = 1f;

	public const float PlayerScareShoutThreshold = 0.65f;
	public const float PlayerScareDelay = 60f;
	public const float PlayerScare_MonsterFlashDisableDistance = 15f;
	public const float MinMonsterScareVisibility = 0.2f;

	public const float PlayerMaxSanityLossRate = 0.05f;
	public const float PlayerMaxSanityLossRateRunning = 3.4f;
	public const float PlayerMaxSanityLowerCap = 250f;
	public const float PlayerMaxSanityCaughtLoss_Base = 100f;

	/// <summary>
	/// Each channel is divided by 255 because Unity's Color expects components in 0..1, not 0..255.
	/// </summary>
	public static readonly Color SurvivorFogColor = new Color(2f/255, 4f/255, 2f/255);
	public static readonly Color GhostFogColor = new Color(180f/255, 220f/255, 1f);
	public static readonly Color MonsterFogColor = new Color(20f/255, 10f/255, 10f/255);

	/* Compass */
	public const int SurvivorCompassSlices = 3;
	public const float MonsterCompassInterval = 20f;
	public const float SurvivorCompassInterval_Alive = 75f;
	public const float SurvivorCompassInterval_Ghost = 45f;
	public const float SurvivorSounds_ScreamRadius = 50f;
	public const float SurvivorSounds_CoughRadius = 10f;
	public const float SurvivorSounds_InteractRadius = 10f;
	public const float SurvivorSounds_TalkRadius = 15f;
	public const float MonsterCompassMinRange = 25f;
	public const float MonsterCompassMaxRange = 50f;
	public const float SurvivorCompassMinRange = 13f;
	public const float SurvivorCompassMaxRange = 60f;
	public const float Finale_MinSpawnDistance = 50f;
	public const float Finale_MaxSpawnDistance = 80f;
	public const float MonsterCompassPingLifetime = 5f;
	public const float SurvivorCompassPingLifetime = 5f;
	public const float RunNoiseEmissionInterval = 1f;
	public const float SurvivorMonsterVisibilityDistance = 15f;
	public const float SurvivorMonsterVisibilityMinDistance = 1f;
	public const float SurvivorTotemVisibilityDistance = 20f;
	/// <summary>
	/// Derived as 20 - 6 = 14. SurvivorCatchRescueTime also reads this value, so changing
	/// SurvivorTotemVisibilityDistance changes both.
	/// </summary>
	public const float SurvivorSpecialVisibilityDistance = SurvivorTotemVisibilityDistance - 6f;
	public const float SurvivorCrazyStateDuration = 4f;
	public const float SurvivorReleasedStateDuration = 2f;
	public const float SurvivorDeadDuration = 5f;
	public const float SurvivorRespawnAsGhostDuration = 2.5f;

	public const float SurvivorShoutInterval = 15f;
	public const float SurvivorShoutPenalty = 120f;
	/// <summary>
	/// Declared as float even though it reads like a count, so any comparison against it is a float
	/// comparison.
	/// </summary>
	public const float SurvivorShoutLimitCount = 2f;
	public const float SurvivorShoutLimitTime = 60f;


	/* Lightstick */
	public const float LightstickDropInPlacePressTime = 0.35f;
	public const float MonsterGoalHighlightDistance = 50f;
	public const float MonsterTrapHighlightDistance = 50f;
	public const float LightstickDropInPlaceForceMultiplier = 0.2f;
	public const float SurvivorPlaceLightstickInterval = 40f;
	public const float LightstickDuration = 20f;
	public const float SurvivorPlaceGhostLightInterval = 30f;
	public const float GhostLightDuration = 30f;
	public const float GhostLightPlaceDistance = 1.5f;
	public const float GhostLightPlaceRadius = 0.25f;
	public const float FlashbangDelay = 1.5f;
	public const float FlashbangRadius = 18f;
	public const float Survivor_FarAwayDistance = 20f;
	public const float MonsterLightstickPowerFactor = 0.5f;
	public const float MonsterLightstickRangeFactor = 0.7f;
	public const float MonsterFlashlight_FlashVisibility = 0.6f;
	public const float MonsterFlashDamageInterval = 5f;
	public const float MonsterCatchFlashlightResistanceDuration = 1f;
	public const float Monster_1vs1_FlashDelay = 2f;
	public const float Monster_LightstickRange = 4f;
	public const float Monster_LighstickVisibilityPower = 0.25f;
	public const float Monster_InsideLightVisibility = 0.25f;
	public const float MonsterFlashedDuration = 2.5f;
	public const float MonsterEnduranceGainByLightRate = 0.05f;
	public const float MonsterEnduranceGainByLightRate_ResistanceCompensation = 0.5f;
	public const float MonsterEnduranceCap = 15f;
	public const float MonsterLightResistanceDecayRate = 3f;
	public const float MonsterFlashlight_MinRange = 0.5f;
	public const float MonsterFlashlight_MinVisibility = 0.25f;
	public const float MonsterFlashlight_Range = 10f;

	/* Monster */
	public const float MonsterGoalClearedTeleportDistance = 10f;
	public const float MonsterBotFlashlightOffDetectionDistance = 10f;
	public const float MonsterBotTooFarTeleportDistance = 40f;
	public const float MonsterBotFollowSurvivorTeleportDistance = 20f;
	public const float MonsterBotPlaceDecoyMinDistance = 30f;
	public const float MonsterBotPlaceDecoyMaxDistance = 40f;
	public const float MonsterBotPlaceEMPMinDistance = 20f;
	public const float MonsterBotPlaceEMPMaxDistance = 40f;
	public const float MonsterBotSpeedBoostMinDistance = 30f;
	public const float MonsterBotInvisibleMaxDistance = 20f;
	public const float MonsterBotWispMaxDistance = 40f;
	public const float MonsterBotAssaultMinDistance = 20f;
	public const float MonsterBotLightsOutMaxDistance = 15f;
	public const float MonsterBotInvulnerableMinDistance = 15f;
	public const float MonsterBotTapeJumpMinDistance = 25f;
	public const float MonsterBotPlaceScarecrowMinDistance = 20f;
	public const float MonsterBotPlaceScarecrowMaxDistance = 40f;
	public const float MonsterBotScreamMaxDistance = 15f;
	public const float MonsterBotMournMaxDistance = 15f;
	public const float MonsterBotPlaceCairnMinDistance = 20f;
	public const float MonsterBotPlaceCairnMaxDistance = 60f;
	public const float MonsterBotSwitchPlacesMinDistance = 30f;
	public const float MonsterBotPanicMaxDistance = 20f;
	public const float MonsterBotPlaceSpikesMinDistance = 20f;
	public const float MonsterBotPlaceSpikesMaxDistance = 30f;
	public const float MonsterBotSabotageBatteryMinDistance = 20f;
	public const float MonsterBotInnocenceMaxDistance = 20f;
	public const float MonsterBotSurgeMaxDistance = 9f;
	public const float MonsterBotPowerTerrorMaxDistance = 20f;
	public const float MonsterBotPowerTerrorMinDistance = 10f;
	public const float MonsterBotTotemJumpMinDistance = 35f;
	public const float MonsterBotPowerPlaceTotemMinDistance = 20f;
	public const float MonsterBotMandrakeMinDistance = 20f;
	public const float MonsterTeleportTime = 2f;
	public const float MonsterCatchDistance = 1.2f;
	public const float MonsterCatchDistance_Flashed = 0.7f;
	public const float MonsterTeleportRest = 1f;
	public const float MonsterTeleportRestLong = 2f;

	public const float MonsterLightsOutPowerDuration = 10f;

	public const float MonsterPanicPowerDuration = 10f;
	public const float MonsterPanicInteractionSpeedMultiplier = 0.05f;
	public const float MonsterPanicExplorationProgressLost = 0.2f;

	public const float MonsterTerrorPowerDuration = 15f;
	public const float MonsterTerrorPower_HorrorMultiplier = 1.25f;
	public const float MonsterTerrorPower_SpeedMultiplier = 1.4f;
	public const float MonsterTerrorPowerMinDistance = 5.5f;
	public const float MonsterTerrorPowerWarnDistance = 7f;

	public const float MonsterBeaconPowerDuration = 30f;
	public const float MonsterBeaconPowerHighlightDistance = 1000f;
	public const float BeaconPlaceDistance = 1.7f;
	public const float BeaconPlaceRadius = 0.25f;
	public const float Power_PlaceTotem_Distance = 20f;

	public const float MonsterInvisiblePowerDuration = 20f;
	public const float MonsterInvulnerablePowerDuration = 15f;

	public const float MonsterSpeedBoostPowerDuration = 10f;
	public const float MonsterSpeedBoostPowerMinDistance = 6f;
	public const float MonsterSpeedBoostPowerWarnDistance = 8f;

	public const float MonsterScream_BreakLighstickRadius = 10f;
	public const float MonsterScream_EffectDuration = 10.5f;
	public const float MonsterScream_SurvivorTurnSpeedMultiplier = 0.6f;
	public const float MonsterScream_FlashResistanceDuration = 2.5f;

	public const float MonsterTrackDuration = 20f;
	public const float MonsterInvisiblePowerMinDistance = 5.5f;
	public const float MonsterInvisiblePowerWarnDistance = 7.5f;
	public const float MonsterTeleportCooldown = 75f;

	public const float MonsterWispRadius = 35f;
	public const int MonsterWispPowerAmount = 20;
	public const float MonsterWispDuration = 15f;
	public const float MonsterWispClearance = 8f;

	public const float MonsterEMPDisableDuration = 20f;
	public const float MonsterEMPMarkDuration = 20f;
	public const float MonsterEMPRadius = 10f;
	public const float MonsterEMPSetupDelay = 5f;

	public const float MonsterMandrakeDelay = 3.5f;
	public const float MonsterMandrakeExplodeRadius = 10f;
	public const float MonsterMandrakeMarkDuration = 20f;
	public const float MonsterMandrakeSetupDelay = 5f;

	public const float MonsterSpikesSetupDelay = 5f;
	public const float MonsterSpikesDisableDuration = 7.5f;
	public const float MonsterSpikesMarkDuration = 22.5f;
	public const float MonsterSpikesSlowDuration = 22.5f;
	public const float MonsterSpikesSlowFactor = 0.6f;

	public const float MonsterExplodePowerRadius = 15f;
	public const float MonsterExplodePowerDuration = 20f;
	public const float MonsterExplodeMarkDuration = 30f;

	public const float MonsterExplodeSpeedMultiplier = 0.9f;
	public const float MonsterExplodeTurnSpeedMutliplier = 0.6f;

	public const float MonsterSabotageBatteryPowerMaxDistance = 8f;

	public const float ExplodeTotemFlashlightOffDuration = 10f;
	public const float ExplodeTotemMarkDuration = 30f;
	public const float ExplodeTotemRange = 25f;

	public const float SurgeFlashlightOffDuration = 12.5f;
	public const float SurgeRadius = 12.5f;
	public const float SurgeMarkDuration = 30f;

	public const float SharedPowerCooldownTeleport = 7f;
	public const float SharedPowerCooldownManualTeleport = 10f;

	public const int Goals_CombinationLockSpawnCount = 3;
	public const float Goals_CombinationLockPenaltyTime = 1f;
	public const float Goals_EggVisibilityDistance = 10f;

	/* Victory/Defeat conditions */
	public const int PlayerLevelCap = 100;
	/// <summary>
	/// Derived from GoalCount as 8 - 2 = 6. Raising GoalCount raises this by the same amount.
	/// </summary>
	public const int Disconnect_ClearedGoalsForSurvivorVictory = GameGlobals.GoalCount - 2;

	/* Ranking */
	public const int Score_Monster_Victory = 400;
	public const int Score_Monster_PlaceTotem = 40;
	public const int Score_Monster_PlaceTotemMaxQuantity = 20;
	public const int Score_Monster_CatchSurvivor = 100;
	public const int Score_Monster_CatchSurvivorMaxQuantity = 6;
	public const int Score_Monster_KillSurvivor = 150;
	public const int Score_Monster_KillSurvivorFirstAttempt = 100;
	public const int Score_Monster_TrapsSetOff = 50;
	public const int Score_Monster_TrapsSetOffMaxQuantity = 10;
	public const int Score_Monster_SurvivorCrazed = 25;
	public const int Score_Monster_SurvivorCrazedMaxQuantity = 10;

	public const int Score_Survivor_Victory = 750;
	public const int Score_Survivor_Survive = 250;
	public const int Score_Survivor_BreakSigil_Own = 40;
	public const int Score_Survivor_BreakSigil_Team = 24;
	public const int Score_Survivor_PickTape_Team = 60;
	public const int Score_Survivor_PickTape_Own = 100;
	public const int Score_Survivor_SpecialGoal_Team = 96;
	public const int Score_Survivor_SpecialGoal_Own = 160;
	public const int Score_Survivor_PickBattery_Own = 25;
	public const int Score_Survivor_UsedConsumible = 50;
	public const int Score_Survivor_NoLightstick = 500;
	public const int Score_Survivor_NoShouts = 200;
	public const int Score_Survivor_NoCompass = 1000;
	public const int Score_Survivor_FlashMonster = 25;
	public const int Score_Survivor_FlashMonsterMaxQuantity = 10;
	public const int Score_Survivor_SavePartner = 75;
	public const int Score_Survivor_SavePartnerMaxQuantity = 4;
	public const int Score_Survivor_DisableTotem = 50;
	public const int Score_Survivor_DisableTotemMaxQuantity = 5;
	public const int Score_Survivor_NoDeaths = 500;

	public const int Ranked_StartingScore = 1000;
	public const int Ranked_KFactor = 25;

	/* Totems */
	public const float SurvivorDisableTotemDuration = 6f;
	public const float SurvivorChargeBatteryDuration = 2.5f;
	public const float SurvivorPickConsumibleDuration = 2.5f;
	public const float SurvivorOpenFinaleKeyDuration = 5f;
	public const float SurvivorReadBookDuration = 5f;
	public const float SurvivorPerformRitualDuration = 5f;
	public const float ConsumibleItemDropInPlacePressTime = 0.35f;
	public const float TapeTransmitterDuration = 30f;
	public const float IncenseDuration = 30f;

	public const float MaxSurvivorTotemInteractionDistance = 3f;

	public const float MonsterDizzyDuration = 0.1f;
	public const float MonsterFogDensity = 0.13f;
	public const float SurvivorFogDensity = 0.13f;
	public const float GhostFogDensity = 0.09f;

	public const float MaxMonsterTotemInteractionDistance = 4.6f;
	public const float MinTotemInteractionDistance = 1.35f;

	/* Flashlight */
	public const float Flashlight_LowBatteryRangeMultiplier = 0.7f;

	/* Consumibles */
	public const int Consumible_Medkit_LivesRecovered = 1;
	public const float TotemHeight = 2f;
	public const float TotemWidth = 0.8f;
	public const float EggCenterHeight = 1.4f;
	public const float Consumible_Painkillers_MaxSanityRecovered = 400f;
	public const float Consumible_Painkillers_BraveryMultiplier = 1.5f;
	public const float Consumible_Painkillers_BraveryDuration = 30f;
	public const float Consumible_EnergyBar_SpeedMultiplier = 1.1f;
	public const float Consumible_EnergyBar_SpeedDuration = 30f;
	public const float Consumible_EnergyBar_EnduranceMultiplier = 2f;
	public const float Consumible_EnergyBar_EnduranceDuration = 30f;

	/// <summary>
	/// LayerMask.NameToLayer returns -1 for a layer name that is not defined in the project's layer
	/// settings. Renaming a layer there leaves the matching field at -1 instead of raising an
	/// error.
	/// </summary>
	public static void Init()
	{
		LayerInteraction = LayerMask.NameToLayer("Interaction");
		LayerCollider = LayerMask.NameToLayer("Collider");
		LayerIK = LayerMask.NameToLayer("IK");
		LayerOccluder = LayerMask.NameToLayer("Occluder");
		LayerCharacter = LayerMask.NameToLayer("Character");
		LayerTransparentFX = LayerMask.NameToLayer("TransparentFX");
	}

	/// <summary>
	/// Returns the goal count to spawn and fills both out values on every path. Non-classic modes
	/// set specialGoals to 2 and draw goalsOutsideLandmarks with bounds 2 and 6. Classic modes set
	/// it to 0 with bounds 1 and 3. The returned count is the same in both branches: 10 for one or
	/// two survivors, 9 for three, 8 for four, and 10 for any other count, including 0.
	/// </summary>
	public static int GoalSpawnCount(int survivorCount, GameModes gameMode, out int specialGoals, out int goalsOutsideLandmarks)
	{
		if (!GameModesHelper.IsClassic(gameMode)){
			specialGoals = 2;
			// The maximum is passed as MaxGoalsOutsideLandmarks + 1. The bound given to Next is
			// therefore one above the constant.
			goalsOutsideLandmarks = Lorrevia.Utils.GameMath.Random.Next(MinGoalsOutsideLandmarks, MaxGoalsOutsideLandmarks + 1);
			switch (survivorCount) {
				case 1: return 10;
				case 2: return 10;
				case 3: return 9;
				case 4: return 8;
				default: return 10;
			}
		} else {
			specialGoals = 0;
			goalsOutsideLandmarks = Lorrevia.Utils.GameMath.Random.Next(MinGoalsOutsideLandmarks_Classic, MaxGoalsOutsideLandmarks_Classic + 1);
			switch (survivorCount) {
				case 1: return 10;
				case 2: return 10;
				case 3: return 9;
				case 4: return 8;
				default: return 10;
			}
		}
    
	}

	/// <summary>
	/// For one to four survivors this returns 2 × count + 2, so 4, 6, 8, 10. Any other count,
	/// including 0 or more than 4, falls back to the one-survivor value of 4.
	/// </summary>
	public static int FinaleSpawnCount(int survivorCount)
	{
		switch (survivorCount)
		{
			case 1: return 4;
			case 2: return 6;
			case 3: return 8;
			case 4: return 10;
			default: return 4;
		}
	}
	
	/// <summary>
	/// For one to four survivors this returns 2 × count, so 2, 4, 6, 8. That is two fewer than
	/// FinaleSpawnCount for the same count. The default matches the one-survivor case.
	/// </summary>
	public static int FinalePickCount(int survivorCount)
	{
		switch (survivorCount)
		{
			case 1: return 2;
			case 2: return 4;
			case 3: return 6;
			case 4: return 8;
			default: return 2;
		}
	}

	/// <summary>
	/// Survivor counts outside 1..4 get 5, the four-survivor value.
	/// </summary>
	public static int Goals_BookSpawnCount(int survivorCount)
	{
		switch (survivorCount)
		{
			case 1: return 3;
			case 2: return 3;
			case 3: return 4;
			case 4: return 5;
			default: return 5;
		}
	}

	/// <summary>
	/// For one to four survivors, the required count is two below Goals_RitualItemsSpawnCount for
	/// the same count: 2 of 4, 3 of 5, 4 of 6, 6 of 8. Any other count gets 6, the four-survivor
	/// value.
	/// </summary>
	public static int Goals_RitualItemsRequired(int survivorCount)
	{
		switch (survivorCount)
		{
			case 1: return 2;
			case 2: return 3;
			case 3: return 4;
			case 4: return 6;
			default: return 6;
		}
	}

	public static int Goals_RitualItemsSpawnCount(int survivorCount)
	{
		switch (survivorCount)
		{
			case 1: return 4;
			case 2: return 5;
			case 3: return 6;
			case 4: return 8;
			default: return 8;
		}
	}

	/// <summary>
	/// Zero survivors returns 0 through the guard. Otherwise the result is 0.5 + 0.5 × count: 1.0
	/// for one survivor and 2.5 for four. A negative count falls through the guard and yields less
	/// than 0.5.
	/// </summary>
	public static float Goals_EggEnergyLossRate(int survivorCount)
	{
		if (survivorCount == 0)
			return 0f;

		return 0.5f + survivorCount * 0.5f;
	}

	/// <summary>
	/// For one to four survivors this returns 4 × count seconds, so 8 to 20. Any other count gets
	/// 20.
	/// </summary>
	public static float Goals_EggRequiredTime(int survivorCount)
	{
		switch (survivorCount)
		{
			case 1: return 8f;
			case 2: return 12f;
			case 3: return 16f;
			case 4: return 20f;
			default: return 20f;
		}
	}

	/// <summary>
	/// Rounding happens before the multiplication by 60, so every result is a multiple of 60. Level
	/// 0 gives round(20) × 60 = 1200. Level 10 gives 1.06^10 × 20 ≈ 35.8, which rounds to 36, and
	/// 36 × 60 = 2160.
	/// </summary>
	public static int GetExperienceToNextLevel(int currentLevel)
	{
		return Mathf.RoundToInt(Mathf.Pow(1.06f, currentLevel) * 20f) * 60;
	}

	public const float Goals_EggProbeInterval = 0.25f;

	public const float TotemDecoyBreakDistance = 1.2f;
	public const float TotemPowerBuff_MaxTotems = 10f;

	public const float ConsumiblePlaceDistance = 1.4f;
	public const float ConsumiblePlaceRadius = 0.25f;

	public const float BaitDuration = 300f;
	public const float BaitPlaceDistance = 1.5f;
	public const float BaitPlaceRadius = 0.25f;
	public const float BaitEffectDuration = 1f;
	public const float BaitEffectRadius = 50f;

	public const float DecoyDuration = 300f;
	public const float DecoyPlaceDistance = 1.7f;
	public const float DecoyPlaceRadius = 0.25f;

	public const float CairnDuration = 300f;
	public const float CairnMaxTeleportDistance = 75f;
	public const float CairnFlashlightDisableDuration = 10f;
	public const float CairnSpeedReductionFactor = 0.85f;
	public const float CairnSpeedReductionDuration = 10f;
	public const float CairnMarkDuration = 30f;

	public const float ScarecrowDuration = 300f;
	public const float ScarecrowSetupDelay = 5f;
	public const float ScarecrowSanityHit = 200f;
	public const float ScarecrowMarkDuration = 30f;
	public const float ScarecrowBraveryMultiplier = 0.5f;
	public const float ScarecrowRadius = 7.5f;
	public const float Scarecrow_MinSeparation = 10f;
	public const float ScarecrowPlaceDistance = 2.5f;
	public const float ScarecrowPlaceRadius = 0.25f;

	public const float PheromonesMarkDuration = 20f;
	public const float PheromonePlaceHeight = 1f;
	public const float PheromoneBraveryModifier = 0.5f;

	public const float MonsterGoalDetectRadius = 10f;

	/// <summary>
	/// Coop modes allow MaxSurvivorCount players, which is 4. Every other mode allows one more, 5.
	/// </summary>
	public static int MaxPlayerCount(GameModes mode)
	{
		if (GameModesHelper.IsCoop(mode))
			return GameGlobals.MaxSurvivorCount;

		return GameGlobals.MaxSurvivorCount + 1;
	}
	/// <summary>
	/// Only GameModes.Ranked needs 5 players. Every other mode starts with 2.
	/// </summary>
	public static int MinPlayerCount(GameModes mode)
	{
		if (mode == GameModes.Ranked)
			return 5;
		else
			return 2;
	}

	/// <summary>
	/// Classic modes return 20 + 10 = 30. Other modes return BotHearTapeRadius, which is 20.
	/// </summary>
	public static float Tape_HearRadius(GameModes mode)
	{
		if(GameModesHelper.IsClassic(mode))
			return GameGlobals.BotHearTapeRadius + 10f;
		else
			return GameGlobals.BotHearTapeRadius;
	}
	/// <summary>
	/// Moves the value 35% of the way toward 1, computed as p + (1 - p) × 0.35. An input of 1.2
	/// gives 1.13 and 0.8 gives 0.87, so classic buffs and debuffs both shrink toward neutral.
	/// </summary>
	public static float Classic_GetPowerBuffValue(float powerValue)
	{
		return Mathf.Lerp(powerValue, 1.0f, 0.35f);
	}
	/// <summary>
	/// Returns its input unchanged, so classic strength has no scaling of its own.
	/// </summary>
	public static float Classic_GetStrengthBuffValue(float powerValue)
	{
		return powerValue;
	}

	/// <summary>
	/// Classic modes return 18 + 7 = 25. Other modes return 18.
	/// </summary>
	public static float TotemProbeRadius(GameModes mode)
	{
		if(GameModesHelper.IsClassic(mode))
			return 18f + 7f;
		else
			return 18f;
	}
	public const float TotemGoalProbeRadius = 35f;
	public const float TotemProbeInterval = 1.5f;
	public const float TotemProbeFlashlightOffFactor = 0.5f;

	/// <summary>
	/// The listed per-type counts add up to 19, which equals ConsumibleSpawnCount. Any type not
	/// listed gets 0.
	/// </summary>
	public static int ConsumibleSpawnCountByType(ConsumibleItems type)
	{
		switch (type) {
			case ConsumibleItems.Bait: return 3;
			case ConsumibleItems.Incense: return 3;
			case ConsumibleItems.EnergyBar: return 3;
			case ConsumibleItems.Flashbang: return 2;
			case ConsumibleItems.Medkit: return 2;
			case ConsumibleItems.Painkillers: return 3;
			case ConsumibleItems.Transmitter: return 3;
			default: return 0;
		}
	}

	/// <summary>
	/// Returns the midpoint between the exploration value and 1. For example, 1.3 gives 1.15 and
	/// 0.7 gives 0.85.
	/// </summary>
	public static float GetSurvivorHearingFactor(float explorationValue)
	{
		return Mathf.Lerp(explorationValue, 1f, 0.5f);
	}

	/// <summary>
	/// With no lives left the time is a fixed 2.5. Otherwise it is 14 × vitality / monsterStrength.
	/// Vitality 1.15 against strength 1.1 gives about 14.64. A strength of 0 makes the float
	/// division return infinity. The totalLives argument does not enter the result.
	/// </summary>
	public static float SurvivorCatchRescueTime(int livesLeft, int totalLives, float vitality, float monsterStrength)
	{
		if (livesLeft == 0)
			return 2.5f;
		else
			return GameGlobals.SurvivorSpecialVisibilityDistance * vitality / monsterStrength;
	}

	public static float SurvivorCompassInterval(bool isGhost)
	{
		if (isGhost)
			return SurvivorCompassInterval_Ghost;
		else
			return SurvivorCompassInterval_Alive;
	}

	/// <summary>
	/// A single starting survivor always gets 1. For larger groups, the per-far-survivor penalty is
	/// divided by Lerp(1, stealth, 0.7) = 1 + 0.7 × (stealth - 1), so higher stealth shrinks it.
	/// With four survivors, two far away and stealth 1: 1.03 - 0.10 = 0.93. With no one far away
	/// the result is 1.03.
	/// </summary>
	public static float Survivor_FarAwayFactor(int farAwaySurvivors, int initialSurvivorCount, float stealth)
	{
		switch(initialSurvivorCount){
			case 1: return 1f;
			case 2: return 1.03f - (farAwaySurvivors * 0.12f) / Mathf.Lerp(1f, stealth, 0.7f);
			case 3: return 1.03f - (farAwaySurvivors * 0.075f) / Mathf.Lerp(1f, stealth, 0.7f);
			case 4: return 1.03f - (farAwaySurvivors * 0.05f) / Mathf.Lerp(1f, stealth, 0.7f);
			default: return 1.03f - (farAwaySurvivors * 0.05f) / Mathf.Lerp(1f, stealth, 0.7f);
		}
	}

	/// <summary>
	/// Four survivors give 1, three give 0.75, two give 0.5, one gives 0.25 and zero gives 0.
	/// Counts above 4 push the factor above 1.
	/// </summary>
	public static float SurvivorSkillCooldownFactor(int numberOfSurvivors)
	{
		return 1f - (4 - numberOfSurvivors) * 0.25f;
	}

	/// <summary>
	/// Grows by 0.08 per survivor beyond the first: 0.24 for one survivor and 0.48 for four.
	/// </summary>
	public static float MonsterEnduranceGainOnFlashAmount(int numberOfSurvivors)
	{
		return 0.24f + (numberOfSurvivors - 1) * 0.08f;
	}

	/// <summary>
	/// Grows by 1 per survivor beyond the first: 3 for one survivor and 6 for four.
	/// </summary>
	public static float MonsterBaseEndurance(int numberOfSurvivors)
	{
		return 3f + (numberOfSurvivors - 1) * 1f;
	}

	/// <summary>
	/// Only the ten powers listed here need the monster to stand still. Any other MonsterPowers
	/// value, including any added later, returns true.
	/// </summary>
	public static bool CanCastPowerWhileMoving(MonsterPowers power)
	{
		switch (power)
		{
			case MonsterPowers.Spikes:
			case MonsterPowers.SabotageBattery:
			case MonsterPowers.Explode:
			case MonsterPowers.PlaceTotem:
			case MonsterPowers.Beacon:
			case MonsterPowers.Mandrake:
			case MonsterPowers.Scarecrow:
			case MonsterPowers.Cairn:
			case MonsterPowers.Decoy:
			case MonsterPowers.EMP:
				return false;

			default:	
				return true;
		}
	}

	/// <summary>
	/// A shorter period means more frequent visibility updates, so harder bots update more often. A
	/// difficulty value not handled by the switch gets the Normal period of 0.5.
	/// </summary>
	public static float MonsterBot_VisibilityUpdatePeriod(AIDifficulties difficulty)
	{
		switch (difficulty) {
			case AIDifficulties.Easy: return 1f;
			case AIDifficulties.Normal: return 0.5f;
			case AIDifficulties.Hard: return 0.2f;
			case AIDifficulties.VeryHard: return 0.2f;
		}

		return 0.5f;
	}

	public static float MonsterBot_TotemDetectionDistance(AIDifficulties difficulty)
	{
		switch (difficulty) {
			case AIDifficulties.Easy: return 0.7f;
			case AIDifficulties.Normal: return 1f;
			case AIDifficulties.Hard: return 1f;
			case AIDifficulties.VeryHard: return 1.2f;
		}

		return 1f;
	}

	/// <summary>
	/// VeryHard returns MaxMouseSensitivity, which is 12. Editing that control constant also
	/// changes this bot distance.
	/// </summary>
	public static float MonsterBot_FootprintDetectDistance(AIDifficulties difficulty)
	{
		switch (difficulty) {
			case AIDifficulties.Easy: return 5f;
			case AIDifficulties.Normal: return 8f;
			case AIDifficulties.Hard: return 10f;
			case AIDifficulties.VeryHard: return GameGlobals.MaxMouseSensitivity;
		}

		return 8f;
	}

	/// <summary>
	/// Normal and the fallback both return MaxMouseSensitivity, which is 12, so these bot timings
	/// depend on that control constant. MonsterBot_FollowNoiseTime returns the same four values.
	/// </summary>
	public static float MonsterBot_FollowSurvivorMaxTime(AIDifficulties difficulty)
	{
		switch (difficulty) {
			case AIDifficulties.Easy: return 9f;
			case AIDifficulties.Normal: return GameGlobals.MaxMouseSensitivity;
			case AIDifficulties.Hard: return 15f;
			case AIDifficulties.VeryHard: return 18f;
		}

		return GameGlobals.MaxMouseSensitivity;
	}

	public static float MonsterBot_FollowNoiseTime(AIDifficulties difficulty)
	{
		switch (difficulty) {
			case AIDifficulties.Easy: return 9f;
			case AIDifficulties.Normal: return GameGlobals.MaxMouseSensitivity;
			case AIDifficulties.Hard: return 15f;
			case AIDifficulties.VeryHard: return 18f;
		}

		return GameGlobals.MaxMouseSensitivity;
	}

	/// <summary>
	/// Unlike the follow times, wander time shrinks as difficulty rises, from 15 for Easy to 8 for
	/// VeryHard. Normal and the fallback again read MaxMouseSensitivity, which is 12.
	/// </summary>
	public static float MonsterBot_WanderTime(AIDifficulties difficulty)
	{
		switch (difficulty) {
			case AIDifficulties.Easy: return 15f;
			case AIDifficulties.Normal: return GameGlobals.MaxMouseSensitivity;
			case AIDifficulties.Hard: return 10f;
			case AIDifficulties.VeryHard: return 8f;
		}

		return GameGlobals.MaxMouseSensitivity;
	}

	public static float MonsterBot_WanderPathUpdateTime(AIDifficulties difficulty)
	{
		switch (difficulty) {
			case AIDifficulties.Easy: return 10f;
			case AIDifficulties.Normal: return 7.5f;
			case AIDifficulties.Hard: return 5f;
			case AIDifficulties.VeryHard: return 4f;
		}

		return 7.5f;
	}

	/* Survivor movement */
	public const float SurvivorWalkSpeed = 2.3f;
	public const float SurvivorWalkSpeed_FlashlightOffFactor = 0.88f;
	/// <summary>
	/// Returns 1 when IsMaxedOut is true. Otherwise the slowdown is 0.04 / vitality while Value is
	/// above 1, and 0.075 / vitality for any lower Value. With vitality 1 these give 0.96 and
	/// 0.925. Higher vitality shrinks the slowdown.
	/// </summary>
	public static float SurvivorWoundedSpeed(Lorrevia.Utils.LimitedInt lives, float vitality)
	{
		if (lives.IsMaxedOut){
			return 1f;
		} else if (lives.Value > 1){
			return 1f - (0.04f / vitality);
		}
		return 1f - (0.075f / vitality);
	}
	public const float SurvivorBackwardsMultiplier = 0.5f;

	/// <summary>
	/// Mathf.Lerp clamps tiredness to 0..1, so the speed stays between 3.8 at 0 and 3.0 at 1. A
	/// tiredness of 0.5 gives 3.4.
	/// </summary>
	public static float SurvivorRunSpeed(float tiredness)
	{
		return Mathf.Lerp(3.8f, 3f, tiredness);
	}
	public const float GhostWalkSpeed = 3.6f;
	public const float GhostRunSpeed = 6f;

	/* Camera range for survivors */
	public const float Camera_SurvivorZFarMin = 25f;
	public const float Camera_SurvivorZFarMax = 50f;
	public const float Camera_MonsterZFarMin = 30f;
	public const float Camera_MonsterZFarMax = 50f;

	/* Teleport targets */
	
	public const float MinTeleportRange1 = 65f;
	public const float MinTeleportRange2 = 60f;
	public const float MinTeleportRange3 = 55f;
	/// <summary>
	/// Derived from MaxMouseSensitivity: 12 × 6.25 = 75. Changing the mouse limit moves this
	/// teleport range too.
	/// </summary>
	public const float MaxTeleportRange1 = MaxMouseSensitivity * 6.25f;
	public const float MaxTeleportRange2 = 70f;
	public const float MaxTeleportRange3 = 65f;
	public const float ManualMaxTeleportRange = 32.5f;
	public const float ManualMinTeleportRange = 25f;
	public const float AssaultTeleportRange = 5f;
	public const float AssaultMinTeleportRange = 3f;
	public const float AssaultTeleportFrontRange = 5f;
	public const float TapeJumpTeleportRange = 5f;
	public const float TapeJumpMinTeleportRange = 18f;
	public const float TotemJumpMinTeleportRange = 6f;
	public const float BeaconMinTeleportRange = 6f;
	public const float SwitchPlacesMinTeleportRange = 5f;
	public const float SwitchPlacesMaxReplaceDistance = 75f;

	/* Ghost stuff */
	public const float GhostDetectionDistance = 100f;
	public const float GhostDetectionMinDistance = 7.5f;
	public const float QuickChatHighlightDistance = 6f;
	public const float ContextualChatHighlightDistance = 15f;
	public const float Finale_PortalHighlightMinDistance = 15f;

	public const float GhostTotemDetectionDistance = 40f;
	public const float GhostTotemDetectionMinDistance = 5f;

	public const float MonsterDetectionDistance = 15f;
    public const float MonsterMinDetectionDistance = 5f;
	public const float MonsterTotemDetectionDistance = 35f;
	public const float MonsterTotemDetectionMinDistance = 5f;

	/// <summary>
	/// Holds 400, the square of 20. It must be compared against squared distances, not plain ones.
	/// </summary>
	public const float Ambience_CloseMonsterDistanceSqr = 20f * 20f;

	public const float MonsterSpawnMinDistance1 = 45f;
	public const float MonsterSpawnMinDistance2 = 35f;
	public const float MonsterSpawnMinDistance3 = 25f;
	public const float MonsterSpawnMaxDistance = 60f;

	/// <summary>
	/// Averages 1 / stealth with 1 and then scales the result by powerEffectFactor. Stealth 1.25
	/// gives 1 / 1.25 = 0.8, averaged to 0.9, so the effect lasts 90% of the factor. A stealth of 0
	/// produces infinity.
	/// </summary>
	public static float MonsterPowerEffectDuration(float stealthFactor, float powerEffectFactor)
	{
		return Mathf.Lerp(1f / stealthFactor, 1f, 0.5f) * powerEffectFactor;
	}

	/// <summary>
	/// Converts the enum to its underlying integer and subtracts 3. The enum value whose integer is
	/// 3 therefore gives level 0, which makes every multiplier below exactly 1. Lower values give
	/// negative levels and multipliers below 1.
	/// </summary>
	public static int GetStatLevel(SurvivorStatValues stat)
	{
		return (int)stat - 3;
	}

	/// <summary>
	/// Each of these stat multipliers is 1 + level × a per-level step. For example, an enum integer
	/// of 5 gives level 2, so the speed multiplier is 1 + 2 × 0.04 = 1.08.
	/// </summary>
	public static float SurvivorSpeedMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.04f;
	}

	public static float SurvivorEnduranceMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.18f;
	}

	public static float SurvivorStealthMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.125f;
	}

	public static float SurvivorFlashlightBatteryMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.15f;
	}

	public static float SurvivorFlashlightRangeMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.075f;
	}

	public static float SurvivorExplorationMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.15f;
	}

	public static float SurvivorBraveryMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.15f;
	}

	public static float SurvivorVitalityMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.15f;
	}

	public static float FlashlightSpeedMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.02f;
	}

	/// <summary>
	/// The per-level step here is GhostFogDensity, which is 0.09. Changing the ghost fog density
	/// also changes this flashlight multiplier.
	/// </summary>
	public static float FlashlightEnduranceMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * GhostFogDensity;
	}

	public static float FlashlightExplorationMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.075f;
	}

	public static float FlashlightStealthMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.0625f;
	}

	public static float FlashlightRangeMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.075f;
	}

	public static float FlashlightAreaMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.15f;
	}

	public static float FlashlightBatteryMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.15f;
	}

	/// <summary>
	/// Monster stats use the same enum and level offset as the survivor stats. Level 2 gives a
	/// speed multiplier of 1.13 and a horror multiplier of 1.24.
	/// </summary>
	public static float MonsterSpeedMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.065f;
	}

	public static float MonsterHorrorMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.12f;
	}

	public static float MonsterTotemMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.1f;
	}

	public static float MonsterInstinctMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.1f;
	}

	public static float MonsterResistanceMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.1f;
	}

	public static float MonsterPowerMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.1f;
	}

	public static float MonsterStrengthMultiplier(SurvivorStatValues stat)
	{
		return 1f + GetStatLevel(stat) * 0.1f;
	}

	/// <summary>
	/// Returns the cube of 1 / stealth, so small stealth changes have a strong effect. Stealth 1.25
	/// gives 0.512 and stealth 0.8 gives about 1.953.
	/// </summary>
	public static float RandomPowerTarget_StealthFactor(float stealth)
	{
		return Mathf.Pow(1f / stealth, 3f);
	}

	/// <summary>
	/// Movement-type powers return 5, the placed-object powers listed next return 1, Track returns
	/// 10, and every other power returns 15.
	/// </summary>
	public static float SharedPowerCooldown(MonsterPowers power)
	{
		switch (power)
		{
			case MonsterPowers.SpeedBoost:
			case MonsterPowers.Invisible:
			case MonsterPowers.TapeJump:
				return 5f;

			case MonsterPowers.Decoy:
			case MonsterPowers.EMP:
			case MonsterPowers.PlaceTotem:
			case MonsterPowers.Beacon:
			case MonsterPowers.Mandrake:
			case MonsterPowers.Scarecrow:
			case MonsterPowers.SabotageBattery:
				return 1f;

			case MonsterPowers.Track:
				return 10f;

			default:
				return 15f;
		}
	}

	/// <summary>
	/// Starts from a base of 3.3 and multiplies in each factor. Without light speed-up, dizziness
	/// gives 0.6 under direct light or 0.8 otherwise, scaled by dizzyFactor. With light speed-up,
	/// dizziness instead raises speed to 1.3 or 1.2, and dizzyFactor is ignored. A dizzy monster
	/// under direct light with every other factor at 1 moves at 3.3 × 0.6 = 1.98, or 3.3 × 1.3 =
	/// 4.29 with light speed-up.
	/// </summary>
	public static float MonsterWalkSpeed(float speedFactor, bool isStunned, bool isDizzy, bool underDirectLight, float dizzyFactor, bool isInvisible, bool isSprinting, float sprintFactor, bool isLightSpeedUp)
	{
		float dizzinessSpeedFactor;

		if (!isLightSpeedUp) {
			dizzinessSpeedFactor = isDizzy ? (underDirectLight ? 0.6f : 0.8f) * dizzyFactor : 1f;
		} else {
			dizzinessSpeedFactor = isDizzy ? (underDirectLight ? 1.3f : 1.2f) : 1f;
		}

		// Stunned adds 5%, invisible adds 10% and sprinting multiplies by 1.5 × sprintFactor.
		// Since every term is a product, a speedFactor or sprintFactor of 0 stops the monster.
		return 3.3f * (isStunned ? 1.05f : 1f) * dizzinessSpeedFactor * speedFactor * (isInvisible ? 1.1f : 1f) * (isSprinting ? 1.5f * sprintFactor : 1f);
	}

	/// <summary>
	/// Monster cooldowns grow as survivors drop out: 1 with four survivors, 1.7 with three and 3.1
	/// with one. This runs opposite to SurvivorSkillCooldownFactor, which shrinks as the count
	/// drops.
	/// </summary>
	public static float MonsterSkillCooldownFactor(int numberOfSurvivors)
	{
		return 1f + (4 - numberOfSurvivors) * 0.7f;
	}

	/// <summary>
	/// Unlisted context types fall back to ContextualChatHighlightDistance, which is 15, the same
	/// value as Goal.
	/// </summary>
	public static float ContextualChatMaxDistance(ContextualTypes cType)
	{
		switch (cType)
		{
			case ContextualTypes.Special: return 10f;
			case ContextualTypes.Totem: return 20f;
			case ContextualTypes.Goal: return 15f;
			default: return ContextualChatHighlightDistance;
		}
	}

	/// <summary>
	/// Only the five listed powers can be used while flashed. Every other power returns false.
	/// </summary>
	public static bool CanUsePowerWhenFlashed(MonsterPowers power)
	{
		switch (power)
		{
			case MonsterPowers.Surge: return true;
			case MonsterPowers.Mourn: return true;
			case MonsterPowers.Explode: return true;
			case MonsterPowers.Decoy: return true;
			case MonsterPowers.Beacon: return true;
			default: return false;
		}
	}

	/// <summary>
	/// Beacon is the only power that returns true.
	/// </summary>
	public static bool CanUsePowerWithSharedCooldown(MonsterPowers power)
	{
		switch (power)
		{
			case MonsterPowers.Beacon:
				return true;
			default:
				return false;

		}
	}

	/// <summary>
	/// SpeedBoost and Invisible are the only powers blocked while invisible.
	/// </summary>
	public static bool CanUsePowerWhenInvisible(MonsterPowers power)
	{
		if (power == MonsterPowers.SpeedBoost) return false;
		if (power == MonsterPowers.Invisible) return false;

		return true;
	}

	/// <summary>
	/// SpeedBoost is the only power blocked while dizzy.
	/// </summary>
	public static bool CanUsePowerWhenDizzy(MonsterPowers power)
	{
		if (power == MonsterPowers.SpeedBoost) return false;

		return true;
	}

	/// <summary>
	/// Any power not listed gets 60 seconds, the same as several listed ones. Removing a case for a
	/// 60-second power therefore changes nothing.
	/// </summary>
	public static float GetPowerCooldown(MonsterPowers power)
	{
		switch (power)
		{
			case MonsterPowers.Decoy: return 90f;
			case MonsterPowers.Invisible: return 45f;
			case MonsterPowers.SpeedBoost: return 15f;
			case MonsterPowers.LightsOut: return 60f;
			case MonsterPowers.Track: return 60f;
			case MonsterPowers.Pheromones: return 10f;
			case MonsterPowers.Invulnerable: return 60f;
			case MonsterPowers.Scarecrow: return 45f;
			case MonsterPowers.TapeJump: return 40f;
			case MonsterPowers.EMP: return 30f;
			case MonsterPowers.Wisp: return 75f;
			case MonsterPowers.Assault: return 45f;
			case MonsterPowers.Scream: return 45f;
			case MonsterPowers.Cairn: return 40f;
			case MonsterPowers.Mourn: return 60f;
			case MonsterPowers.SwitchPlaces: return 75f;
			case MonsterPowers.Spikes: return 30f;
			case MonsterPowers.Panic: return 60f;
			case MonsterPowers.SabotageBattery: return 20f;
			case MonsterPowers.Explode: return 50f;
			case MonsterPowers.Innocence: return 70f;
			case MonsterPowers.TotemJump: return 45f;
			case MonsterPowers.PlaceTotem: return 30f;
			case MonsterPowers.Surge: return 60f;
			case MonsterPowers.Terror: return 60f;
			case MonsterPowers.Beacon: return 40f;
			case MonsterPowers.Mandrake: return 30f;
			default: return 60f;
		}
	}

	/// <summary>
	/// Any power not listed gets 2 seconds.
	/// </summary>
	public static float MonsterUsePowerDuration(MonsterPowers power)
	{
		switch (power)
		{
			case MonsterPowers.LightsOut: return 3f;
			case MonsterPowers.Track: return 2f;
			case MonsterPowers.Pheromones: return 2f;
			case MonsterPowers.Wisp: return 3f;
			case MonsterPowers.Scream: return 3f;
			case MonsterPowers.Mourn: return 0.5f;
			case MonsterPowers.Innocence: return 1f;
			case MonsterPowers.Surge: return 0.5f;
			case MonsterPowers.Terror: return 3f;
			case MonsterPowers.SpeedBoost: return 2f;
			case MonsterPowers.Invisible: return 1f;
			case MonsterPowers.Invulnerable: return 3f;
			case MonsterPowers.Assault: return 1f;
			case MonsterPowers.TapeJump: return 1f;
			case MonsterPowers.EMP: return 2.5f;
			case MonsterPowers.SwitchPlaces: return 3f;
			case MonsterPowers.Mandrake: return 2.5f;
			case MonsterPowers.Spikes: return 2.5f;
			case MonsterPowers.Panic: return 3f;
			case MonsterPowers.SabotageBattery: return 1f;
			case MonsterPowers.Explode: return 1f;
			case MonsterPowers.Cairn: return 2.5f;
			case MonsterPowers.Decoy: return 2.5f;
			case MonsterPowers.Scarecrow: return 2.5f;
			case MonsterPowers.TotemJump: return 1f;
			case MonsterPowers.PlaceTotem: return 1f;
			case MonsterPowers.Beacon: return 1f;

			default: return 2f;
		}
	}

	/// <summary>
	/// Divides 3 seconds by the totem stat, so a higher stat places faster. A stat of 1.2 gives 2.5
	/// seconds, and a stat of 0 gives infinity.
	/// </summary>
	public static float MonsterPlaceTotemDuration(float totemStat)
	{
		return 3f / totemStat;
	}

	/// <summary>
	/// Flashbang takes 0 seconds, so it has no use time. Bait, Incense, Transmitter and any other
	/// type not listed take the default 4.5 seconds.
	/// </summary>
	public static float SurvivorUseConsumibleItemDuration(ConsumibleItems type)
	{
		switch (type)
		{
			case ConsumibleItems.Painkillers: return 1.5f;
			case ConsumibleItems.EnergyBar: return 1.5f;
			case ConsumibleItems.Flashbang: return 0f;
			case ConsumibleItems.Medkit: return 6f;

			default: return 4.5f;
		}
	}

	/// <summary>
	/// The integer literals are converted to float on return. Run noise has the same radius of 20
	/// for every listener team. Only Shout depends on the listener: 50 for the monster team and 75
	/// for any other team.
	/// </summary>
	public static float GetNoiseRadius(NoiseTypes type, Teams listenerTeam)
	{
		switch (type)
		{
			/* Not ghost */
			case NoiseTypes.Shout:
				return (listenerTeam == Teams.Monster) ? 50 : 75;

			case NoiseTypes.Run: return 20;

			// Every noise type other than Shout and Run gets 100, whatever the listener's team.
			default: return 100;
		}
	}

	/// <summary>
	/// Returns the midpoint between the stealth factor and 1. For example, 1.25 gives 1.125 and 0.8
	/// gives 0.9.
	/// </summary>
	public static float Survivor_AliveLightRangeMultiplier(float stealthFactor)
	{
		return Mathf.Lerp(stealthFactor, 1f, 0.5f);
	}
}
