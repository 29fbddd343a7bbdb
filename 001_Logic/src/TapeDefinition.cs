/*
 * Marks a tape group as landmark or not (landmark by default) and gives tapes their own goal spawn
 * definition type.
 */
using UnityEngine;

public class TapeGroupDefinition : MonoBehaviour
{
    public bool IsLandmark = true;
}

public class TapeSpawnDefinition : GoalSpawnDefinition
{
}
