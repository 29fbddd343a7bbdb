/*
 * Sets up the menu scene when it loads. Awake confines and shows the cursor, turns off gamepad
 * lights, restores normal time scale and disables any live stage. It then picks the PanelManager's
 * first panel from the static StartPanel, which is reset to Default afterwards. Start applies
 * music and sound volumes, sets the menu presence and unloads unused assets. LateUpdate keeps UI
 * focus from being lost while the menu is open.
 */
using UnityEngine;
using System.Collections;
using Lorrevia.Utils;
using Lorrevia.GameUtils.Mode;

class MenuScreenScript : MonoBehaviour
{
	public enum MainMenuStartPanels
	{
		Default,
		MainMenu,
		JoinInvited,
		JoinPartyGame,
		JoinParty,
		Disconnected,
		SignedOut,
        EndGame,
        StartDedicated
	}
	/// <summary>
	/// Read once in Awake and then reset, so a value set here only affects the next menu load.
	/// </summary>
	public static MainMenuStartPanels StartPanel = MainMenuStartPanels.Default;

	void Awake()
	{
		PanelManager panel = GetComponent<PanelManager>();

		GameInit.Instance.CursorLockMode = CursorLockMode.Confined;
		GameInit.Instance.ShowCursor = true;

		Lorrevia.Input.Gamepad.TurnOffLight(Lorrevia.Input.InputManager.PlayerIndices);

		Time.timeScale = 1f;

		if (StageScript.Instance != null)
		{      
			StageScript.Instance.Disable();
		}
        
		switch (StartPanel)
		{
        // Handles MainMenu, Disconnected and any value without its own case: clears the game
        // manager and opens the main menu, adding a disconnect message for Disconnected.
        default:
            GameManager.Clear();
            panel.StartPanel = "UI/Menu/MainMenu";
			if (StartPanel == MainMenuStartPanels.Disconnected)
			{
				StartCoroutine(ShowMessageBox(Localization.Get("DisconnectedTitle"), Localization.Get("DisconnectedText")));
			}
			break;
        
		case MainMenuStartPanels.Default:
		case MainMenuStartPanels.SignedOut:
			{
				panel.StartPanel = "UI/Menu/PressAToStart";
				if (StartPanel == MainMenuStartPanels.SignedOut)
				{
					StartCoroutine(ShowMessageBox(Localization.Get("SignedOutTitle").ToUpper(), Localization.Get("SignedOutText")));
				}
			}
			break;

            // With a network manager present, the lobby countdown panel is created; a host that is
            // also dedicated then disposes the current game and starts at the match lobby, while
            // every other EndGame case ends at the end-game panel.
            case MainMenuStartPanels.EndGame:
                if (MilkNetworkManager.singleton != null)
                {
                    panel.CreatePanel("UI/Menu/LobbyCountdown");
                    if (MilkNetworkManager.singleton.IsHost && MilkNetworkManager.singleton.IsDedicated)
                    {
                        GameManager.CurrentGame.Dispose();
                        panel.StartPanel = "UI/Menu/MatchLobby";
                        break;
                    }
                }
                panel.StartPanel = "UI/Menu/EndGame";
                break;

            case MainMenuStartPanels.JoinInvited:
		case MainMenuStartPanels.JoinPartyGame:
        case MainMenuStartPanels.JoinParty:
        case MainMenuStartPanels.StartDedicated:
            panel.StartPanel = "UI/Menu/QuickJoin";
			break;
		}

		StartPanel = MainMenuStartPanels.Default;
	}

	IEnumerator ShowMessageBox(string title, string text)
	{
		// Waiting for the end of the frame lets Awake and the rest of this frame's startup finish
		// before the box is shown.
		yield return new WaitForEndOfFrame();

		GetComponent<PanelManager>().ShowMessageBox(title, text, true);
	}

	void Start()
	{
        // Game config volumes are used once that config is initialized; before that, the global
        // config values apply.
        float musicVolume = Config.GameConfig.Initialized ? Config.GameConfig.MusicVolume : Config.GlobalConfig.MusicVolume;
        float soundVolume = Config.GameConfig.Initialized ? Config.GameConfig.SoundVolume : Config.GlobalConfig.SoundVolume;
		JukeboxScript.SetMusicVolume(musicVolume);
        JukeboxScript.SetSoundVolume(soundVolume);

		if (GameManager.MainPlayerIndex != null)
		{
			Lorrevia.Game.PlatformInterface.Instance.SetPresence(GameManager.MainPlayerIndex.Value, "Menu", "PresenceMenu");
		}

		Resources.UnloadUnusedAssets();
	}

    private GameObject lastSelectedObject;

    /// <summary>
    /// When nothing is selected, focus goes back to the last selected object, but only if that
    /// object is still active in the hierarchy.
    /// </summary>
    void LateUpdate()
    {
        if (UICamera.selectedObject != null)
        {
            lastSelectedObject = UICamera.selectedObject;
        }
        else if (lastSelectedObject != null && lastSelectedObject.activeInHierarchy)
        {
            UICamera.selectedObject = lastSelectedObject;
        }
    }
}
