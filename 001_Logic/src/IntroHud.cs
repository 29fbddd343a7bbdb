/*
 * Shows the current level's localized name, upper-cased, on the child "Intro" panel. It holds the
 * name for about three seconds after one frame, then fades it out over one second of unscaled
 * time.
 */
using Lorrevia.Utils;
using System.Collections;
using UnityEngine;

public class IntroHud : MonoBehaviour
{
    const float IntroWaitTime = 4f;

    PanelManager manager;

    void Start()
    {
        manager = PanelManager.Instance;
        if (manager == null)
            return;

        StartCoroutine(introCoroutine());
    }

    IEnumerator introCoroutine()
    {
        var introGO = SceneUtils.GetChild(this.gameObject, "Intro");
        var introPanel = introGO.GetComponent<UIPanel>();
        var levelName = introPanel.GetComponentInChildren<UILabel>();

        levelName.text = Localization.Get(StageScript.Instance.CurrentLevelDefinition.Id).ToUpper();
        
        yield return new WaitForEndOfFrame();
        // The wait is the 4-second intro time minus the 1-second fade, so the whole intro lasts
        // about 4 seconds. This wait uses scaled time, while the fade uses unscaled time.
        yield return new WaitForSeconds(IntroWaitTime - 1f);

        float fadeOutTime = 1f;
        var startTime = Time.unscaledTime;
        while ((Time.unscaledTime - startTime) < fadeOutTime)
        {
            introPanel.alpha = 1f - Mathf.Clamp01((Time.unscaledTime - startTime) / fadeOutTime);
            yield return SceneUtils.WaitForEndOfFrame;
        }

        // Snaps to 0 in case the last loop frame left the panel slightly visible.
        introPanel.alpha = 0f;
    }
}
