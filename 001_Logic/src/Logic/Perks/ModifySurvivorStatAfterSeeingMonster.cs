/*
 * Keeps a buff on Stat that sits at 1 and switches to Multiplier for Duration seconds after the
 * survivor last had the monster in view, as long as the survivor is alive. Update polls
 * CurrentMonsterVisibility on every call, stamps Time.time while it is above zero, sets the buff
 * value and recomputes the stat.
 */
using Lorrevia.Logic.Buffs;
using System;
using UnityEngine;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Modify Survivor Stat After Seeing Monster")]
    class ModifySurvivorStatAfterSeeingMonster : SurvivorPerk
    {
        public SurvivorData.BuffedStats Stat;
        public float Duration = 10f;
        public float Multiplier = 1f;
        public override string Description
        {
            get
            {
                // {0} is Duration, {1} is the raw change and {2} is the change from the larger
                // side. Multiplier 0.8 gives 10-style values of 20 and 25.
                return String.Format(base.Description,
                    "[FFDD22]" + Duration + "[-]",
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
            private BuffFloat buff;
            private BuffedFloat buffedFloat;
            ModifySurvivorStatAfterSeeingMonster definition;
            /// <summary>
            /// Starting at -1000 keeps the buff off at the start: at Time.time 5, the elapsed 1005
            /// is not below a Duration of 10.
            /// </summary>
            private float lastEnabled = -1000f;

            public Instance(SurvivorData survivor, ModifySurvivorStatAfterSeeingMonster definition) : base(survivor)
            {
                this.definition = definition;

                buff = new BuffFloat(BuffTypes.Multiplicative, 1f);

                buffedFloat = survivor.GetBuffedStat(definition.Stat);
                buffedFloat.AddBuff(buff);
            }

            public override void Update()
            {
                // While the monster stays visible, lastEnabled keeps moving forward, so the window
                // ends Duration seconds after the monster leaves view.
                if (survivor.CurrentMonsterVisibility > 0f)
                {
                    lastEnabled = Time.time;
                }

                // The value is reset to 1 on each call, so expiry or death switches the buff off
                // in the same call.
                buff.Value = 1f;
                if (survivor.IsAlive && Time.time - lastEnabled < definition.Duration)
                {
                    buff.Value = definition.Multiplier;
                }

                // The final value is recomputed on every call, whether or not the value changed.
                buffedFloat.UpdateFinalValue();
            }
        }
    }
}
