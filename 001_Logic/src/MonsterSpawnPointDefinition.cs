/*
 * Monster spawn marker with an index the inspector limits to 0–20.
 */
using UnityEngine;

public class MonsterSpawnPointDefinition : SpawnPointDefinition {
	[Tooltip("Index of the spawn point"),Range(0, 20)]
	public int Index;
}
