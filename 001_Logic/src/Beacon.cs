/*
 * A special highlighted for the monster out to a distance of 1000, and not interactable by
 * survivors or ghosts. Its Awake and Start do nothing.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Beacon : Special
{
    public override SpecialTypes SpecialType { get { return Special.SpecialTypes.Beacon; } }
    public override bool IsSurvivorInteractable { get { return false; } }

    public override bool IsGhostInteractable { get { return false; } }

    public override bool HighlightForMonster { get { return true; } }
    public override float HighlightDistance { get { return 1000; } }


    void Awake(){
    }

    // Use this for initialization
    void Start()
    {
    }
}
