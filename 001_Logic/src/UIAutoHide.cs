/*
 * Shows a widget for a set time, then fades its alpha to zero and hides it. Awake collects the
 * child widget, the first child MilkUIPlayTween (or, failing that, every child UITweener) and the
 * first UIPlaySound. Show records the start time, makes the widget visible, plays those tweens and
 * the sound, and enables the component so that Update runs the fade. Hide zeroes the alpha and
 * disables the component; OnDisable also calls Hide.
 */
using UnityEngine;
using System;
using System.Collections;

public class UIAutoHide : MonoBehaviour
{
    public float VisibleTime = 2.5f;

    public float FadeOutTime = 1.0f;

    protected UIWidget widget;

    private float showStartTime;

    protected MilkUIPlayTween milkTween;

    protected UIPlaySound playSound;

    protected UITweener[] tweens;

    public virtual void Awake()
    {
        widget = GetComponentInChildren<UIWidget>(true);
        if(widget.gameObject != gameObject)
            widget.gameObject.SetActive(widget.alpha > 0);

        var tweenEvents = GetComponentsInChildren<MilkUIPlayTween>(true);
        if (tweenEvents != null && tweenEvents.Length > 0)
        {
            milkTween = tweenEvents[0];
        }
        if (this.milkTween == null)
        {
            tweens = GetComponentsInChildren<UITweener>(true);
        }
        var playSounds = GetComponentsInChildren<UIPlaySound>(true);
        if(playSounds != null && playSounds.Length > 0)
        {
            playSound = playSounds[0];
        }
        // A component that starts disabled is hidden straight away, so its widget begins
        // invisible.
        if (!enabled)
            OnDisable();
    }

    void OnDisable()
    {
        this.Hide();
    }

    public void Hide()
    {
        showStartTime = 0;
        widget.alpha = 0;
        if (widget.gameObject != gameObject)
            widget.gameObject.SetActive(false);
        this.enabled = false;
    }

    IEnumerator ShowAfterSeconds(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        Show();
    }

    public void ShowDelayed(float seconds)
    {
        // Cancels any pending delayed show, so only the latest request applies. A delay of zero or
        // less shows the widget at once.
        StopAllCoroutines();
        if (seconds > 0)
            StartCoroutine(ShowAfterSeconds(seconds));
        else
            Show();
    }


    public void Show()
    {
        showStartTime = Time.time;
        widget.gameObject.SetActive(true);
        widget.alpha = 1.0f;
        if (milkTween != null)
        {
            milkTween.PlayTween();
        }
        if(playSound != null)
        {
            playSound.Play();
        }
        if (tweens != null && tweens.Length > 0)
        {
            foreach (var tween in tweens)
            {
                tween.ResetToBeginning();
                tween.Play(true);
            }
        }
        this.enabled = true;
    }

    public virtual void Update()
    {
        float visibleTime = Time.time - showStartTime;
        
        if (milkTween != null && visibleTime < milkTween.Duration)
            return;
            // After VisibleTime seconds, the alpha falls linearly over FadeOutTime. For example,
            // with VisibleTime 2.5 and FadeOutTime 1, the alpha is 0.5 at 3.0 s; at 3.5 s Lerp
            // clamps it to 0 and Hide runs.
            widget.alpha = Mathf.Lerp(1, 0, Math.Max(0, visibleTime - VisibleTime) / FadeOutTime);

        if (widget.alpha <= 0)
        {
            Hide();
        }
    }

}
