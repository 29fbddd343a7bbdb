/*
 * Shows this panel only while the PanelManager's top panel has one of the names in RequiredPanels.
 * It listens to OnPanelChange and checks the current top panel once at Start.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class ShowOverPanel : MonoBehaviour {

    public string[] RequiredPanels;

    private UIPanel myPanel;

	// Use this for initialization
	void Start () {
        myPanel = GetComponent<UIPanel>();

        PanelManager.Instance.OnPanelChange += OnPanelChange;

        if(PanelManager.Instance.CurrentPanel != null) 
            OnPanelChange(PanelManager.Instance.CurrentPanel);
	}

    /// <summary>
    /// Alpha is reset to 0 and set to 1 on the first matching name; a null panel (an empty stack)
    /// keeps it hidden. The handler stays subscribed while the object is inactive, so a later
    /// change can show it again.
    /// </summary>
    private void OnPanelChange(UIPanel panel)
    {
        myPanel.alpha = 0.0f;
        foreach (var p in RequiredPanels)
        {
            if (panel != null && p == panel.gameObject.name)
            {
                myPanel.alpha = 1.0f;
                break;
            }
        }
        gameObject.SetActive(myPanel.alpha > 0);
    }
}
