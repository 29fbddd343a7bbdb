/*
 * Stores a monster's seven base stats, its powers and its perks. GetStat adds the clothing effect
 * to a base value, while GetBaseStat returns the value unchanged. The two GetPower overloads map
 * between power slots and powers by array position.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Monster Definition")]
public class MonsterDefinition : CharacterDefinition {
	public SurvivorStatValues Horror;
	public SurvivorStatValues Totems;
	public SurvivorStatValues Speed;
	public SurvivorStatValues Instinct;
	public SurvivorStatValues Resistance;
	public SurvivorStatValues Power;
	public SurvivorStatValues Strength;

    public MonsterPowers[] Powers;
    public MonsterPerk[] Perks;

    public MonsterDefinition() : base(Teams.Monster) { }

	public SurvivorStatValues GetStat(MonsterStats stat, MonsterClothingDefinition clothing) {
		SurvivorStatValues result;
		switch(stat) {
			// Any stat value outside the listed cases falls back to Horror.
			default:
			case MonsterStats.Horror: result = Horror; break;
			case MonsterStats.Totems: result = Totems; break;
			case MonsterStats.Speed: result = Speed; break;
			case MonsterStats.Instinct: result = Instinct; break;
			case MonsterStats.Resistance: result = Resistance; break;
			case MonsterStats.Power: result = Power; break;
			case MonsterStats.Strength: result = Strength; break;
		}
		// Clothing that both boosts and nerfs the same stat leaves it unchanged; a null clothing
		// argument throws here.
		if(clothing.BoostedStat == stat) result++;
		if(clothing.NerfedStat == stat) result--;
		return result;
	}

	public SurvivorStatValues GetBaseStat(MonsterStats stat) {
		SurvivorStatValues result;
		switch(stat) {
			default:
			case MonsterStats.Horror: result = Horror; break;
			case MonsterStats.Totems: result = Totems; break;
			case MonsterStats.Speed: result = Speed; break;
			case MonsterStats.Instinct: result = Instinct; break;
			case MonsterStats.Resistance: result = Resistance; break;
			case MonsterStats.Power: result = Power; break;
			case MonsterStats.Strength: result = Strength; break;
		}
		return result;
	}

    public MonsterPowers GetPower(MonsterPowerIndices index) {
        return Powers[(int) index];
    }

    /// <summary>
    /// Returns the slot of the first matching power; on a miss it returns false and sets index to
    /// One, so callers must check the result.
    /// </summary>
    public bool GetPower(MonsterPowers power, out MonsterPowerIndices index) {
        for (int i = Powers.Length, j = 0; j < i; j++) {
            if (Powers[j] == power) {
                index = (MonsterPowerIndices)j;
                return true;
            }
        }
        index = MonsterPowerIndices.One;
        return false;
    }
}
