// NGUI replacement: buttons, progress bars, sliders, toggles, inputs and event listeners keep their state and run their callbacks.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Base of the interactive controls.</summary>
public class UIWidgetContainer : MonoBehaviour
{
}

/// <summary>
/// A button's visual state; colours are plain, so only the state is kept.
/// </summary>
public class UIButtonColor : UIWidgetContainer
{
    public enum State
    {
        Normal,
        Hover,
        Pressed,
        Disabled,
    }

    protected State mState = State.Normal;

    public virtual void SetState(State state, bool instant) { mState = state; }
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
/// A check box: takes startsActive when it starts; toggles of one non-zero group switch each other
/// off; changing the value runs onChange; a click flips it (a grouped toggle that is on stays on).
/// </summary>
public class UIToggle : UIWidgetContainer
{
    /// <summary>The enabled toggles.</summary>
    public static List<UIToggle> list = new List<UIToggle>();

    /// <summary>The toggle whose onChange list is running.</summary>
    public static UIToggle current;

    public int group;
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
        if (state && group != 0)
        {
            foreach (UIToggle other in list.ToArray())
            {
                if (other != this && other.group == group) other.Set(false);
            }
        }
        mIsActive = state;
        if (current != null) return;
        current = this;
        EventDelegate.Execute(onChange);
        current = null;
    }

    protected void OnEnable() { list.Add(this); }

    protected void OnDisable() { list.Remove(this); }

    protected void Start()
    {
        if (mStarted) return;
        mStarted = true;
        mIsActive = !startsActive;
        Set(startsActive);
    }

    protected void OnClick()
    {
        if (enabled && !(group != 0 && value)) value = !value;
    }
}

/// <summary>
/// A text field: its value (cut to characterLimit when set) shows on its label, or defaultText when
/// empty, and runs onChange when it changes; Submit runs onSubmit.
/// </summary>
public class UIInput : MonoBehaviour
{
    /// <summary>The input being typed in.</summary>
    public static UIInput selection;

    /// <summary>The input whose onChange or onSubmit list is running.</summary>
    public static UIInput current;

    public UILabel label;
    public string defaultText = "";
    public int characterLimit;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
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
            current = this;
            EventDelegate.Execute(onChange);
            current = null;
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

    public void Submit()
    {
        current = this;
        EventDelegate.Execute(onSubmit);
        current = null;
    }

    protected void OnDisable() { isSelected = false; }
}

/// <summary>
/// Turns the messages its object receives (click, submit, hover, press, select) into delegates.
/// </summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    public VoidDelegate onClick;
    public VoidDelegate onSubmit;
    public BoolDelegate onHover;
    public BoolDelegate onPress;
    public BoolDelegate onSelect;

    /// <summary>The listener of the object, added when missing.</summary>
    public static UIEventListener Get(GameObject go) => go.AddMissingComponent<UIEventListener>();

    void OnClick() { onClick?.Invoke(gameObject); }

    void OnSubmit() { onSubmit?.Invoke(gameObject); }

    void OnHover(bool isOver) { onHover?.Invoke(gameObject, isOver); }

    void OnPress(bool isPressed) { onPress?.Invoke(gameObject, isPressed); }

    void OnSelect(bool selected) { onSelect?.Invoke(gameObject, selected); }
}

/// <summary>Plays its clip on request; audio is plain.</summary>
public class UIPlaySound : MonoBehaviour
{
    public AudioClip audioClip;

    public void Play() { NGUITools.PlaySound(audioClip); }
}
