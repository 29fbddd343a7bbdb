/*
 * Lobby level gallery that puts a Random entry at index 0 ahead of the level buttons and shifts
 * other indices by one for the base level gallery. A choice is sent to the server behaviour, saved
 * as the default (null for Random) and followed by a switch to the match lobby. Back also leads to
 * the match lobby rather than popping the panel.
 */
using UnityEngine;

public class LobbyLevelHandler : GalleryLevelHandler
{
    public LobbyLevelHandler() : base()
    {
    }

    public override void CreateButtons(Transform parent, GameObject buttonPrefab)
    {
        CreateRandomButton(parent, buttonPrefab);
        base.CreateButtons(parent, buttonPrefab);
        // Runs after both the Random entry and the level buttons exist.
        SetDefaultIndex(true);
    }

    public override void OnSelect(int selectedIndex, int selectedVariation)
    {
        if (selectedIndex == 0)
        {
            // The server behaviour picks the level itself, so only a null default is stored.
            MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().SetRandomLevel();
            SaveDefaultLevel(null);
            PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
            return;
        }
        else
        {
            // Indexes LevelDefinitionManager.Levels with the shifted index and passes the level to
            // the server behaviour before saving it.
            var level = LevelDefinitionManager.Levels[selectedIndex - 1];
            MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().SetLevel(level);
            SaveDefaultLevel(level);
            PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
        }
    }

    public override void OnBack()
    {
        PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
    }

    public override string GetId()
    {
        return "LobbyLevelHandler";
    }

    public override string GetSectionTitle()
    {
        return Localization.Get("Select Level");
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

    public override GameObject GetSelectedModel(int selectedIndex, int selectedVariation)
    {
        if (selectedIndex <= 0)
        {
            // The Random entry uses the preview object of the level definition stored at
            // "Levels/Random". The clone takes the prefab's name without the "(Clone)" suffix.
            var level = Resources.Load<LevelDefinition>("Levels/Random");
            var prefab = level.PreviewObject;
            var result = (GameObject)Object.Instantiate(prefab);
            result.name = prefab.name;
            return result;
        }

        return base.GetSelectedModel(selectedIndex - 1, selectedVariation);
    }
}
