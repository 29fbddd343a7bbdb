/*
 * Lowers a set of survivor stats as the monster places more totems. One multiplicative buff is
 * shared by every bound stat. When the Instance is created, that buff is attached to each listed
 * stat of each survivor then on the stage. Update recomputes the buff's value when the totem count
 * changes, then refreshes every bound stat.
 */
using Lorrevia.Logic.Buffs;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace Logic.Perks.Totems {
    [CreateAssetMenu(menuName = "Definitions/Perks/Totems/ReduceSurvivorStatPerTotemsPlaced")]
    public class ReduceSurvivorStatPerTotemsPlaced : TotemPerk {
        public SurvivorData.BuffedStats[] Stats;
        public float MultiplierPerTotem = 0.1f;
        public float MultiplierPerTotemOverMax = 0.02f;
        public int MaxTotems = 10;
        public int MaxSoftCap = 30;

        public override string Description {
            get {
                // Rounds the percentage to one decimal place, so 0.025 shows as 2.5.
                return string.Format(base.Description, "[FFDD22]" + System.Math.Abs(System.Math.Round(MultiplierPerTotem*100,1)) + "[-]");
            }
        }

        public override TotemPerkInstance CreateInstance(MonsterData survivor) {
            return new Instance(survivor, this);
        }
        
        public class Instance : TotemPerkInstance {
            public BuffFloat buff;
            
            private ReduceSurvivorStatPerTotemsPlaced definition;

            int lastTotemsPlaced;

            /// <summary>
            /// Holds one entry per survivor per stat, so Update can refresh each bound stat's final
            /// value.
            /// </summary>
            List<SurvivorBuff> survivors = new List<SurvivorBuff>();
            private struct SurvivorBuff {
                public SurvivorData survivor;
                public BuffedFloat buffedFloat;
            }

            public Instance(MonsterData monster, ReduceSurvivorStatPerTotemsPlaced definition) : base(monster) {
                this.definition = definition;
                buff = new Lorrevia.Logic.Buffs.BuffFloat(BuffTypes.Multiplicative, 1);

                // Only survivors present when the Instance is constructed are bound; survivors
                // added to the stage later get no buff from it.
                foreach (var s in StageScript.Instance.Survivors) {
                    var s2 = new SurvivorBuff();
                    s2.survivor = s.Data;
                    for(int i = 0 ; i < definition.Stats.Length ; i++) {
                        // SurvivorBuff is a struct, so each Add stores a copy that holds the
                        // current stat; reusing s2 across stats does not overwrite earlier
                        // entries.
                        s2.buffedFloat = s.Data.GetBuffedStat(definition.Stats[i]);
                        s2.buffedFloat.AddBuff(buff);
                        survivors.Add(s2);
                    }
                }
             }

            public override void Update() {
                int total = StageScript.Instance.Totems.Count;
                if (total != lastTotemsPlaced) {
                    lastTotemsPlaced = total;
                    // With the defaults and 5 totems the value is 1 - 5×0.1 = 0.5, which halves
                    // each stat; it reaches 0 at 10 totems.
                    int totalCounted = System.Math.Min(definition.MaxTotems, total);
                    int totalOverCounted = Mathf.Clamp(total - definition.MaxTotems, 0, definition.MaxSoftCap);
                    // Subtractive form of the per-totem formula; with defaults and 15 totems: 1 -
                    // 1.0 - 0.1 = -0.1, so it stops at 0 and never flips the stats' sign.
                    buff.Value = Mathf.Max(0f, 1 - totalCounted * definition.MultiplierPerTotem - totalOverCounted * definition.MultiplierPerTotemOverMax);
                    foreach(var b in survivors)
                        b.buffedFloat.UpdateFinalValue();
                }
            }
        }
    }
}
