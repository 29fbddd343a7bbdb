/*
 * Monster perk that applies one shared multiplicative buff to each listed monster stat. During
 * Update it switches that buff between Multiplier and 1 as the monster's IsInvisible flag changes.
 * Unlike the survivor perks, the stats are recomputed only when that flag changes, not every
 * frame.
 */
using UnityEngine;
using Lorrevia.Logic.Buffs;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Monster/ModifyStatWhileInvisible")]
    public class ModifyStatWhileInvisible : MonsterPerk
    {
        public MonsterData.BuffedStats[] Stats;
        public float Multiplier = 1f;

        public override string Description
        {
            get
            {
                // Only the inverted percent is shown: 0.5 becomes 1/0.5 = 2 and displays 100.
                return string.Format(base.Description, "[FFDD22]" + Mathf.Abs(100 - Mathf.RoundToInt((Multiplier > 1f ? Multiplier : 1f / Multiplier) * 100f)) + "[-]");
            }
        }

        public override MonsterPerkInstance CreateInstance(MonsterData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : MonsterPerkInstance
        {
            BuffFloat buff;
            BuffedFloat[] buffedFloats;
            ModifyStatWhileInvisible definition;
            /// <summary>
            /// Starts false, matching the buff's initial value of 1, so a monster that starts
            /// visible causes no recompute.
            /// </summary>
            bool lastValue;

            public Instance(MonsterData monster, ModifyStatWhileInvisible definition)
                : base(monster)
            {
                this.definition = definition;

                buff = new BuffFloat(BuffTypes.Multiplicative, 1f);
                buffedFloats = new BuffedFloat[definition.Stats.Length];
                for(int i = 0; i < buffedFloats.Length; i++)
                {
                    buffedFloats[i] = monster.GetBuffedStat(definition.Stats[i]);
                    buffedFloats[i].AddBuff(buff);
                }
            }

            public override void Update()
            {
                bool newValue = monster.IsInvisible;
                if (newValue != lastValue)
                {
                    lastValue = newValue;
                    // Set once per transition; between transitions the buff keeps this value.
                    buff.Value = newValue
                        ? definition.Multiplier
                        : 1f;

                    for (int i = 0; i < buffedFloats.Length; i++)
                    {
                        buffedFloats[i].UpdateFinalValue();
                    }
                }
            }
        }
    }
}
