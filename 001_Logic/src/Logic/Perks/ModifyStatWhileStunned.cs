/*
 * Monster perk that records the time of the monster's last OnFlashed event. For Duration seconds
 * after that event it sets a multiplicative buff on one monster stat to Multiplier. Update
 * recomputes that stat every frame.
 */
using UnityEngine;
using Lorrevia.Logic.Buffs;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Monster/ModifyStatWhileStunned")]
    public class ModifyStatWhileStunned : MonsterPerk
    {
        public MonsterData.BuffedStats Stat;
        public float Multiplier = 1f;
        public float Duration = 5f;

        public override string Description
        {
            get
            {
                return string.Format(base.Description, "[FFDD22]" + Duration + "[-]", "[FFDD22]" + Mathf.Abs(100 - Mathf.RoundToInt((Multiplier > 1f ? Multiplier : 1f / Multiplier) * 100f)) + "[-]");
            }
        }

        public override MonsterPerkInstance CreateInstance(MonsterData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : MonsterPerkInstance
        {
            BuffFloat buff;
            BuffedFloat buffedFloat;
            ModifyStatWhileStunned definition;
            /// <summary>
            /// Far enough in the past that Time.time minus this value exceeds Duration from the
            /// start, so the buff begins off unless Duration is above about 1000 seconds.
            /// </summary>
            float lastEnabled = -1000f;

            public Instance(MonsterData monster, ModifyStatWhileStunned definition)
                : base(monster)
            {
                this.definition = definition;

                buff = new BuffFloat(BuffTypes.Multiplicative, 1f);
                buffedFloat = monster.GetBuffedStat(definition.Stat);
                buffedFloat.AddBuff(buff);

                monster.OnFlashed += monster_OnFlashed;
            }

            void monster_OnFlashed(SurvivorData obj)
            {
                // A new flash restarts the window from now rather than adding to what is left.
                lastEnabled = Time.time;
            }

            public override void Update()
            {
                buff.Value = 1f;
                // With Duration 5 and a flash at 20 s, the buff applies until just before 25 s; at
                // 25 the comparison is false.
                if (Time.time - lastEnabled < definition.Duration)
                {
                    buff.Value = definition.Multiplier;
                }

                buffedFloat.UpdateFinalValue();
            }
        }
    }
}
