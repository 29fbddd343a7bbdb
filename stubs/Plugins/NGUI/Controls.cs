// NGUI replacement: buttons, progress bars, sliders, toggles, inputs and event listeners keep their state and run their callbacks.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Base of the interactive controls.</summary>
public class UIWidgetContainer : MonoBehaviour
{
}

/// <summary>
/// A button's visual state; colours are plain, so setting it changes nothing.
/// </summary>
public class UIButtonColor : UIWidgetContainer
{
    public enum State
    {
        Normal,
        Hover,
        Disabled,
    }

    public virtual void SetState(State state, bool instant) { }
}

/// <summary>
/// A clickable button: a click runs its onClick list while it is enabled.
/// </summary>
public class UIButton : UIButtonColor
{
    /// <summary>The button whose onClick list is running.</summary>
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    bool mIsEnabled = true;

    /// <summary>Whether the button reacts to clicks; turning it off shows the disabled state.</summary>
    public bool isEnabled
    {
        get { return enabled && mIsEnabled; }
        set
        {
            if (mIsEnabled == value) return;
            mIsEnabled = value;
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    /// <summary>The click message: runs onClick.</summary>
    protected void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        EventDelegate.Execute(onClick);
        current = null;
    }
}

/// <summary>
/// A bar showing a value from 0 to 1 (the fill of its foreground sprite); changing the value runs
/// onChange.
/// </summary>
public class UIProgressBar : UIWidgetContainer
{
    public delegate void OnDragFinished();

    /// <summary>The bar whose onChange list is running.</summary>
    public static UIProgressBar current;

    public UIWidget foregroundWidget;
    public UIWidget backgroundWidget;
    public OnDragFinished onDragFinished;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    /// <summary>Above 1, the value snaps to that many evenly spaced steps.</summary>
    public int numberOfSteps;

    float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            float val = Mathf.Clamp01(value);
            if (numberOfSteps > 1) val = Mathf.Round(val * (numberOfSteps - 1)) / (numberOfSteps - 1);
            if (mValue == val) return;
            mValue = val;
            UIBasicSprite sprite = foregroundWidget as UIBasicSprite;
            if (sprite != null) sprite.fillAmount = val;
            if (current != null) return;
            current = this;
            EventDelegate.Execute(onChange);
            current = null;
        }
    }

    /// <summary>The alpha of the bar's widgets.</summary>
    public float alpha
    {
        get { return foregroundWidget != null ? foregroundWidget.alpha : backgroundWidget != null ? backgroundWidget.alpha : 1f; }
        set
        {
            if (foregroundWidget != null) foregroundWidget.alpha = value;
            if (backgroundWidget != null) backgroundWidget.alpha = value;
        }
    }
}

/// <summary>A draggable progress bar.</summary>
public class UISlider : UIProgressBar
{
}

/// <summary>
/// A check box: takes startsActive when it starts; changing the value runs onChange; a click flips it.
/// </summary>
public class UIToggle : UIWidgetContainer
{
    /// <summary>The toggle whose onChange list is running.</summary>
    public static UIToggle current;

    public bool startsActive;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mIsActive;
    bool mStarted;

    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted) startsActive = value;
            else Set(value);
        }
    }

    void Set(bool state)
    {
        if (mIsActive == state) return;
        mIsActive = state;
        if (current != null) return;
        current = this;
        EventDelegate.Execute(onChange);
        current = null;
    }

    protected void Start()
    {
        if (mStarted) return;
        mStarted = true;
        mIsActive = !startsActive;
        Set(startsActive);
    }

    protected void OnClick()
    {
        if (enabled) value = !value;
    }
}

/// <summary>
/// A text field: its value (cut to characterLimit when set) shows on its label, or defaultText when
/// empty, and runs onChange when it changes.
/// </summary>
public class UIInput : MonoBehaviour
{
    /// <summary>The input being typed in.</summary>
    public static UIInput selection;

    public UILabel label;
    public string defaultText = "";
    public int characterLimit;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    string mValue = "";

    public string value
    {
        get { return mValue; }
        set
        {
            string val = value ?? "";
            if (characterLimit > 0 && val.Length > characterLimit) val = val.Substring(0, characterLimit);
            if (mValue == val) return;
            mValue = val;
            if (label != null) label.text = mValue.Length > 0 ? mValue : defaultText;
            EventDelegate.Execute(onChange);
        }
    }

    /// <summary>Whether this input takes the typing (it is the selection).</summary>
    public bool isSelected
    {
        get { return selection == this; }
        set
        {
            if (value) selection = this;
            else if (selection == this) selection = null;
        }
    }

    protected void OnDisable() { isSelected = false; }
}

/// <summary>
/// Turns the click message its object receives into a delegate.
/// </summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    /// <summary>The listener of the object, added when missing.</summary>
    public static UIEventListener Get(GameObject go) => go.AddMissingComponent<UIEventListener>();

    void OnClick() { onClick?.Invoke(gameObject); }
}

/// <summary>Plays its clip on request; audio is plain.</summary>
public class UIPlaySound : MonoBehaviour
{
    public AudioClip audioClip;

    public void Play() { NGUITools.PlaySound(audioClip); }
}
