/*
 * Defines a survivor perk whose instance, when created, switches off two flashlight-off behaviours
 * on the survivor's data: totem detection and the slowdown.
 */
using UnityEngine;

namespace Assets.Scripts.Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Shadow")]
    public class Shadow : SurvivorPerk
    {
        public class Instance : SurvivorPerkInstance
        {
            public Instance(SurvivorData survivor) : base(survivor)
            {
                // Both flags are set once in the constructor, and nothing in this instance sets
                // them back.
                survivor.TotemDetectionWithFlashlightOff = false;
                survivor.FlashlightOffSlowdown = false;
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor);
        }
    }
}
