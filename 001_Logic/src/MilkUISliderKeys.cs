/*
 * Moves a stepped UISlider one step for each Left or Right arrow press.
 */
using UnityEngine;

/// <summary>
/// Key-based event listener.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Milk UI Slider Keys")]
public class MilkUISliderKeys : MonoBehaviour
{
	public UISlider slider;

	void OnKey (KeyCode key)
	{
		if (NGUITools.GetActive(this) && NGUITools.GetActive(slider) && slider.numberOfSteps > 1)
		{
			if ( key == KeyCode.LeftArrow )
			{
				// One step is 1/(steps−1), so 5 steps gives 0.25, and sliders with one or no step
				// are skipped above.
				slider.value -= 1f / (slider.numberOfSteps-1);
			}
            if (key == KeyCode.RightArrow)
			{
				slider.value += 1f / (slider.numberOfSteps-1);
			}
		}
	}
}
