/*
 * Buffs one stat of the stage's monster while it is within Distance of any totem. The asset holds
 * the settings, and CreateInstance builds an Instance. The Instance's Update runs at most once per
 * second and re-adds one shared BuffFloat as a short temporary buff for each totem in range, so
 * the effect lapses soon after the monster moves away.
 */
using Lorrevia.Logic.Buffs;
using UnityEngine;

namespace Logic.Perks.Totems {
    [CreateAssetMenu(menuName = "Definitions/Perks/Totems/ChangeMonsterStatNearTotem")]
    public class ChangeMonsterStatNearTotem : TotemPerk {
        public MonsterData.BuffedStats Stat;
        public float Distance = 10;
        public float Multiplier = 1.1f;

        public const float Interval = 1f;
        /// <summary>
        /// At 1.1 s each temporary buff outlasts the 1 s check interval, so the next check comes
        /// before it ends.
        /// </summary>
        public const float Duration = Interval + 0.1f;

        public override string Description {
            get {
                // Placeholders get the distance, |100 - round(M*100)|, and the same percentage
                // computed from 1/M when M is 1 or less; M = 0.8 gives 20 and 25.
                return string.Format(base.Description, 
                   "[FFDD22]" + Distance + "[-]",
                   "[FFDD22]" + System.Math.Abs(100-Mathf.RoundToInt(Multiplier*100)) + "[-]",
                   "[FFDD22]" + System.Math.Abs(100-Mathf.RoundToInt((Multiplier > 1 ? Multiplier : 1/Multiplier)*100)) + "[-]"
                );
            }
        }

        public override TotemPerkInstance CreateInstance(MonsterData survivor) {
            return new Instance(survivor, this);
        }
        
        public class Instance : TotemPerkInstance {
            private BuffFloat buff;
            private ChangeMonsterStatNearTotem definition;

            int lastTotemsPlaced;
            float lastCheck;

            public Instance(MonsterData monster, ChangeMonsterStatNearTotem definition) : base(monster) {
                this.definition = definition;
                buff = new Lorrevia.Logic.Buffs.BuffFloat(BuffTypes.Multiplicative, definition.Multiplier);
            }

            public override void Update() {
                // lastCheck starts at 0, so the first check waits until Time.time reaches
                // Interval.
                if (Time.time - lastCheck < Interval) return;
                lastCheck = Time.time;


                var distanceSqr = definition.Distance * definition.Distance;

                foreach (var t in StageScript.Instance.Totems) {
                    var m = StageScript.Instance.Monster;

                    var totalDistanceSqr = (t.transform.position - m.transform.position).sqrMagnitude;
                    if (totalDistanceSqr < distanceSqr) {
                        m.Data.AddTemporaryBuff(m.Data.GetBuffedStat(definition.Stat), buff, Duration);

                    }
                }
            }
        }
    }
}
