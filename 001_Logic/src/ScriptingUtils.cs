using System;
using UnityEngine;
using Lorrevia.Utils;
using Lorrevia.Logic.Buffs;
using System.Collections.Generic;

public static class ScriptingUtils {
    /// <summary>
    /// Returns the closest living survivor other than the given one. With none, it returns null and
    /// distance is float.MaxValue.
    /// </summary>
    public static SurvivorController GetNearestSurvivorAlive(SurvivorController survivor, out float distance) {
        float maxDist = float.MaxValue;
        SurvivorController nearest = null;
        foreach(SurvivorController sc in StageScript.Instance.Survivors) {
            if(sc == survivor) { continue; }
            if(sc.Data.IsAlive == false) { continue; }
            float dist = Vector3.Distance(sc.transform.position, survivor.transform.position);
            if(dist < maxDist) {
                maxDist = dist;
                nearest = sc;
            }
        }
        distance = maxDist;
        return nearest;
    }
    
    /// <summary>
    /// Overwrites each entry of previousPoints in place. On input an entry is a direction from p;
    /// on output it is a graph point spaced from the entries placed before it.
    /// </summary>
    public static void GetPointsAroundPoint (Vector3 p, Pathfinding.IRaycastableGraph g, List<Vector3> previousPoints, float radius, float clearanceRadius) {
        if (g == null) throw new System.ArgumentNullException("g");

        var gg = g as Pathfinding.NavGraph;
        if (gg == null) throw new System.ArgumentException("g is not a NavGraph");

        // This flag is switched off for the nearest-node searches below and put back after the
        // loop.
        bool hitOnlyXZ = ((Pathfinding.RecastGraph)(object)gg).nearestSearchOnlyXZ;
        ((Pathfinding.RecastGraph)(object)gg).nearestSearchOnlyXZ = false;
        Pathfinding.NNInfo nn = gg.GetNearestForce (p, Pathfinding.NNConstraint.Default );
        p = nn.constClampedPosition;
        if (nn.node == null) {
            return;
        }

        //The amount we will increment the distance for each attempt
        radius = Mathf.Max(radius, 1.4142f*clearanceRadius*Mathf.Sqrt(previousPoints.Count));
        // Squared so it can be compared with sqrMagnitude without a square root.
        clearanceRadius *= clearanceRadius;

        for (int i=0;i<previousPoints.Count;i++) {
            Vector3 randomDirection = previousPoints[i];
            float magn = randomDirection.magnitude;
            // A zero entry stays zero, so its first candidate is p itself.
            if (magn > 0) randomDirection /= magn;
            float incrementStep = radius;

            randomDirection *= incrementStep;

            bool found = false;

            int tries = 0;
            Vector3 candidatePosition;

            do {
                candidatePosition = p + randomDirection;

                //Check points along the line from p to candidatePosition
                //Take the closest one that is not too close to the other points
                for (float w = 0.1f; w <= 1f; w += 0.05f) {
                    Vector3 cp = (candidatePosition - p) * w + p;

                    cp = gg.GetNearestForce (cp, Pathfinding.NNConstraint.Default ).constClampedPosition;

                    found = true;
                    //Make sure it is not too close to any other point
                    for (int j=0;j<i;j++) {
                        if ((previousPoints [j] - cp).sqrMagnitude < clearanceRadius) {
                            found = false;
                            break;
                        }
                    }

                    //Save the point
                    if (found) {
                        previousPoints[i] = cp;
                        break;
                    }
                }

                if (!found) {
                    //Try again with another direction and increased distance
                    if (tries > 8) {
                        //Give up. This should never really happen
                        //but it is better to add overlapping points than to hang the system altogether
                        found = true;
                    } else {
                        // Each retry loosens spacing by 10%, and the looser value carries over to
                        // the later points.
                        clearanceRadius *= 0.9f;
                        randomDirection = UnityEngine.Random.onUnitSphere*Mathf.Lerp(incrementStep, radius, tries/5);
                        // Keeps the retry direction on the horizontal plane.
                        randomDirection.y = 0;
                        tries++;
                    }
                }
            } while (!found);
        }

        ((Pathfinding.RecastGraph)(object)gg).nearestSearchOnlyXZ = hitOnlyXZ;
    }
}
