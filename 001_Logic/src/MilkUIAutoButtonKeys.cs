using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Adds MilkUIButtonKeys to every NGUI button under the roots and links each to its nearest
/// neighbours in the four directions.
/// </summary>
[AddComponentMenu("NGUI/Interaction/Milk Auto Button Keys")]
public class MilkUIAutoButtonKeys : MonoBehaviour 
{
	public bool Sort = true;

	//Select buttons on enter
	public bool SelectOnHover = false;

    public bool IncludeInactive = false;

    public GameObject[] WidgetsRoot;

    public bool PrioritizeSameWidget;

	[Tooltip("Distance penalty placed on widgets of the other axis (Vertical/Horizontal)")]
	public float DifferentAxisPenalty = 2.0f;

	//Angle allowed when selecting directions (if a button falls off this angle will be discarded)
	[Range(10.0f, 90.0f)]
	public float Angle = 45;
	//Alpha threshold of widget (buttons with less alpha then this will be discarded)
	[Range(0.0f, 1.0f)]
	public float AlphaThreshold = 0.99f;

	//Allow next button in horizontal direction to be looped 
	public bool LoopHorizontal = false;
	//Allow next button in vertical direction to be looped 
	public bool LoopVertical = true;

	private List<ButtonKeyData> buttonKeys;

    private GameObject fixedSelection;
 

    struct ButtonKeyData
    {
        public GameObject root;
        public MilkUIButtonKeys button;

        public ButtonKeyData(GameObject root, MilkUIButtonKeys button)
        {
            this.root = root;
            this.button = button;
        }
    }
	
	void Start () 
	{
        StartCoroutine(rebindDelayed());
	}

    /// <summary>
    /// Waits a frame so widget positions are laid out before neighbour distances are measured.
    /// </summary>
    IEnumerator rebindDelayed()
    {
        yield return new WaitForEndOfFrame();
        // Keeps waiting only while both disabled and inactive in hierarchy.
        while (!enabled && !gameObject.activeInHierarchy)
        {
            yield return new WaitForEndOfFrame();
        }
        RebindKeys();
    }

    public void ReassignRelations(bool resetSelection = false)
    {
        AssignRelations(resetSelection);
    }

	private void AssignRelations(bool resetSelection = true, bool setSelectionIfEmpty = false)
	{
        if(buttonKeys == null || buttonKeys.Count <= 0)
            return;

        GameObject firstGO = null;

        //Assign relations for all available buttons
        for(int index = 0; index < buttonKeys.Count; ++index) 
        {
            ButtonKeyData thisButtonKeys = buttonKeys[index];

            //Used when you press up in an empty controller
            if (firstGO == null)
            {
                firstGO = thisButtonKeys.button.gameObject;
            }
            else if (firstGO.transform.position.y < thisButtonKeys.button.transform.position.y
                || firstGO.transform.position.x > thisButtonKeys.button.transform.position.x)
            {
                firstGO = thisButtonKeys.button.gameObject;
            }

            thisButtonKeys.button.selectOnRight = CheckButtonDir(thisButtonKeys, Vector2.right, buttonKeys, LoopHorizontal);
            thisButtonKeys.button.selectOnLeft = CheckButtonDir(thisButtonKeys, Vector2.left, buttonKeys, LoopHorizontal);
            thisButtonKeys.button.selectOnDown = CheckButtonDir(thisButtonKeys, Vector2.down, buttonKeys, LoopVertical);
            thisButtonKeys.button.selectOnUp = CheckButtonDir(thisButtonKeys, Vector2.up, buttonKeys, LoopVertical);

        }

        MilkUIButtonController buttonController = this.gameObject.GetComponentInParent<MilkUIButtonController>();

        // Requires a MilkUIButtonController in a parent; without one this throws when selection is
        // reset.
        if (resetSelection || (setSelectionIfEmpty && (buttonController.selectedObject == null || !buttonController.selectedObject.activeInHierarchy)))
        {
            if (firstGO != null || fixedSelection != null)
            {
                // A button marked startsSelected always wins over the computed first button.
                if (fixedSelection != null)
                {
                    buttonController.selectedObject = fixedSelection;
                }
                else
                {
                    buttonController.selectedObject = firstGO;
                }
            }
        }
	}

	//Returns the center of the widget attached to a game object, in world coordinates
	Vector2 GetCenter(GameObject go)
	{
		UIWidget widget = go.GetComponent<UIWidget>();

		Vector3[] corners = widget.worldCorners;
		Vector3 res = (corners[0] + corners[2])*0.5f;

		return new Vector2(res.x, res.y);
	}

    //Look for surrounding buttons
    MilkUIButtonKeys CheckButtonDir(ButtonKeyData current, Vector2 desiredDir, List<ButtonKeyData> buttonSet, bool allowLoop)
    {
        MilkUIButtonKeys button = FindButtonInDir(current, desiredDir, buttonSet);
        if (button != null)
            return button;

        if (allowLoop)
            return FindButtonInDir(current, desiredDir, buttonSet, true);
        return null;
    }

	//Look for a sourrounding button to select
    MilkUIButtonKeys FindButtonInDir(ButtonKeyData current, Vector2 desiredDir, List<ButtonKeyData> buttonSet, bool isLoop = false)
	{
        // Looping searches the opposite direction for the farthest button, so going right past the
        // last button wraps to the leftmost.
        if (isLoop)
        {
            desiredDir *= -1f;
        }

		Vector2 curCenter = GetCenter(current.button.gameObject);

		//Look for the closest button relation
        float closestDist = float.MaxValue;

        if (isLoop)
            closestDist = 0;

		MilkUIButtonKeys ret = null;

		//To discard buttons
		bool directionIsHorizontal = Mathf.Abs(Vector2.Dot(Vector2.right, desiredDir)) > 0.707f;
		float cosAngle = Mathf.Cos(Angle * Mathf.Deg2Rad);

		//Compare buttons
        foreach (ButtonKeyData buttonKey in buttonSet)
        {
            //Skip current button
            if (buttonKey.button == current.button)
            {
                continue;
            }

            UIButton uiButton = buttonKey.button.GetComponent<UIButton>();

            //Skip disabled buttons
            if (uiButton != null && uiButton.isEnabled == false)
            {
                continue;
            }

            //Skip faded out buttons
            UIWidget nextWidget = buttonKey.button.GetComponent<UIWidget>();
            if (nextWidget != null && nextWidget.alpha <= AlphaThreshold)
            {
                continue;
            }

            //Get next button center and control flag
            Vector2 nextCenter = GetCenter(buttonKey.button.gameObject);
            Vector2 diff = nextCenter - curCenter;

            //Discard buttons out of angle (dot product is cosine)
            float dot = Vector2.Dot(desiredDir, diff.normalized);
            // With Angle 45, buttons more than 45° off the direction are ignored.
            if (dot < cosAngle)
            {
                continue;
            }

            //Penalty to make it harder to go from horizontal to vertical or viceversa
            if (directionIsHorizontal)
            {
                // Off-axis offset is scaled before squaring, so with penalty 2 a 10-unit sideways
                // offset weighs as 400, not 100.
                diff.y *= DifferentAxisPenalty;
            }
            else
            {
                diff.x *= DifferentAxisPenalty;
            }

            //Compute distance, update final if necessary
            float sqrDist = diff.sqrMagnitude;

            if (PrioritizeSameWidget)
            {
                if (buttonKey.root != current.root)
                {
                    // Added to the squared distance, this puts buttons from another root behind
                    // any in the same root unless the same-root ones are very far.
                    sqrDist += 100000;
                }
            }

            //Discard old distances and greater distances than min
            if (!isLoop)
            {
                // Ties go to the later button in the list, because only strictly greater distances
                // are skipped.
                if (sqrDist > closestDist)
                    continue;
            }
            else
            {
                if (sqrDist < closestDist)
                    continue;
            }

            ret = buttonKey.button;
            closestDist = sqrDist;
        }

		return ret;
	}

	//Rebind keys
    [ContextMenu("Rebind")]
    public void RebindKeys(bool resetSelection = true)
	{
		// Keys are destroyed and rebuilt so stale links to removed buttons do not survive.
		ClearKeys ();
		BindKeys ();
        AssignRelations(resetSelection, true);
    }

	private void ClearKeys()
	{
        checkWidgetsRoot();
        foreach (GameObject root in WidgetsRoot)
        {
            if (root == null || (!root.activeInHierarchy && !IncludeInactive))
            {
                continue;
            }

            MilkUIButtonKeys[] keys = root.GetComponentsInChildren<MilkUIButtonKeys>(IncludeInactive);

            if (keys != null)
            {
                for (int index = 0; index < keys.Length; ++index)
                {
                    MilkUIButtonKeys key = keys[index];
                    if (key.startsSelected)
                    {
                        // Remembers the preset start button before its key component is destroyed;
                        // it is never cleared, so a later rebind keeps it even if no button is
                        // marked any more.
                        fixedSelection = key.gameObject;
                    }
                    // DestroyImmediate is needed so AddMissingComponent in BindKeys creates a
                    // fresh key in the same frame.
                    DestroyImmediate(key);
                }
            }
        }
	}

    private void checkWidgetsRoot()
    {
        if (WidgetsRoot == null || WidgetsRoot.Length <= 0)
        {
            // With no roots set, this object itself is the only root.
            WidgetsRoot = new GameObject[1];
            WidgetsRoot[0] = this.gameObject;
        }
    }

	private void BindKeys()
	{
        if (buttonKeys == null)
        {
            buttonKeys = new List<ButtonKeyData>();
        }
        else
        {
            buttonKeys.Clear();
        }

        checkWidgetsRoot();
        foreach (GameObject root in WidgetsRoot)
        {
            if (root == null)
            {
                continue;
            }

            if (!IncludeInactive && !root.activeInHierarchy)
            {
                continue;
            }

            //First we fix all the children using UIGrid if any
            UIGrid grid = root.GetComponentInChildren<UIGrid>();

            // Grid layout is settled first so button positions are final when measured.
            if (grid != null)
            {
                grid.Reposition();
            }
            

            //Add keys component to all buttons
            var allButtons = root.GetComponentsInChildren<UIButtonColor>(IncludeInactive);

            foreach (var button in allButtons)
            {
                var go = button.gameObject;

                MilkUIButtonKeys key = NGUITools.AddMissingComponent<MilkUIButtonKeys>(go);
                buttonKeys.Add(new ButtonKeyData(root, key));
            }

            //We don't sort here anymore, we depend on the panel itself
        }
	}
}
