using UnityEngine;
using System.Collections;

using Lorrevia.Utils;
using Lorrevia.Input;

/// <summary>
///     Chat UI class that also can be used as simple message display
///     without any input/send capabilities.
/// </summary>
public class MilkUIChat : MonoBehaviour
{
    /// <summary>
    ///     Represents a class that can filter text (usually in-game chat messages)
    ///     from being posted to a chat window.
    /// </summary>
    public interface MilkUIChatFilter
    {
        /// <summary>
        ///     Filters text from being posted. A null, or empty string for return value will
        ///     reject the entire message. Otherwise the return value will be printed to the chat window.
        /// </summary>
        /// <param name="unfilteredText">Text to filter.</param>
        /// <param name="msgType">Type of message.</param>
        /// <returns>A filtered text.</returns>
        string FilterText(string unfilteredText, int msgType);
    }

    /// <summary>
    ///     Sound to play when a message is recieved.
    /// </summary>
    public AudioClip ChatSfx;

    /// <summary>
    ///     Seconds remaining before this chat window goes to sleep.
    /// </summary>
    [Range(0, 20)]
    public float FadeAfterSecs = 0.0f;

    /// <summary>
    ///     Amount of seconds it takes for this chat window to fade out.
    /// </summary>
    private const float FadeTime = 1.0f;

    /// <summary>
    ///     Message type of text typed into the input field.
    /// </summary>
    public const int INPUT_SIGNAL = 0;

    /// <summary>
    ///     Input game object.
    /// </summary>
    public GameObject InputLabel = null;

    /// <summary>
    ///     Singleton instance of this chat object.
    /// </summary>
    static MilkUIChat instance;

    private UIWidget widget;
    private UIInput inputField;
    private UITextList textList;
    private MilkUIChatFilter filter;
    private Coroutine fadeCoroutine;

    /// <summary>
    ///     OnSubmit event.
    /// </summary>
    public event System.Action OnSubmit;

    public event System.Action<bool> OnSelected;

    /// <summary>
    ///     Gets a chat filter.
    /// </summary>
    public MilkUIChatFilter Filter
    {
        get
        {
            return filter;
        }
    }

    void Awake()
    {
        widget = GetComponent<UIWidget>();
        inputField = GetComponentInChildren<UIInput>();
        MilkUIInputHelper select = inputField != null ? inputField.GetComponent<MilkUIInputHelper>() : null;
        if (select != null)
        {
            select.OnSelected += helper_OnSelected;
        }
        textList = GetComponentInChildren<UITextList>();
        // The filter is any component on this object that implements MilkUIChatFilter. It may be
        // null, in which case text passes through unfiltered.
        filter = GetComponent<MilkUIChatFilter>();
    }

    void helper_OnSelected(bool obj)
    {
        if (OnSelected != null) OnSelected(obj);
        // Deselecting the input restarts the fade countdown. While it is selected, resetFade never
        // starts a fade.
        if (obj == false) resetFade();
    }

    /// <summary>
    ///     Posts message to the first chat window.
    /// </summary>
    /// <param name="msg">The message.</param>
    public static void PostMessage(string msg, int msgType)
    {
        if (instance != null)
        {
            instance.submitType(msg, msgType);
        }
    }

    void OnEnable()
    {
        if (instance == null)
        {
            // The first enabled chat becomes the target of PostMessage. Later ones do not replace
            // it until it is disabled.
            instance = this;
        }
        if (FadeAfterSecs > 0)
        {
            // With fading on, the window starts hidden until a message arrives.
            widget.alpha = 0;
        }
    }

    void OnDisable()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    ///     Selects this chat window so that we can type text.
    /// </summary>
    public void Click()
    {
        inputField.isSelected = true;
        widget.alpha = 1;
        stopFade();
    }

    /// <summary>
    ///     Hides the input zone.
    /// </summary>
    public void HideInput()
    {
        inputField.value = string.Empty;
        inputField.isSelected = false;
    }

    /// <summary>
    ///     Posts text to the output window.
    /// </summary>
    /// <param name="msg">Msg.</param>
    private void submitType(string msg, int msgType)
    {
        string text = NGUIText.StripSymbols(msg);

        if (!string.IsNullOrEmpty(text))
        {
            if (filter != null)
            {
                // A filter returning null or empty drops the message, with no sound and no line
                // added.
                text = filter.FilterText(text, msgType);
            }
            if (!string.IsNullOrEmpty(text))
            {
                if (ChatSfx != null)
                {
                    SceneUtils.PlaySound(ChatSfx, false);
                }
                textList.Add(text);
                resetFade();
            }
            // Type 0 marks the local user's own submit. Only that type clears the input field, and
            // it clears it even if the filter rejected the text.
            if (msgType == 0)
            {
                inputField.value = string.Empty;
            }
        }
    }

    /// <summary>
    ///     Stops the fade coroutine if it's running.
    /// </summary>
    private void stopFade()
    {
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
            // Alpha is restored only if a fade was actually running.
            widget.alpha = 1;
            fadeCoroutine = null;
        }
    }

    /// <summary>
    ///     Resets the fade coroutine.
    /// </summary>
    private void resetFade()
    {
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }

        if (FadeAfterSecs > 0 && (inputField == null || inputField.isSelected == false))
        {
            fadeCoroutine = StartCoroutine(fadeOut());
        }
    }

    /// <summary>
    ///     When we type text stop the chat window from fading.
    /// </summary>
    public void OnTypeText()
    {
        stopFade();
    }

    /// <summary>
    ///     Called when the user presses enter..
    /// </summary>
    public void Submit()
    {
        submitType(inputField.value, 0);

        if (OnSubmit != null)
        {
            OnSubmit();
        }
    }

    System.Collections.IEnumerator fadeOut()
    {
        widget.alpha = 1;

        if (FadeAfterSecs > 0)
        {
            // Realtime waits keep the fade working while the time scale is paused.
            yield return new WaitForSecondsRealtime(FadeAfterSecs);

            float startTime = Time.realtimeSinceStartup;
            float progress = 0;

            do
            {
                // Alpha falls linearly over FadeTime. For example, 0.25 s into the fade gives an
                // alpha of 0.75.
                progress = (Time.realtimeSinceStartup - startTime) / FadeTime;
                widget.alpha = 1f - Mathf.Clamp01(progress);
                yield return new WaitForEndOfFrame();
            }
            while (progress < 1f);

            widget.alpha = 0;
        }
    }
}
