/// <summary>
/// Holds the monster for a totem perk; Update does nothing unless a subclass overrides it.
/// </summary>
public abstract class TotemPerkInstance {
    protected MonsterData monster;

    protected TotemPerkInstance(MonsterData monster) {
        this.monster = monster;
    }

    public virtual void Update() {
        
    }
}
