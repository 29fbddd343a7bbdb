/*
 * Buffs one stat of every living survivor who stands within Distance of any totem. The Instance
 * shares a single multiplicative BuffFloat and, at most once per second, re-adds it as a temporary
 * buff of Duration seconds for each totem and survivor pair in range. Survivors who leave all
 * totems lose the effect shortly after.
 */
using Lorrevia.Logic.Buffs;
using Lorrevia.Utils;
using UnityEngine;

namespace Logic.Perks.Totems {
    [CreateAssetMenu(menuName = "Definitions/Perks/Totems/ChangeSurvivorStatNearTotem")]
    public class ChangeSurvivorStatNearTotem : TotemPerk {
        public float Distance = 10;
        public float Multiplier = 1.1f;
        public SurvivorData.BuffedStats Stat = SurvivorData.BuffedStats.Bravery;

        public const float Interval = 1f;
        /// <summary>
        /// Slightly longer than Interval, so a survivor who stays in range is re-buffed before the
        /// previous buff ends.
        /// </summary>
        public const float Duration = Interval + 0.1f;

        public override string Description {
            get {
                // Placeholders get the distance, |100 - round(M*100)|, and the same percentage
                // from 1/M when M is 1 or less; M = 0.5 gives 50 and 100.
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
            private ChangeSurvivorStatNearTotem definition;

            int lastTotemsPlaced;
            float lastCheck;

            public Instance(MonsterData monster, ChangeSurvivorStatNearTotem definition) : base(monster) {
                this.definition = definition;
                buff = new Lorrevia.Logic.Buffs.BuffFloat(BuffTypes.Multiplicative, definition.Multiplier);
            }

            public override void Update() {
                // lastCheck starts at 0, so nothing is applied until Time.time reaches Interval.
                if (Time.time - lastCheck < Interval) return;
                lastCheck = Time.time;

                var distanceSqr = definition.Distance * definition.Distance;

                foreach (var t in StageScript.Instance.Totems) {
                    foreach (var s in StageScript.Instance.Survivors) {
                        if(!s.Data.IsAlive) continue;
                        // Squared lengths are compared against the squared Distance, so no square
                        // root is taken per pair.
                        var totalDistanceSqr = (t.transform.position - s.transform.position).sqrMagnitude;
                        if (totalDistanceSqr < distanceSqr) {
                            s.Data.AddTemporaryBuff(s.Data.GetBuffedStat(definition.Stat), buff, Duration);

                        }
                    }
                }
            }
        }
    }
}
