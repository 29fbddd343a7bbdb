/*
 * When the object is selected, centers it in the enclosing scroll view. It uses a parent
 * UICenterOnChild if one exists and is enabled, and otherwise springs a clipped parent panel
 * toward the object's panel-space position.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Center Scroll View on Select")]
public class UICenterOnSelect : MonoBehaviour
{
    UIPanel mPanel;
    UICenterOnChild mCenter;

    void Start()
    {
        mCenter = NGUITools.FindInParents<UICenterOnChild>(gameObject);
        mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
    }

    void OnSelect()
    {
        if (mCenter != null)
        {
            if (mCenter.enabled)
                mCenter.CenterOn(transform);
        }
        else if (mPanel != null && mPanel.clipping != UIDrawCall.Clipping.None)
        {
            SpringPanel.Begin(mPanel.cachedGameObject,
                mPanel.cachedTransform.InverseTransformPoint(transform.position), 6f);
        }
    }
}
