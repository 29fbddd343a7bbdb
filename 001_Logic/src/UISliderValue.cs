/*
 * Maps the slider's 0-1 position onto MinValue..MaxValue and writes the result to Label on each
 * slider change. The format is "0.0" when AlwaysShowDecimals is set and "0.#" otherwise.
 */
using UnityEngine;
using Lorrevia.Utils;

/// <summary>
/// Represent a float based on the current value of a slider
/// </summary>
[RequireComponent(typeof (UISlider))]
public class UISliderValue : MonoBehaviour
{
    public UILabel Label;
    public float MinValue;
    public float MaxValue;
    public bool AlwaysShowDecimals;
    private UISlider slider;

    private void Start()
    {
        slider = GetComponent<UISlider>();
        EventDelegate.Add(slider.onChange, OnSliderValueChange);
    }

    public float Value
    {
        // Example: MinValue 0, MaxValue 10 and slider 0.25 give 2.5.
        get { return Mathf.Lerp(MinValue, MaxValue, slider.value); }
    }

    public void OnSliderValueChange()
    {
        if (Label != null)
        {
            Label.text = Value.FloatToString(AlwaysShowDecimals ? "0.0" : "0.#");
        }
    }
}
