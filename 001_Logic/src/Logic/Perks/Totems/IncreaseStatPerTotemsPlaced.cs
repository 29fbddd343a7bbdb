/*
 * Scales one monster stat by the number of totems on the stage. When the Instance is created, it
 * attaches one multiplicative buff, starting at the neutral value 1, to the stat. Update then
 * recomputes the buff's value only when the totem count changes, and asks the stat to refresh its
 * final value.
 */
using Lorrevia.Logic.Buffs;
using UnityEngine;
using System.Linq;

namespace Logic.Perks.Totems {
    [CreateAssetMenu(menuName = "Definitions/Perks/Totems/IncreaseStatPerTotemsPlaced")]
    public class IncreaseStatPerTotemsPlaced : TotemPerk {
        public MonsterData.BuffedStats Stat;
        public float MultiplierPerTotem = 0.1f;
        public float MultiplierPerTotemOverMax = 0.02f;
        public int MaxTotems = 10;
        public int MaxSoftCap = 30;

        public override string Description {
            get {
                // Shows MultiplierPerTotem as a whole percentage, so 0.1 shows as 10.
                return string.Format(base.Description, "[FFDD22]" + System.Math.Abs(Mathf.RoundToInt(MultiplierPerTotem*100)) + "[-]");
            }
        }

        public override TotemPerkInstance CreateInstance(MonsterData survivor) {
            return new Instance(survivor, this);
        }
        
        public class Instance : TotemPerkInstance {
            private BuffFloat buff;
            private BuffedFloat buffedFloat;
            private IncreaseStatPerTotemsPlaced definition;

            /// <summary>
            /// Starts at 0, matching the buff's initial value of 1, so nothing is recomputed while
            /// no totems exist.
            /// </summary>
            int lastTotemsPlaced;

            public Instance(MonsterData monster, IncreaseStatPerTotemsPlaced definition) : base(monster) {
                this.definition = definition;
                buff = new Lorrevia.Logic.Buffs.BuffFloat(BuffTypes.Multiplicative, 1);
                buffedFloat = monster.GetBuffedStat(definition.Stat);
                buffedFloat.AddBuff(buff);
            }

            public override void Update() {
                int total = StageScript.Instance.Totems.Count;
                if (total != lastTotemsPlaced) {
                    lastTotemsPlaced = total;
                    // The first MaxTotems totems count at the full rate, and the next ones up to
                    // MaxSoftCap count at the reduced rate. With the defaults and 15 totems: 1 +
                    // 10×0.1 + 5×0.02 = 2.1; the value peaks at 2.6 from 40 totems on.
                    int totalCounted = System.Math.Min(definition.MaxTotems, total);
                    int totalOverCounted = Mathf.Clamp(total - definition.MaxTotems, 0, definition.MaxSoftCap);
                    buff.Value = 1 + totalCounted * definition.MultiplierPerTotem + totalOverCounted * definition.MultiplierPerTotemOverMax;
                    buffedFloat.UpdateFinalValue();
                }
            }
        }
    }
}
