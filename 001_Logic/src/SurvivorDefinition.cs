/*
 * Survivor character asset holding base stat values, perks and a flashlight offset. GetBaseStat
 * returns the stored value for a stat, and GetStat shifts it one SurvivorStatValues step up or
 * down when the given clothing boosts or nerfs that stat. A stat both boosted and nerfed ends
 * unchanged. Stats without a case fall back to Speed in both methods.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Survivor Definition")]
public class SurvivorDefinition : CharacterDefinition
{
    public bool IsWoman;

    public SurvivorStatValues Speed;
    public SurvivorStatValues Endurance;
    public SurvivorStatValues Stealth;
    public SurvivorStatValues Exploration;
    public SurvivorStatValues Flashlight;
    public SurvivorStatValues Bravery;
    public SurvivorStatValues Vitality;

    public SurvivorPerk[] Perks;

    public Vector3 FlashlightOffset = new Vector3(-0.094f, 0.025f, 0f);

    public SurvivorDefinition() : base(Teams.Survivors) { }

    public SurvivorStatValues GetBaseStat(SurvivorStats stat)
    {
        switch (stat)
        {
            default:
            case SurvivorStats.Speed: return Speed;
            case SurvivorStats.Endurance: return Endurance;
            case SurvivorStats.Stealth: return Stealth;
            case SurvivorStats.Exploration: return Exploration;
            case SurvivorStats.Flashlight: return Flashlight;
            case SurvivorStats.Bravery: return Bravery;
            case SurvivorStats.Vitality: return Vitality;
        }
    }

    public SurvivorStatValues GetStat(SurvivorStats stat, SurvivorClothingDefinition clothing)
    {
        SurvivorStatValues result;

        switch (stat)
        {
            default:
            case SurvivorStats.Speed: result = Speed; break;
            case SurvivorStats.Endurance: result = Endurance; break;
            case SurvivorStats.Stealth: result = Stealth; break;
            case SurvivorStats.Exploration: result = Exploration; break;
            case SurvivorStats.Flashlight: result = Flashlight; break;
            case SurvivorStats.Bravery: result = Bravery; break;
            case SurvivorStats.Vitality: result = Vitality; break;
        }

        // Works on the enum's underlying integer: the boost moves one step up in
        // SurvivorStatValues order, and the nerf one step down; no range check is made, so the
        // result can go past the first or last defined value.
        if (clothing.BoostedStat == stat)
        {
            result = (SurvivorStatValues)((int)result + 1);
        }

        if (clothing.NerfedStat == stat)
        {
            result = (SurvivorStatValues)((int)result - 1);
        }

        return result;
    }
}
