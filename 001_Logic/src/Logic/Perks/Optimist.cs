/*
 * When any goal is cleared within Radius of the owning living survivor, raises its maximum sanity
 * by Amount times InitialMaxSanity, capped at InitialMaxSanity, while keeping the progress value.
 * The instance subscribes to the stage's OnClearGoal at creation and unsubscribes in Destroy if
 * the stage still exists.
 */
using System;
using UnityEngine;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Optimist")]
    public class Optimist : SurvivorPerk
    {
        public float Amount = 0.1f;
		public float Radius = 15f;

        public override string Description
        {
            get
            {
                return String.Format(base.Description,
                    "[FFDD22]" + Mathf.RoundToInt(Amount * 100f) + "[-]",
                    "[FFDD22]" + Radius + "[-]");
            }
        }

        public class Instance : SurvivorPerkInstance
        {
            private Optimist definition;

            public Instance(SurvivorData survivor, Optimist definition) : base(survivor)
            {
                this.definition = definition;
                StageScript.Instance.OnClearGoal += Instance_OnClearGoal;
            }

            private void Instance_OnClearGoal(SurvivorController arg1, GoalInstance arg2, bool arg3)
            {
                if(!survivor.IsAlive)
                {
                    return;
                }

                // Distance is measured from the cleared goal, so the survivor who cleared it
                // (arg1) does not matter. The check is strict.
                if(Vector3.Distance(arg2.transform.position, survivor.Controller.transform.position) < definition.Radius)
                {
                    // Progress is read before MaxValue changes and written back afterwards, so it
                    // is the same after the change as before.
                    float value = survivor.Sanity.Progress;
                    // With InitialMaxSanity 100 and Amount 0.1, a maximum of 80 becomes 90, and a
                    // maximum of 95 is capped at 100.
                    survivor.Sanity.MaxValue = Math.Min(survivor.InitialMaxSanity, survivor.Sanity.MaxValue + definition.Amount * survivor.InitialMaxSanity);
                    survivor.Sanity.Progress = value;
                }
            }

            public override void Destroy()
            {
                // The stage may already be gone during teardown, so it is only unsubscribed when
                // an instance exists.
                if(BaseStageScript.HasInstance)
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
