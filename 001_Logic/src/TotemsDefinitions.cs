/*
 * Totem spawn point, totem item definition, abstract totem perk factory and prefab resources.
 * TotemDefinition holds perks, Horror and Range at Standard by default, and a variation count;
 * TotemResources supplies prefabs and materials.
 */
using System;
using UnityEngine;

public class TotemSpawnPointDefinition : SpawnPointDefinition
{
}

[CreateAssetMenu(menuName = ("Definitions/Totem Definition"))]
public class TotemDefinition : ItemDefinition
{
    public TotemPerk[] Perks;

    public SurvivorStatValues Horror = SurvivorStatValues.Standard;
    public SurvivorStatValues Range = SurvivorStatValues.Standard;

    public int ColorVariations = 1;
}

public abstract class TotemPerk : Perk
{
    /// <summary>
    /// Subclasses build the runtime perk bound to the monster's data.
    /// </summary>
    public abstract TotemPerkInstance CreateInstance(MonsterData monster);
}

[CreateAssetMenu(menuName = "Definitions/Totem Resources")]
public class TotemResources : ScriptableObject
{
    public GameObject Prefab;
    public GameObject PreviewPrefab;
    public Material[] ColorVariations;
}
