/*
 * Steps an index through Options and shows the chosen string on label, either wrapping at the ends
 * when Loop is set or stopping there. SelectPrev and SelectNext, reached from press, click or key
 * handlers, send OnInteract and run onChangeSelection only when the index actually changes.
 * Setting CurrentOptionIndex or calling UpdateValues refreshes the display without notifying.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Left/right toggle selector widget. Attach to the game object
/// that contains options' labels as children.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Milk UI Selector")]
public class MilkUISelector : MonoBehaviour
{
    public bool Loop = true;
    public List<string> Options;
    public UIWidget left;
    public UIWidget right;
    public UILabel label;

    public bool ShowArrowsOnConsole = true;

    private int currentOption = 0;

	/// <summary>
	/// Called when the value is changed. Final value is passed as an argument.
	/// </summary>
	public List<EventDelegate> onChangeSelection = new List<EventDelegate>();

    public string CurrentOption
    {
        get
        {
            // An out-of-range index, such as one set through CurrentOptionIndex past the end,
            // yields null.
            if (currentOption >= 0 && currentOption < Options.Count)
            {
                return Options[currentOption];
            }
            return null;
        }
    }

    public int CurrentOptionIndex
    {
        get
        {
            return currentOption;
        }
        set
        {
            // The setter does not clamp, and UpdateValues is the call that brings the index back
            // into range.
            currentOption = value;
            UpdateOption();
        }
    }

	protected void Start () {
        if( left != null)
        {
        }
        if( right != null )
        {
        }
	}
    public void UpdateValues()
    {
        // With an empty Options list the clamp's upper bound is -1, so the index becomes -1 and
        // CurrentOption returns null.
        currentOption = Mathf.Clamp(currentOption, 0, Options.Count - 1);
        UpdateOption();
    }

    [Conditional("Loop", false)]
    public bool HideArrowsOnBounds = false;

	protected void OnPressLeft (GameObject go, bool isPressed)
	{
		if (!isPressed)
			return;

		if (Options.Count > 0)
		{
			SelectPrev();
		}	
	}

    public void SelectPrev()
    {
        if (Options.Count <= 0) return;

        int newOption;
        if (!Loop)
        {
            // Without Loop, stepping back from 0 stays at 0, so nothing is notified.
            newOption = Mathf.Clamp(currentOption - 1, 0, Options.Count - 1);
        }
        else
        {
            // Adding Count keeps the value non-negative before %: with 3 options, index 0 wraps to
            // (−1+3)%3 = 2.
            newOption = ((currentOption - 1) + Options.Count) % Options.Count;
        }

        if (currentOption != newOption)
        {
            currentOption = newOption;
            UpdateOption();
            SendMessage("OnInteract", SendMessageOptions.DontRequireReceiver);
            EventDelegate.Execute(onChangeSelection);
        }
    }
	
    protected void OnPressRight (GameObject go, bool isPressed)
	{
        if (!isPressed)
            return;

		if (Options.Count > 0)
		{
            SelectNext();
		}
	}

    public void SelectNext()
    {
        if (Options.Count <= 0) return;

        int newOption;
        if (!Loop)
        {
            newOption = Mathf.Clamp(currentOption + 1, 0, Options.Count - 1);
        }
        else
        {
            // With 3 options, index 2 wraps to (2+1)%3 = 0.
            newOption = (currentOption + 1) % Options.Count;
        }

        if (currentOption != newOption)
        {
            currentOption = newOption;
            UpdateOption();
            SendMessage("OnInteract", SendMessageOptions.DontRequireReceiver);
            EventDelegate.Execute(onChangeSelection);
        }
    }

	private void UpdateOption()
	{
        if (label != null && currentOption >= 0 && currentOption < Options.Count)
        {
            label.text = CurrentOption;
        }

        // Arrows are hidden at the ends only when not looping and HideArrowsOnBounds is set, and
        // alpha 0 leaves them in place.
        if (!Loop && HideArrowsOnBounds)
		{
			if (left != null)
			{
				if (currentOption == 0)
				{
					left.alpha = 0;
				}
				else
				{
					left.alpha = 1;
				}
			}

			if (right != null)
			{
				if (currentOption == (Options.Count - 1))
				{
					right.alpha = 0;
				}
				else
				{
					right.alpha = 1;
				}
			}
		}
	}

    void OnClick()
    {
        if (!this.enabled) return;

        float xPos = UICamera.lastWorldPosition.x;
        // A click left of the label's world x goes back, and anywhere else goes forward.
        if (xPos < label.transform.position.x)
        {
            this.SelectPrev();
        }
        else
        {
            this.SelectNext();
        }
    }
}
