/*
 * Applies the intro fade by setting alpha on the current slide scene's UIWidget, inverted so that
 * a fade of 1 hides it.
 */
using System;
using UnityEngine;

public class WidgetIntroFadeHandler : IntroFadeHandler
{
	private IntroScript intro;
	private UIWidget widget;

	private void Awake()
	{
		intro = GetComponent<IntroScript>();
		intro.OnSlideChange += new Action<IntroSlideScript>( Intro_OnSlideChange );
	}

	private void Intro_OnSlideChange( IntroSlideScript slide )
	{
		widget = slide.Scene.GetComponent<UIWidget>();
	}

	public override void SetFade( float value )
	{
		if ( widget != null )
		{
			// For example, a fade of 0.25 gives alpha 0.75.
			widget.alpha = 1.0f - value;
		}
	}
}
