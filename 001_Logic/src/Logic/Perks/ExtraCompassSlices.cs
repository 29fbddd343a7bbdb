/*
 * Adds Value to the survivor's CompassSlices when the instance is created. If OnlyWhileAlive is
 * set, the same amount is taken back when the survivor's OnDie fires.
 */
using UnityEngine;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/ExtraCompassSlices")]
    public class ExtraCompassSlices : SurvivorPerk
    {
        public bool OnlyWhileAlive;
        public int Value = 1;

        public class Instance : SurvivorPerkInstance
        {
            /// <summary>
            /// This is a copy of definition.Value taken at creation, so the amount removed on death
            /// matches the amount added even if the asset field is edited later.
            /// </summary>
            private int value;

            public Instance(SurvivorData survivor, ExtraCompassSlices definition) : base(survivor)
            {
                value = definition.Value;
                survivor.CompassSlices += value;

                if(definition.OnlyWhileAlive)
                {
                    survivor.OnDie += survivor_OnDie;
                }
            }

            private void survivor_OnDie()
            {
                survivor.CompassSlices -= value;
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor, this);
        }
    }
}
