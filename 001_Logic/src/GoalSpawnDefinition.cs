/*
 * Component that stores one LandmarkGoalSpawns value on its GameObject.
 */
using UnityEngine;

public class GoalSpawnDefinition : MonoBehaviour
{
    public LandmarkGoalSpawns Goal;
}
