/*
 * Defines a survivor perk asset whose runtime instance listens for its owner's death. When the
 * owner dies, every other survivor still alive has sanity set to zero. Each other non-null
 * survivor in the stage also gets its own multiplicative buff on the configured stat.
 */
using UnityEngine;

using Lorrevia.Logic.Buffs;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Adorable")]
    public class Adorable : SurvivorPerk
    {
        public float Multiplier = 1f;
        public SurvivorData.BuffedStats Stat = SurvivorData.BuffedStats.Bravery;

        public override string Description
        {
            get
            {
                // Shows the size of the change as a percent. A Multiplier of 0.8 rounds to 80 and
                // shows 20, and 1.25 shows 25, because Mathf.Abs drops the sign.
                return string.Format(base.Description, "[FFDD22]" + Mathf.Abs(100 - Mathf.RoundToInt(Multiplier * 100f)) + "[-]");
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : SurvivorPerkInstance
        {
            Adorable definition;
            public Instance(SurvivorData survivor, Adorable definition)
                : base(survivor)
            {
                this.definition = definition;

                // The handler keeps using this instance's definition, so Multiplier and Stat are
                // read at the moment the death happens.
                survivor.OnDie += survivor_OnDie;
            }

            void survivor_OnDie()
            {
                foreach (SurvivorController s in StageScript.Instance.Survivors)
                {
                    if (s == survivor.Controller)
                    {
                        continue;
                    }

                    if (s == null)
                    {
                        continue;
                    }

                    if (s.Data.IsAlive)
                    {
                        s.Data.Sanity.Value = 0;
                    }

                    // Each other survivor gets its own buff on the stat.
                    var newBuff = new BuffFloat(BuffTypes.Multiplicative, definition.Multiplier);
                    var buffedFloat = s.Data.GetBuffedStat(definition.Stat);
                    buffedFloat.AddBuff(newBuff);
                }
            }
        }
    }
}
