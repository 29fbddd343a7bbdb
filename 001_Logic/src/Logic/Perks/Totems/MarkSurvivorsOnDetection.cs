/*
 * Marks survivors whenever one of the monster's totems detects them. The Instance subscribes to
 * the monster controller's detection event when it is constructed. Its handler sets a mark lasting
 * Duration seconds on every survivor in the reported list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Logic.Perks.Totems {
    [CreateAssetMenu(menuName = "Definitions/Perks/Totems/MarkSurvivorsOnDetection")]
    public class MarkSurvivorsOnDetection : TotemPerk {
        public float Duration = 10f;

        public override string Description {
            get {
                return string.Format(base.Description, "[FFDD22]" + Duration + "[-]");
            }
        }

        public override TotemPerkInstance CreateInstance(MonsterData survivor) {
            return new Instance(survivor, this);
        }
        
        public class Instance : TotemPerkInstance {
            private MarkSurvivorsOnDetection definition;
            public Instance(MonsterData monster, MarkSurvivorsOnDetection definition) : base(monster) {
                this.definition = definition;
                monster.Controller.OnTotemDetectedSurvivors += Controller_OnTotemDetectedSurvivors;
            }

            /// <summary>
            /// Runs on each detection; every listed survivor gets SetMarked with the asset's
            /// Duration, and an empty list changes nothing.
            /// </summary>
            void Controller_OnTotemDetectedSurvivors(Totem obj, List<SurvivorController> detectedSurvivors) {
                foreach (var survivor in detectedSurvivors) {
                    survivor.Data.SetMarked(definition.Duration);
                }
            }
        }
    }
}
