/*
 * Shows a title and message banner when the finale begins. The banner is hidden at start, fades in
 * 5 real seconds after the event, holds for 4 seconds, then plays the same tween in reverse to
 * hide. A new Show call stops any pending sequence before starting its own.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class TitleLabelHud : MonoBehaviour
{
    /// <summary>
    /// Delay in real seconds between the finale starting and the banner appearing.
    /// </summary>
    public const float BeginFinaleWait = 5f;
    private UIWidget widget;
    public UILabel Title;
    public UILabel Message;

    private void Awake()
    {
        this.widget = this.GetComponent<UIWidget>();
    }

    private void Start()
    {
        this.widget.alpha = 0;
        StageScript.Instance.OnBeginFinale += Instance_OnBeginFinale;

    }

    void Instance_OnBeginFinale(SurvivorController arg1)
    {
        Show(Localization.Get("Title_BeginFinale"), Localization.Get("Message_BeginFinale"), BeginFinaleWait);
    }
    /// <summary>
    /// Holds the running sequence so a later Show can stop it. It is cleared when the sequence
    /// ends.
    /// </summary>
    IEnumerator showCoroutine;

    private void Show(string title, string text, float delay)
    {
        if (showCoroutine != null)
        {
            StopCoroutine(showCoroutine);
        }
        this.Title.text = title;
        this.Message.text = text;
        showCoroutine = Show(delay);
        // Unity cannot start a coroutine on an inactive object, so an inactive banner only
        // receives its texts.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(showCoroutine);
        }
    }

    private void OnEnable()
    {
        if (widget != null)
        {
            this.widget.alpha = 0;
        }
    }

    private IEnumerator Show(float delay)
    {
        this.widget.alpha = 0;
        // Uses realtime waits so the timing is unaffected by Time.timeScale.
        yield return new WaitForSecondsRealtime(delay);
        MilkUIPlayTween tween = this.GetComponent<MilkUIPlayTween>();
        tween.Reverse = false;
        tween.PlayTween();
        yield return new WaitForSecondsRealtime(4f);
        // Hiding reuses the same tween with Reverse set.
        tween.Reverse = true;
        tween.PlayTween();


        showCoroutine = null;
    }
}
