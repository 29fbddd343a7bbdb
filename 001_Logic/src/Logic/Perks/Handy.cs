/*
 * Whenever the owning survivor charges a battery that is not sabotaged, each other living survivor
 * closer than Radius gains half of Amount in battery progress. Only the owner's own
 * OnBatteryCharged event is subscribed, and this instance never unsubscribes it.
 */
using System;
using UnityEngine;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Handy")]
    public class Handy : SurvivorPerk
    {
        public float Amount = 0.25f;
        public float Radius = 15f;

        public override string Description
        {
            get
            {
                // Amount is shown as a whole percent (0.25 gives 25), while the progress actually
                // given to each survivor is half of it.
                return String.Format(base.Description, 
                    "[FFDD22]" + Mathf.RoundToInt(Amount * 100f) + "[-]",
                    "[FFDD22]" + Radius + "[-]");
            }
        }

        public class Instance : SurvivorPerkInstance
        {
            private Handy definition;

            public Instance(SurvivorData survivor, Handy definition) : base(survivor)
            {
                this.definition = definition;
                survivor.OnBatteryCharged += Survivor_OnBatteryCharged;
            }

            private void Survivor_OnBatteryCharged(SurvivorData s, PickableBattery obj)
            {
                // A null battery is let through, so the charge is still shared.
                if(obj != null && obj.IsSabotaged)
                {
                    return;
                }

                // The stage list is read at each charge, so whoever is present at that moment is
                // counted.
                foreach (SurvivorController item in StageScript.Instance.Survivors)
                {
                    if(item == null)
                    {
                        continue;
                    }

                    if (!item.Data.IsAlive)
                    {
                        continue;
                    }

                    if(item.Data == survivor)
                    {
                        continue;
                    }

                    // The check is strict: a survivor at exactly Radius gets nothing, unlike the
                    // inclusive check in Envious.
                    if(Vector3.Distance(item.transform.position, survivor.Controller.transform.position) < definition.Radius)
                    {
                        // With Amount 0.25, each nearby survivor's BatteryLife.Progress grows by
                        // 0.125.
                        item.Data.BatteryLife.Progress += definition.Amount * 0.5f;
                    }
                }
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor, this);
        }
    }
}
