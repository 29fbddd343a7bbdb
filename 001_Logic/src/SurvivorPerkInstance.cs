/// <summary>
/// Base for per-survivor perk state, holding the owner's data and offering empty Update and Destroy
/// hooks.
/// </summary>
public abstract class SurvivorPerkInstance
{
    protected SurvivorData survivor;

    protected SurvivorPerkInstance(SurvivorData survivor)
    {
        this.survivor = survivor;
    }

    public virtual void Update()
    {
    }

    public virtual void Destroy()
    {
    }
}
