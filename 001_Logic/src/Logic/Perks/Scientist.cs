/*
 * Adds Amount to the owning survivor's battery progress whenever any goal is cleared closer than
 * Radius to that survivor while it is alive. The instance subscribes to the stage's OnClearGoal at
 * creation and unsubscribes in Destroy if the stage still exists.
 */
using System;
using UnityEngine;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Scientist")]
    public class Scientist : SurvivorPerk
    {
        public float Amount = 0.25f;
        public float Radius = 15f;

        public override string Description
        {
            get
            {
                // Amount is shown as a whole percent (0.25 gives 25), and {1} is the radius.
                return String.Format(base.Description, 
                    "[FFDD22]" + Mathf.RoundToInt(Amount * 100f) + "[-]",
                    "[FFDD22]" + Radius + "[-]");
            }
        }

        public class Instance : SurvivorPerkInstance
        {
            private Scientist definition;

            public Instance(SurvivorData survivor, Scientist definition) : base(survivor)
            {
                this.definition = definition;
                StageScript.Instance.OnClearGoal += Instance_OnClearGoal;
            }

            private void Instance_OnClearGoal(SurvivorController arg1, GoalInstance arg2, bool arg3)
            {
                if (!survivor.IsAlive)
                {
                    return;
                }

                // The check is strict and measured from the goal's position, so who cleared the
                // goal does not matter.
                if (Vector3.Distance(arg2.transform.position, survivor.Controller.transform.position) < definition.Radius)
                {
                    // The full Amount is added here, unlike Handy, which gives half.
                    survivor.BatteryLife.Progress += definition.Amount;
                }
            }

            public override void Destroy()
            {
                if (BaseStageScript.HasInstance)
                {
                    StageScript.Instance.OnClearGoal -= Instance_OnClearGoal;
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
