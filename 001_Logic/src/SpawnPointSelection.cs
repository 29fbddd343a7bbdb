/*
 * Serializable pair naming a spawn point by group and index; the single-argument constructor sets
 * SpawnGroup to -1.
 */
using System;
using UnityEngine;

[Serializable]
public class SpawnPointSelection {

    public int SpawnGroup;
    public int SpawnIndex;

    public SpawnPointSelection() { }

    public SpawnPointSelection(int spawnIndex) {
        this.SpawnGroup = -1;
        this.SpawnIndex = spawnIndex;
    }

    public SpawnPointSelection(int spawnGroup, int spawnIndex) {
        this.SpawnGroup = spawnGroup;
        this.SpawnIndex = spawnIndex;
    }
}
