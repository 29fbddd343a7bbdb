/*
 * Plays the credits scroll each time the menu is enabled and pops the panel when the scroll
 * finishes. OnEnable locates the label object by name and sizes and restarts its TweenPosition. It
 * registers the finish callback once, then rewrites the label text by swapping localization keys
 * for their translations and stripping the PC translation markers. OnDisable halts the tween, and
 * OnDestroy unhooks the callback from the same named object.
 */
using UnityEngine;
using System;
using System.Text;

public class MilkCreditsMenu : MonoBehaviour
{

    /// <summary>
    /// Name looked up with GameObject.Find, so the label object must be active and uniquely named
    /// when this runs.
    /// </summary>
    public string CreditsLabel = "CreditsLabel";
    private EventDelegate onFinishedCallback = null;
    private UILabel label;

    private const String BeginPcTranslation = "[BEGIN_PC_TRANSLATIONS]";
    private const String EndPcTranslation = "[END_PC_TRANSLATIONS]";
    private readonly string[] titles = new string[]{ "CreditsTeam","CreditsProgramming","CreditsGameDesign","CreditsCharacterArt",
        "CreditsCharacterDesign", "CreditsCharacterAnimation","CreditsLevelArt","CreditsWeaponArt","CreditsWeaponAnimation",
    "CreditsAdditionalArt","CreditsLevelDesign","CreditsSound","CreditsMusic","CreditsWriter","CreditsEnglishTranslation",
    "CreditsSpanishTranslation","CreditsGermanTranslation","CreditsFrenchTranslation","CreditsHungarianTranslation","CreditsItalianTranslation",
    "CreditsRussianTranslation","CreditsSwedishTranslation","CreditsFinnishTranslation",
        "CreditsPortugueseTranslation","CreditsNorwegianTranslation","CreditsChineseTranslation","CreditsJapaneseTranslation","CreditsBetatesters",
        "CreditsCharacterVoices","CreditsSpecialThanks","CreditsFamily"};

    void OnEnable()
    {
        GameObject go = GameObject.Find(CreditsLabel);
        label = go.GetComponent<UILabel>();
        TweenPosition tweenPosition = go.GetComponent<TweenPosition>();
        // Duration scales with travel distance to keep scroll speed constant: a 300-unit path
        // gives 0.04 × 300 = 12 seconds.
        float distMagnitude = (tweenPosition.to - tweenPosition.from).magnitude;

        tweenPosition.duration = 0.04f * distMagnitude; // 0.04f*distMagnitude for 300 on calibri 40f;
        tweenPosition.ResetToBeginning();
        tweenPosition.PlayForward();
        tweenPosition.enabled = true;

        // The delegate is created and added only once, so repeated enables do not stack extra
        // finish handlers.
        if (onFinishedCallback == null)
        {
            onFinishedCallback = new EventDelegate(this.OnTweenFinished);
            tweenPosition.AddOnFinished(onFinishedCallback);
        }

        if (label != null)
        {
            StringBuilder sb = new StringBuilder(label.text);
            // Replaces every occurrence of each key that Localization knows, and keys with no
            // entry stay as literal text. The result is written back to the label, so later
            // enables work on already translated text.
            foreach (string titlesSlug in titles)
            {
                if (Localization.Exists(titlesSlug))
                {
                    sb.Replace(titlesSlug, Localization.Get(titlesSlug));
                }
            }

            string translation = sb.ToString();
            // Only the first occurrence of each marker is removed; the text between the markers is
            // kept.
            int indexOf = translation.IndexOf(BeginPcTranslation);
            if (indexOf >= 0)
            {
                translation = translation.Remove(indexOf, BeginPcTranslation.Length);
            }
            indexOf = translation.IndexOf(EndPcTranslation);
            if (indexOf >= 0)
            {
                translation = translation.Remove(indexOf, EndPcTranslation.Length);
            }

            label.text = translation;
        }
    }

    void OnDisable()
    {
        if (label != null)
        {
            TweenPosition tweenPosition = label.GetComponent<TweenPosition>();

            tweenPosition.enabled = false;
        }
    }

    protected virtual void OnDestroy()
    {
        if (onFinishedCallback != null)
        {
            GameObject go = GameObject.Find(CreditsLabel);

            if (go != null)
            {
                TweenPosition tweenPosition = go.GetComponent<TweenPosition>();

                if (tweenPosition != null)
                {
                    tweenPosition.RemoveOnFinished(onFinishedCallback);
                }
            }

            onFinishedCallback = null;
        }
    }

    void OnTweenFinished()
    {
        Back();
    }

    public virtual void Back()
    {
        PanelManager.Instance.Pop(true);
    }

}
