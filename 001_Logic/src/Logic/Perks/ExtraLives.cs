/*
 * Raises the survivor's maximum lives by Value and fills lives up to that maximum when the perk
 * instance is created.
 */
using System;
using UnityEngine;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Extra Lives")]
    public class ExtraLives : SurvivorPerk
    {
        public int Value;

        public class Instance : SurvivorPerkInstance
        {
            public Instance(SurvivorData survivor, ExtraLives definition) : base(survivor)
            {
                // Value may be negative, and Math.Max keeps the maximum at least 1: a maximum of 2
                // with Value -3 gives 1, not -1.
                survivor.Lives.MaxValue = Math.Max(1, survivor.Lives.MaxValue + definition.Value);
                survivor.Lives.MaxOut();
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor, this);
        }
    }
}
