using UnityEngine;

/// <summary>
/// Pops the panel on the manager attached to the object named "UI Root" whenever the named input
/// button is pressed; does nothing if none is found.
/// </summary>
public class PopPanelEvent : MonoBehaviour {

    public string Event;

    private PanelManager manager;

	// Use this for initialization
	void Start () {

        GameObject root = GameObject.Find("UI Root");
        if (root == null)
            return;
        manager = root.GetComponent<PanelManager>();
	}
	
	// Update is called once per frame
	void Update () {

        if (manager == null)
            return;

        if (Input.GetButtonDown(Event))
        {
            manager.Pop();
        }
	}
}
