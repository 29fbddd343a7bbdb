/*
 * Keeps the selected widget inside a scroll view's clip region. When a parent
 * MilkUIButtonController reports a new selection that is not fully visible, it moves a hidden
 * ScrollCenter child to a point that brings the widget just inside the view. One frame later,
 * UICenterOnChild centers on that point. Dragging a scrollbar disables UICenterOnChild so the
 * user's scrolling stands, and the next repositioning enables it again.
 */
using System.Collections;
using UnityEngine;
using Lorrevia.Utils;

/// <summary>
/// Centers a scrollview on the selected widget when it is not fully visible.
/// </summary>
[RequireComponent(typeof(UICenterOnChild))]
public class UICenterOnSelected : MonoBehaviour
{
    private UICenterOnChild centerOnChild;
    private UIScrollView scrollView;
    private UIPanel panel;
    /// <summary>
    /// Empty child used as the centering target; its local position is rewritten on each
    /// repositioning.
    /// </summary>
    private GameObject center;
    private Coroutine centerVar;

    private void Awake()
    {
        centerOnChild = GetComponent<UICenterOnChild>();
        scrollView = GetComponent<UIScrollView>();
        panel = GetComponent<UIPanel>();

        center = new GameObject("ScrollCenter");
        center.transform.parent = transform;

        SceneUtils.Reset(center.transform);
        // Bind now the delegate for center changes.
        MilkUIButtonController myButton = NGUITools.FindInParents<MilkUIButtonController>(gameObject);
        myButton.OnSelectionChange += ButtonOnSelectionChange;

        // Bind on Scrollbar drag finish if available.
        if (scrollView.verticalScrollBar != null)
        {
            scrollView.verticalScrollBar.onDragFinished += scrollDragStart;
        }

        if (scrollView.horizontalScrollBar != null)
        {
            scrollView.horizontalScrollBar.onDragFinished += scrollDragStart;
        }
    }

    private void scrollDragStart()
    {
        centerOnChild.enabled = false;
    }

    private void OnDestroy()
    {
        MilkUIButtonController myButton = NGUITools.FindInParents<MilkUIButtonController>(gameObject);
        myButton.OnSelectionChange -= ButtonOnSelectionChange;
    }

    private void ButtonOnSelectionChange(GameObject previous, GameObject selection)
    {
        UIWidget selectionWidget = selection.GetComponent<UIWidget>();

        Vector3[] children = selectionWidget.worldCorners;
        // Stays true only if all four corners are inside the panel's visible area, so the block
        // below runs when any corner is clipped.
        bool mustReposition = true;
        foreach (Vector3 corner in children)
        {
            mustReposition &= panel.IsVisible(corner);
        }

        if (!mustReposition)
        {
            if (!centerOnChild.enabled)
            {
                centerOnChild.enabled = true;
            }

            // Reposition the center
            Vector4 clipping = panel.finalClipRegion;
            Bounds selBounds = selectionWidget.CalculateBounds(panel.transform);

            Vector3 diffCenter = new Vector3(clipping.x - selBounds.center.x, clipping.y - selBounds.center.y, 0f);
            Vector3 limits = new Vector3((clipping.z - selBounds.size.x) * 0.5f, (clipping.w - selBounds.size.y) * 0.5f, 0f);

            // Clamping limits the shift to half the free space, so the widget ends flush with the
            // clip edge rather than centered. Example: clip center x 0, width 400, widget center x
            // 300, width 100. The diff of -300 clamps to -150, the target x is 150, and the
            // widget's right edge lands on 350, the view's edge.
            diffCenter.x = Mathf.Clamp(diffCenter.x, -limits.x, limits.x);
            diffCenter.y = Mathf.Clamp(diffCenter.y, -limits.y, limits.y);

            center.transform.localPosition = selBounds.center + diffCenter;

            // Restarting the coroutine means only the latest selection gets centered.
            if (centerVar != null)
                StopCoroutine(centerVar);

            centerVar = StartCoroutine(CenterCoroutine());
        }
    }

    private IEnumerator CenterCoroutine()
    {
        yield return null; // Wait one frame for the weird scroll springs
        centerOnChild.CenterOn(center.transform);
        centerVar = null;
    }
}
