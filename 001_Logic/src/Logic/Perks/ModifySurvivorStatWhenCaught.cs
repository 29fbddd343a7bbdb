/*
 * Monster perk that adds one multiplicative buff, created once per instance, to a stat of each
 * survivor the monster catches. It removes that buff from the survivor when the monster kills
 * them. The same buff object is shared by every caught survivor, and HasBuff checks prevent adding
 * it twice or removing it when absent.
 */
using UnityEngine;
using Lorrevia.Logic.Buffs;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Monster/ModifySurvivorStatWhenCaught")]
	public class ModifySurvivorStatWhenCaught : MonsterPerk 
	{
        public float Multiplier = 1f;
        public SurvivorData.BuffedStats Stat = SurvivorData.BuffedStats.Bravery;

        public override string Description
        {
            get
            {
                // {0} is the plain percent (0.8 gives 20) and {1} is the inverted one (0.8 gives
                // 25).
                string result = string.Format(base.Description, "[FFDD22]" + Mathf.Abs(100 - Mathf.RoundToInt(Multiplier * 100f)) + "[-]", "[FFDD22]" + Mathf.Abs(100 - Mathf.RoundToInt((Multiplier > 1f ? Multiplier : 1f / Multiplier) * 100f)) + "[-]");

                return result;
            }
        }

        public override MonsterPerkInstance CreateInstance(MonsterData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : MonsterPerkInstance
        {
            BuffFloat buff;
            ModifySurvivorStatWhenCaught definition;

            public Instance(MonsterData monster, ModifySurvivorStatWhenCaught definition)
                : base(monster)
            {
                this.definition = definition;

                // The buff's value is fixed at creation; later edits to Multiplier do not reach
                // this buff.
                buff = new BuffFloat(BuffTypes.Multiplicative, definition.Multiplier);
                monster.OnCatchSurvivor += monster_OnCatchSurvivor;
                monster.OnKillSurvivor += monster_OnKillSurvivor;
            }

            void monster_OnKillSurvivor(SurvivorData obj)
            {
                if (obj != null)
                {
                    var stat = obj.GetBuffedStat(definition.Stat);
                    // A survivor killed without first carrying this instance's buff has nothing to
                    // remove.
                    if (stat.HasBuff(buff))
                    {
                        stat.RemoveBuff(buff);
                    }
                }
            }

            void monster_OnCatchSurvivor(SurvivorData obj, bool wasLosingEndurance, SurvivorData.SurvivorStates previousState)
            {
                if (obj != null)
                {
                    var stat = obj.GetBuffedStat(definition.Stat);
                    // Catching the same survivor again still leaves a single copy of the buff.
                    if (!stat.HasBuff(buff))
                    {
                        stat.AddBuff(buff);
                    }
                }
            }
        }
    }
}
