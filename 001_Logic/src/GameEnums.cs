/// <summary>
/// Declares the game's shared enums in the global namespace. Several end with a Count member. Under
/// implicit numbering, Count equals the number of real members before it: LandmarkGoals.Count is 5
/// and LightstickColors.Count is 10. This lets Count size arrays or bound loops over the enum.
/// </summary>
public enum LandmarkGoalSpawns
{
    Tape,
    Books,
    BreakEgg,
    CombinationLock_Lock,
    CombinationLock_Button,
    Ritual_Item,
    Ritual_Portal,
    /// <summary>
    /// Count is 7, two more than LandmarkGoals.Count, because CombinationLock and Ritual are each
    /// split into two spawn entries here.
    /// </summary>
    Count
}

public enum LandmarkGoals
{
    Tape,
    Books,
    BreakEgg,
    CombinationLock,
    Ritual,
    Count
}

public enum LightstickColors
{
    Aqua,
    Green,
    Lime,
    Yellow,
    Orange,
    Red,
    Pink,
    Purple,
    Blue,
    White,
    Count
}

public enum LogEvent
{
    None,
    Tape,
    Scare,
    Scream,
    Panic,
    Teleport,
    Caught,
    MonsterPower1,
    MonsterPower2,
    MonsterPower3,
    MonsterPower4,
    PlaceTotem,
    DisableTotem,
    Die,
    FinaleKey,
    Book,
    Ritual,
    Egg,
    CombinationLock
}

public enum MonsterPowerIndices
{
    One,
    Two,
    Three,
    Four,
    Count
}

public enum MonsterPowers
{
    Decoy,
    LightsOut,
    Invisible,
    SpeedBoost,
    Assault,
    Scream,
    Pheromones,
    Track,
    EMP,
    Wisp,
    Terror,
    Invulnerable,
    Scarecrow,
    TapeJump,
    Mourn,
    Cairn,
    SwitchPlaces,
    Panic,
    Spikes,
    SabotageBattery,
    Innocence,
    Explode,
    Surge,
    PlaceTotem,
    TotemJump,
    Beacon,
    Mandrake,
    /// <summary>
    /// Count is 27, the number of powers declared above it.
    /// </summary>
    Count
}

/// <summary>
/// This lacks Scream, Flashlight and Lightstick from SkillTypes, so shared names get different
/// numbers. Teleport is 1 here and 4 in SkillTypes.
/// </summary>
public enum MonsterSkills
{
    Compass,
    Teleport,
    MonsterPower1,
    MonsterPower2,
    MonsterPower3,
    MonsterPower4
}

public enum MonsterState
{
    Normal,
    Stunned,
    Dizzy,
    Devouring
}

public enum MonsterStats
{
    None,
    Horror,
    Totems,
    Speed,
    Instinct,
    Resistance,
    Power,
    Strength
}

public enum NoiseTypes
{
    Run,
    Shout,
    GhostShout
}

public enum PlayerState
{
    Normal,
    BeingDevoured,
    Stunned
}

public enum SessionProperties
{
    Version,
    FreeInvestigatorSlots,
    FreeMonsterSlots,
    Invisible,
    InProgress,
    AverageRank,
    GameMode,
    StageState
}

public enum SessionState
{
    Lobby,
    Playing,
    Ended
}

public enum SkillTypes
{
    Compass,
    Scream,
    Flashlight,
    Lightstick,
    Teleport,
    MonsterPower1,
    MonsterPower2,
    MonsterPower3,
    MonsterPower4,
    ConsumibleItem,
    GhostLight
}

public enum SurvivorSkills
{
    Compass,
    Lightstick,
    Shout,
    ConsumibleItem,
    GhostLight
}

/// <summary>
/// These are seven ordered steps, from UltraLow at 0 to UltraHigh at 6, with Standard at 3 in the
/// middle.
/// </summary>
public enum SurvivorStatValues
{
    UltraLow,
    VeryLow,
    Low,
    Standard,
    High,
    VeryHigh,
    UltraHigh
}

public enum SurvivorStats
{
    None,
    Speed,
    Endurance,
    Stealth,
    Exploration,
    Flashlight,
    Bravery,
    Vitality,
    /// <summary>
    /// Count is 8 and includes None, so it is one more than the seven real stats.
    /// </summary>
    Count
}

public enum Teams
{
    Survivors,
    Monster
}
