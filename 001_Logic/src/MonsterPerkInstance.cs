using UnityEngine;

/// <summary>
/// Base for runtime monster perk effects that holds the affected monster; Update does nothing
/// unless a subclass overrides it.
/// </summary>
public abstract class MonsterPerkInstance
{
    protected MonsterData monster;

    protected MonsterPerkInstance(MonsterData monster)
    {
        this.monster = monster;
    }

    public virtual void Update()
    {
    }
}
