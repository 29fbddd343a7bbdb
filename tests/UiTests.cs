using System;
using System.Collections.Generic;
using Logic.Mode;
using Lorrevia;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ChatMsgTypes = WhiteNoiseNetworkLogic.ChatMsgTypes;

/// <summary>
/// What the player sees of the UI: dialogs through the panel manager, panel tweens, the chat log
/// and the options controls, driven as the scene, clicks and frames would.
/// </summary>
public class UiTests : IDisposable
{
    public UiTests()
    {
        // The header row names the language column, so "OK" reads as "Got it" once English is
        // selected.
        Localization.LoadCSV("KEY,English\nOK,Got it\nYes,Accept\nNo,Decline\nChat_PlayerJoinedLobby,{0} joined the lobby\n");
        Localization.language = "English";
    }

    public void Dispose()
    {
        // Stopping the game and clearing GameManager keeps one test's scene and setup out of the
        // next.
        TestGame.Stop();
        GameManager.Clear();
    }

    private static GameObject Part(GameObject parent, string name)
    {
        GameObject part = EngineLoop.NewPrefab(name);
        // Parts must be children so GetChild can find them by name.
        part.transform.parent = parent.transform;
        return part;
    }

    private static string Text(GameObject root, string part)
    {
        // Inactive parts and labels are included, so the text of a hidden button can still be
        // read.
        return root.GetChild(part, true).GetComponentInChildren<UILabel>(true).text;
    }

    private static PanelManager StartPanels()
    {
        // The game is stopped first so each test builds its panels in a fresh scene.
        TestGame.Stop();
        PanelManager panels = null;
        EngineLoop.BuildScene(() =>
        {
            GameObject camera = new GameObject("UICamera");
            camera.AddComponent<Camera>();
            camera.AddComponent<UICamera>();
            panels = new GameObject("UIRoot").AddComponent<PanelManager>();
        });
        // One step lets the built scene start before the panel manager is used.
        TestGame.Step();
        return panels;
    }

    private static GameObject DialogPrefab<T>(string path) where T : UIMessageBoxContainer
    {
        GameObject dialog = EngineLoop.NewPrefab("Dialog");
        dialog.AddComponent<UIPanel>();
        dialog.AddComponent<T>();
        Part(dialog, "Dialog_Title").AddComponent<UILabel>();
        Part(dialog, "Dialog_Body").AddComponent<UILabel>();
        foreach (string button in new[] { "Dialog_Ok", "Dialog_Yes", "Dialog_No" })
        {
            GameObject part = Part(dialog, button);
            part.AddComponent<UIButton>();
            Part(part, "Label").AddComponent<UILabel>();
        }
        // Registered under its path so the panel manager can load the dialog by that path.
        EngineLoop.RegisterResource(path, dialog);
        return dialog;
    }

    [Theory]
    [InlineData("Dialog_Yes", true)]
    [InlineData("Dialog_No", false)]
    public void DialogShowsItsTextsAndReportsTheClickedButton(string button, bool expected)
    {
        PanelManager panels = StartPanels();
        DialogPrefab<UIMessageBoxContainer>(PanelManager.DefaultDialog);
        bool? answer = null;

        panels.ShowDialog("Quit", "Leave the lobby?", ok => answer = ok);
        TestGame.StepUntil(() => !panels.IsFading);
        GameObject dialog = panels.CurrentPanel.gameObject;
        Assert.Equal("Quit", Text(dialog, "Dialog_Title"));
        Assert.Equal("Leave the lobby?", Text(dialog, "Dialog_Body"));
        // A button label is its input token followed by the localized word, e.g. "Yes" becomes
        // "{Interact} Accept".
        Assert.Equal("{Interact} Accept", Text(dialog, "Dialog_Yes"));
        Assert.Equal("{Cancel} Decline", Text(dialog, "Dialog_No"));
        Assert.False(dialog.GetChild("Dialog_Ok", true).activeSelf);

        // The click reports the answer at once, before any further frame runs.
        dialog.GetChild(button).SendMessage("OnClick");
        Assert.Equal(expected, answer);
        TestGame.StepUntil(() => panels.PanelCount == 0 && !panels.IsFading);
        // Unity's == reports a destroyed object as null, which a plain null check would miss.
        Assert.True(dialog == null);
    }

    [Fact]
    public void MessageBoxShowsOnlyItsOkButtonWhichReportsTrue()
    {
        PanelManager panels = StartPanels();
        DialogPrefab<UIMessageBoxContainer>(PanelManager.DefaultDialog);
        bool? answer = null;

        panels.ShowMessageBox("OFFLINE", "No network.", ok => answer = ok);
        TestGame.StepUntil(() => !panels.IsFading);
        GameObject box = panels.CurrentPanel.gameObject;
        Assert.Equal("Got it", Text(box, "Dialog_Ok"));
        Assert.False(box.GetChild("Dialog_Yes", true).activeSelf);
        Assert.False(box.GetChild("Dialog_No", true).activeSelf);

        box.GetChild("Dialog_Ok").SendMessage("OnClick");
        Assert.True(answer);
        TestGame.StepUntil(() => panels.PanelCount == 0 && !panels.IsFading);
    }

    [Fact]
    public void AutomaticMessageBoxAnswersFalseWhenItsBodyHasFadedIn()
    {
        PanelManager panels = StartPanels();
        GameObject prefab = DialogPrefab<UIAutomaticMessageBoxContainer>("UI/Menu/Toast");
        GameObject body = prefab.GetChild("Dialog_Body");
        TweenAlpha fade = body.AddComponent<TweenAlpha>();
        fade.from = 0f;
        fade.to = 1f;
        MilkUIPlayTween play = body.AddComponent<MilkUIPlayTween>();
        play.OnEnableEvent = true;
        play.Duration = 1f;
        bool? answer = null;
        float alphaOnAnswer = -1f;
        UILabel text = null;

        panels.ShowDialog("UI/Menu/Toast", "SAVED", "Progress saved.", "OK", ok =>
        {
            answer = ok;
            // The body's alpha is recorded as the answer arrives, to show the box waits for the
            // fade to finish.
            alphaOnAnswer = text.alpha;
        });
        text = panels.CurrentPanel.gameObject.GetChild("Dialog_Body").GetComponent<UILabel>();
        TestGame.Step(30);
        Assert.Null(answer);
        // After 30 steps the one-second fade is expected to be roughly half done, hence 0.3 to
        // 0.7.
        Assert.InRange(text.alpha, 0.3f, 0.7f);

        TestGame.StepUntil(() => answer != null, 60);
        Assert.False(answer);
        Assert.Equal(1f, alphaOnAnswer);
        TestGame.StepUntil(() => panels.PanelCount == 0 && !panels.IsFading);
    }

    [Fact]
    public void PanelFadesInOverItsTweenAndFadesOutBeforeItIsRemoved()
    {
        PanelManager panels = StartPanels();
        GameObject prefab = EngineLoop.NewPrefab("Options");
        prefab.AddComponent<UIPanel>();
        TweenAlpha fade = prefab.AddComponent<TweenAlpha>();
        fade.from = 0f;
        fade.to = 1f;
        MilkUIPlayTween fadeIn = prefab.AddComponent<MilkUIPlayTween>();
        fadeIn.EventId = MilkUIPlayTween.TweenEventTypes.PlayForwards;
        fadeIn.OnEnableEvent = true;
        fadeIn.Duration = 0.5f;
        MilkUIPlayTween fadeOut = prefab.AddComponent<MilkUIPlayTween>();
        fadeOut.EventId = MilkUIPlayTween.TweenEventTypes.PlayBackwards;
        fadeOut.Reverse = true;
        fadeOut.Duration = 0.5f;
        EngineLoop.RegisterResource("UI/Menu/Options", prefab);

        GameObject panel = panels.Push("UI/Menu/Options");
        UIPanel widget = panel.GetComponent<UIPanel>();
        int finished = 0;
        // Counts the fade's finish events, which must fire exactly once.
        EventDelegate.Add(panel.GetComponent<TweenAlpha>().onFinished, () => finished++);
        TestGame.Step(15);
        Assert.True(panels.IsFading);
        Assert.InRange(widget.alpha, 0.2f, 0.8f);
        TestGame.StepUntil(() => !panels.IsFading);
        // The extra steps show the alpha stays at 1 and the finish does not fire again.
        TestGame.Step(5);
        Assert.Equal(1f, widget.alpha);
        Assert.Equal(1, finished);

        panels.Pop();
        TestGame.Step(15);
        // During the fade-out the popped panel is still counted, and it is removed only once the
        // fade ends.
        Assert.Equal(1, panels.PanelCount);
        Assert.InRange(widget.alpha, 0.2f, 0.8f);
        TestGame.StepUntil(() => panels.PanelCount == 0 && !panels.IsFading);
        Assert.True(panel == null);
    }

    private static WhiteNoiseNetworkLogic GoOnline()
    {
        TestGame.Stop();
        GameManager.SetSetup(new WhiteNoiseGameSetup(PlayerIndex.One));
        GameManager.StartGame();
        MilkNetworkManager manager = new GameObject("NetworkManager").AddComponent<MilkNetworkManager>();
        // Disabled so it gets no Update calls while serving only as the online data's manager.
        manager.enabled = false;
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        data.SetOnline(manager);
        return data.NetworkLogic;
    }

    internal static UILabel OpenChat()
    {
        UILabel log = null;
        EngineLoop.BuildScene(() =>
        {
            GameObject chat = new GameObject("Chat");
            chat.AddComponent<UIWidget>();
            chat.AddComponent<MilkUIChat>();
            chat.AddComponent<ChatFilter>();
            Part(chat, "Chat_Input").AddComponent<UIInput>();
            GameObject lines = Part(chat, "Chat_Log");
            log = lines.AddComponent<UILabel>();
            lines.AddComponent<UITextList>();
        });
        TestGame.Step();
        return log;
    }

    [Fact]
    public void ChatShowsEachLineWithItsSenderTintedByTheirState()
    {
        WhiteNoiseNetworkLogic network = GoOnline();
        // Added before the chat opens, this line must still show up, and in grey, as a monster
        // outside the stage.
        network.AddChatEntry(ChatMsgTypes.Text, "Ann", false, "anyone here?", isMonster: true, isInStage: false);
        UILabel log = OpenChat();

        network.AddChatEntry(ChatMsgTypes.Text, "Ann", false, "run");
        network.AddChatEntry(ChatMsgTypes.Text, "Bo", false, "help", isAlive: false);
        network.AddChatEntry(ChatMsgTypes.QuickText, "Cy", false, "found you", isMonster: true);
        network.AddChatEntry(ChatMsgTypes.Text, "Me", true, "coming", isMonster: true);
        // Local lines are orange even for a monster, and a dead sender's name is struck through.
        network.AddChatEntry(ChatMsgTypes.Text, "Me", true, "sorry", isAlive: false);

        Assert.Equal(new[]
        {
            "[909090]Ann[-]: anyone here?",
            "[0066ff]Ann[-]: run",
            "[0066ff][s]Bo[/s][-]: help",
            "[ba00ff]Cy[-]: found you",
            "[ff6600]Me[-]: coming",
            "[ff6600][s]Me[/s][-]: sorry",
        }, log.text.Split('\n'));
    }

    [Fact]
    public void ChatLocalizesSystemLinesAndStripsMarkupPlayersType()
    {
        WhiteNoiseNetworkLogic network = GoOnline();
        UILabel log = OpenChat();

        network.AddChatEntry(ChatMsgTypes.Connected, "Bob", false);
        // No localized text exists for this key, so the key itself is shown.
        network.AddChatEntry(ChatMsgTypes.ChatLimitWarning, "5", true);
        // Markup typed by a player is stripped before the line is coloured.
        network.AddChatEntry(ChatMsgTypes.Text, "Bob", false, "[ff0000]red[-] [b]alert[/b]");

        Assert.Equal(new[]
        {
            "[fffd7c]Bob joined the lobby[-]",
            "[fffd7c]Chat_LimitReached[-]",
            "[0066ff]Bob[-]: red alert",
        }, log.text.Split('\n'));
    }

    [Fact]
    public void SelectorClickStepsToTheOptionOnThatSideAndWraps()
    {
        TestGame.Stop();
        MilkUISelector selector = null;
        UILabel label = null;
        EngineLoop.BuildScene(() =>
        {
            GameObject go = new GameObject("Settings_Quality");
            selector = go.AddComponent<MilkUISelector>();
            selector.Options = new List<string> { "Low", "Medium", "High" };
            label = Part(go, "Label").AddComponent<UILabel>();
            selector.label = label;
        });
        int changes = 0;
        EventDelegate.Add(selector.onChangeSelection, () => changes++);
        TestGame.Step();

        // A click right of centre steps forward and one left of centre steps back: 0 to 1, back to
        // 0, then wrapping to 2, "High".
        foreach (float x in new[] { 40f, -40f, -40f })
        {
            // The click reads its side from UICamera.lastWorldPosition, so that is set before each
            // click.
            UICamera.lastWorldPosition = new Vector3(x, 0f, 0f);
            selector.gameObject.SendMessage("OnClick");
        }

        Assert.Equal("High", label.text);
        Assert.Equal(2, selector.CurrentOptionIndex);
        // Every click counts as a change, including the one that wraps.
        Assert.Equal(3, changes);
    }

    [Fact]
    public void SliderShowsItsValueMappedToTheRangeOnTheLabel()
    {
        TestGame.Stop();
        UISlider slider = null;
        UISliderValue shown = null;
        EngineLoop.BuildScene(() =>
        {
            GameObject go = new GameObject("Settings_Sensitivity");
            shown = go.AddComponent<UISliderValue>();
            // The slider is read back rather than added, relying on UISliderValue bringing one
            // along.
            slider = go.GetComponent<UISlider>();
            shown.Label = Part(go, "Value").AddComponent<UILabel>();
            shown.MinValue = 10f;
            shown.MaxValue = 20f;
        });
        TestGame.Step();

        // The label shows MinValue + value * (MaxValue - MinValue), e.g. 10 + 0.25 * 10 = 12.5,
        // and drops a ".0" unless decimals are forced.
        slider.value = 0.25f;
        Assert.Equal("12.5", shown.Label.text);
        slider.value = 0.5f;
        Assert.Equal("15", shown.Label.text);
        shown.AlwaysShowDecimals = true;
        slider.value = 1f;
        Assert.Equal("20.0", shown.Label.text);
        Assert.Equal(20f, shown.Value);
    }
}
