/*
 * Survivor perk whose instance multiplies the survivor's BackwardsMultiplier by the configured
 * Multiplier once, at creation.
 */
using UnityEngine;

using Lorrevia.Logic.Buffs;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Agility")]
    public class Agility : SurvivorPerk
    {
        public float Multiplier = 1f;

        public override string Description
        {
            get
            {
                // Values below 1 are inverted before formatting. So 0.8 shows as 25, from 1/0.8 =
                // 1.25, and 1.5 shows as 50.
                return string.Format(base.Description, "[FFDD22]" + Mathf.Abs(100 - Mathf.RoundToInt((Multiplier > 1f ? Multiplier : 1f / Multiplier) * 100f)) + "[-]");
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : SurvivorPerkInstance
        {
            public Instance(SurvivorData survivor, Agility definition)
                : base(survivor)
            {
                // This multiplies rather than assigns, so it stacks with other changes to the same
                // field.
                survivor.BackwardsMultiplier *= definition.Multiplier;
            }
        }
    }
}
