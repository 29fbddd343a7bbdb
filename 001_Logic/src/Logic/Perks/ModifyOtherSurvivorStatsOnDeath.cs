/*
 * When the owning survivor dies, each other survivor in the stage list gets a new multiplicative
 * buff of Multiplier on Stat. The buffs go to whoever is in the list at death time, living or
 * dead, and nothing here removes them.
 */
using Lorrevia.Logic.Buffs;
using System;
using UnityEngine;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Modify Other Survivor Stats On Death")]
    public class ModifyOtherSurvivorStatsOnDeath : SurvivorPerk
    {
        public SurvivorData.BuffedStats Stat;
        public float Multiplier = 1f;

        public override string Description
        {
            get
            {
                // Shows the change from the larger side: Multiplier 0.5 becomes 2 and gives 100,
                // and 1.5 gives 50.
                return String.Format(base.Description, 
                    "[FFDD22]" + Math.Abs(100 - Mathf.RoundToInt((Multiplier > 1f ? Multiplier : (1f / Multiplier)) * 100f)) + "[-]");
            }
        }

        public class Instance : SurvivorPerkInstance
        {
            struct SurvivorBuff
            {
                public SurvivorData survivor;
                public BuffFloat buff;
                public BuffedFloat buffedFloat;
            }

            private ModifyOtherSurvivorStatsOnDeath definition;

            public Instance(SurvivorData survivor, ModifyOtherSurvivorStatsOnDeath definition) : base(survivor)
            {
                this.definition = definition;
                survivor.OnDie += survivor_OnDie;
            }

            private void survivor_OnDie()
            {
                // The list is read when the death happens, and the owner is skipped by comparing
                // Controllers. Whether each other survivor is alive is not checked.
                foreach(SurvivorController item in StageScript.Instance.Survivors)
                {
                    if (survivor.Controller == item)
                    {
                        continue;
                    }

                    // Each survivor gets its own BuffFloat, so the buffs are independent objects.
                    SurvivorBuff buff = new SurvivorBuff
                    {
                        survivor = item.Data,
                        buff = new BuffFloat(BuffTypes.Multiplicative, definition.Multiplier)
                    };

                    buff.buffedFloat = item.Data.GetBuffedStat(definition.Stat);
                    buff.buffedFloat.AddBuff(buff.buff);
                }
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor, this);
        }
    }
}
