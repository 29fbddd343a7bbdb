/*
 * Staggers the MilkUIPlayTween components on named children so that they play one after another.
 * Awake finds each child by suffix, skipping names with no child or no MilkUIPlayTween, then sets
 * each one's duration and delay and its starting alpha. Start plays them all once and disables
 * this component.
 */
using UnityEngine;
using System.Collections.Generic;

using Lorrevia.Utils;

[AddComponentMenu("NGUI/Interaction/Milk Cascade Tween")]
public class MilkUICascadeTween : MonoBehaviour
{
    public string[] widgets;
    List<MilkUIPlayTween> milkTweens;

    public float InitialDelay = 0;
    public float TweenLength = 0.5f;
    public float TimeBetweenTweens = 0.5f;

    void Awake()
    {
        milkTweens = new List<MilkUIPlayTween>(widgets.Length);

        foreach (string widget in widgets)
        {
            GameObject obj = SceneUtils.GetChildWithSuffix(gameObject, widget);

            if (obj == null) continue;

            MilkUIPlayTween milkTween = obj.GetComponent<MilkUIPlayTween>();

            if (milkTween != null)
            {
                milkTweens.Add(milkTween);
            }
        }

        int index = 0;

        foreach (MilkUIPlayTween milkTween in milkTweens)
        {
            milkTween.Duration = TweenLength;
            // With InitialDelay 0, TweenLength 0.5 and TimeBetweenTweens 0.5, the delays are 0, 1
            // and 2. Index counts only found tweens, so skipped names leave no gap.
            milkTween.Delay = InitialDelay + (TweenLength + TimeBetweenTweens) * index;

            TweenAlpha alphaTween = milkTween.GetComponent<TweenAlpha>();
            UIWidget widget = milkTween.GetComponent<UIWidget>();

            if (alphaTween != null && widget != null)
            {
                // The widget is set to the alpha tween's start value so it does not show at full
                // alpha before its delayed tween begins.
                widget.alpha = alphaTween.from;
            }

            index++;
        }
    }

    void Start()
    {
        foreach (MilkUIPlayTween milkTween in milkTweens)
        {
            milkTween.PlayTween();
        }

        enabled = false;
    }
}
