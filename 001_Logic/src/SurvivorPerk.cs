/*
 * Abstract survivor perk whose subclasses create a runtime perk instance for a given survivor's
 * data.
 */
using UnityEngine;

public abstract class SurvivorPerk : Perk
{
    public abstract SurvivorPerkInstance CreateInstance(SurvivorData survivor);
}
