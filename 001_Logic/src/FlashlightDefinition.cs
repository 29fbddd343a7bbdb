/*
 * Flashlight item definition holding seven stat ratings, a base light intensity and a count of
 * color variations.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Flashlight Definition")]
public class FlashlightDefinition : ItemDefinition
{
    public SurvivorStatValues Range;
    public SurvivorStatValues Battery;
    public SurvivorStatValues Clarity;
    public SurvivorStatValues Speed;
    public SurvivorStatValues Endurance;
    public SurvivorStatValues Stealth;
    public SurvivorStatValues Exploration;

    public Single BaseIntensity = 1f;

    public Int32 ColorVariations = 1;

    public SurvivorStatValues GetStat(SurvivorStats stat)
    {
        // GetStat only maps Speed, Endurance, Stealth and Exploration. Every other stat, including
        // those covered by the Range, Battery and Clarity fields, returns Standard.
        switch (stat)
        {
            case SurvivorStats.Speed:
                return Speed;
            case SurvivorStats.Endurance:
                return Endurance;
            case SurvivorStats.Stealth:
                return Stealth;
            case SurvivorStats.Exploration:
                return Exploration;
            default:
                return SurvivorStatValues.Standard;
        }
    }
}
