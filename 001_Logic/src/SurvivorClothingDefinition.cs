/*
 * Survivor outfit fixed to the Survivors team, naming one stat it boosts and one it nerfs.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Survivor Clothing Definition")]
public class SurvivorClothingDefinition : ClothingDefinition {

    public SurvivorStats BoostedStat;
    public SurvivorStats NerfedStat;
    
	public override Teams Team {
		get {
			return Teams.Survivors;
		}
	}
}
