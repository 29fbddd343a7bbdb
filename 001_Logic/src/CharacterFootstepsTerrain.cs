using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Footstep helper using terrain - used instead of CharacterFootsteps if you don't have per-texture
/// materials assigned and you are using Terrain... or you don't want to make a lot of mess in your TerrainData
/// and rather assign it via Inspector...
/// </summary>
[RequireComponent(typeof(CharacterFootsteps))]
public class CharacterFootstepsTerrain : MonoBehaviour
{
    /// <summary>
    /// Per-texture material (indice maps to terrain layer index, values map to CharacterFootsteps material id's).
    /// </summary>
    public int[] TerrainMaterials;

    /// <summary>
    /// Subscribes on Start, so footsteps before then use the default path.
    /// </summary>
    CharacterFootsteps footsteps;

    private void Start()
    {
        footsteps = GetComponent<CharacterFootsteps>();
        // Subscribing replaces the default surface lookup for every footstep, not only on terrain.
        footsteps.OnOverrideFootstep += Footsteps_OnOverrideFootstep;
    }

    private void Footsteps_OnOverrideFootstep(Collider collider, Vector3 hitPoint)
    {
        // does collider suit us - is it terrain and is terrain defined?
        TerrainCollider tc = collider as TerrainCollider;
        // Non-terrain hits, or no mapping configured, fall back to the normal material lookup.
        if (TerrainMaterials == null || TerrainMaterials.Length <= 0 || tc == null)
        {
            footsteps.PerformFootstep(collider.sharedMaterial, hitPoint);
            return;
        }

        int textureIndex = TerrainUtils.GetMainTexture(hitPoint);
        // Out-of-range texture indices fall back to the nearest mapped layer.
        textureIndex = Mathf.Clamp(textureIndex, 0, TerrainMaterials.Length - 1);

        // perform footstep
        footsteps.PerformFootstep(footsteps.FootstepList[TerrainMaterials[textureIndex]].Material, hitPoint);
    }
}
