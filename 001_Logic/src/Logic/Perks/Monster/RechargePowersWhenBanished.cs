/*
 * Monster perk that adds progress to the cooldown value of each power index, from One up to the
 * integer value 4. This happens when the monster teleports for Light, Goal or Flashbang. The
 * amount is scaled down when there are fewer survivors.
 */
using UnityEngine;

namespace Logic.Perks.Monster
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Monster/RechargePowersWhenBanished")]
    public class RechargePowersWhenBanished : MonsterPerk
    {
        public float Progress = .1f;
        public float PerPlayerBelowMaxReduction = .25f;

        public override string Description
        {
            get
            {
                // Progress is shown as a whole percent, so 0.1 gives 10.
                return string.Format(base.Description, "[FFDD22]" + System.Math.Abs(Mathf.RoundToInt(Progress * 100)) + "[-]");
            }
        }

        public override MonsterPerkInstance CreateInstance(MonsterData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : MonsterPerkInstance
        {
            RechargePowersWhenBanished definition;

            public Instance(MonsterData monster, RechargePowersWhenBanished definition)
                : base(monster)
            {
                this.definition = definition;

                monster.OnTeleport += monster_OnTeleport;
            }

            void monster_OnTeleport(MonsterData.TeleportReason obj)
            {
                // Any other teleport reason falls through the switch and changes nothing.
                switch (obj)
                {
                    case MonsterData.TeleportReason.Light:
                    case MonsterData.TeleportReason.Goal:
                    case MonsterData.TeleportReason.Flashbang:
                        for (MonsterPowerIndices i = MonsterPowerIndices.One; (int)i < 4; i++)
                        {
                            // With Progress 0.1, a reduction of 0.25 and 3 current survivors: 0.1
                            // * (1 - 1 * 0.25) = 0.075. With 4 survivors the full 0.1 is added.
                            monster.GetPowerCooldown(i).Value += definition.Progress * (1f - (4 - StageScript.Instance.CurrentSurvivorCount) * definition.PerPlayerBelowMaxReduction);
                        }
                        break;
                }
            }
        }
    }
}
