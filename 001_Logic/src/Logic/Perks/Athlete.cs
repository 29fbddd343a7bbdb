/*
 * Survivor perk applied once, when the instance is created. It turns off sanity loss while running
 * and adds two permanent multiplicative buffs, one on running noise and one on tiredness.
 */
using UnityEngine;

using Lorrevia.Logic.Buffs;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Survivor/Athlete")]
    public class Athlete : SurvivorPerk 
	{
        public float Multiplier = 1f;
        public float TirednessMultiplier = 0.8f;

        public override string Description
        {
            get
            {
                // Only Multiplier appears in the text; TirednessMultiplier is not shown. A
                // Multiplier of 0.7 displays 30.
                return string.Format(base.Description, "[FFDD22]" + Mathf.Abs(100 - Mathf.RoundToInt(Multiplier * 100f)) + "[-]");
            }
        }

        public override SurvivorPerkInstance CreateInstance(SurvivorData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : SurvivorPerkInstance
        {
            public Instance(SurvivorData survivor, Athlete definition)
                : base(survivor)
            {
                survivor.LoseSanityWhenRunning = false;

                var newBuff = new BuffFloat(BuffTypes.Multiplicative, definition.Multiplier);
                var buffedFloat = survivor.GetBuffedStat(SurvivorData.BuffedStats.RunningNoiseFactor);
                buffedFloat.AddBuff(newBuff);

                // With the default TirednessMultiplier of 0.8, the tiredness factor is multiplied
                // by 0.8 through a buff that nothing here keeps or removes.
                survivor.GetBuffedStat(SurvivorData.BuffedStats.TirednessFactor).AddBuff(new BuffFloat(BuffTypes.Multiplicative, definition.TirednessMultiplier));
            }
        }
	}
}
