/*
 * On click, opens the link in the label's text under the last touch or click position, if there is
 * one.
 */
using UnityEngine;

public class UILabelOpenUrl : MonoBehaviour
{
    private void OnClick()
    {
        UILabel lbl = GetComponent<UILabel>();
        string url = lbl.GetUrlAtPosition(UICamera.lastWorldPosition);
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
    }
}
