/*
 * Plays a slideshow made from the IntroSlideScript components on this object and lets the player
 * skip it. Intro starts at the slide whose Id matches StartSlideId and passes over disabled slides
 * and those flagged OnlyOnPS4. It runs each remaining slide's Show sequence through
 * PerformCoroutine, and waits until currentSlideCoroutine is cleared. Update polls input each
 * frame. A confirmed skip sets skipSlide and stops the running slide, and Intro then runs that
 * slide's Stop sequence itself. At the end it stops the jukebox and panel fade if present, sends
 * END_CALLBACK and disables itself.
 */
using System;
using System.Collections;
using Lorrevia.Input;
using UnityEngine;
using UnityEngine.Audio;

internal class IntroScript : UnityEngine.MonoBehaviour
{
	public const string END_CALLBACK = "OnIntroFinished";
	public string StartSlideId;
	public UILabel SkipLabel;
	public AudioMixerSnapshot SlideSnapshot;
	public AudioMixerSnapshot FadeSnapshot;
	private const float SkipLabelVisibleTime = 2.0f;
	private bool skipSlide = false;
	private IntroSlideScript[] slides;
	private int currentIndex = 0;
	private IntroFadeHandler fadeHandler;
	private InputGroup inputGroup;

	public IntroFadeHandler FadeHandler
	{
		get { return fadeHandler; }
	}

	private Coroutine currentSlideCoroutine = null;

	public event Action<IntroSlideScript> OnSlideChange = null;

	protected virtual void Awake()
	{
		// Every skip input is registered at index 0, which checkSkip reads with IsPressed( 0 ).
		// OnDestroy removes the group again.
		inputGroup = InputManager.Instance.CreateInputGroup();
		inputGroup.AddInput( 0, new GamepadTrigger2ButtonInput( Trigger.Trigger2_CrossTypeTrigger ) );
		inputGroup.AddInput( 0, new GamepadButtonInput( Buttons.A ) );
		inputGroup.AddInput( 0, new KeyboardButtonInput( KeyCode.Space ) );
		inputGroup.AddInput( 0, new KeyboardButtonInput( KeyCode.Return ) );
		inputGroup.AddInput( 0, new MouseButtonInput( 0 ) );
		InputManager.Instance.AddInputGroup( inputGroup );

		slides = GetComponents<IntroSlideScript>();

		if ( SkipLabel != null )
		{
			SkipLabel.alpha = 0f;
		}

		fadeHandler = GetComponentInChildren<IntroFadeHandler>();
	}

	private void Start()
	{
		Cursor.visible = false;
		StartCoroutine( Intro() );
	}

	private void OnDestroy()
	{
		InputManager.Instance.RemoveGroup( inputGroup );
		inputGroup = null;
	}

	IEnumerator Intro()
	{
		currentIndex = 0;
		// The loop does not break, so when several slides share StartSlideId the last match wins.
		// With no match the show starts at index 0.
		if ( StartSlideId != null && StartSlideId.Length > 0 )
		{
			for ( int i = 0; i < slides.Length; ++i )
			{
				IntroSlideScript slide = slides[ i ];
				if ( slide.Id == StartSlideId )
				{
					currentIndex = i;
				}
			}
		}

		while ( currentIndex < slides.Length )
		{
			IntroSlideScript currentSlide = slides[ currentIndex ];
			if ( currentSlide.OnlyOnPS4 )
			{
				currentIndex++;
			}
			else if ( !currentSlide.enabled )
			{
				currentIndex++;
			}
			else
			{
				// While a skip is pending, Skippable slides are passed over without being shown.
				// The other two modes clear the skip, and the slide then plays normally.
				if ( skipSlide )
				{
					switch ( currentSlide.SkipMode )
					{
						case IntroSlideScript.SkipModes.Skippable:
							currentIndex++;
							continue;

						case IntroSlideScript.SkipModes.ResetSkip:
						case IntroSlideScript.SkipModes.Unskippable:
							StopSkip();
							break;
					}
				}
				IntroSlideScript nextSlide = ( currentIndex < slides.Length - 1 ) ? slides[ currentIndex + 1 ] : null;
				if ( OnSlideChange != null )
				{
					OnSlideChange( currentSlide );
				}
				currentSlideCoroutine = StartCoroutine( PerformCoroutine( currentSlide.Show( nextSlide ) ) );
				// The field is polled every frame. PerformCoroutine nulls it when the slide
				// finishes. Update nulls it after stopping the coroutine on a skip, because a
				// stopped PerformCoroutine never reaches its own assignment.
				while ( currentSlideCoroutine != null )
				{
					yield return null;
				}
				// A skipped slide never reached the Stop call at the end of Show, so its music
				// handling and fade-out run here.
				if ( skipSlide )
				{
					yield return currentSlide.Stop( nextSlide );
				}
				currentIndex++;
			}
		}

		if ( JukeboxScript.Instance != null )
		{
			JukeboxScript.Instance.Stop();
		}

		if ( PanelManager.Instance != null )
		{
			PanelManager.Instance.EndFade( PanelManager.EndFadeOptions.Both );
		}

		gameObject.SendMessage( END_CALLBACK, SendMessageOptions.DontRequireReceiver );
		enabled = false;
		Debug.Log( "IntroScript: Slideshow finished!" );
	}

	private IEnumerator PerformCoroutine( IEnumerator action )
	{
		while ( action.MoveNext() )
		{
			yield return action.Current;
		}

		currentSlideCoroutine = null;
	}

	/// <summary>
	/// Skipping takes two presses. The first press shows SkipLabel and records the time. A second
	/// press within SkipLabelVisibleTime confirms the skip. For example, a press at 10.0 s followed
	/// by one at 11.5 s skips, but a second press at 12.5 s just shows the label again. Without a
	/// label, one press skips. The method also returns true once no slide is left.
	/// </summary>
	bool checkSkip()
	{
		if ( skipSlide )
		{
			return false;
		}

		if ( slides == null || currentIndex >= slides.Length )
		{
			return true;
		}

		if ( !slides[ currentIndex ].Unskippable && inputGroup.IsPressed( 0 ) )
		{
			if ( SkipLabel == null )
			{
				return true;
			}

			if ( skipLabelStartTime > 0f && Time.time - skipLabelStartTime < SkipLabelVisibleTime )
			{
				SkipLabel.alpha = 0f;
				return true;
			}

			SkipLabel.alpha = 1f;
			skipLabelStartTime = Time.time;
		}

		return false;
	}

	private void StopSkip()
	{
		skipSlide = false;
		skipLabelStartTime = -1f;
		if ( SkipLabel != null )
		{
			SkipLabel.alpha = 0f;
		}
	}

	private float skipLabelStartTime = -1f;

	private void Update()
	{
		if ( slides == null || slides.Length <= 0 )
		{
			Debug.Log( "IntroScript: No slides detected" );
			enabled = false;
			return;
		}

		if ( SkipLabel != null && skipLabelStartTime > 0f )
		{
			// Fades the label from 1 to 0 over SkipLabelVisibleTime. With the 2 s window, alpha is
			// 0.5 one second after the press.
			SkipLabel.alpha = 1f - Mathf.Clamp01( ( Time.time - skipLabelStartTime ) / SkipLabelVisibleTime );
		}

		if ( checkSkip() )
		{
			skipSlide = true;
			if ( currentSlideCoroutine != null )
			{
				StopCoroutine( currentSlideCoroutine );
				currentSlideCoroutine = null;
			}
		}
	}
}
