/*
 * Component with no members; MonsterSpawnPointDefinition extends it with an index.
 */
using UnityEngine;

public class SpawnPointDefinition : MonoBehaviour {
}
