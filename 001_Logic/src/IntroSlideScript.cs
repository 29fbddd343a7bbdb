/*
 * Describes one intro slide: a scene object, timing values, localized texts, and optional music
 * and voice clips. Show turns on the scene and fades in through the IntroScript's fade handler and
 * slide snapshot. It then presents each text with a fade, an optional typewriter and an optional
 * voice clip, and ends by calling Stop. Stop decides whether the jukebox halts, fades out, and
 * hides the scene except on the last slide.
 */
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Input;
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent( typeof( IntroScript ) )]
public class IntroSlideScript : MonoBehaviour
{
	/// <summary>
	/// Sets how a pending skip treats this slide. Skippable slides are passed over, and the other
	/// two modes clear the skip. Only Unskippable also ignores skip input while the slide runs.
	/// </summary>
	public enum SkipModes
	{
		Skippable,
		Unskippable,
		ResetSkip,
	}

	public string Id;
	public GameObject Scene;
	public UILabel Label;
	public float FadeInTime = 1.0f;
	public float FadeOutTime = 1.0f;
	public float StartWaitTime = 1.0f;
	public float TextVisibleTime = 3.0f;
	public float TextFadeTime = 1.0f;
	public float BetweenTextsWaitTime = 0.5f;
	public float EndWaitTime = 1.0f;
	public string[] Texts;
	public AudioClip Music;
	public SkipModes SkipMode;
	public bool Unskippable
	{
		get { return SkipMode == SkipModes.Unskippable; }
	}
	public bool OnlyOnPS4;
	public bool ShowTextImmediate;
	public AudioClip[] VoiceOvers;

	private bool isLastSlide = false;
	private TypewriterEffect typewriter;
	private AudioSource _audio;
	private AudioGroup audioGroup;
	private AudioSource voiceAudio;
	private IntroScript introScript;

	/// <summary>
	/// Hides the scene and label and turns off the typewriter. Both Awake and OnEnable call it, so
	/// a re-enabled slide starts hidden.
	/// </summary>
	void reset()
	{
		if ( Scene != null )
		{
			Scene.SetActive( false );
		}
		if ( Label != null )
		{
			typewriter = Label.GetComponent<TypewriterEffect>();
			_audio = Label.GetComponent<AudioSource>();
			audioGroup = Label.GetComponent<AudioGroup>();
			if ( typewriter != null )
			{
				typewriter.enabled = false;
			}
			Label.alpha = 0f;
		}
	}

	private void Awake()
	{
		introScript = GetComponent<IntroScript>();
		voiceAudio = GetComponent<AudioSource>();
		reset();
	}

	void OnEnable()
	{
		reset();
	}

	IEnumerator FadeIn()
	{
		if ( introScript.SlideSnapshot != null )
		{
			introScript.SlideSnapshot.TransitionTo( FadeInTime );
		}
		if ( Label != null )
		{
			Label.alpha = 0f;
		}
		// A fade shorter than 0.1 s skips the animation and jumps straight to the final value
		// below.
		if ( FadeInTime > 0.1f )
		{
			float startTime = Time.time;
			do
			{
				float progress = Mathf.Clamp01( ( Time.time - startTime ) / FadeInTime );
				if ( introScript.FadeHandler != null )
				{
					// The fade value runs from 1 down to 0 here. WidgetIntroFadeHandler turns this
					// into widget alpha rising from 0 to 1.
					introScript.FadeHandler.SetFade( 1.0f - progress );
				}
				yield return null;
			}
			while ( Time.time - startTime <= FadeInTime );
		}
		// Ends fully faded in, as FadeOut ends fully faded out.
		if ( FadeInTime >= 0f )
		{
			if ( introScript.FadeHandler != null )
			{
				introScript.FadeHandler.SetFade( 0 );
			}
		}
	}

	IEnumerator FadeOut()
	{
		if ( introScript.FadeSnapshot != null )
		{
			introScript.FadeSnapshot.TransitionTo( FadeOutTime );
		}
		if ( FadeOutTime > 0.1f )
		{
			float startTime = Time.time;
			do
			{
				float progress = Mathf.Clamp01( ( Time.time - startTime ) / FadeOutTime );
				if ( introScript.FadeHandler != null )
				{
					introScript.FadeHandler.SetFade( progress );
				}
				yield return null;
			}
			while ( Time.time - startTime <= FadeOutTime );
		}
		if ( introScript.FadeHandler != null && FadeOutTime >= 0f )
		{
			introScript.FadeHandler.SetFade( 1 );
		}
		if ( Label != null )
		{
			Label.alpha = 0f;
		}
	}

	IEnumerator ShowText( string translatedText )
	{
		if ( Label != null )
		{
			Label.alpha = 0f;
			Label.text = translatedText;
			if ( typewriter != null )
			{
				typewriter.enabled = true;
			}
			if ( audioGroup != null )
			{
				audioGroup.Play();
			}
			else if ( _audio != null )
			{
				_audio.Play();
			}
			float startTime = Time.time;
			do
			{
				float progress = Mathf.Clamp01( ( Time.time - startTime ) / TextFadeTime );
				Label.alpha = progress;
				yield return null;
			}
			while ( Time.time - startTime <= TextFadeTime );
			Label.alpha = 1f;
		}
	}

	IEnumerator HideText()
	{
		if ( Label != null )
		{
			float startTime = Time.time;
			Label.alpha = 1f;
			do
			{
				float progress = Mathf.Clamp01( ( Time.time - startTime ) / TextFadeTime );
				Label.alpha = 1f - progress;
				yield return null;
			}
			while ( Time.time - startTime <= TextFadeTime );
			Label.alpha = 0f;
		}
		if ( typewriter != null )
		{
			typewriter.enabled = false;
		}
	}

	public IEnumerator Show( IntroSlideScript nextSlide )
	{
		// A null nextSlide marks this as the last slide. Stop then always stops the music and
		// leaves the scene active.
		isLastSlide = nextSlide == null;
		typewriter = null;
		if ( Music != null )
		{
			if ( JukeboxScript.Instance )
			{
				JukeboxScript.Instance.Play( Music );
			}
		}
		if ( Scene != null )
		{
			Scene.SetActive( true );
		}
		if ( Label != null )
		{
			typewriter = Label.GetComponent<TypewriterEffect>();
			Label.alpha = 0f;
		}

		if ( FadeInTime >= 0f )
		{
			IEnumerator fadeIn = FadeIn();
			while ( fadeIn.MoveNext() )
			{
				yield return fadeIn.Current;
			}
		}

		// ShowTextImmediate drops only this initial wait. The fades and per-text timings still
		// apply.
		if ( !ShowTextImmediate && StartWaitTime > 0f )
		{
			yield return new WaitForSecondsRealtime( StartWaitTime );
		}

		IntroTextProcessor itp = GetComponent<IntroTextProcessor>();

		for ( int i = 0; i < Texts.Length; ++i )
		{
			string textId = Texts[ i ];
			string translatedText = Localization.Get( textId );
			if ( itp != null )
			{
				translatedText = itp.Process( translatedText );
			}
			// Voice clips are paired with texts by index. When a text has no matching clip,
			// voiceAudio is set to null, so later texts play no voice and do not wait on it.
			if ( voiceAudio != null )
			{
				if ( VoiceOvers != null && i >= 0 && i < VoiceOvers.Length )
				{
					voiceAudio.clip = VoiceOvers[ i ];
					voiceAudio.Play();
				}
				else
				{
					voiceAudio = null;
				}
			}
			yield return ShowText( translatedText );
			// Waits for the typewriter to finish revealing the text, then stops the label's typing
			// audio.
			if ( typewriter != null )
			{
				do
				{
					yield return null;
				}
				while ( typewriter.isActive );
				typewriter.enabled = false;
				if ( _audio != null )
				{
					_audio.Stop();
				}
			}
			// Each text stays up for TextVisibleTime after any typewriter, and longer if a voice
			// clip is still playing. For example, with a 1 s text fade, TextVisibleTime 3 and a 5
			// s clip started with the text, about 1 s more is spent waiting on the voice.
			yield return new WaitForSecondsRealtime( TextVisibleTime );
			if ( voiceAudio != null )
			{
				while ( voiceAudio.isPlaying )
				{
					yield return null;
				}
			}
			yield return HideText();
			// The pause between texts is skipped after the last text, so EndWaitTime is the only
			// trailing pause.
			if ( BetweenTextsWaitTime > 0f && i < Texts.Length - 1 )
			{
				yield return new WaitForSecondsRealtime( BetweenTextsWaitTime );
			}
		}

		if ( EndWaitTime > 0f )
		{
			yield return new WaitForSecondsRealtime( EndWaitTime );
		}

		yield return Stop( nextSlide );
	}

	public IEnumerator Stop( IntroSlideScript nextSlide )
	{
		if ( JukeboxScript.Instance != null )
		{
			// The jukebox stops unless the following slide has its own music, which that slide's
			// Show will start.
			if ( isLastSlide || nextSlide.Music == null )
			{
				JukeboxScript.Instance.Stop();
			}
		}

		if ( FadeOutTime >= 0f )
		{
			yield return FadeOut();
		}
		// The last slide's scene stays active behind the faded-out screen.
		if ( Scene != null && !isLastSlide )
		{
			Scene.SetActive( false );
		}
	}
}
