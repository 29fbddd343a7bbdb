/*
 * Survivor perk that places a neutral multiplicative buff on one stat of every other survivor in
 * the stage. Each Update then sets each of those buffs to Multiplier or back to 1, depending on
 * how far that survivor stands from the owner. Each entry records which buff went onto which
 * BuffedFloat, so Update can recompute it and Destroy can remove it from the same stat. The
 * survivor list is read from StageScript only once, in the constructor.
 */
using UnityEngine;
using System.Collections.Generic;

using Lorrevia.Logic.Buffs;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Change Other Survivor Stats Based On Distance To Survivor")]
    class ChangeOtherSurvivorStatsBasedOnDistanceToSurvivor : SurvivorPerk
    {
        public enum EnableTypes
        {
            ActiveWhenClose = 0,
            ActiveWhenFar = 1,
        }

        public EnableTypes EnableType;
        public SurvivorData.BuffedStats Stat;
        public float Distance = 10f;
        public float Multiplier = 1f;

        public override string Description
        {
            get
            {
                // Placeholders: {0} is Distance, {1} is the plain percent (0.8 gives 20) and {2}
                // is the inverted percent (0.8 gives 25).
                string result = string.Format(base.Description, "[FFDD22]" + Distance + "[-]", "[FFDD22]" + Mathf.Abs(100 - Mathf.RoundToInt(Multiplier * 100f)) + "[-]", "[FFDD22]" + Mathf.Abs(100 - Mathf.RoundToInt((Multiplier > 1f ? Multiplier : 1f / Multiplier) * 100f)) + "[-]");
                return result;
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : SurvivorPerkInstance
        {
	        private ChangeOtherSurvivorStatsBasedOnDistanceToSurvivor definition;
            /// <summary>
            /// Holds one entry per other survivor present at creation; survivors that join the
            /// stage later get no buff from this instance.
            /// </summary>
            List<SurvivorBuff> survivors = new List<SurvivorBuff>();

            public Instance(SurvivorData survivor, ChangeOtherSurvivorStatsBasedOnDistanceToSurvivor definition)
                : base(survivor)
            {
                this.definition = definition;

                foreach (SurvivorController s in StageScript.Instance.Survivors)
                {
                    if (survivor.Controller == s)
                    {
                        continue;
                    }

                    SurvivorBuff sBuff = new SurvivorBuff();
                    sBuff.survivor = s.Data;
                    // Starts at 1 so the stat is unchanged until the first Update decides.
                    sBuff.buff = new BuffFloat(BuffTypes.Multiplicative, 1f);
                    sBuff.buffedFloat = s.Data.GetBuffedStat(definition.Stat);
                    sBuff.buffedFloat.AddBuff(sBuff.buff);

                    survivors.Add(sBuff);
                }
            }

            public override void Update()
            {
                foreach (SurvivorBuff s in survivors)
                {
                    if (s.survivor == null)
                    {
                        continue;
                    }

                    if (s.survivor.Controller == null)
                    {
                        continue;
                    }

                    // Reset every frame so a survivor that moves out of range, or dies, falls back
                    // to the neutral value.
                    s.buff.Value = 1f;

                    if (survivor.IsAlive && s.survivor.IsAlive)
                    {
                        float distance = Vector3.Distance(survivor.Controller.transform.position, s.survivor.Controller.transform.position);

                        bool enabled;
                        if (definition.EnableType == EnableTypes.ActiveWhenClose)
                        {
                            enabled = distance <= definition.Distance;
                        }
                        else
                        {
                            // A gap of exactly Distance counts as close. With Distance 10, a gap
                            // of 10 enables ActiveWhenClose and not ActiveWhenFar.
                            enabled = distance > definition.Distance;
                        }

                        if (enabled)
                        {
                            s.buff.Value = definition.Multiplier;
                        }
                    }

                    // Recomputes the stat after the buff value may have changed. Entries skipped
                    // above keep their last computed value.
                    s.buffedFloat.UpdateFinalValue();
                }

            }

            public override void Destroy()
            {
                foreach (SurvivorBuff s in survivors)
                {
                    s.buffedFloat.RemoveBuff(s.buff);
                }

                // Clearing after removal means a second Destroy finds no entries to remove again.
                survivors.Clear();

                base.Destroy();
            }

            /// <summary>
            /// This is a struct, but its fields are references, so the copies made by foreach still
            /// point at the same buff and stat.
            /// </summary>
            private struct SurvivorBuff
            {
                public SurvivorData survivor;
                public BuffFloat buff;
                public BuffedFloat buffedFloat;
            }
        }
    }
}
