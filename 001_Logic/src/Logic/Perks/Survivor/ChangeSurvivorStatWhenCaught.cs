/*
 * Attaches one shared multiplicative buff, starting at 1, to every stat in Stats. Each OnCaught
 * raises a catch count and sets the buff to 1 plus the count times Multiplier. OnDie resets the
 * buff to 1 and the count to 0. MultipleTimes decides whether catches stack.
 */
using Lorrevia.Logic.Buffs;
using System;
using UnityEngine;

namespace Logic.Perks.Survivor
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Change Stat When Caught")]
    class ChangeSurvivorStatWhenCaught : SurvivorPerk
    {
        public SurvivorData.BuffedStats[] Stats;
        public bool MultipleTimes;
        public float Multiplier = 0.1f;
        public override string Description
        {
            get
            {
                // This shows the absolute value of Multiplier as a percent, so 0.1 and -0.1 both
                // show 10.
                return String.Format(base.Description, 
                    "[FFDD22]" + Math.Abs(Mathf.RoundToInt(Multiplier * 100f)) + "[-]");
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : SurvivorPerkInstance
        {
            BuffFloat buff;
            /// <summary>
            /// This counts the catches since creation or since the last death.
            /// </summary>
            int times;
            ChangeSurvivorStatWhenCaught definition;

            public Instance(SurvivorData survivor, ChangeSurvivorStatWhenCaught definition) : base(survivor)
            {
                this.definition = definition;

                buff = new BuffFloat(BuffTypes.Multiplicative, 1f);

                // The same buff object goes onto each listed stat, so a single Value change moves
                // all of them.
                for(int i = 0; i < definition.Stats.Length; i++)
                {
                    BuffedFloat buffedFloat = survivor.GetBuffedStat(definition.Stats[i]);
                    buffedFloat.AddBuff(buff);
                }

                survivor.OnCaught += survivor_OnCaught;
                survivor.OnDie += survivor_OnDie;
            }

            private void survivor_OnDie()
            {
                buff.Value = 1f;
                times = 0;

                for (int i = 0; i < definition.Stats.Length; i++)
                {
                    BuffedFloat buffedFloat = survivor.GetBuffedStat(definition.Stats[i]);
                    // After the value changes, each listed stat's final value is recomputed.
                    buffedFloat.UpdateFinalValue();
                }
            }

            private void survivor_OnCaught()
            {
                times++;
                if(!definition.MultipleTimes)
                {
                    // Without MultipleTimes the count is capped at 1, so repeated catches keep the
                    // value from the first catch.
                    times = Math.Min(1, times);
                }

                // With Multiplier -0.3, catches 1 to 3 give 0.7, 0.4 and 0.1, and a fourth catch
                // gives -0.2, which is clamped to 0. With Multiplier 0.1, three catches give 1.3.
                buff.Value = Math.Max(0f, 1f + times * definition.Multiplier);

                for (int i = 0; i < definition.Stats.Length; i++)
                {
                    BuffedFloat buffedFloat = survivor.GetBuffedStat(definition.Stats[i]);
                    buffedFloat.UpdateFinalValue();
                }
            }
        }
    }
}
