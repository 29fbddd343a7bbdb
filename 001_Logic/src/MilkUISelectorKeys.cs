/*
 * Maps the Left and Right arrow keys to SelectPrev and SelectNext on a MilkUISelector, using the
 * selector on the same object when none is assigned.
 */
using UnityEngine;

/// <summary>
/// Key-based event listener.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Milk UI Selector Keys")]
public class MilkUISelectorKeys : MonoBehaviour
{
	public MilkUISelector selector;

	void Start ()
	{
		if (selector == null)
		{
			selector = GetComponent<MilkUISelector>();
		}
	}

	void OnKey (KeyCode key)
	{
		if (NGUITools.GetActive(this) && NGUITools.GetActive(selector))
		{
			if ( key == KeyCode.LeftArrow )
			{
				selector.SelectPrev();
			}
            if (key == KeyCode.RightArrow)
			{
				selector.SelectNext();
			}
		}
	}
}
