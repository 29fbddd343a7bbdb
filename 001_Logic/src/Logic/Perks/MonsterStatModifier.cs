/*
 * Monster perk that, when its instance is created, adds one permanent multiplicative buff of
 * Multiplier to a single monster stat. The instance adds no Update behaviour.
 */
using UnityEngine;

using Lorrevia.Logic.Buffs;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Monster/MonsterStatModifier")]
	public class MonsterStatModifier : MonsterPerk 
	{
        public MonsterData.BuffedStats Stat;
        public float Multiplier = 1f;

        public override string Description
        {
            get
            {
                // Unlike most perks here, {0} is the inverted percent and {1} is the plain one. A
                // Multiplier of 0.8 yields 25 and 20.
                return string.Format(base.Description, "[FFDD22]" + Mathf.Abs(100 - Mathf.RoundToInt((Multiplier > 1f ? Multiplier : 1f / Multiplier) * 100f)) + "[-]", "[FFDD22]" + Mathf.Abs(100 - Mathf.RoundToInt(Multiplier * 100f)) + "[-]");
            }
        }

        public override MonsterPerkInstance CreateInstance(MonsterData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : MonsterPerkInstance
        {
            MonsterStatModifier definition;
            public Instance(MonsterData monster, MonsterStatModifier definition)
                : base(monster)
            {
                this.definition = definition;

                var newBuff = new BuffFloat(BuffTypes.Multiplicative, definition.Multiplier);
                var buffedFloat = monster.GetBuffedStat(definition.Stat);

                // No reference to the buff is kept, so this instance never removes it.
                buffedFloat.AddBuff(newBuff);
            }
        }
	}
}
