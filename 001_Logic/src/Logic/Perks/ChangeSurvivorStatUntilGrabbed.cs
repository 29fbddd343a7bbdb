/*
 * Applies a multiplicative buff of Multiplier to one chosen survivor stat from the moment the perk
 * instance is created until the survivor's OnCaught event fires, when the buff is removed.
 * Description fills the asset's format text with two percentages derived from Multiplier.
 */
using Lorrevia.Logic.Buffs;
using System;
using UnityEngine;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/ChangeSurvivorStatUntilGrabbed")]
    class ChangeSurvivorStatUntilGrabbed : SurvivorPerk
    {
        public SurvivorData.BuffedStats Stat;
        public float Multiplier = 1f;

        public override string Description
        {
            get
            {
                // Argument 0 is the raw change and argument 1 is the change measured from the
                // larger side, each wrapped in the [FFDD22] and [-] tags: Multiplier 0.8 gives 20
                // and 25 (1/0.8 = 1.25), and Multiplier 1.25 gives 25 for both.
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
            private BuffedFloat buffedFloat;
            private BuffFloat buff;

            public Instance(SurvivorData survivor, ChangeSurvivorStatUntilGrabbed definition) : base(survivor)
            {
                // A Multiplier of 1 leaves the stat unchanged.
                buff = new BuffFloat(BuffTypes.Multiplicative, definition.Multiplier);

                buffedFloat = survivor.GetBuffedStat(definition.Stat);
                buffedFloat.AddBuff(buff);

                survivor.OnCaught += Survivor_OnCaught;
            }

            private void Survivor_OnCaught()
            {
                // The same buff object that was added in the constructor is the one removed here.
                buffedFloat.RemoveBuff(buff);
            }
        }
    }
}
