/*
 * Turns on nearby-item detection at ItemDetectionRadius and adds a multiplicative buff of
 * ItemEffectMultiplier to consumable item effectiveness, both at creation. With OnlyWhileAlive,
 * the OnDie handler turns detection off and removes the buff. Without it, both stay for the rest
 * of the instance.
 */
using Lorrevia.Logic.Buffs;
using System;
using UnityEngine;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Hacker")]
    class Hacker : SurvivorPerk
	{
        public bool OnlyWhileAlive;
        public float ItemDetectionRadius = 10f;
        public float ItemEffectMultiplier = 1f;

        public override string Description
        {
            get
            {
                // {0} is the effectiveness change in percent and {1} is the radius.
                // ItemEffectMultiplier 1.5 and 0.5 both show 50, so the direction of the change is
                // not in the number.
                return String.Format(base.Description,
                    "[FFDD22]" + Math.Abs(100 - Mathf.RoundToInt(ItemEffectMultiplier * 100f)) + "[-]",
                    "[FFDD22]" + ItemDetectionRadius + "[-]");
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : SurvivorPerkInstance
        {
            private Hacker definition;
            private BuffFloat buff;
            private BuffedFloat buffedFloat;

            public Instance(SurvivorData survivor, Hacker definition) : base(survivor)
            {
                this.definition = definition;
                buff = new BuffFloat(BuffTypes.Multiplicative, definition.ItemEffectMultiplier);
                buffedFloat = survivor.GetBuffedStat(SurvivorData.BuffedStats.ConsumibleItemEffectiveness);
                buffedFloat.AddBuff(buff);

                if (definition.OnlyWhileAlive)
                {
                    survivor.OnDie += survivor_OnDie;
                }

                survivor.DetectNearbyItems = true;
                survivor.DetectNearbyItemsDistance = definition.ItemDetectionRadius;
            }

            private void survivor_OnDie()
            {
                // Only the detection flag is cleared here; DetectNearbyItemsDistance keeps its
                // value.
                survivor.DetectNearbyItems = false;
                buffedFloat.RemoveBuff(buff);
            }
        }
    }
}
