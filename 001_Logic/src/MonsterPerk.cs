/*
 * Base for monster perks, each building an instance from MonsterData.
 */
using UnityEngine;
public abstract class MonsterPerk : Perk {
    public abstract MonsterPerkInstance CreateInstance(MonsterData monster);
}
