/*
 * Runs the main menu panel. Awake shows the exit button and hides the change-user button, and
 * Start shows a tutorial prompt once, clearing and saving its config flag at once. Most button
 * handlers push a panel through the PanelManager singleton. Exit and tutorial go through
 * confirmation dialogs whose callbacks act only on a positive result. Profile switching hands the
 * main player's gamepad to the press-A screen.
 */
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using System.Collections;
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    public string changeUserButtonSuffix;
    public string exitButtonSuffix;

    private void Awake()
    {
        var exitButton = SceneUtils.GetComponentInChildWithSuffix<UIButton>(gameObject, exitButtonSuffix, true);
        var changeUserButton = SceneUtils.GetComponentInChildWithSuffix<UIButton>(gameObject, changeUserButtonSuffix, true);

        exitButton.gameObject.SetActive(true);
        changeUserButton.gameObject.SetActive(false);
    }

    void Start()
    {
        // The flag is cleared and saved as soon as the coroutine starts, so the prompt appears at
        // most once even if the player never answers it.
        if (Config.GameConfig.GameConfigSection.ShowTutorialMessage)
        {
            StartCoroutine(ShowTutorial());
            Config.GameConfig.GameConfigSection.ShowTutorialMessage = false;
            Config.GameConfig.SaveConfig();
        }
    }

    private IEnumerator ShowTutorial()
    {
        // Waits one frame before ending any fade and opening the dialog.
        yield return null;

        PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
        PanelManager.Instance.ShowDialog(Localization.Get("TutorialMessageTitle"), Localization.Get("TutorialMessageText"), OnTutorialShown, true);
    }

    /// <summary>
    /// On confirmation, pushes the tutorial videos panel and plays its first video.
    /// </summary>
    private void OnTutorialShown(bool result)
    {
        if (result)
        {
            PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);

            var tv = PanelManager.Instance.Push("UI/Menu/TutorialVideos", true);
            var script = tv.GetComponent<TutorialVideos>();

            PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
            // The call is deferred to the end of the frame and runs on the pushed panel's own
            // component, playing the video at index 0.
            script.StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => script.PlayVideo(0)));
        }
    }

    //Events:
    public void PlayButtonClick()
    {
        PanelManager.Instance.Push("UI/Menu/PlayMenuOld", true);
    }

    public void GalleryButtonClick()
    {
        PanelManager.Instance.Push("UI/Menu/Gallery", true);
    }

    public void TutorialsButtonClick()
    {
        PanelManager.Instance.Push("UI/Menu/Tutorials", true);
    }

    public void SettingsButtonClick()
    {
        PanelManager.Instance.Push("UI/Menu/Settings", true);
    }

    public void ExtrasButtonClick()
    {
        PanelManager.Instance.Push("UI/Menu/Extras", true);
    }

    public void ExitButtonClick()
    {
        Debug.Log("Show dialog");
        PanelManager.Instance.ShowDialog(Localization.Get("ExitGame"), Localization.Get("ExitGameConfirm"), this.OnExitDialog, true);
    }

    /// <summary>
    /// Quits only when the dialog was confirmed; a cancel leaves the menu as it is.
    /// </summary>
    private void OnExitDialog(bool ok)
    {
        if (ok)
        {
            Debug.Log("Exiting game");
            Application.Quit();
        }
    }

    /// <summary>
    /// Returns without any change if there is no main player or that player has no main gamepad.
    /// </summary>
    public void SwitchProfileButtonClick()
    {
        if (!GameManager.MainPlayerIndex.HasValue)
        {
            return;
        }

        var gamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);

        if (!gamer.MainGamepad.HasValue)
        {
            return;
        }

        var gamepad = gamer.MainGamepad.Value;

        PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);

        // Switch returns the new panel's object. Its PressAToStart component is given the current
        // gamepad so the press-A screen continues as if that pad had pressed A.
        var pressAObject = PanelManager.Instance.Switch("UI/Menu/PressAToStart", true, true);

        PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);

        var pressAScript = pressAObject.GetComponent<PressAToStart>();

        pressAScript.PressedA(gamepad, true);
    }

    public void Back()
    {
        // Unlike SwitchProfileButtonClick, this returns to the press-A screen without simulating a
        // press.
        PanelManager.Instance.Switch("UI/Menu/PressAToStart", true, true);
    }
}
