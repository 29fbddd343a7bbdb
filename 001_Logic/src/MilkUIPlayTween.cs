/*
 * Plays the UITweeners on TweenTarget that match TweenGroup, all with one duration and delay, plus
 * an optional particle system and sound, then can destroy or disable the object. init gathers the
 * tweens once and samples them at their start. PlayTween runs directly, from Show, from
 * PlayTween(int) when the event id matches, or shortly after OnEnable when OnEnableEvent is set.
 * Reverse flips the play direction.
 */
using UnityEngine;
using Lorrevia.Utils;
using System.Collections.Generic;

[AddComponentMenu("NGUI/Interaction/Milk Play Tween")]
public class MilkUIPlayTween : MonoBehaviour {
    /// <summary>
    /// Event ids that panels play on the way in and out.
    /// </summary>
    public static class TweenEventTypes
    {
        public const int PlayForwards = 0;
        public const int PlayBackwards = 1;
    }

    public GameObject TweenTarget;
    public AudioClip TweenAudio;
    public int EventId;
    public int TweenGroup;

    public float Duration = 1;
    public float Delay = 0;
    public bool Reverse = false;
    public bool OnEnableEvent = false;
    public bool DestroyOnFinish = false;
    public bool DisableOnFinish = false;

    List<UITweener> tweenList;

    public void PlayTween(int tweenEventGroup)
    {
        // Objects whose EventId differs ignore the call, so one id can be sent to many panels.
        if (EventId == tweenEventGroup)
        {
            PlayTween();
        }
    }

    System.Collections.IEnumerator PlayTweenCoroutine()
    {
        yield return new WaitForSecondsRealtime(0.033f);
        PlayTween();
    }

    public void ResetToEnd()
    {
        init();

        if (tweenList == null || tweenList.Count <= 0) return;
        
        foreach (UITweener uiTween in tweenList)
        {
            // Play(Reverse) sets the direction opposite to PlayTween's and ResetToBeginning jumps
            // to that direction's start, which is where a normal play ends. Disabling then holds
            // the tween there.
            uiTween.Play(Reverse);
            uiTween.ResetToBeginning();
            uiTween.enabled = false;
        }
    }

    public void Show()
    {
        PlayTween();
    }

    [ContextMenu("PlayTween")]
    public void PlayTween()
    {
        init();

        //Check if particle
        ParticleSystem particle = GetComponent<ParticleSystem>();

        //Play particle system
        if (particle != null)
        {
            particle.Play();
        }

        if (tweenList == null || tweenList.Count <= 0) return;

        foreach (UITweener uiTween in tweenList)
        {
            uiTween.duration = Duration;
            uiTween.delay = Delay;

            uiTween.Play(!Reverse);
            // ResetToBeginning after Play restarts from the start of the chosen direction even if
            // the tween was midway.
            uiTween.ResetToBeginning();
            uiTween.enabled = true;
        }

        if (TweenAudio != null)
        {
            // With a delay, PlayDelayedSound waits for it before playing the sound, and it also
            // schedules the destroy or disable.
            if (Delay > 0)
            {
                StartCoroutine(PlayDelayedSound());
            }
            else
            {
                if (TweenAudio != null)
                {
                    SceneUtils.PlaySound(TweenAudio, 1f, Random.Range(0.95f, 1.05f), false);
                }

                if (DestroyOnFinish)
                {
                    StartCoroutine(DestroyDelayed(Duration));
                }
                else if (DisableOnFinish)
                {
                    StartCoroutine(DisableDelayed(Duration));
                }
            }
        }
        else
        {
            if (DestroyOnFinish)
            {
                // Without audio, the object is removed after Duration plus Delay: 0.5 and 1 give
                // 1.5 seconds.
                StartCoroutine(DestroyDelayed(Duration + Delay));
            }
            else if (DisableOnFinish)
            {
                StartCoroutine(DisableDelayed(Duration + Delay));
            }
        }
    }

    System.Collections.IEnumerator DisableDelayed(float seconds)
    {
        yield return new WaitForSecondsRealtime(seconds);
        
        gameObject.SetActive(false);
    }

    System.Collections.IEnumerator DestroyDelayed(float seconds)
    {
        yield return new WaitForSecondsRealtime(seconds);

        Destroy(gameObject);
    }

    System.Collections.IEnumerator PlayDelayedSound()
    {
        yield return new WaitForSecondsRealtime(Delay);

        float audioLength = 0;

        if (TweenAudio != null)
        {
            audioLength = TweenAudio.length;
            NGUITools.PlaySound(TweenAudio);
        }

        if (DestroyOnFinish)
        {
            // Timed from the end of the delay: with Delay 1, Duration 0.5 and a 2-second clip, the
            // object goes 3.5 seconds after PlayTween.
            StartCoroutine(DestroyDelayed(Duration + audioLength));
        }
        else if (DisableOnFinish)
        {
            StartCoroutine(DisableDelayed(Duration + audioLength));
        }
    }

	// Use this for initialization
	void Awake () {
        if (TweenTarget == null)
        {
            TweenTarget = gameObject;
        }

        init();
	}

    void init()
    {
        // Only the first call builds the list, so tweens added later are not picked up.
        if (tweenList != null) return;

        tweenList = new List<UITweener>();
		// Duration is made positive with a floor of 0.01: -0.5 becomes 0.5 and 0 becomes 0.01.
		Duration = Mathf.Max(Mathf.Abs(Duration), 0.01f);

        tweenList.Clear();
        UITweener[] tweens = TweenTarget.GetComponents<UITweener>();

		//Check if its a picker - if so don't use the color
		bool pickerObject = GetComponent<UIButton>() != null;

		foreach(var tween in tweens)
		{
			//If the object is a picker, we don't want to add the color component
			if (pickerObject && tween is TweenColor)
			{
				continue;
			}

			// Tweens with a negative tweenGroup are always included, and the others only when they
			// match TweenGroup.
			if (tween.tweenGroup < 0 || tween.tweenGroup == TweenGroup)
			{
				tweenList.Add(tween);
			}
		}

        resetTweenValue();
    }

    void resetTweenValue()
    {
        foreach (UITweener uiTween in tweenList)
        {
            uiTween.Sample(0, true);
        }
    }

    void OnDisable()
    {
        if (OnEnableEvent)
        {
            // Returning tweens to their start on disable lets the next enable play them from the
            // beginning.
            resetTweenValue();
        }
    }

    void OnEnable()
    {
        if (OnEnableEvent)
        {
            StartCoroutine(PlayTweenCoroutine());
        }
    }
}
