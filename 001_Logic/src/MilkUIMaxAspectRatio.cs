/*
 * Caps a UIPanel's width at MaxWidth by setting constrain-without-clip and a narrower rect, then
 * refreshes the anchors of all child widgets. It runs at the end of a frame after Start and each
 * OnEnable, and at once from OnSettingsChanged.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent (typeof(UIPanel))]
public class MilkUIMaxAspectRatio : MonoBehaviour
{
    public int MaxWidth = 1920;

    void Start()
    {
        StartCoroutine(CheckClipCoroutine());
    }

    public void OnSettingsChanged()
    {
        CheckClip();
    }

    void OnEnable()
    {
        StartCoroutine(CheckClipCoroutine());
    }

    IEnumerator CheckClipCoroutine()
    {
        yield return new WaitForEndOfFrame();
        CheckClip();
    }

    void CheckClip()
    {
        UIPanel panel = GetComponent<UIPanel>();

        // Clipping is cleared first so that an earlier constraint does not limit the size measured
        // below.
        panel.clipping = UIDrawCall.Clipping.None;

        if (panel.anchorCamera == null) panel.ResetAndUpdateAnchors();

        Vector2 panelSize = GetSize(panel);

        if (panelSize.x > MaxWidth)
        {
            panel.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
            // This branch runs only when the width exceeds MaxWidth, so the new width is MaxWidth:
            // a 2560-wide panel becomes 1920 wide with its height unchanged.
            panel.SetRect(0, 0, Math.Min(MaxWidth, panelSize.x), panelSize.y);
        }

        UIWidget[] widgets = panel.GetComponentsInChildren<UIWidget>(true);
        foreach (var widget in widgets)
        {
            // Widgets with no anchor camera are reset first so that UpdateAnchors sets them
            // against the new panel rect.
            if (widget.anchorCamera == null)
                widget.ResetAnchors();
            
            widget.UpdateAnchors();
        }
    }

    Vector2 GetSize(UIPanel panel)
    {
        Vector3[] corners = panel.worldCorners;
        for(int i = 0; i < 4; i++)
        {
            corners[i] = panel.transform.InverseTransformPoint(corners[i]);
        }

        Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);

        // Width and height are the difference between opposite corners 0 and 2 in the panel's
        // local space.
        Vector3 size = corners[2] - corners[0];

        return (Vector2)size;
    }
}
