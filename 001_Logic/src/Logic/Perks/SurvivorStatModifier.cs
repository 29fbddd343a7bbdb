/*
 * Attaches a constant multiplicative buff of Multiplier to one chosen survivor stat at creation.
 * With OnlyWhileAlive, the buff is removed when OnDie fires; otherwise it stays for the rest of
 * the instance.
 */
using Lorrevia.Logic.Buffs;
using System;
using UnityEngine;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Survivor Stat Modifier")]
    class SurvivorStatModifier : SurvivorPerk
    {
        public SurvivorData.BuffedStats Stat;
        public bool OnlyWhileAlive;
        public float Multiplier = 1f;

        public override string Description
        {
            get
            {
                // {0} is the raw change and {1} is the change from the larger side: Multiplier 0.5
                // gives 50 and 100, and 2 gives 100 for both.
                return String.Format(base.Description,
                    "[FFDD22]" + Math.Abs(100 - Mathf.RoundToInt(Multiplier * 100f)) + "[-]",
                    "[FFDD22]" + Math.Abs(100 - Mathf.RoundToInt((Multiplier > 1f ? Multiplier : (1f / Multiplier)) * 100f)) + "[-]");
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : SurvivorPerkInstance
        {
            private SurvivorStatModifier definition;
            private BuffFloat buff;
            private BuffedFloat buffedFloat;

            public Instance(SurvivorData survivor, SurvivorStatModifier definition) : base(survivor)
            {
                this.definition = definition;
                // The value is fixed at creation and never changed afterwards, so no
                // UpdateFinalValue calls follow.
                buff = new BuffFloat(BuffTypes.Multiplicative, definition.Multiplier);
                buffedFloat = survivor.GetBuffedStat(definition.Stat);
                buffedFloat.AddBuff(buff);

                if (definition.OnlyWhileAlive)
                {
                    survivor.OnDie += survivor_OnDie;
                }
            }

            private void survivor_OnDie()
            {
                // This removes the same buff object that was added in the constructor.
                buffedFloat.RemoveBuff(buff);
            }
        }
    }
}
