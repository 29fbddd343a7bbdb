/*
 * While the owning survivor is alive, boosts each other survivor who is dead. Their Exploration
 * stat is multiplied by ExploAmountNear within Radius of the owner or by ExploAmountFar beyond it,
 * and their GhostWalkSpeed and InteractSpeed are multiplied by SpeedAmount. The constructor
 * attaches neutral buffs to those three stats of each other survivor present at that time and
 * records them in a list. Update resets the buffs to 1, sets them when the condition holds, then
 * recomputes the final values. Destroy detaches every buff and clears the list.
 */
using Lorrevia.Logic.Buffs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Medium")]
    public class Medium : SurvivorPerk
    {
        public float Radius = 15f;
        public float ExploAmountNear = 1f;
        public float ExploAmountFar = 1f;
        public float SpeedAmount = 1f;

        public override string Description
        {
            get
            {
                // {0} is the near exploration change, {1} the far exploration change, {2} the
                // radius and {3} the speed change. For example, ExploAmountNear 1.5 gives 50.
                return String.Format(base.Description,
                    "[FFDD22]" + Math.Abs(100 - Mathf.RoundToInt(ExploAmountNear * 100f)) + "[-]",
                    "[FFDD22]" + Math.Abs(100 - Mathf.RoundToInt(ExploAmountFar * 100f)) + "[-]",
                    "[FFDD22]" + Radius + "[-]",
                    "[FFDD22]" + Math.Abs(100 - Mathf.RoundToInt(SpeedAmount * 100f)) + "[-]");
            }
        }

        public class Instance : SurvivorPerkInstance
        {
            /// <summary>
            /// This is a per-survivor record of the buff objects and the stats they are attached
            /// to, so Update can change the values and Destroy can detach the buffs.
            /// </summary>
            struct SurvivorBuff
            {
                public SurvivorData survivor;
                public BuffFloat expBuff;
                public BuffedFloat expBuffedFloat;
                public BuffFloat spBuff;
                public BuffedFloat spBuffedFloat;
                /// <summary>
                /// InteractSpeed has no buff of its own. spBuff is attached to both GhostWalkSpeed
                /// and InteractSpeed, so one value drives both stats.
                /// </summary>
                public BuffedFloat intBuffedFloat;
            }

            private Medium definition;
            private List<SurvivorBuff> survivors = new List<SurvivorBuff>();

            public Instance(SurvivorData survivor, Medium definition) : base(survivor)
            {
                this.definition = definition;
                foreach (SurvivorController item in StageScript.Instance.Survivors)
                {
                    if (survivor.Controller == item)
                    {
                        continue;
                    }

                    // The buffs start at 1, so attaching them changes nothing until Update decides
                    // otherwise.
                    SurvivorBuff buff = new SurvivorBuff
                    {
                        survivor = item.Data,
                        expBuff = new BuffFloat(BuffTypes.Multiplicative, 1f),
                        spBuff = new BuffFloat(BuffTypes.Multiplicative, 1f)
                    };

                    buff.expBuffedFloat = item.Data.GetBuffedStat(SurvivorData.BuffedStats.Exploration);
                    buff.expBuffedFloat.AddBuff(buff.expBuff);

                    buff.spBuffedFloat = item.Data.GetBuffedStat(SurvivorData.BuffedStats.GhostWalkSpeed);
                    buff.spBuffedFloat.AddBuff(buff.spBuff);

                    buff.intBuffedFloat = item.Data.GetBuffedStat(SurvivorData.BuffedStats.InteractSpeed);
                    buff.intBuffedFloat.AddBuff(buff.spBuff);

                    survivors.Add(buff);
                }
            }

            /// <summary>
            /// Each foreach item is a copy of the struct, but its buff fields refer to the same
            /// BuffFloat objects. Assigning Value through the copy therefore changes the attached
            /// buffs.
            /// </summary>
            public override void Update()
            {
                foreach (SurvivorBuff item in survivors)
                {
                    // Entries whose survivor data or controller has become null are skipped, and
                    // their buffs keep their last values.
                    if(item.survivor == null)
                    {
                        continue;
                    }

                    if(item.survivor.Controller == null)
                    {
                        continue;
                    }

                    // Resetting first means that as soon as the owner dies or the other survivor
                    // is alive again, the buffs fall back to neutral in that same call.
                    item.expBuff.Value = 1f;
                    item.spBuff.Value = 1f;

                    if(survivor.IsAlive && !item.survivor.IsAlive)
                    {
                        float distance = Vector3.Distance(this.survivor.Controller.transform.position, item.survivor.Controller.transform.position);
                        // The check is inclusive: at a Radius of 15, a dead survivor at exactly 15
                        // gets ExploAmountNear.
                        bool near = distance <= definition.Radius;
                        item.expBuff.Value = near ? definition.ExploAmountNear : definition.ExploAmountFar;
                        item.spBuff.Value = definition.SpeedAmount;
                    }

                    // All three final values are recomputed on every call, whether or not a value
                    // changed.
                    item.expBuffedFloat.UpdateFinalValue();
                    item.spBuffedFloat.UpdateFinalValue();
                    item.intBuffedFloat.UpdateFinalValue();
                }
            }

            public override void Destroy()
            {
                foreach(SurvivorBuff buff in survivors)
                {
                    buff.expBuffedFloat.RemoveBuff(buff.expBuff);
                    buff.spBuffedFloat.RemoveBuff(buff.spBuff);
                    // spBuff is removed from both stats it was added to.
                    buff.intBuffedFloat.RemoveBuff(buff.spBuff);
                }
                survivors.Clear();
                base.Destroy();
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor, this);
        }
    }
}
