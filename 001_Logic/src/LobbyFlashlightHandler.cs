/*
 * Lobby version of the flashlight gallery. It puts a Random entry at index 0 and shifts every
 * other index down by one before calling the flashlight gallery's own methods. A choice is saved
 * as the default, sent to the local player's network behaviour, and followed by a switch back to
 * the match lobby. The Random entry saves and sends null with variation 0. Stats and tips are
 * computed against the character and clothing that the behaviour currently holds.
 */
using System.Collections.Generic;
using UnityEngine;

public class LobbyFlashlightHandler : GalleryFlashlightHandler
{
    public LobbyFlashlightHandler() : base()
    {

    }

    public override string GetSectionTitle()
    {
        return Localization.Get("Select Flashlight");
    }

    public override void CreateButtons(Transform parent, GameObject buttonPrefab)
    {
        CreateRandomButton(parent, buttonPrefab);
        base.CreateButtons(parent, buttonPrefab);
        // Runs after all buttons exist, including the Random entry.
        SetDefaultIndex(true);
    }

    public override void OnSelect(int selectedIndex, int selectedVariation)
    {
        var player = MilkNetworkManager.singleton.LocalPlayer;
        // Without a local player, nothing is saved or sent.
        if (player == null) return;
        var behaviour = player.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
        if (selectedIndex > 0)
        {
            var item = items[selectedIndex - 1];
            if (PlayerProgressManager.Instance.IsUnlocked(item))
            {
                SaveDefaultFlashlight(item, selectedVariation);
                behaviour.SelectFlashlight(item, selectedVariation);
                PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
            }
            else
            {
                // A locked flashlight only shows the locked prompt and leaves the screen in place.
                ShowItemLocked(item);
                return;
            }
        }
        else
        {
            // Null stands for the Random entry and is stored with skin 0.
            SaveDefaultFlashlight(null, 0);
            behaviour.SelectFlashlight(null, 0);
            PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
        }
    }

    public override void OnBack()
    {
        var player = MilkNetworkManager.singleton.LocalPlayer;
        if (player != null)
        {
            var behaviour = player.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
            // Back clears the player's clothing choice before the base back step runs.
            behaviour.ClearClothing();
        }
        base.OnBack();
    }

    public override List<CharacterStatData> GetSelectedStats(int selectedIndex)
    {
        if (selectedIndex <= 0) return null;
        var player = MilkNetworkManager.singleton.LocalPlayer;
        if (player == null) return null;
        var behaviour = player.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
        if (behaviour == null) return null;

        // The `as` casts give null when the held character or clothing is not a survivor type. The
        // index is shifted so it addresses the base list.
        return GetSelectedStats(selectedIndex - 1, behaviour.SelectedCharacter as SurvivorDefinition, behaviour.SelectedClothing as SurvivorClothingDefinition);
    }

    public override int GetDefaultSkinVariation(int selectedIndex)
    {
        if (selectedIndex <= 0) return 0;
        // The Random entry only has variation 0.
        return base.GetDefaultSkinVariation(selectedIndex - 1);
    }

    public override string GetSelectedStatDescription(int selectedIndex)
    {
        if (selectedIndex <= 0) return null;
        var player = MilkNetworkManager.singleton.LocalPlayer;
        if (player == null) return null;
        var behaviour = player.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
        if (behaviour == null) return null;
        return GetStatTips(selectedIndex - 1, behaviour.SelectedCharacter as SurvivorDefinition, behaviour.SelectedClothing as SurvivorClothingDefinition);
    }

    public override string GetSelectedLocked(int selectedIndex)
    {
        if (selectedIndex <= 0) return null;
        // An empty lock text is returned as null.
        string res = base.GetSelectedLocked(selectedIndex - 1);
        if (!string.IsNullOrEmpty(res))
        {
            return res;
        }

        return null;
    }

    public override string GetSelectedDescription(int selectedIndex)
    {
        if (selectedIndex <= 0) return null;
        return base.GetSelectedDescription(selectedIndex - 1);
    }

    public override void PreloadModel(int selectedIndex)
    {
        if (selectedIndex <= 0) return;
        base.PreloadModel(selectedIndex - 1);
    }

    public override int GetSelectedSkinVariations(int selectedIndex)
    {
        // The Random entry offers a single variation.
        if (selectedIndex <= 0) return 1;
        return base.GetSelectedSkinVariations(selectedIndex - 1);
    }

    public override GameObject GetSelectedModel(int selectedIndex, int selectedVariation)
    {
        if (selectedIndex <= 0)
        {
            // The Random entry has no item, so a fixed preview is loaded from Resources and passed
            // through CheckPreviewPivot.
            var result = (GameObject)Object.Instantiate(Resources.Load<GameObject>("Characters/RandomFlashlightPreview"));
            result = CheckPreviewPivot(result);
            return result;
        }

        return base.GetSelectedModel(selectedIndex - 1, selectedVariation);
    }
}
