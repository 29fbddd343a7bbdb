/*
 * Hides this GameObject while the local character is involved in a catch. For a survivor, it hides
 * on being caught and reappears on release or on respawning as a ghost. For the monster, it hides
 * on catching a survivor and reappears on releasing or killing one. Events are subscribed once in
 * Start.
 */
using Lorrevia.Utils;
using UnityEngine;

internal class HideWhenCaught : MonoBehaviour
{
    void Start()
    {
        // Any local character that is not a survivor is treated as a MonsterController.
        if (StageScript.Instance.LocalCharacter.IsSurvivor)
        { 
            var controller = StageScript.Instance.LocalCharacter as SurvivorController;

            controller.Data.OnCaught += Data_OnCaught;
            controller.Data.OnReleased += Data_OnReleased;
            controller.Data.OnRespawnAsGhost += Data_OnRespawnAsGhost;
        }
        else
        {
            var controller = StageScript.Instance.LocalCharacter as MonsterController;

            controller.Data.OnCatchSurvivor += Data_OnCatchSurvivor;
            controller.Data.OnReleaseSurvivor += Data_OnReleaseSurvivor;
            controller.Data.OnKillSurvivor += Data_OnKillSurvivor;
        }
    }

    /// <summary>
    /// The handlers stay subscribed while the object is inactive, so these show events still reach
    /// it and reactivate it.
    /// </summary>
    void Data_OnKillSurvivor(SurvivorData obj)
    {
        gameObject.SetActive(true);
    }

    void Data_OnReleaseSurvivor(SurvivorData obj)
    {
        gameObject.SetActive(true);
    }

    void Data_OnCatchSurvivor(SurvivorData arg1, bool arg2, SurvivorData.SurvivorStates arg3)
    {
        gameObject.SetActive(false);
    }

    void Data_OnRespawnAsGhost()
    {
        gameObject.SetActive(true);
    }

    void Data_OnReleased()
    {
        gameObject.SetActive(true);
    }

    void Data_OnCaught()
    {
        gameObject.SetActive(false);
    }
}
