using UnityEngine;

public enum HighlightTypes
{
    //These are the available types for this highlight system
    Interactable,
    Survivor,
    SurvivorNoise,
    SurvivorDanger,
    SurvivorMarked,
    TotemRadar,
    TotemPreview,
    GhostSurvivorAlive,
    GhostSurvivorDead,
    GhostTotem,
    GhostNoise,
    MonsterIncense,
    TapeTransmitter,
    TotemGoal,
    MonsterTrap,
    MonsterGoal,
    /// <summary>
    /// Count is one past the last real type, so it works as an array size for per-type tables; add
    /// new types above it.
    /// </summary>
    Count
}
