/*
 * Runs the custom-game setup screen. Awake finds three selectors among its children by name suffix
 * and fills them with localized options and default choices. When the start button is clicked, it
 * checks whether the main player may play online. If so, it creates and starts a new game setup,
 * pushes the quick-join panel, and passes the chosen mode, visibility and AI difficulty to that
 * panel. Selector indices are cast straight to enum values, so each option's position is the enum
 * value it yields.
 */
using Lorrevia.GameUtils.Mode;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Scripts.Behaviours;
using Lorrevia.Utils;
using UnityEngine;


public class CustomGame : MonoBehaviour
{
#pragma warning disable 0649
    /// <summary>
    /// Name suffixes set in the inspector; Awake matches them against child objects to find each
    /// selector.
    /// </summary>
    public string gameModeSelectorSuffix;
    public string gameVisibilitySelectorSuffix;
    public string aiDifficultySelectorSuffix;
#pragma warning restore 0649

    private MilkUISelector gameModeSelector;
    private MilkUISelector visibilitySelector;
    private MilkUISelector aiDifficultySelector;

    private void Awake()
    {
        gameModeSelector = SceneUtils.GetComponentInChildWithSuffix<MilkUISelector>(gameObject, gameModeSelectorSuffix, true);
        visibilitySelector = SceneUtils.GetComponentInChildWithSuffix<MilkUISelector>(gameObject, gameVisibilitySelectorSuffix, true);
        aiDifficultySelector = SceneUtils.GetComponentInChildWithSuffix<MilkUISelector>(gameObject, aiDifficultySelectorSuffix, true);

        FillOptions();
    }

    private void FillOptions()
    {
        gameModeSelector.Options.Clear();
        gameModeSelector.Options.Add(Localization.Get("GameMode_Standard"));
        gameModeSelector.Options.Add(Localization.Get("GameMode_Coop"));
        gameModeSelector.Options.Add(Localization.Get("GameMode_Classic"));
        gameModeSelector.Options.Add(Localization.Get("GameMode_ClassicCoop"));
        // Index 0 picks the first option added above, the standard mode.
        gameModeSelector.CurrentOptionIndex = 0;

        visibilitySelector.Options.Clear();
        visibilitySelector.Options.Add(Localization.Get("Visibility_Public"));
        visibilitySelector.Options.Add(Localization.Get("Visibility_Private"));
        visibilitySelector.CurrentOptionIndex = 0;

        aiDifficultySelector.Options.Clear();
        aiDifficultySelector.Options.Add(Localization.Get("Difficulty_Easy"));
        aiDifficultySelector.Options.Add(Localization.Get("Difficulty_Normal"));
        aiDifficultySelector.Options.Add(Localization.Get("Difficulty_Hard"));
        aiDifficultySelector.Options.Add(Localization.Get("Difficulty_Nightmare"));
        // Index 1 selects the second entry, so difficulty starts on Normal rather than Easy.
        aiDifficultySelector.CurrentOptionIndex = 1;
    }

    public void StartGameButtonClick()
    {
        // MainPlayerIndex is nullable, and reading Value throws if it has no value.
        var gamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
        // When no gamer is returned, the online check is skipped and the game starts anyway.
        if(gamer != null)
        {
            if (!gamer.AllowOnlineSessions)
            {
                // The platform's own restriction notice is tried first; the fallback message box
                // appears only when it reports Error, and the click is abandoned in every
                // restricted case.
                if (PlatformInterface.Instance.ShowOnlineRestrictionMessage(gamer.PlayerIndex) == OnlineRestrictionNotifyResult.Error)
                {
                    PanelManager.Instance.ShowMessageBox(Localization.Get("NoNetworkTitle").ToUpper(), Localization.Get("NoNetworkText"), true);
                }

                return;
            }
        }

        var setup = new WhiteNoiseGameSetup(GameManager.MainPlayerIndex.Value);
        GameManager.SetSetup(setup);
        GameManager.StartGame();
        // The pushed panel's GameObject is kept so its QuickJoinScript can be configured below.
        var go = PanelManager.Instance.Push("UI/Menu/QuickJoin", true);

        // A plain cast from position to enum value, e.g. the fourth option (index 3) becomes
        // (GameModes)3.
        GameModes mode = (GameModes)gameModeSelector.CurrentOptionIndex;
        // Only index 1 means private; any other index creates a public game.
        QuickJoinScript.Mode visibility = visibilitySelector.CurrentOptionIndex == 1 ? QuickJoinScript.Mode.CreatePrivateGame : QuickJoinScript.Mode.CreatePublicGame;

        AIDifficulties aiDifficult = (AIDifficulties)aiDifficultySelector.CurrentOptionIndex;

        go.GetComponent<QuickJoinScript>().SetMode(visibility, null, mode, aiDifficult);
    }

    public void BackButtonClick()
    {
        PanelManager.Instance.Pop(true);
    }
}
