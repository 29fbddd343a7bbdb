/*
 * Keeps a stack of NGUI panels under the UI root and animates changes between them with a small
 * state machine. Push adds a panel on top and sets FadeIn, while Pop sets FadeOut. The State
 * setter turns menu input and the mouse off whenever the state is not Idle, then calls
 * updatePanels, which picks the incoming and outgoing panels from the top of the stack and starts
 * the FadeOut or FadeIn coroutine. FadeOut plays the outgoing panel's backwards tween and destroys
 * that panel if it is still on top, then either runs FadeIn or goes Idle. EndFade cuts a running
 * transition short, and the dialog helpers push a prefab and pop it again from its callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using Lorrevia.Input;
using Lorrevia;
using Lorrevia.Game;

// Panel manager
// Can be used to manage fading through multiple panels
[AddComponentMenu("Lorrevia/PanelManager")]
[RequireComponent(typeof(UIRoot))]
public class PanelManager : MonoBehaviour {
    public const string DefaultDialog = "UI/Menu/Dialog";
	private static PanelManager sInstance;
    
    public static PanelManager Instance { get { return sInstance; } }
    
    /// <summary>
    /// Flags, so that EndFade can finish the outgoing panel, the incoming panel, or both.
    /// </summary>
    [System.Flags]
    public enum EndFadeOptions
    {
        None = 0,
        EndFadeIn = 1,
        EndFadeOut = 2,
        Both = EndFadeIn | EndFadeOut            
    }

    public enum PanelManagerState
    {
        Created,
        FadeIn,
        FadeOut,
        Idle
    };

    private const float DefaultFadeTime = 1.0f;

    private PanelManagerState state;
    public event System.Action<UIPanel> OnPanelChange;

    public PanelManagerState State
    {
        get { return state; }
        protected set
        {
            // Every assignment re-runs updatePanels, even when the value is unchanged, so each
            // assignment of FadeIn or FadeOut starts a new transition coroutine.
            state = value;
            // Update input acceptence based on whether we are fading panels or not
            InputManager.Instance.MenuGroup.Enabled = state == PanelManagerState.Idle;
            // The NGUI camera's mouse handling follows the same flag, so clicks are ignored while
            // a fade runs.
            UICamera cam = UICamera.mainCamera.GetComponent<UICamera>();
            cam.useMouse = InputManager.Instance.MenuGroup.Enabled;

            updatePanels();
        }
    }

    /// <summary>
    /// Index 0 is the bottom of the stack and the last element is the visible panel. Push sets each
    /// panel's depth from its index.
    /// </summary>
    private List<UIPanel> panelStack;
    public string StartPanel;

    public int PanelCount { get { return panelStack.Count; } }

    public UIPanel CurrentPanel { get { return panelStack.Count == 0 ? null : panelStack[panelStack.Count-1]; } }

    private int eventMask;

	// Use this for initialization
	void Start () 
    {
        // The state is still Created only if nothing was pushed before Start. Pushing the start
        // panel moves straight into FadeIn.
        if (State == PanelManagerState.Created)
        {
            if (StartPanel != null && StartPanel.Length > 0)
            {
                Push(StartPanel);
            }
            else
            {
                State = PanelManagerState.Idle;
            }
        }

        Resources.LoadAll("UI/");

        eventMask = UICamera.mainCamera.eventMask;
	}

    void Awake()
    {
        sInstance = this;
        panelStack = new List<UIPanel>(5);
    }

    void OnDestroy()
    {
        // The field is cleared only if it still points to this instance, so destroying an older
        // manager does not unregister a newer one.
        if (sInstance == this)
        {
            sInstance = null;
        }
    }

    // Switch panel - pop all current
    public GameObject Switch(string panelPrefabName, bool clearStack, bool fadeHUD = true)
    {
        // A switch is refused, returning null, while a fade is running.
        if (State != PanelManagerState.Idle && State != PanelManagerState.Created)
            return null;
        PrepareSwitch(clearStack);

        return Push(panelPrefabName, fadeHUD);
    }

    public GameObject Switch(GameObject panel, bool clearStack)
    {
        if (State != PanelManagerState.Idle && State != PanelManagerState.Created)
            return null;
        PrepareSwitch(clearStack);
        
        return Push(panel, true, false);
    }

    /// <summary>
    /// Destroys and removes either every panel or only the top one, with no fade; the Push that
    /// follows then fades in the replacement. For example, stack [A,B,C] with clearStack false
    /// becomes [A,B], and pushing D gives [A,B,D].
    /// </summary>
    private void PrepareSwitch(bool clearStack)
    {
        
        if (clearStack)
        {
            for (int i = panelStack.Count - 1; i >= 0; i--)
            {
                GameObject.Destroy(panelStack[i].gameObject);
                panelStack.RemoveAt(i);
            }
        }
        else
        {
            if(panelStack.Count > 0)
            {
                GameObject.Destroy(panelStack[panelStack.Count - 1].gameObject);
                panelStack.RemoveAt(panelStack.Count - 1);
            }
        }
    }

    /// <summary>
    /// Instantiates and places a panel the same way Push does, but neither adds it to the stack nor
    /// changes State. Returns null with a warning when the prefab is missing.
    /// </summary>
    public GameObject CreatePanel(string panelPrefabName)
    {
        GameObject panel = Resources.Load<GameObject>(panelPrefabName);
        if (panel == null)
        {
            Debug.LogWarning("Panel not found: " + panelPrefabName);
            return null;
        }

        panel = NGUITools.AddChild(this.gameObject, panel);
        panel.name = panelPrefabName;

        var panelObj = panel.GetComponent<UIPanel>();
        panel.SetActive(true);
        panel.transform.parent = this.transform;
        panel.transform.localPosition = Vector3.zero;
        panel.transform.localRotation = Quaternion.identity;
        panel.transform.localScale = Vector3.one;
        panel.layer = this.gameObject.layer;

        return panel;
    }

    // Push panel
    public GameObject Push(string panelPrefabName, bool fadeHUD = true)
    {
        // A running fade that has no outgoing panel is finished at once so the push can go ahead.
        // While a panel is still fading out, the push is dropped.
        if (State == PanelManagerState.FadeOut || State == PanelManagerState.FadeIn)
        {
            if (panelOut == null)
            {
                EndFade(EndFadeOptions.Both);
            }
            else
            {
                return null;
            }
        }
        // Pushing the prefab that is already on top does nothing. Instances are named after their
        // prefab path below, which is what this check compares.
        if (panelStack.Count > 0 && panelStack[panelStack.Count-1].gameObject.name == panelPrefabName)
        {
            return null;
        }

        GameObject panel = Resources.Load<GameObject>(panelPrefabName);
        if (panel == null)
        {
            Debug.LogWarning("Panel not found: " + panelPrefabName);
            return null;
        }

        panel = NGUITools.AddChild(this.gameObject, panel);
        panel.name = panelPrefabName;

        var newPanel = panel.GetComponent<UIPanel>();
        Push(newPanel, fadeHUD);

        return panel;
    }

    // Push panel
    public GameObject Push(GameObject panelGO, bool fadeHUD = true, bool allowRepeatNames = false)
    {
        if (panelGO == null)
            return null;

        if (State == PanelManagerState.FadeOut || State == PanelManagerState.FadeIn)
        {
            if (panelOut == null)
            {
                EndFade(EndFadeOptions.Both);
            }
            else
            {
                Debug.LogWarning("Skipping PanelManager.Push() because there's a panel fading out");
                return null;
            }
        }
        // allowRepeatNames lets a panel stack on one with the same name; ShowDialog passes true.
        if (!allowRepeatNames && panelStack.Count > 0 && panelStack[panelStack.Count - 1].gameObject.name == panelGO.name)
        {
            return null;
        }
        panelGO.SetActive(true);
        panelGO.transform.parent = this.transform;
        panelGO.transform.localPosition = Vector3.zero;
        panelGO.transform.localRotation = Quaternion.identity;
        panelGO.transform.localScale = Vector3.one;
        panelGO.layer = this.gameObject.layer;

        var panel = panelGO.GetComponent<UIPanel>();
        Push(panel, fadeHUD);

        return panelGO;
    }

    /// <summary>
    /// AdjustDepth offsets the panel's widget depths by the current stack size, so each new panel
    /// draws over those below it; the third panel pushed is offset by 2. With fadeHUD false, the
    /// panel is added without any transition, leaving State and input as they were. Listeners are
    /// told the new top panel.
    /// </summary>
    private void Push(UIPanel panel, bool fadeHUD = true)
    {
        if (panel == null)
            return;
        NGUITools.AdjustDepth(panel.gameObject, panelStack.Count);
        panelStack.Add(panel);
        if(fadeHUD)
            State = PanelManagerState.FadeIn;
        if (OnPanelChange != null)
            OnPanelChange(panel);
    }

    // Pop panel
    public void Pop(bool fadeInAfter = true)
    {
        if (State == PanelManagerState.FadeOut || State == PanelManagerState.FadeIn)
        {
            if (panelOut == null)
            {
                EndFade(EndFadeOptions.Both);
            }
            else
            {
                return;
            }
        }
        // Listeners are told which panel will be on top after the pop (null when one or no panel
        // remains). This happens before the fade starts, and even when the stack is already empty.
        if (OnPanelChange != null)
        {
            if (panelStack.Count <= 1)
                OnPanelChange(null);
            else
                OnPanelChange(panelStack[panelStack.Count - 2]);
        }
        if (panelStack.Count <= 0)
            return;
        // With fadeInAfter false, FadeOut skips FadeIn and goes straight to Idle. FadeOut and
        // EndFade both reset the flag to true.
        fadeInAfterFadeOut = fadeInAfter;
        this.State = PanelManagerState.FadeOut;
    }

    public void ShowMessageBox(string title, string text, bool fadeHUD = true)
    {
        string okText = Localization.Get("OK");
        ShowDialog(DefaultDialog, title, text, okText, null, fadeHUD);
    }

    public void ShowMessageBox(string title, string text, System.Action<bool> callback, bool fadeHUD = true)
    {
        string okText = Localization.Get("OK");
        ShowDialog(DefaultDialog, title, text, okText, callback, fadeHUD);
    }

    public static string DefaultYesText { get { return "{Interact} " + Localization.Get("Yes"); } }
    public static string DefaultNoText { get { return "{Cancel} " + Localization.Get("No"); } }

    public void ShowDialog(string dialogPrefabName, string title, string text, System.Action<bool> dialogCallback, bool fadeHUD = true)
    {
        string yes = DefaultYesText;
        string no = DefaultNoText;
        ShowDialog(dialogPrefabName, title, text, yes, no, dialogCallback, fadeHUD);
    }

    public void ShowDialog(string title, string text, System.Action<bool> dialogCallback, bool fadeHUD = true)
    {
        string yes = DefaultYesText;
        string no = DefaultNoText;
        ShowDialog(DefaultDialog, title, text, yes, no, dialogCallback, fadeHUD);
    }

    public void ShowInputDialog(string title, string text, string defaultText, System.Action<bool, string> dialogCallback, bool fadeHUD = true)
    {
        string yes = Localization.Get("OK");
        string no = "{Cancel} "+Localization.Get("Cancel");
        ShowInputDialog("UI/Menu/InputDialog", title, text, defaultText, yes, no, dialogCallback, fadeHUD);
    }

    public UIInputMessageBoxContainer ShowInputDialog(string dialogPrefabName, string titleText, string bodyText, string defaultText,
                                   string yesText, string noText, System.Action<bool, string> dialogCallback, bool fadeHUD = true)
    {
        // The cast gives null if the pushed prefab lacks a UIInputMessageBoxContainer. In that
        // case no callback is attached and Show is not called.
        var mgr = ShowDialog(dialogPrefabName, fadeHUD) as UIInputMessageBoxContainer;
        if (mgr != null)
        {
            // The dialog is popped before the caller's handler runs, so the handler sees the
            // dialog's fade-out already started.
            mgr.inputCallback = delegate (bool callback, string text)
            {
                this.Pop();
                if (dialogCallback != null)
                {
                    dialogCallback(callback, text);
                }
            };

            mgr.Show(titleText, bodyText, defaultText, yesText, noText, 25);
        }
        return mgr;
    }

    public UIMessageBoxContainer ShowDialog(string dialogPrefabName, string titleText, string bodyText,
                                   string yesText, string noText, System.Action<bool> dialogCallback, bool fadeHUD = true)
    {
        var mgr = ShowDialog(dialogPrefabName, fadeHUD);
        if (mgr != null)
        {
            mgr.callback = delegate (bool callback)
            {
                this.Pop();
                if (dialogCallback != null)
                {
                    dialogCallback(callback);
                }
            };

            mgr.Show(titleText, bodyText, yesText, noText);
        }
        return mgr;
    }

    public void ShowDialog(string dialogPrefabName, string titleText, string bodyText, string okText, 
                              System.Action<bool> dialogCallback, bool fadeHUD = true)
    {

        var mgr = ShowDialog(dialogPrefabName, fadeHUD);
        if (mgr != null)
        {
            mgr.callback = delegate (bool callback)
            {
                this.Pop();
                if (dialogCallback != null)
                {
                    dialogCallback(callback);
                }
            };

            mgr.Show(titleText, bodyText, okText);
        }
    }

    /// <summary>
    /// Unlike ShowTextInput, this does not refuse while busy. EndFade finishes any outgoing panel,
    /// stops the running fade and sets Idle, so the Push below is not dropped. EndFade runs even
    /// when the prefab then turns out to be missing.
    /// </summary>
    public UIMessageBoxContainer ShowDialog(string dialogPrefabName, bool fadeHUD = true)
    {
        var panel = Resources.Load(dialogPrefabName) as GameObject;
        if(State != PanelManagerState.Idle)
            EndFade(EndFadeOptions.EndFadeOut);

        if (panel == null)
            return null;

        panel = NGUITools.AddChild(this.gameObject, panel);
        panel.name = dialogPrefabName;
        // Repeat names are allowed, so the same dialog prefab can be shown on top of itself.
        Push(panel, fadeHUD, true);

        var messageBox = panel.GetComponent<UIMessageBoxContainer>();
        
        return messageBox;
    }

    public void ShowTextInput(string title, string text, string defaultText, System.Action<bool, Lorrevia.PlayerIndex, string> dialogCallback)
    {
        string okText = Localization.Get("OK");
        string noText = "{Cancel} " + Localization.Get("Cancel");
        var msgBox = ShowTextInput("UI/Menu/TextInput");
        if (msgBox != null)
        {
            msgBox.callback = delegate (bool callback, string callbackText)
            {
                this.Pop();
                if (dialogCallback != null)
                {
                    // The callback always reports PlayerIndex.One.
                    dialogCallback(callback, PlayerIndex.One, callbackText);
                }
            };

            msgBox.Show(title, text, okText, noText, defaultText);
        }
    }

    private UITextInputContainer ShowTextInput(string dialogPrefabName, bool fadeHUD = true)
    {
        // Text input is refused outright, returning null, while a transition runs. Its Push keeps
        // the duplicate-name check.
        if (State != PanelManagerState.Idle)
            return null;
        var panel = Resources.Load(dialogPrefabName) as GameObject;

        if (panel == null)
            return null;

        panel = NGUITools.AddChild(this.gameObject, panel);
        panel.name = dialogPrefabName;
        Push(panel, fadeHUD, false);

        var textInput = panel.GetComponent<UITextInputContainer>();

        return textInput;
    }

    // Panel state: consists of input panel, output panel and whether we are fading in, out, or idle (not transitioning)
    private UIPanel panelOut, panelIn;
    /// <summary>
    /// Set by Pop. Read by FadeOut to choose between fading in the revealed panel and stopping at
    /// Idle.
    /// </summary>
    private bool fadeInAfterFadeOut = true;

    /// <summary>
    /// Derives both panels from the stack top. FadeIn with [A,B] gives panelIn B and panelOut A.
    /// FadeOut with [A,B] gives panelIn A and panelOut B. FadeOut with [A] gives only panelOut A.
    /// Idle clears both panels and starts nothing.
    /// </summary>
    private void updatePanels()
    {
        panelIn = panelOut = null;

        switch (this.state)
        {
            case PanelManagerState.FadeIn:
                // FadeIn is only set by Push, after it has added a panel, so the stack is not
                // empty here.
                panelIn = panelStack[panelStack.Count - 1];
                if(panelStack.Count > 1)
                    panelOut = panelStack[panelStack.Count - 2];
                break;

            case PanelManagerState.FadeOut:
                if (panelStack.Count > 1)
                {
                    panelIn = panelStack[panelStack.Count - 2];
                    panelOut = panelStack[panelStack.Count - 1];
                }
                else
                {
                    panelOut = panelStack[panelStack.Count - 1];
                }
                break;
        }

        if (this.state != PanelManagerState.Idle)
        {
            // With more than one panel, a push also goes through FadeOut first. The covered panel
            // plays its backwards tween and is deactivated but kept on the stack, and then FadeIn
            // shows the new top panel.
            if (panelStack.Count > 1 || state == PanelManagerState.FadeOut)
            {
                StartCoroutine(FadeOut());
            }
            else
            {
                StartCoroutine(FadeIn());
            }
        }
    }

    /// <summary>
    /// Returns the first MilkUIPlayTween on the object whose EventId matches, or null if none does.
    /// </summary>
    private MilkUIPlayTween findTweenEventByGroup(GameObject go, int tweenEventGroup)
    {
        var events = go.GetComponents<MilkUIPlayTween>();
        if (events == null || events.Length <= 0)
            return null;
        foreach (var tweenEvent in events)
        {
            if (tweenEvent.EventId == tweenEventGroup)
                return tweenEvent;
        }
        return null;
    }
    
    private IEnumerator FadeIn()
    {
        MilkUIPlayTween tEvent = null;
        if (panelIn != null)
        {
            yield return new WaitForEndOfFrame();
            
            panelIn.gameObject.SetActive(true);
            tEvent = findTweenEventByGroup(panelIn.gameObject, MilkUIPlayTween.TweenEventTypes.PlayForwards);
            if (tEvent != null)
            {
                // Nothing here starts the tween. FadeIn only waits for its Duration in real time,
                // so Time.timeScale does not stretch the wait.
                yield return new WaitForSecondsRealtime(tEvent.Duration);
            }
            // Reapplies the hover look to the selected button after the transition.
            if (UICamera.selectedObject && UICamera.selectedObject.GetComponent<UIButton>())
            {
                UICamera.selectedObject.GetComponent<UIButton>().SetState(UIButtonColor.State.Hover, false);
            }
        }
        State = PanelManagerState.Idle;
    }

    public bool IsFading { get { return state != PanelManagerState.Idle; } }

    private IEnumerator FadeOut()
    {

        // When a panel will be revealed after this fade-out, it is hidden first so that FadeIn can
        // show it again.
        if (panelOut != null && panelIn != null && fadeInAfterFadeOut)
        {
            panelIn.gameObject.SetActive(false);
        }

        if (panelOut != null)
        {
            yield return new WaitForEndOfFrame();
            
            panelOut.gameObject.SetActive(true);
            MilkUIPlayTween tween = findTweenEventByGroup(panelOut.gameObject, MilkUIPlayTween.TweenEventTypes.PlayBackwards);
            // The backwards tween plays only if the panel is visible (alpha above 0); otherwise
            // the panel is hidden at once.
            if(tween != null && panelOut.alpha > 0.0f)
            {
                tween.PlayTween(MilkUIPlayTween.TweenEventTypes.PlayBackwards);
                yield return new WaitForSecondsRealtime(tween.Duration);
            }
            
            if (panelOut != null)
            {
                panelOut.gameObject.SetActive(false);

                // Only the top panel is destroyed and removed. A panel that was merely covered by
                // a push stays on the stack.
                if (panelOut == panelStack[panelStack.Count - 1])
                {
                    NGUITools.Destroy(panelOut.gameObject);
                    panelStack.RemoveAt(panelStack.Count - 1);                    
                }
            }
            panelOut = null;
        }
        if (fadeInAfterFadeOut)
        {
            // FadeIn runs nested with the same panelIn, so State stays non-Idle until FadeIn
            // finishes.
            yield return this.StartCoroutine(FadeIn());
        }
        else
        {
            fadeInAfterFadeOut = true;
            State = PanelManagerState.Idle;
        }
    }

    // Check if we are fading panels and end if we are
    // Useful if a panel gets destroyed mid-transition
    public void EndFade(EndFadeOptions options = EndFadeOptions.Both)
    {
        // Finishes the outgoing panel the same way FadeOut's tail does, and snaps the incoming
        // panel's forward tween to its end.
        fadeInAfterFadeOut = true;
        if ((options & EndFadeOptions.EndFadeOut) != 0 && panelOut != null)
        {
            panelOut.gameObject.SetActive(false);

            if (panelOut == panelStack[panelStack.Count - 1])
            {
                NGUITools.Destroy(panelOut.gameObject);
                panelStack.RemoveAt(panelStack.Count - 1);
            }
            panelOut = null;
        }
        if ((options & EndFadeOptions.EndFadeIn) != 0 && panelIn != null)
        {
            panelIn.gameObject.SetActive(true);
            var tweenEvent = findTweenEventByGroup(panelIn.gameObject, MilkUIPlayTween.TweenEventTypes.PlayForwards);
            if (tweenEvent != null)
                tweenEvent.ResetToEnd();
        }
        // This stops every coroutine on this manager, including a pending FadeIn or FadeOut.
        // Setting Idle afterwards re-enables input and clears both panel fields through
        // updatePanels.
        this.StopAllCoroutines();
        State = PanelManagerState.Idle;
    }


}
