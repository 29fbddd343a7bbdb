/*
 * Monster perk that adds progress to the cooldown value of each power index, from One up to the
 * integer value 4, each time the monster places a totem. The amount uses the same survivor-count
 * scaling as the banish recharge perk.
 */
using UnityEngine;

namespace Logic.Perks.Monster
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Monster/RechargePowersWhenPlacingTotem")]
    public class RechargePowersWhenPlacingTotem : MonsterPerk
    {
        public float Progress = .25f;
        public float PerPlayerBelowMaxReduction = .25f;

        public override string Description
        {
            get
            {
                // The default Progress of 0.25 shows as 25.
                return string.Format(base.Description, "[FFDD22]" + System.Math.Abs(Mathf.RoundToInt(Progress * 100)) + "[-]");
            }
        }

        public override MonsterPerkInstance CreateInstance(MonsterData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : MonsterPerkInstance
        {
            RechargePowersWhenPlacingTotem definition;

            public Instance(MonsterData monster, RechargePowersWhenPlacingTotem definition)
                : base(monster)
            {
                this.definition = definition;

                monster.OnPlaceTotem += monster_OnPlaceTotem;
            }

            void monster_OnPlaceTotem(TotemSpawn totemSpawn)
            {
                for (MonsterPowerIndices i = MonsterPowerIndices.One; (int)i < 4; i++)
                {
                    // With the default Progress of 0.25, a reduction of 0.25 and 2 survivors: 0.25
                    // * (1 - 2 * 0.25) = 0.125 per power. The totem argument is not used.
                    monster.GetPowerCooldown(i).Value += definition.Progress * (1f - (4 - StageScript.Instance.CurrentSurvivorCount) * definition.PerPlayerBelowMaxReduction);
                }
            }
        }
    }
}
