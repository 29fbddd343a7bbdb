/*
 * Shows the player's survivor and monster ranks. The labels are refilled from
 * PlayerProgressManager each time the object is enabled, so they reflect the latest ranks whenever
 * the panel reappears.
 */
using UnityEngine;
using Lorrevia.Utils;
using Lorrevia.Game;
using Lorrevia.Game.Network;

class RankedButtonInfo : MonoBehaviour
{
    void OnEnable()
    {
        // Both labels are found by name suffix anywhere under this object.
        UILabel survivorRankLabel = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(gameObject, "RankedSurvivor", false);
        UILabel monsterRankLabel = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(gameObject, "RankedMonster", false);
        survivorRankLabel.text = GameMath.IntToString(PlayerProgressManager.Instance.SurvivorRank, "#,0");
        monsterRankLabel.text = GameMath.IntToString(PlayerProgressManager.Instance.MonsterRank, "#,0");
    }
}
