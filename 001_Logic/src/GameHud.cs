/*
 * Runs the in-game HUD panel. Start finds a chat widget among its children, hooks its selection
 * and submit events, subscribes to the stage's end event and starts a one-second fade-in of child
 * panels. While the stage is playing, Update watches the local character's input group for pause
 * or text-chat presses. A pause press pauses the stage and pushes a pause panel; a chat press
 * disables gameplay input and opens chat, and the chat handlers turn that input back on. When the
 * stage ends, panels above this one are popped and child panels fade out, then the game-finished
 * panel is pushed after a delay.
 */
using Lorrevia.Input;
using Lorrevia.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class GameHud : MonoBehaviour
{
    /// <summary>
    /// Set in Start. If no PanelManager instance exists, Start returns early and Update does
    /// nothing, so the HUD stays inert.
    /// </summary>
    PanelManager manager;
    public string PausePrefabName;
    public string GameFinishedPrefabName;
    public string VoiceChatPrefabName;

    MilkUIChat chat;
    public string ChatTagSuffix = "Chat";

    void Start()
    {
        // The suffix is matched against child names to locate the chat widget. The chat events are
        // hooked before the panel manager check, so they are attached even when Start returns
        // early.
        chat = SceneUtils.GetComponentInChildrenWithSuffix<MilkUIChat>(this.gameObject, ChatTagSuffix, true);
        if(chat != null)
        {
            chat.OnSelected += chat_OnSelected;
            chat.OnSubmit += chat_OnSubmit;
        }

        manager = PanelManager.Instance;
        if (manager == null)
            return;
        
        if(BaseStageScript.HasInstance)
            StageScript.Instance.OnStageEnded += OnGameEnd;

        // Kept in a field so OnEnable can restart it if the object is disabled during the fade.
        // IntroCoroutine clears the field when it finishes.
        introCoroutine = IntroCoroutine();
        StartCoroutine(introCoroutine);
    }

    /// <summary>
    /// Unity stops coroutines when an object is disabled. Restarting the same enumerator continues
    /// from where it stopped. On the first enable this runs before Start, while the field is still
    /// null.
    /// </summary>
    void OnEnable()
    {
        if (introCoroutine != null)
            StartCoroutine(introCoroutine);
    }

    void chat_OnSubmit()
    {
        // Clears NGUI's selected object so focus leaves the chat input before gameplay input is
        // re-enabled.
        UICamera.selectedObject = null;

        InputGroup input = StageScript.Instance.LocalCharacterMovement.InputGroup;
        input.Enabled = true;
    }

    void chat_OnSelected(bool obj)
    {
        // Only deselection hides the input and restores gameplay input; selection changes nothing
        // here.
        if (!obj)
        {
            chat.HideInput();

            InputGroup input = StageScript.Instance.LocalCharacterMovement.InputGroup;
            input.Enabled = true;
        }
    }

    void OnDestroy()
    {
        if (BaseStageScript.HasInstance)
            StageScript.Instance.OnStageEnded -= OnGameEnd;
    }

    void OnGameEnd(StageScript.EndStageReasons reason)
    {
        UIPanel myPanel = GetComponent<UIPanel>();
        // Pops panels until this HUD's own panel is on top or the stack is empty, so any open
        // menus are closed before the ending sequence.
        while (PanelManager.Instance.PanelCount > 0 && PanelManager.Instance.CurrentPanel != myPanel)
        {
            PanelManager.Instance.Pop(false);
            PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
        }

        UIPanel[] panels = GetComponentsInChildren<UIPanel>();
        // Fades every panel captured here, including this object's own panel, from 1 to 0 over
        // 0.25 seconds with smoothstep easing. Panels created later are not faded.
        StartCoroutine(Coroutines.LerpValue(1f, 0f, (f) => {
            foreach (var panel in panels)
            {
                panel.alpha = f;
            }
        }, Coroutines.LerpType.SmoothStep, 0.25f));

        PanelManager.Instance.CreatePanel(VoiceChatPrefabName);

        // The delay comes from StageScript.EndingHUDTime and depends on both the game mode and the
        // end reason.
        StartCoroutine(Coroutines.DelayTask(StageScript.EndingHUDTime(StageScript.Instance.GameMode, reason), () =>
        {
            PanelManager.Instance.Push(GameFinishedPrefabName);
        }));
    }

    IEnumerator introCoroutine;
    IEnumerator IntroCoroutine()
    {
        var panels = GetComponentsInChildren<UIPanel>();
        foreach (var panel in panels)
        {
            // This object's own panel stays fully visible, while every child panel starts
            // transparent and is faded in below.
            panel.alpha = panel.gameObject == this.gameObject ? 1 : 0;
        }

        yield return new WaitForEndOfFrame();

        var startTime = Time.unscaledTime;
        // Uses unscaled time, so the fade runs even while timeScale is 0. It is a linear ramp: 0.5
        // seconds after start, child alpha is 0.5.
        while ((Time.unscaledTime - startTime) < 1f)
        {
            foreach (var panel in panels)
            {
                if (panel.gameObject != this.gameObject)
                    panel.alpha = Mathf.Clamp01((Time.unscaledTime - startTime) / 1f);
            }

            yield return SceneUtils.WaitForEndOfFrame;
        }

        // Snaps to 1 because the last loop frame can end just below full alpha.
        foreach (var panel in panels)
            panel.alpha = 1f;

        introCoroutine = null;
    }

    void Update()
    {
        if (manager == null)
            return;

        // Both the base state and the stage-specific state must be Playing before pause or chat
        // input is read.
        if (StageScript.Instance.BaseState == BaseStageScript.BaseStageState.Playing && StageScript.Instance.State == StageScript.StageState.Playing)
        {
            InputGroup input = StageScript.Instance.LocalCharacterMovement.InputGroup;
            
            if (input.IsPressed((int)CharacterInput.InputActions.Pause))
            {
                // Offline, a survivor can pause only when sanity is maxed out; otherwise the press
                // is ignored. Online play skips this check.
                if (!StageScript.Instance.IsOnline && StageScript.Instance.LocalCharacter.IsSurvivor)
                {
                    var controller = StageScript.Instance.LocalCharacter as SurvivorController;
                    if (!controller.Data.Sanity.IsMaxedOut)
                        return;
                }

                StageScript.Instance.Pause();
                var pause = manager.Push(PausePrefabName);
                // If the pause panel could not be pushed, the stage is resumed so it is not left
                // paused with no menu.
                if (pause == null)
                {
                    StageScript.Instance.Resume();
                }
            }
            else if (StageScript.Instance.IsOnline && input.IsPressed((int)CharacterInput.InputActions.TextChat) && chat != null)
            {
                // Gameplay input is disabled before chat opens and stays off until chat_OnSubmit
                // or deselection re-enables it. The click on the chat widget is deferred to the
                // end of the frame.
                input.Enabled = false;
                StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
                {
                    chat.Click();
                }));
            }
        }
    }
}
