/*
 * Monster perk that bundles other monster perks. Its description joins theirs line by line. Its
 * instance creates one child instance per perk and forwards Update to each child in order.
 */
using UnityEngine;

namespace Logic.Perks
{
    [CreateAssetMenu(menuName = "Definitions/Perks/Monster/PerkGroup")]
	public class MonsterPerkGroup : MonsterPerk 
	{
        public MonsterPerk[] Perks;

        public override string Description
        {
            get
            {
                string result = string.Empty;
                for (int i = 0; i < Perks.Length; i++)
                {
                    // A newline goes only between entries, so an empty Perks array gives an empty
                    // string and a single perk gives its text alone.
                    if (i > 0)
                    {
                        result += "\n";
                    }
                    result += Perks[i].Description;
                }
                return result;
            }
        }

        public override MonsterPerkInstance CreateInstance(MonsterData survivor)
        {
            return new Instance(survivor, this);
        }

        public class Instance : MonsterPerkInstance
        {
            MonsterPerkInstance[] instances;
            public Instance(MonsterData monster, MonsterPerkGroup definition)
                : base(monster)
            {
                this.instances = new MonsterPerkInstance[definition.Perks.Length];
                for (int i = 0; i < definition.Perks.Length; i++)
                {
                    // Children are built in array order against the same monster.
                    instances[i] = definition.Perks[i].CreateInstance(monster);
                }
            }

            public override void Update()
            {
                for (int i = 0; i < instances.Length; i++)
                {
                    // Children update in the order they were listed.
                    instances[i].Update();
                }
            }
        }
    }
}
