/*
 * Asset holding a flashlight's prefab, a source material and its color variation materials.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Flashlight Resources")]
public class FlashlightResources : ScriptableObject
{
    public GameObject Prefab;

    public Material ColorVariationSource;
    public Material[] ColorVariations;
}
