/*
 * Monster perk that multiplies one stat by a factor based on how many totems are on the stage,
 * capped at MaxTotems. Update polls the count each call and touches the buff only when the capped
 * count changes.
 */
using System;
using UnityEngine;
using Lorrevia.Logic.Buffs;
using System.Linq;

namespace Logic.Perks.Monster {
	[CreateAssetMenu(menuName = "Definitions/Perks/Monster/IncreaseStatPerTotemsPlaced")]
	public class IncreaseStatPerTotemsPlaced : MonsterPerk {
		public MonsterData.BuffedStats Stat;
		public float MultiplierPerTotem = 0.1f;
		public int MaxTotems = 10;

		public override string Description {
			get {
				return String.Format(base.Description, "[FFDD22]" + Math.Abs(Mathf.RoundToInt(MultiplierPerTotem * 100)) + "[-]");
			}
		}

		public override MonsterPerkInstance CreateInstance (MonsterData survivor) {
			return new Instance (survivor, this);
		}

		public class Instance : MonsterPerkInstance {
			private BuffFloat buff;
			private BuffedFloat buffedFloat;

			private IncreaseStatPerTotemsPlaced definition;
			/// <summary>
			/// Starts at 0, which matches the buff's neutral value of 1, so nothing is recomputed
			/// until a totem exists.
			/// </summary>
			private int lastTotemsPlaced;

			public Instance(MonsterData monster, IncreaseStatPerTotemsPlaced definition) : base(monster) {
				this.definition = definition;

				this.buff = new BuffFloat(BuffTypes.Multiplicative, 1);
				this.buffedFloat = monster.GetBuffedStat(definition.Stat);
				this.buffedFloat.AddBuff(this.buff);
		}

			#region implemented abstract members of MonsterPerkInstance

			public override void Update () {
				// Counts every totem the stage holds, so the value also drops when totems
				// disappear. With the defaults, 12 totems cap to 10, giving 1 + 10 * 0.1 = 2.
				var totemsPlaced = Math.Min(this.definition.MaxTotems, StageScript.Instance.Totems.Count);

				if (totemsPlaced != this.lastTotemsPlaced) {
					this.buff.Value = 1 + totemsPlaced * definition.MultiplierPerTotem;
					this.lastTotemsPlaced = totemsPlaced;
					this.buffedFloat.UpdateFinalValue ();
				}
			}

			#endregion
		}
	}
}
