/*
 * A pathfinding nearest-node constraint that rejects nodes too close to any survivor alive when it
 * was built. Walkability, area, tag and distance checks are turned off and all graphs are
 * searched; with teleportBehind set, nodes in front of a survivor must also clear a separate front
 * distance.
 */
using Pathfinding;
using UnityEngine;
using System.Collections.Generic;

internal class TeleportConstraint : NNConstraint
{
	private Int3[] playerPositions;
	private List<Vector3> playerOrientations; 

	private int playerPositionLength;
	private float minSqrDistance;
	private float minSqrDistanceFront;
	private bool teleportBehind;

	public TeleportConstraint(float minDistance, bool teleportBehind, float frontDistance)
	{
		constrainWalkability = false;
		constrainArea = false;
		constrainTags = false;
		constrainDistance = false;
		graphMask = -1;

		List<Int3> playerPosList = new List<Int3>();
		this.teleportBehind = teleportBehind;

		if (teleportBehind)
		{
			playerOrientations = new List<Vector3>();
		}

		// Positions and facings are captured once here, so later survivor movement does not change
		// the result.
		foreach (SurvivorController survivor in StageScript.Instance.Survivors)
		{
			if (!survivor.Data.IsAlive)
				continue;

			playerPosList.Add(new Int3(survivor.transform.position));

			if (teleportBehind)
			{
				playerOrientations.Add(survivor.transform.forward);
			}
		}

		playerPositions = playerPosList.ToArray();
		playerPositionLength = playerPositions.Length;

		minSqrDistance = minDistance * minDistance;
		minSqrDistanceFront = frontDistance * frontDistance;
	}

	public override bool Suitable(GraphNode node)
	{
		for (int i = 0; i < playerPositionLength; ++i)
		{
			// The node-to-survivor offset is converted back to world units before squaring.
			Vector3 dist = (Vector3)(node.position - playerPositions[i]);

			float sqrMagnitude = dist.sqrMagnitude;

			if (teleportBehind)
			{
				// A positive dot product puts the node in front of the survivor, where
				// frontDistance applies as well. Example: minDistance 5, frontDistance 15: a node
				// 10 units ahead is rejected, one 10 units behind passes.
				if (Vector3.Dot(playerOrientations[i], dist) > 0)
				{
					if (sqrMagnitude < minSqrDistanceFront)
						return false;
				}
			}

			if (sqrMagnitude < minSqrDistance)
				return false;
		}

		return base.Suitable(node);
	}
}
