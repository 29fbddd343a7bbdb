/*
 * Each time the owning survivor shouts while alive, SetMarked is called with Duration. Both shout
 * arguments are ignored. Destroy only calls the base, so the OnShout subscription stays in place.
 */
using System;
using UnityEngine;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Noisy")]
    class Noisy : SurvivorPerk
	{
        public float Duration = 10f;

        public override string Description
        {
            get
            {
                // The only placeholder, {0}, is Duration in seconds.
                return String.Format(base.Description, 
                    "[FFDD22]" + Duration + "[-]");
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : SurvivorPerkInstance
        {
            private Noisy definition;

            public Instance(SurvivorData survivor, Noisy definition) : base(survivor)
            {
                this.definition = definition;
                survivor.OnShout += survivor_OnShout;
            }

            private void survivor_OnShout(bool arg1, bool arg2)
            {
                if(survivor.IsAlive)
                {
                    survivor.SetMarked(definition.Duration);
                }
            }

            public override void Destroy()
            {
                base.Destroy();
            }
        }
    }
}
