/*
 * First-person input variant whose Update is overridden to do nothing, so the base per-frame
 * handling does not run; SetMovement stores a RemoteEntityMovement reference.
 */
using Lorrevia;
using Lorrevia.Game;
using UnityEngine;
using Pathfinding;
using Logic;

internal class RemoteFirstPersonInput : MilkFirstPersonInput
{
    RemoteEntityMovement movement;

    public RemoteFirstPersonInput() {
    }

    public void SetMovement(RemoteEntityMovement movement) {
        this.movement = movement;
    }

    protected override void Update()
    {
    }
}
