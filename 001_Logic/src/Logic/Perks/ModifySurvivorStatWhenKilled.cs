/*
 * Monster perk that, when the monster kills a survivor, adds one multiplicative buff to each
 * listed stat of that survivor. Nothing in this class removes the buff afterwards.
 */
using UnityEngine;
using Lorrevia.Logic.Buffs;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Monster/ModifySurvivorStatWhenKilled")]
	public class ModifySurvivorStatWhenKilled : MonsterPerk 
	{
        public SurvivorData.BuffedStats[] Stats;
        public float Multiplier = 1f;

        public override string Description
        {
            get
            {
                // Only the inverted percent is formatted, so 0.8 and 1.25 both show 25.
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
            ModifySurvivorStatWhenKilled definition;

            public Instance(MonsterData monster, ModifySurvivorStatWhenKilled definition)
                : base(monster)
            {
                this.definition = definition;

                // One buff object is shared by every killed survivor and every listed stat.
                buff = new BuffFloat(BuffTypes.Multiplicative, definition.Multiplier);
                monster.OnKillSurvivor += monster_OnKillSurvivor;
            }

            void monster_OnKillSurvivor(SurvivorData obj)
            {
                if (obj != null)
                {
                    for (int i = 0; i < definition.Stats.Length; i++)
                    {
                        var stat = obj.GetBuffedStat(definition.Stats[i]);
                        // Prevents stacking if the kill event fires more than once for a survivor,
                        // or if Stats lists a stat twice.
                        if (!stat.HasBuff(buff))
                        {
                            stat.AddBuff(buff);
                        }
                    }
                }
            }
        }
	}
}
