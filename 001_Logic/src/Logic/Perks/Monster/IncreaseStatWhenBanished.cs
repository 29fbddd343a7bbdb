/*
 * Monster perk that multiplies the chosen stats by a factor that grows each time the monster is
 * teleported away for certain reasons, up to MaxTimes. One shared multiplicative buff is added to
 * every listed stat, and the teleport handler raises it and recomputes the stats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lorrevia.Logic.Buffs;
using System.Linq;

namespace Logic.Perks.Monster {
	
	[CreateAssetMenu(menuName = "Definitions/Perks/Monster/IncreaseStatWhenBanished")]
	public class IncreaseStatWhenBanished : MonsterPerk {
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
			private IncreaseStatWhenBanished definition;

			private BuffFloat buff;

			private int times;

			private List<BuffedFloat> buffedFloats = new List<BuffedFloat>();

			public Instance(MonsterData monster, IncreaseStatWhenBanished definition) : base(monster) {
				this.definition = definition;
				this.monster.OnTeleport += monster_OnTeleport;

				this.buff = new BuffFloat(BuffTypes.Multiplicative, 1);
				foreach (var stat in definition.Stats) {
					var buffedStat = monster.GetBuffedStat(stat);
					buffedStat.AddBuff(this.buff);
					this.buffedFloats.Add(buffedStat);
				}
			}
				
			/// <summary>
			/// Only Light, Goal, Flashbang and Explode teleports count; any other reason leaves the
			/// buff as it is.
			/// </summary>
			void monster_OnTeleport (MonsterData.TeleportReason obj) {
				switch (obj) {
				case MonsterData.TeleportReason.Light:
				case MonsterData.TeleportReason.Goal:
				case MonsterData.TeleportReason.Flashbang:
				case MonsterData.TeleportReason.Explode:
					// With the defaults, the 4th counted teleport gives 1 + 4 * 0.1 = 1.4, and the
					// cap holds the value at 2 from the 10th onward.
					times = Math.Min(definition.MaxTimes, times + 1);

					this.buff.Value = 1 + times * this.definition.Multiplier;

					// Recomputes every listed stat so the shared buff's new value applies.
					foreach (var stat in this.buffedFloats) {
						stat.UpdateFinalValue ();
					}
					break;
				}
			}
		}
	}
}
