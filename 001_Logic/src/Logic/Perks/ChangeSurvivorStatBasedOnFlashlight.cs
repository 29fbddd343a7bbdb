/*
 * Survivor perk that buffs the owner's own listed stats while the flashlight is in the configured
 * state, optionally depending on battery level. A single multiplicative buff is shared across all
 * listed stats. Each Update resets it to 1, decides whether it applies and recomputes every stat.
 */
using UnityEngine;

using Lorrevia.Logic.Buffs;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Change Stat Based On Flashlight")]
    class ChangeSurvivorStatBasedOnFlashlight : SurvivorPerk
    {
        public enum BatteryTypes
        {
            ActiveWhenOver = 0,
            ActiveWhenBelow = 1,
        }

        public enum EnableTypes
        {
            ActiveWhenOn = 0,
            ActiveWhenOff = 1,
        }

        public EnableTypes EnableType;
        public BatteryTypes BatteryCheck;
        public SurvivorData.BuffedStats[] Stats;
        public float Multiplier = 1f;
        public float BatteryLevel = 0.5f;

        public override string Description
        {
            get
            {
                // {0} is BatteryLevel as a percent (0.5 gives 50), {1} is the plain multiplier
                // percent and {2} is the inverted one.
                string result = string.Format(base.Description, "[FFDD22]" + Mathf.RoundToInt(BatteryLevel * 100f) + "[-]", "[FFDD22]" + Mathf.Abs(100 - Mathf.RoundToInt(Multiplier * 100f)) + "[-]", "[FFDD22]" + Mathf.Abs(100 - Mathf.RoundToInt((Multiplier > 1f ? Multiplier : 1f / Multiplier) * 100f)) + "[-]");
                return result;
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : SurvivorPerkInstance
        {
            private BuffFloat buff;
            private BuffedFloat[] buffedFloats;
            ChangeSurvivorStatBasedOnFlashlight definition;

            public Instance(SurvivorData survivor, ChangeSurvivorStatBasedOnFlashlight definition)
                : base(survivor)
            {
                this.definition = definition;

                buff = new BuffFloat(BuffTypes.Multiplicative, 1f);
                buffedFloats = new BuffedFloat[definition.Stats.Length];
                for (int i = 0; i < definition.Stats.Length; i++)
                {
                    buffedFloats[i] = survivor.GetBuffedStat(definition.Stats[i]);
                    buffedFloats[i].AddBuff(buff);
                }
            }

            public override void Update()
            {
                // Neutral by default; any condition below that fails leaves it at 1.
                buff.Value = 1f;

                // The alive-survivors count check means nothing applies on a stage with no living
                // survivors.
                if (survivor.IsAlive && StageScript.Instance.AliveSurvivorsCount >= 1)
                {
                    bool enabled = false;

                    bool isActiveWhenOn = definition.EnableType == EnableTypes.ActiveWhenOn;

                    // Continues only when the flashlight matches the mode: on for ActiveWhenOn,
                    // off for ActiveWhenOff.
                    if (isActiveWhenOn == survivor.FlashlightOn)
                    {
                        if (isActiveWhenOn)
                        {
                            // Battery is checked only in ActiveWhenOn mode. With BatteryLevel 0.5,
                            // a progress of 0.6 satisfies ActiveWhenOver and 0.4 satisfies
                            // ActiveWhenBelow. Exactly 0.5 counts as below.
                            bool isOverbatteryLevel = survivor.BatteryLife.Progress > definition.BatteryLevel;

                            bool isBatteryCheckingOver = definition.BatteryCheck == BatteryTypes.ActiveWhenOver;

                            if (isOverbatteryLevel == isBatteryCheckingOver)
                            {
                                enabled = true;
                            }
                        }
                        else
                        {
                            // With the flashlight off, BatteryCheck plays no part.
                            enabled = true;
                        }
                    }

                    if (enabled)
                    {
                        buff.Value = definition.Multiplier;
                    }
                }

                // Recomputed every frame so the stats follow the buff's current value.
                for (int i = 0; i < buffedFloats.Length; i++)
                {
                    buffedFloats[i].UpdateFinalValue();
                }
            }
        }
    }
}
