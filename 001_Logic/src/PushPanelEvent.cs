/*
 * Each frame, pushes the configured panel prefab onto the PanelManager found on the "UI Root"
 * object when the named input button goes down. If that object is missing at Start, the component
 * does nothing.
 */
using UnityEngine;

public class PushPanelEvent : MonoBehaviour {

    public string Event;

    public string PanelPrefabName;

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
            manager.Push(PanelPrefabName);
        }
	}
}
