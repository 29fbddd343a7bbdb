/*
 * Moves keyboard and controller selection between linked buttons and mirrors hover, press and
 * click into the selection held by a MilkUIButtonController found in the parent hierarchy. Awake
 * caches the widget and the controller, and the other handlers read or write
 * controller.selectedObject, so the controller must be found before keys or pointer events arrive.
 * Arrow keys follow the selectOn links, and Tab tries the directions in a fixed order that Shift
 * reverses. A link to an inactive or nearly transparent button is passed over by following that
 * button's link in the same direction.
 */
using UnityEngine;
using System.Collections;
using Lorrevia.Utils;

/// <summary>
/// Key-based event listener.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Milk Button Keys")]
[RequireComponent(typeof(UIWidget))]
public class MilkUIButtonKeys : MonoBehaviour
{
	public bool startsSelected = false;
	
	public MilkUIButtonKeys selectOnClick;
	public MilkUIButtonKeys selectOnUp;
	public MilkUIButtonKeys selectOnDown;
	public MilkUIButtonKeys selectOnLeft;
	public MilkUIButtonKeys selectOnRight;

	private MilkUIButtonController controller;
	private UIWidget widget;
    public bool SelectOnHover = true;

	public MilkUIButtonController Controller { get { return this.controller; } }

	private void Awake ()
	{
		this.widget = this.GetComponent<UIWidget>();
		this.controller = NGUITools.FindInParents<MilkUIButtonController>(gameObject);

		if ( this.controller == null )
		{
			Debug.LogError("Button controller not found");
		}
	}

    private void OnEnable()
    {
        if (this.startsSelected)
        {            
			// The selection is claimed only when nothing is selected or the selected object is
			// inactive, so the first enabled startsSelected button keeps it.
			if(this.controller.selectedObject == null || !NGUITools.GetActive(this.controller.selectedObject))
			{
				this.controller.selectedObject = gameObject;
			}
        }
    }

	private void OnScroll(float delta)
	{
		if(this.controller == null) return;

		// A positive delta calls MoveSelection(false), a negative one calls MoveSelection(true),
		// and zero does nothing.
		if(delta > 0) this.controller.MoveSelection(false);
		else if(delta < 0) this.controller.MoveSelection(true);
	}

	private MilkUIButtonKeys GetEnabledDirection(MilkUIButtonKeys current, KeyCode key)
	{
		if ( current == null ) return null;
		// A button is usable when it is active itself and its widget alpha is above the
		// controller's threshold. Otherwise the search continues in the same direction: pressing
		// Down onto a hidden button goes on to that button's selectOnDown.
		if ( current.gameObject.activeSelf && current.widget.alpha > controller.AlphaThreshold ) return current;
		switch ( key )
		{
			// RightArrow and any other key fall here and are treated as right.
			default:
				if ( current.selectOnRight ) return GetEnabledDirection(current.selectOnRight, KeyCode.RightArrow);
				break;
			case KeyCode.LeftArrow:
				if ( current.selectOnLeft ) return GetEnabledDirection(current.selectOnLeft, key);
				break;
			case KeyCode.DownArrow:
				if ( current.selectOnDown ) return GetEnabledDirection(current.selectOnDown, key);
				break;
			case KeyCode.UpArrow:
				if ( current.selectOnUp ) return GetEnabledDirection(current.selectOnUp, key);
				break;
		}
		return null;
	}
	
	/// <summary>
	/// Returns true only when a usable target was found and selected, and the Tab fallbacks use
	/// false to try the next direction.
	/// </summary>
	private bool selectDirection(KeyCode key)
	{	
		MilkUIButtonKeys selectable = null;
		
		switch(key)
		{
			default:
				if(selectOnRight == null) return false;
				selectable = GetEnabledDirection(selectOnRight, key);
                if(selectable == null) return false;
				controller.selectedObject = selectable.gameObject;
				break;
			case KeyCode.LeftArrow:
				if(selectOnLeft == null) return false;
				selectable = GetEnabledDirection(selectOnLeft, key);
                if(selectable == null) return false;
				controller.selectedObject = selectable.gameObject;
				break;
			case KeyCode.DownArrow:
				if(selectOnDown == null) return false;
				selectable = GetEnabledDirection(selectOnDown, key);
                if(selectable == null) return false;
				controller.selectedObject = selectable.gameObject;
				break;
			case KeyCode.UpArrow:
				if(selectOnUp == null) return false;
				selectable = GetEnabledDirection(selectOnUp, key);
                if(selectable == null) return false;
				controller.selectedObject = selectable.gameObject;
				break;
		}
		return true;
	}

	private void OnKey (KeyCode key)
	{
        if (NGUITools.GetActive(this))
		{
			switch ( key )
			{	
			case KeyCode.LeftArrow:
			case KeyCode.DownArrow:
			case KeyCode.RightArrow:
			case KeyCode.UpArrow:
				selectDirection(key);
				break;
			case KeyCode.Tab:
				// Shift+Tab tries left, up, down, then right, and plain Tab tries right, down, up,
				// then left, stopping at the first direction that selects something.
				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
				{
					if(!selectDirection(KeyCode.LeftArrow)) 
						if(!selectDirection(KeyCode.UpArrow))
							if(!selectDirection(KeyCode.DownArrow))
								selectDirection(KeyCode.RightArrow);
				}
				else
				{
					if(!selectDirection(KeyCode.RightArrow))
						if(!selectDirection(KeyCode.DownArrow))
							if(!selectDirection(KeyCode.UpArrow))
								selectDirection(KeyCode.LeftArrow);
				}
				break;
			}
		}
	}

    void OnSelect(bool isSelected)
    {
		if (isSelected && controller != null)
		{
            this.controller.selectedObject = gameObject;
		}
    }
	
	void OnPress (bool isPressed)
	{
		if (isPressed)
		{
			MilkUIButtonKeys selectable = (selectOnClick != null) ? selectOnClick : this;		//If there isn't an onclick object, assume we are selecting this object onclick

			if (NGUITools.GetActive(this) && NGUITools.GetActive(selectable))		//Check to make sure we can select the object
			{
				// The press defers the selection change to SelectObject, while OnClick below sets
				// it at once.
				StartCoroutine(SelectObject(selectable.gameObject));
			}
		}
	}

	public bool IsSelected { get { return this.controller.selectedObject == gameObject; } }

    IEnumerator SelectObject(GameObject go)
    {
        //wait till the next frame to make sure that OnHover(false) is called before OnHover(true)
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        this.controller.selectedObject = go;
    }

    void OnHover (bool isOver)
    {
        if (this.SelectOnHover && isOver) this.OnSelect(true);
        // When the pointer leaves the button that is still selected, OnHover(true) is sent back to
        // the object's components so that it keeps its hovered look.
        if (!isOver && this.controller.selectedObject == this.gameObject) this.gameObject.SendMessage("OnHover", true);
    }

	void OnClick ()
	{
		MilkUIButtonKeys selectable = (selectOnClick != null) ? selectOnClick : this;		//If there isn't an onclick object, assume we are selecting this object onclick

		if (NGUITools.GetActive(this) && NGUITools.GetActive(selectable))		//Check to make sure we can select the object
		{
			// If selectOnClick is set, clicking hands the selection to that button instead of this
			// one.
			controller.selectedObject = selectable.gameObject;
		}
	}
}
