/*
 * Base perk asset whose title and description come from localization keys built from Id.
 */
using UnityEngine;

public abstract class Perk : ScriptableObject {
    public string Id;
    public bool AllowInClassicMode = true;

    public string Title {
        get {
            return Localization.Get("Perk_" + Id);
        }
    }

    public virtual string Description {
        get {
            return Localization.Get("Perk_" + Id + "_Description");
        }
    }
}
