/*
 * Base for components that apply the intro slideshow's screen fade amount.
 */
using UnityEngine;

public abstract class IntroFadeHandler : MonoBehaviour
{
	public abstract void SetFade( float value );
}
