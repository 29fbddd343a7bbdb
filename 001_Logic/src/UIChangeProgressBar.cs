/*
 * Shows a trailing change bar behind a value bar. When the value drops, the change bar holds its
 * old level for FreezeTime seconds, then slides down at ChangeSpeed per second in unscaled time.
 * The component disables itself once the change bar arrives, and setting Value enables it again.
 * Each update also shows Grit while the value is above zero. Below LowValueLimit, it shows
 * LowValueBg and/or swaps the value bar's color.
 */
using UnityEngine;

/// <summary>
/// Animates a change bar trailing a progress bar and highlights it once its below a threshold
/// </summary>
[RequireComponent(typeof(UIWidget))]
public class UIChangeProgressBar : MonoBehaviour
{
    /// <summary>
    /// Gap kept between the bars: the change bar settles this far under the value bar.
    /// </summary>
    private const float EPSILON = .005f;

    public float FreezeTime = 0.8f;
    public float ChangeSpeed = 0.4f;
    public UIProgressBar ValueBar;
    public UIProgressBar ChangeBar;
    public UIWidget Grit;

    public float LowValueLimit = 0.4f;

    public UISprite LowValueBg;
    public bool UseLowValueColor;
    public Color LowValueColor;

    private float lastChange;
    private Color defaultColor;

    public float Value
    {
        get
        {
            return ValueBar.value;
        }
        set
        {
            ValueBar.value = value;

            // Make visible a difference if the change bar isn't positioned
            if (ValueBar.value > ChangeBar.value + EPSILON)
            {
                ChangeBar.value = ValueBar.value - EPSILON;
            }

            // The freeze timer restarts only when the bar was idle, so repeated sets during an
            // animation do not push the slide back further.
            if (!enabled)
            {
                lastChange = Time.unscaledTime;
            }
            enabled = true;
        }
    }

    public float ChangeValue
    {
        get { return ChangeBar.value; }
        set
        {
            ChangeBar.value = value;
            lastChange = Time.unscaledTime;
        }
    }

    private void Start()
    {
        defaultColor = ValueBar.foregroundWidget.color;
    }

    private void Update()
    {
        if (ValueBar == null || ChangeBar == null)
        {
            enabled = false;
            return;
        }

        float deltaTime = Time.unscaledTime - lastChange;
        if (deltaTime > FreezeTime)
        {
            if (ChangeBar.value > ChangeBar.value - EPSILON)
            {
                float target = ValueBar.value - EPSILON;
                // Example: change bar 0.8, value 0.4 and ChangeSpeed 0.4 take about one second to
                // reach 0.395, after the 0.8 s freeze.
                ChangeBar.value = Mathf.MoveTowards(ChangeBar.value, target, Time.unscaledDeltaTime * ChangeSpeed);
                if (Mathf.Approximately(ChangeBar.value, target))
                {
                    ChangeBar.value = target;
                    enabled = false;
                }
            }
        }

        if (Grit != null)
        {
            Grit.gameObject.SetActive(ValueBar.value > 0f);
        }

        if (LowValueBg != null || UseLowValueColor)
        {
            bool isLow = ValueBar.value < LowValueLimit;
            if (LowValueBg != null)
            {
                // The sprite has just been enabled
                if (isLow && !LowValueBg.gameObject.activeSelf)
                {
                    // The tween is enabled only on the frame the background turns on.
                    TweenAlpha tween = LowValueBg.GetComponent<TweenAlpha>();
                    if (tween != null)
                    {
                        tween.enabled = true;
                    }
                }

                LowValueBg.gameObject.SetActive(isLow);
            }
            if (UseLowValueColor)
            {
                ValueBar.foregroundWidget.color = isLow ? LowValueColor : defaultColor;
            }
        }
    }
}
