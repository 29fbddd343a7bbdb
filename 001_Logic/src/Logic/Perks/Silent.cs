/*
 * Monster perk that, once when its instance is created, turns off roaming sounds. It also adds
 * multiplicative buffs to sprint speed and dizzy speed.
 */
using UnityEngine;

using Lorrevia.Logic.Buffs;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Monster/Silent")]
    public class Silent : MonsterPerk
    {
        public float SprintMultiplier = 1f;
        public float DizzySpeedMultiplier = 1f;

        public override string Description
        {
            get
            {
                // Only SprintMultiplier is formatted; DizzySpeedMultiplier does not appear in the
                // text. A SprintMultiplier of 0.9 shows 11, from 1/0.9 ≈ 1.111.
                string result = string.Format(base.Description, "[FFDD22]" + Mathf.Abs(100 - Mathf.RoundToInt((SprintMultiplier > 1f ? SprintMultiplier : 1f / SprintMultiplier) * 100f)) + "[-]");
                return result;
            }
        }

        public override MonsterPerkInstance CreateInstance(MonsterData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : MonsterPerkInstance
        {
            public Instance(MonsterData monster, Silent definition)
                : base(monster)
            {
                monster.EmitRoamingSounds = false;
                monster.GetBuffedStat(MonsterData.BuffedStats.SprintSpeed).AddBuff(new BuffFloat(BuffTypes.Multiplicative, definition.SprintMultiplier));

                // With the default of 1 the dizzy speed buff changes nothing until a different
                // value is set on the asset.
                monster.GetBuffedStat(MonsterData.BuffedStats.DizzySpeed).AddBuff(new BuffFloat(BuffTypes.Multiplicative, definition.DizzySpeedMultiplier));
            }
        }
    }
}
