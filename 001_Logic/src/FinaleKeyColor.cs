/*
 * Tints every child mesh of a finale key by the local survivor's state: alive, a ghost that can
 * still open finale keys, or a ghost that cannot. The script disables itself unless a stage exists
 * and the local character is a survivor. It recolors once at start and again on the survivor's
 * respawn-as-ghost and finale-key-opened events.
 */
using UnityEngine;

internal class FinaleKeyColor : MonoBehaviour
{
    public Color AliveColor;
    public Color GhostAvailableColor;
    public Color GhostConsumedColor;

    MeshRenderer[] meshes;
    SurvivorController survivor;

    void Start()
    {
        if (!BaseStageScript.HasInstance)
        {
            this.enabled = false;
            return;
        }

        if (!StageScript.Instance.HasLocalCharacter)
        {
            this.enabled = false;
            return;
        }

        if (!StageScript.Instance.LocalCharacter.IsSurvivor)
        {
            this.enabled = false;
            return;
        }

        survivor = StageScript.Instance.LocalCharacter as SurvivorController;
        survivor.Data.OnRespawnAsGhost += Data_OnRespawnAsGhost;
        survivor.Data.OnFinaleKeyOpened += Data_OnFinaleKeyOpened;
        // Includes inactive children, so meshes switched on later are tinted too.
        meshes = GetComponentsInChildren<MeshRenderer>(true);

        UpdateMaterials();
    }

    void Data_OnFinaleKeyOpened(FinaleKeyInstance obj)
    {
        UpdateMaterials();
    }

    void Data_OnRespawnAsGhost()
    {
        UpdateMaterials();
    }
    
    void UpdateMaterials()
    {
        foreach (var mesh in meshes)
        {
            if (!survivor.Data.IsGhost)
            {
                // Reading .material gives each renderer its own material instance, so the shared
                // asset's color is left alone.
                mesh.material.color = AliveColor;
            }
            else
            {
                if (survivor.Data.CanOpenFinaleKeys)
                {
                    mesh.material.color = GhostAvailableColor;
                }
                else
                {
                    mesh.material.color = GhostConsumedColor;
                }
            }
        }
    }
}
