/*
 * Monster perk that multiplies the chosen stats by a factor that grows with each survivor the
 * monster catches, up to MaxTimes. The constructor adds one shared multiplicative buff to every
 * listed stat, and the catch handler raises that buff and then recomputes each stat.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lorrevia.Logic.Buffs;
using System.Linq;

namespace Logic.Perks.Monster {
	
	[CreateAssetMenu(menuName = "Definitions/Perks/Monster/IncreaseStatOnCatch")]
	public class IncreaseStatOnCatch : MonsterPerk {
		public MonsterData.BuffedStats[] Stats;
		public float Multiplier = 0.1f;
		public int MaxTimes = 10;

		public override string Description {
			get {
				// Shows the multiplier as a whole percentage without sign, so 0.1 and -0.1 both
				// show 10.
				return String.Format(base.Description, "[FFDD22]" + Math.Abs(Mathf.RoundToInt(Multiplier * 100)) + "[-]");
			}
		}

		public override MonsterPerkInstance CreateInstance (MonsterData survivor) {
			return new Instance (survivor, this);
		}

		public class Instance : MonsterPerkInstance {
			private IncreaseStatOnCatch definition;

			private BuffFloat buff;

			private int times;

			private List<BuffedFloat> buffedFloats = new List<BuffedFloat>();

			public Instance(MonsterData monster, IncreaseStatOnCatch definition) : base(monster) {
				this.definition = definition;
				this.monster.OnCatchSurvivor += Monster_OnCatchSurvivor;

				// Starts at 1, so the stats are unchanged until the first catch.
				this.buff = new BuffFloat(BuffTypes.Multiplicative, 1);
				foreach (var stat in definition.Stats) {
					var buffedStat = monster.GetBuffedStat(stat);
					buffedStat.AddBuff(this.buff);
					this.buffedFloats.Add(buffedStat);
				}
			}
				
			void Monster_OnCatchSurvivor (SurvivorData obj, bool wasLosingEndurance, SurvivorData.SurvivorStates previousState) {
				// A catch with no survivor data does not count.
				if (obj == null) {
					return;
				}
				// With the defaults, the 10th and every later catch give 1 + 10 * 0.1 = 2.
				times = Math.Min(definition.MaxTimes, times + 1);

				this.buff.Value = 1 + times * definition.Multiplier;

				// Each stat keeps its final value until told to recompute, so changing the buff
				// alone has no effect.
				foreach (var stat in this.buffedFloats) {
					stat.UpdateFinalValue ();
				}
			}
		}
	}
}
