using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using HighlightingSystem;
using Lorrevia.Utils;

// this script is useful for quickly highlighting a single object without having to set up each one
[RequireComponent(typeof(Highlighter))]
public class HighlighterHelper : MonoBehaviour
{
	// a bit of a funky class structure; instead of having to store this info and retype it
	// every time we want to use this highlighter, we store it within the highlighter itself
	public class HighlightPreset
	{
		public Color Color = Color.red;
		public bool EnableFlashing = false;

		[Range(0,4)]
		public int FlashesPerSecond = 2;
		public float TurnOffAfterSecs = 5.0f;
	}
	public HighlightPreset CurrentPreset;

	// ref to HighlightingSystem.Highlighter
	Highlighter highlighter;

	// ref to currently running flash coroutine
	Coroutine flashCoroutine;

	// track instances (so that we can disable all highlights without having to disable stencils)
	static List<HighlighterHelper> instances = new List<HighlighterHelper>();
	/// <summary>
	/// Turns everything off instantly (transition 0). Entries destroyed without OnDestroy are
	/// skipped.
	/// </summary>
	public static void StopAllHighlights()
	{
		foreach (HighlighterHelper hl in instances)
		{
			if (hl == null)
			{
				continue;
			}

			hl.Off(0f);
		}
	}

	// first time initialization
	void Awake()
	{
		// make sure there is a preset
		if (CurrentPreset == null)
		{
			CurrentPreset = new HighlightPreset();
		}
    }
	/// <summary>
	/// Registers in Start, not Awake, so an object that is never enabled is never tracked.
	/// </summary>
	void Start()
	{
		// track the instance
		instances.Add(this);

		// get reference to highlighter component
		highlighter = GetComponent<Highlighter>();
	}

	// highlighting coroutine (do this rather than Update() polling)
	IEnumerator doFlash()
	{
		// highlighter not setup
		if (highlighter == null)
		{
			yield break;
		}

		// flash the highlight
		if (CurrentPreset.EnableFlashing)
		{
			// Switching modes clears the other mode first so constant and flashing highlights
			// never stack.
			highlighter.ConstantOff(0.25f);
			// Flashes between the colour and the same colour at zero alpha.
			highlighter.FlashingOn(CurrentPreset.Color, new Color(CurrentPreset.Color.r, CurrentPreset.Color.g, CurrentPreset.Color.b, 0.0f), CurrentPreset.FlashesPerSecond);
		}

		// don't flash the highlight
		else
		{
			highlighter.FlashingOff();
			highlighter.ConstantOn(CurrentPreset.Color, 0.25f);
		}

		// automatically turn off?
		if (CurrentPreset.TurnOffAfterSecs > 0)
		{
			// wait for specified duration
			yield return new WaitForSeconds(CurrentPreset.TurnOffAfterSecs);

			// turn off the highlight
			Off();
		}
	}

	// the interface that you'll be using
	public void ConstantOn(Color c, float TurnOffAfterSecs)
	{
		CurrentPreset.Color = c;
		CurrentPreset.TurnOffAfterSecs = TurnOffAfterSecs;
		CurrentPreset.EnableFlashing = false;
		On();
	}
	public void FlashingOn(Color c, float TurnOffAfterSecs)
	{
		CurrentPreset.Color = c;
		CurrentPreset.TurnOffAfterSecs = TurnOffAfterSecs;
		CurrentPreset.EnableFlashing = true;
		On();
	}
	public void On()
    {
		// stop old coroutine if any
		if (flashCoroutine != null)
		{
			StopCoroutine(flashCoroutine);
		}

		// start a flashing coroutine
		if (gameObject.activeSelf)
		{
			flashCoroutine = StartCoroutine(doFlash());
		}
	}
	public void Off(float transitionTime = 0.25f)
	{
		// stop old coroutine if any
		if (flashCoroutine != null)
		{
			StopCoroutine(flashCoroutine);
		}

		// turn off the highlight
		if (CurrentPreset.EnableFlashing)
		{
			highlighter.FlashingOff();
		}
		else
		{
			highlighter.ConstantOff(transitionTime);
		}
	}

	// use another highlight preset
	public void ApplyPreset(HighlightPreset preset)
	{
		if (CurrentPreset == null)
		{
			return;
		}

		CurrentPreset.Color = preset.Color;
		CurrentPreset.EnableFlashing = preset.EnableFlashing;
		CurrentPreset.FlashesPerSecond = preset.FlashesPerSecond;
		CurrentPreset.TurnOffAfterSecs = preset.TurnOffAfterSecs;
	}

	// untrack instances upon destruction
	void OnDestroy()
	{
		instances.Remove(this);
	}
}
