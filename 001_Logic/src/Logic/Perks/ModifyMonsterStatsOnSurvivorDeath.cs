/*
 * When the owning survivor dies, a new multiplicative buff of Multiplier is added to the chosen
 * stat of the stage's monster, which is Speed by default. Each OnDie adds another buff, and
 * nothing here removes them.
 */
using Lorrevia.Logic.Buffs;
using System;
using UnityEngine;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Modify Monster Stats OnSurvivorDeath")]
    public class ModifyMonsterStatsOnSurvivorDeath : SurvivorPerk
    {
        public float Multiplier = 1f;
        public MonsterData.BuffedStats Stat = MonsterData.BuffedStats.Speed;
        
        public override string Description
        {
            get
            {
                // Shows the change measured from the larger side: Multiplier 1.2 gives 20, and 0.8
                // becomes 1.25 and gives 25.
                return String.Format(base.Description, 
                    "[FFDD22]" + Math.Abs(100 - Mathf.RoundToInt((Multiplier > 1f ? Multiplier : (1f / Multiplier)) * 100f)) + "[-]");
            }
        }

        public class Instance : SurvivorPerkInstance
        {
            private ModifyMonsterStatsOnSurvivorDeath definition;

            public Instance(SurvivorData survivor, ModifyMonsterStatsOnSurvivorDeath definition) : base(survivor)
            {
                this.definition = definition;
                survivor.OnDie += survivor_OnDie;
            }

            private void survivor_OnDie()
            {
                // The monster is looked up at the moment of death, not when the perk is created.
                BuffedFloat value = StageScript.Instance.Monster.Data.GetBuffedStat(definition.Stat);
                value.AddBuff(new BuffFloat(BuffTypes.Multiplicative, definition.Multiplier));
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor, this);
        }
    }
}
