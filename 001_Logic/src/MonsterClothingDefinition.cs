/*
 * Monster outfit fixed to the Monster team; MonsterDefinition.GetStat raises BoostedStat and
 * lowers NerfedStat by one step.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Monster Clothing Definition")]
public class MonsterClothingDefinition : ClothingDefinition {

    public MonsterStats BoostedStat;
    public MonsterStats NerfedStat;
    
    public override Teams Team {
        get {
            return Teams.Monster;
        }
    }
}
