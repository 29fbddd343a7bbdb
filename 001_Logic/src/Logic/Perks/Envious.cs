/*
 * Gives the owning survivor a temporary multiplicative speed buff whenever another survivor within
 * Radius charges a battery or picks up an unsabotaged consumable. The constructor subscribes to
 * both events of each other survivor in StageScript.Instance.Survivors at that moment, so
 * survivors added later are not watched. Each trigger hands the same BuffFloat to AddTemporaryBuff
 * together with Duration. Destroy unsubscribes from every non-null entry of the list that still
 * exists at that point.
 */
using Lorrevia.Logic.Buffs;
using System;
using UnityEngine;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Envious")]
    public class Envious : SurvivorPerk
    {
        public float Multiplier = 1f;
        public float Duration = 10f;
        public float Radius = 15f;

        public override string Description
        {
            get
            {
                // There are four placeholders: {0} is the speed change in percent (Multiplier 1.2
                // gives 20), {1} and {2} are both Radius, and {3} is Duration.
                return String.Format(base.Description, "[FFDD22]" + Math.Abs(100 - Mathf.RoundToInt(Multiplier * 100f)) + "[-]", "[FFDD22]" + Radius + "[-]", "[FFDD22]" + Radius + "[-]", "[FFDD22]" + Duration + "[-]");
            }
        }

        public class Instance : SurvivorPerkInstance
        {
            private Envious definition;
            private BuffFloat speedBuff;

            public Instance(SurvivorData survivor, Envious definition) : base(survivor)
            {
                this.definition = definition;
                // The owner is skipped by comparing its Controller with each entry, so the owner's
                // own pickups never trigger the buff.
                foreach (SurvivorController item in StageScript.Instance.Survivors)
                {
                    if (survivor.Controller == item)
                    {
                        continue;
                    }

                    item.Data.OnBatteryCharged += Data_OnBatteryCharged;
                    item.Data.OnConsumiblePicked += Data_OnConsumiblePicked;
                }

                // One buff object is shared by every trigger. How a buff that is already active is
                // handled is decided inside AddTemporaryBuff.
                speedBuff = new BuffFloat(BuffTypes.Multiplicative, definition.Multiplier);
            }

            /// <summary>
            /// The survivor parameter is the one who picked the item up, and this.survivor is the
            /// owner. Sabotaged consumables are ignored here, while the battery handler below has
            /// no sabotage check.
            /// </summary>
            private void Data_OnConsumiblePicked(SurvivorData survivor, PickableConsumible arg1, ConsumibleItems? arg2)
            {
                if (arg1.IsSabotaged)
                {
                    return;
                }

				if (this.survivor != null && this.survivor.IsAlive)
                {
                    // The check is inclusive, so a pickup at exactly Radius still counts.
                    if (Vector3.Distance(this.survivor.Controller.transform.position, survivor.Controller.transform.position) <= definition.Radius)
                    {
                        this.survivor.AddTemporaryBuff(this.survivor.Speed, speedBuff, definition.Duration);
                    }
                }
            }

            private void Data_OnBatteryCharged(SurvivorData survivor, PickableBattery obj)
            {
				if (this.survivor != null && this.survivor.IsAlive)
                {
                    if (Vector3.Distance(this.survivor.Controller.transform.position, survivor.Controller.transform.position) <= definition.Radius)
                    {
                        this.survivor.AddTemporaryBuff(this.survivor.Speed, speedBuff, definition.Duration);
                    }
                }
            }

            /// <summary>
            /// Destroy checks that the stage and its survivor list still exist before
            /// unsubscribing, and it skips null entries.
            /// </summary>
            public override void Destroy()
            {
                if (BaseStageScript.HasInstance && StageScript.Instance.Survivors != null)
                {
                    foreach (SurvivorController item in StageScript.Instance.Survivors)
                    {
                        if (item == null)
                        {
                            continue;
                        }

                        item.Data.OnConsumiblePicked -= Data_OnConsumiblePicked;
                        item.Data.OnBatteryCharged -= Data_OnBatteryCharged;
                    }
                }

                base.Destroy();
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor, this);
        }
    }
}
