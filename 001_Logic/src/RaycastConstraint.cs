/*
 * Pathfinding node filter that accepts a node only when no object on the occluder or collider
 * layers blocks a straight ray from the origin to it, with both ends raised one unit. The
 * constructor turns off the walkability, area, tag and distance limits and allows every graph, so
 * line of sight plus the base check decide.
 */
using Lorrevia;
using Lorrevia.Game;
using Pathfinding;
using UnityEngine;
using Logic;

internal class RaycastConstraint : NNConstraint
{
    private Vector3 origin;

    public RaycastConstraint(Vector3 origin)
    {
        this.origin = origin;

        constrainWalkability   = false;
        constrainArea          = false;
        constrainTags          = false;
        constrainDistance      = false;
        graphMask              = -1;
    }

    public override bool Suitable(GraphNode node)
    {
        Vector3 start = origin + new Vector3(0, 1, 0);
        Vector3 target = (Vector3) node.position + new Vector3(0, 1, 0);
        var direction = target - start;
        if (UnityEngine.Physics.Raycast(start, direction.normalized, direction.magnitude, 1 << GameGlobals.LayerOccluder | 1 << GameGlobals.LayerCollider)) return false;
        
        return base.Suitable(node);
    }
}
