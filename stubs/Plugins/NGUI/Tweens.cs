// NGUI replacement: tweens move their value from 'from' to 'to' over the engine's frames and run onFinished.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the tweens: each frame while enabled (after the delay) the factor moves by the frame's
/// real time over the duration, forward or in reverse, and the value follows it linearly. A tween
/// that reaches its end runs onFinished and disables itself.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    /// <summary>The tween whose onFinished list is running.</summary>
    public static UITweener current;

    public float delay;
    public float duration = 1f;

    /// <summary>Group the tween belongs to, for the scripts that play tweens by group.</summary>
    public int tweenGroup;

    public List<EventDelegate> onFinished = new List<EventDelegate>();

    bool mStarted;
    float mStartTime;
    float mAmountPerDelta = 1000f;
    float mFactor;

    /// <summary>Factor change per second, signed by the direction.</summary>
    public float amountPerDelta
    {
        get
        {
            float amount = duration == 0f ? 1000f : 1f / duration;
            return mAmountPerDelta < 0f ? -amount : amount;
        }
    }

    protected void Start() { Update(); }

    protected void Update()
    {
        float delta = Time.unscaledDeltaTime;
        float time = Time.unscaledTime;
        if (!mStarted)
        {
            delta = 0f;
            mStarted = true;
            mStartTime = time + delay;
        }
        if (time < mStartTime) return;
        mAmountPerDelta = amountPerDelta;
        mFactor += duration == 0f ? (mAmountPerDelta < 0f ? -1f : 1f) : mAmountPerDelta * delta;

        if (duration == 0f || mFactor > 1f || mFactor < 0f)
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            enabled = false;
            if (current != this)
            {
                UITweener before = current;
                current = this;
                EventDelegate.Execute(onFinished);
                current = before;
            }
        }
        else
        {
            Sample(mFactor, false);
        }
    }

    protected void OnDisable() { mStarted = false; }

    /// <summary>Puts the value at the given factor (0 = from, 1 = to).</summary>
    public void Sample(float factor, bool isFinished) { OnUpdate(Mathf.Clamp01(factor), isFinished); }

    /// <summary>Plays forward or in reverse from where the tween is, enabling it.</summary>
    public void Play(bool forward)
    {
        mAmountPerDelta = Mathf.Abs(amountPerDelta);
        if (!forward) mAmountPerDelta = -mAmountPerDelta;
        if (!enabled)
        {
            enabled = true;
            mStarted = false;
        }
        Update();
    }

    public void PlayForward() { Play(true); }

    /// <summary>Puts the tween back at its start for the current direction (from when forward, to when reversed).</summary>
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = amountPerDelta < 0f ? 1f : 0f;
        Sample(mFactor, false);
    }

    /// <summary>Replaces onFinished with this callback.</summary>
    public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }

    public void AddOnFinished(EventDelegate del) { EventDelegate.Add(onFinished, del); }

    public void RemoveOnFinished(EventDelegate del) { EventDelegate.Remove(onFinished, del); }

    /// <summary>Applies the value for the factor.</summary>
    protected abstract void OnUpdate(float factor, bool isFinished);

    /// <summary>Linear blend that lands exactly on its ends.</summary>
    protected static float Blend(float from, float to, float factor)
    {
        return factor <= 0f ? from : factor >= 1f ? to : from + (to - from) * factor;
    }
}

/// <summary>
/// Tweens the alpha of the widget or panel on its object.
/// </summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    float mValue = 1f;

    /// <summary>The alpha of the object's widget or panel (kept here when it has none).</summary>
    public float value
    {
        get
        {
            UIRect rect = GetComponent<UIRect>();
            return rect != null ? rect.alpha : mValue;
        }
        set
        {
            mValue = value;
            UIRect rect = GetComponent<UIRect>();
            if (rect != null) rect.alpha = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Blend(from, to, factor); }
}

/// <summary>
/// Tweens the colour of the widget on its object.
/// </summary>
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null) widget.color = new Color(Blend(from.r, to.r, factor), Blend(from.g, to.g, factor), Blend(from.b, to.b, factor), Blend(from.a, to.a, factor));
    }
}

/// <summary>
/// Tweens the object's local position.
/// </summary>
public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localPosition = new Vector3(Blend(from.x, to.x, factor), Blend(from.y, to.y, factor), Blend(from.z, to.z, factor));
    }
}

/// <summary>
/// Tweens the object's local scale.
/// </summary>
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localScale = new Vector3(Blend(from.x, to.x, factor), Blend(from.y, to.y, factor), Blend(from.z, to.z, factor));
    }
}
