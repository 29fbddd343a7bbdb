/*
 * Monster perk that multiplies one stat by a factor based on how many times the monster has been
 * flashed. The buff is rebuilt on each OnFlashed event from the monster's running flash count.
 */
using System;
using UnityEngine;
using Lorrevia.Logic.Buffs;

namespace Logic.Perks.Monster {
	[CreateAssetMenu(menuName = "Definitions/Perks/Monster/IncreaseStatPerStuns")]
	public class IncreaseStatPerStuns : MonsterPerk {
		public MonsterData.BuffedStats Stat;
		public float MultiplierPerStun = 0.05f;
		public int MaxStuns = 20;

		public override string Description {
			get {
				return String.Format(base.Description, "[FFDD22]" + Math.Abs(Mathf.RoundToInt(MultiplierPerStun * 100)) + "[-]");
			}
		}

		public override MonsterPerkInstance CreateInstance (MonsterData survivor) {
			return new Instance (survivor, this);
		}

		public class Instance : MonsterPerkInstance {
			private BuffFloat buff;
			private BuffedFloat buffedFloat;

			private IncreaseStatPerStuns definition;

			public Instance(MonsterData monster, IncreaseStatPerStuns definition) : base(monster) {
				this.definition = definition;

				// Starts at 1 and stays there until the next flash event, even if the monster was
				// flashed before this instance was built.
				this.buff = new BuffFloat(BuffTypes.Multiplicative, 1);
				this.buffedFloat = monster.GetBuffedStat(definition.Stat);
				this.buffedFloat.AddBuff(this.buff);

				monster.OnFlashed += monster_OnFlashed;
			}

			void monster_OnFlashed (SurvivorData obj) {
				// The value comes from the monster's own flash count, so stuns before this
				// instance existed also count. Capped at MaxStuns, so with the defaults 30 flashes
				// at 0.05 give 2.
				this.buff.Value = 1 + Math.Min(definition.MaxStuns, monster.TimesFlashed) * definition.MultiplierPerStun;
				// Recomputes the stat so the new buff value takes effect.
				this.buffedFloat.UpdateFinalValue ();
			}
		}
	}
}
