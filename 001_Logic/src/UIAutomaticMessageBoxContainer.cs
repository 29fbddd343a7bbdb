/*
 * A message box that closes itself. Each Show restarts the child MilkUIPlayTween if the box is not
 * already visible, then plays the body's TweenAlpha forward. When that tween reaches its end
 * value, the box reports false to the callback and marks itself hidden. Both buttons report true.
 */
using UnityEngine;

[AddComponentMenu("Game/UI/Automatic Message Box Container")]
public class UIAutomaticMessageBoxContainer : UIMessageBoxContainer
{
    protected override void Show(string titleText, string bodyText)
    {
        if (!mIsVisible)
        {
            MilkUIPlayTween playTween = GetComponentInChildren<MilkUIPlayTween>();
            playTween.enabled = false;
            playTween.enabled = true;
        }
        base.Show(titleText, bodyText);

        TweenAlpha alpha = body.GetComponent<TweenAlpha>();
        if (alpha != null)
        {
            alpha.PlayForward();
            // SetOnFinished replaces any earlier finish listeners with OnShowFinish.
            alpha.SetOnFinished(OnShowFinish);
        }
    }

    public override void Show(string titleText, string bodyText, string okText)
    {
        if (!mIsVisible)
        {
            MilkUIPlayTween playTween = GetComponentInChildren<MilkUIPlayTween>();
            playTween.enabled = false;
            playTween.enabled = true;
        }
        base.Show(titleText, bodyText, okText);

        TweenAlpha alpha = body.GetComponent<TweenAlpha>();
        if (alpha != null)
        {
            alpha.PlayForward();
            alpha.SetOnFinished(OnShowFinish);
        }

    }

    private void OnShowFinish()
    {
        TweenAlpha alpha = body.GetComponent<TweenAlpha>();
        // Only a finish at the tween's to value counts. The listeners are then cleared, so the
        // callback fires once per show.
        if (alpha != null && callback != null && alpha.value == alpha.to)
        {
            callback(false);
            alpha.onFinished.Clear();
            mIsVisible = false;
        }
    }

    protected override void OnButtonYes(GameObject go)
    {
        mIsVisible = false;
        if (callback != null)
            callback(true);
    }

    protected override void OnButtonNo(GameObject go)
    {
        mIsVisible = false;
        if (callback != null)
        {
            callback(true);
        }
    }
}
