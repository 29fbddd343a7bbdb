/*
 * Asset holding a clothing's prefab, footstep set and voice pack, loaded by path from the clothing
 * resources folder.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Clothing Resources")]
public class ClothingResources : ScriptableObject
{
    public GameObject Prefab;
    public CharacterFootsteps Footsteps;
    public GameObject VoicePack;
}
