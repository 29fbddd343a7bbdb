/*
 * Monster perk that multiplies the chosen stats by a factor that grows each time a survivor goes
 * crazy, up to MaxTimes. One shared multiplicative buff is added to every listed stat, and each
 * OnCrazy event raises it and recomputes the stats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lorrevia.Logic.Buffs;
using System.Linq;

namespace Logic.Perks.Monster {
	
	[CreateAssetMenu(menuName = "Definitions/Perks/Monster/IncreaseStatOnCrazy")]
	public class IncreaseStatOnCrazy : MonsterPerk {
		public MonsterData.BuffedStats[] Stats;
		public float Multiplier = 0.1f;
		public int MaxTimes = 10;

		public override string Description {
			get {
				return String.Format(base.Description, "[FFDD22]" + Math.Abs(Mathf.RoundToInt(Multiplier * 100)) + "[-]");
			}
		}

		public override MonsterPerkInstance CreateInstance (MonsterData survivor) {
			return new Instance (survivor, this);
		}

		public class Instance : MonsterPerkInstance {
			private IncreaseStatOnCrazy definition;

			private BuffFloat buff;

			private int times;

			private List<BuffedFloat> buffedFloats = new List<BuffedFloat>();

			public Instance(MonsterData monster, IncreaseStatOnCrazy definition) : base(monster) {
				this.definition = definition;
				// Only survivors listed when the instance is built are subscribed; survivors added
				// later are not counted.
				foreach (var survivor in StageScript.Instance.Survivors) {
					survivor.Data.OnCrazy += Data_OnCrazy;
				}

				this.buff = new BuffFloat(BuffTypes.Multiplicative, 1);
				foreach (var stat in definition.Stats) {
					var buffedStat = monster.GetBuffedStat(stat);
					buffedStat.AddBuff(this.buff);
					this.buffedFloats.Add(buffedStat);
				}
			}
				
			void Data_OnCrazy () {
				// With the defaults, the third crazy event gives 1 + 3 * 0.1 = 1.3.
				times = Math.Min(definition.MaxTimes, times + 1);

				this.buff.Value = 1 + times * definition.Multiplier;

				// The stats must recompute for the new buff value to apply.
				foreach (var stat in this.buffedFloats) {
					stat.UpdateFinalValue ();
				}
			}
		}
	}
}
