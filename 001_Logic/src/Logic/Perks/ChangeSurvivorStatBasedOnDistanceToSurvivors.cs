/*
 * Survivor perk that buffs the owner's own stats depending on how far away the nearest living
 * survivor is. One shared multiplicative buff is added to every listed stat at creation. Each
 * Update sets that buff to Multiplier or 1 and then recomputes those stats.
 */
using UnityEngine;

using Lorrevia.Logic.Buffs;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Change Stat Based On Distance To Other Survivors")]
    class ChangeSurvivorStatBasedOnDistanceToSurvivors : SurvivorPerk
    {
        public enum EnableTypes
        {
            ActiveWhenClose = 0,
            ActiveWhenFar = 1,
        }

        public EnableTypes EnableType;
        public SurvivorData.BuffedStats[] Stats;
        public float Distance = 10f;
        public float Multiplier = 1f;

        public override string Description
        {
            get
            {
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
	        /// <summary>
	        /// A single buff object is shared by all stats in Stats, so one value change affects
	        /// them all.
	        /// </summary>
	        private BuffFloat buff;
            private BuffedFloat[] buffedFloats;
	        private ChangeSurvivorStatBasedOnDistanceToSurvivors definition;

            public Instance(SurvivorData survivor, ChangeSurvivorStatBasedOnDistanceToSurvivors definition)
                : base(survivor)
	        {
		        this.definition = definition;

		        buff = new BuffFloat(BuffTypes.Multiplicative, 1f);
		        // Stats must be set, because its length sizes this array; an empty array gives a
		        // perk that changes nothing.
		        buffedFloats = new BuffedFloat[definition.Stats.Length];
		        for (int i = 0; i < definition.Stats.Length; i++)
		        {
			        buffedFloats[i] = survivor.GetBuffedStat(definition.Stats[i]);
			        buffedFloats[i].AddBuff(buff);
		        }
	        }

            public override void Update()
            {
                // Reset first, so a dead owner or a stage with no living survivors leaves the
                // stats neutral.
                buff.Value = 1f;

                if (survivor.IsAlive && StageScript.Instance.AliveSurvivorsCount >= 1)
                {
                    float distance;

                    // This default applies when no nearest survivor is returned: the far mode
                    // counts as active and the close mode as inactive.
                    bool enabled = definition.EnableType == EnableTypes.ActiveWhenFar;

                    SurvivorController s = ScriptingUtils.GetNearestSurvivorAlive(survivor.Controller, out distance);

                    if (s != null)
                    {
                        if (definition.EnableType == EnableTypes.ActiveWhenClose)
                        {
                            enabled = distance <= definition.Distance;
                        }
                        else
                        {
                            // With Distance 10, a nearest survivor 12 away enables ActiveWhenFar.
                            // A survivor at exactly 10 enables ActiveWhenClose instead.
                            enabled = distance > definition.Distance;
                        }
                    }

                    if (enabled)
                    {
                        buff.Value = definition.Multiplier;
                    }
                }

                // Runs every frame, even when the buff value did not change.
                for (int i = 0; i < buffedFloats.Length; i++)
                {
                    buffedFloats[i].UpdateFinalValue();
                }
            }
        }
    }
}
