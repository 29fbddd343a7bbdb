/*
 * Drives NGUI menu navigation and button activation from the game's menu input. It owns the
 * current selection and mirrors every change into UICamera's hovered and selected objects.
 * Directional input from Update, OnScroll or MoveSelection becomes arrow-key OnKey messages sent
 * to the selected object. In Start, each ButtonData entry binds a menu input code to a child
 * UIButton found by name suffix, and Update sends OnPress or OnClick to that button on press or
 * release. OnEnable marks inputs already held, so the press that opened the menu does not also
 * click a button.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Lorrevia.Utils;
using Lorrevia.Input;

public class MilkUIButtonController : MonoBehaviour
{

    [Serializable]
    public class ButtonData
    {
        [SerializeField]
        public InputManager.MenuInputCodes InputCode = InputManager.MenuInputCodes.Select;
        /// <summary>
        /// When true, pressing sends OnPress and the click fires on release; when false, the click
        /// fires on press.
        /// </summary>
        public bool OnRelease = false;
        /// <summary>
        /// Set by CheckOnEnabled when the input was already down at enable time; Update then skips
        /// this action until the input is released.
        /// </summary>
        private bool ignoreCurrentInput = false;
        public string ButtonTag = string.Empty;

        public ButtonData(InputManager.MenuInputCodes inputCode, string buttonTag)
        {
            InputCode = inputCode;
            ButtonTag = buttonTag;
        }

        public bool IgnoreCurrentInput
        {
            get { return ignoreCurrentInput; }
        }

        public void ClearIgnoreCurrentInput()
        {
            ignoreCurrentInput = false;
        }

        public void Init(GameObject parent)
        {
            UIButton[] buttons = parent.GetComponentsInChildren<UIButton>(true);

            for (int j = 0; j < buttons.Length; ++j)
            {
                UIButton aButton = buttons[j];
                // Takes the first UIButton, inactive ones included, whose name's GetLastSuffix()
                // equals ButtonTag; with no match Button stays null and Update skips this action.
                if (aButton.gameObject.name.GetLastSuffix() == this.ButtonTag)
                {
                    button = aButton;
                    return;
                }
            }
        }

        UIButton button;
        public UIButton Button
        {
            get { return button; }
        }

        //Used to avoid double click on enable
        public void CheckOnEnabled(bool value)
        {
            if (value)
            {
                ignoreCurrentInput = true;
            }
        }
    }

	public List<ButtonData> ButtonActions;

	/// <summary>
	/// Changed only through SetSelection, which keeps UICamera in step.
	/// </summary>
	private GameObject mCurrentSelection;

	public GameObject CurrentSelection
	{
		get { return mCurrentSelection; }
	}

    public enum ScrollDirection
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2
    }
    public ScrollDirection ForceScroll = ScrollDirection.None;

	public float AlphaThreshold = 0.99f;		//alpha value at which the widget is no longer targetable

    public GameObject selectedObject
    {
        get
        {
            return mCurrentSelection;
        }

        set
        {
            SetSelection(value);
        }
    }

	protected void SetSelection(GameObject go)
	{
		//internal function changes the selection and notifies OnSelectionChange
		if (mCurrentSelection != go)
		{
			// Only a real change updates UICamera and raises the event, so reassigning the same
			// object does nothing. A fresh MouseOrTouch is set and NGUI is switched to its
			// controller scheme before the new object is hovered and selected.
			GameObject prev = mCurrentSelection;
            mCurrentSelection = go;
            UICamera.currentScheme = UICamera.ControlScheme.Controller;
            UICamera.currentTouch = new UICamera.MouseOrTouch();
            UICamera.hoveredObject = go;
            UICamera.selectedObject = go;

			if (OnSelectionChange != null)
			{
				OnSelectionChange(prev, mCurrentSelection);
			}
		}
	}

    public event Action<GameObject, GameObject> OnSelectionChange;

    void OnEnable()
    {
        // UICamera's hovered and selected objects are static and may have changed while this
        // controller was disabled, so the stored selection is applied again.
        if (mCurrentSelection != null)
        {
            // reset camera selections
            UICamera.hoveredObject = mCurrentSelection;
            UICamera.selectedObject = mCurrentSelection;
        }

        foreach (ButtonData button in this.ButtonActions)
        {
            // Any action whose input is down at this moment is flagged to ignore it until release.
            button.CheckOnEnabled(InputManager.Instance.MenuGroup.GetButtonValue((int)button.InputCode));
        }
    }

	void Start()
	{
		//Init buttons
		for (int i = 0; i < ButtonActions.Count; ++i)
		{
            ButtonData action = ButtonActions[i];

            action.Init(this.gameObject);
		}

        //A bit inefficient
        MilkUIButtonKeys[] allKeys = this.GetComponentsInChildren<MilkUIButtonKeys>();

        // Selects every active child key marked startsSelected in turn, so if several are marked,
        // the last one returned stays selected; inactive children are not searched.
        for (int i = 0; i < allKeys.Length; ++i)
        {
            MilkUIButtonKeys key = allKeys[i];
            if (key.startsSelected)
            {
                SetSelection(key.gameObject);
            }
        }
    }

	public void OnScroll(float delta)
	{
		// Positive delta moves to the previous item (up or left) and negative to the next (down or
		// right); zero does nothing.
		if (delta > 0f)
		{
			MoveSelection(false);
		}
		else if (delta < 0f)
		{
			MoveSelection(true);
		}
	}

	//move selection in a direction *if** *widget* has keys
	public void MoveSelection(bool NextItem)
	{
		if (mCurrentSelection != null)
		{
			MilkUIButtonKeys widgetKeys = mCurrentSelection.GetComponent<MilkUIButtonKeys>();
			if (widgetKeys != null)
			{
				// Vertical neighbours are preferred. ForceScroll Horizontal rules out up/down, and
				// Vertical rules out left/right. With no usable neighbour, or no keys component on
				// the selection, nothing moves.
				if (NextItem)
				{
                    if (widgetKeys.selectOnDown != null && ForceScroll != ScrollDirection.Horizontal)
					{
                        MoveSelection(StickDirection.Down); //down
					}
                    else if (widgetKeys.selectOnRight != null && ForceScroll != ScrollDirection.Vertical)
					{
                        MoveSelection(StickDirection.Right); //right
					}
				}
				else
				{
                    if (widgetKeys.selectOnUp != null && ForceScroll != ScrollDirection.Horizontal)
					{
                        MoveSelection(StickDirection.Up); //up
					}
                    else if (widgetKeys.selectOnLeft != null && ForceScroll != ScrollDirection.Vertical)
					{
                        MoveSelection(StickDirection.Left); //left
					}
				}
			}
		}
	}

	//move selection in a clean-way
    //0 = left, //1 = right, // 2 = up , 3 = down 
	public void MoveSelection(StickDirection dir)
	{
        if (mCurrentSelection != null)
		{
            //Determine axis and magnitude

            int hor = 0, vert = 0;
            // Any direction other than these four leaves both counts at zero, so nothing is sent.
            switch (dir)
            {
                case StickDirection.Up:
                    vert++;
                    break;
                case StickDirection.Down:
                    vert--;
                    break;
                case StickDirection.Left:
                    hor--;
                    break;
                case StickDirection.Right:
                    hor++;
                    break;
            }

            if (vert != 0)
            {
                // Creating fake events, so we get repeat move events from the stick/analog
                var keyCode = (vert > 0) ? KeyCode.UpArrow : KeyCode.DownArrow;
                // The movement is left to any OnKey handler on the selected object; with none,
                // DontRequireReceiver keeps this silent.
                mCurrentSelection.SendMessage("OnKey", keyCode, SendMessageOptions.DontRequireReceiver);
            }

            if (hor != 0)
            {
                var keyCode = (hor > 0) ? KeyCode.RightArrow : KeyCode.LeftArrow;
                mCurrentSelection.SendMessage("OnKey", keyCode, SendMessageOptions.DontRequireReceiver);
            }
		}
	}

    void Update()
    {
        // Only one direction is handled per frame, checked in the order up, down, right, left.
        if(InputManager.MenuUpRepeat()){
            this.MoveSelection(StickDirection.Up);
        }
        else if(InputManager.MenuDownRepeat()){
            this.MoveSelection(StickDirection.Down);
        }
        else if (InputManager.MenuRightRepeat()){
            this.MoveSelection(StickDirection.Right);
        }
        else if (InputManager.MenuLeftRepeat()){
            this.MoveSelection(StickDirection.Left);
        }

        //Check we don't have an input focus first
        if(UIInput.selection != null)
            return;

        //Add here other buttons
        foreach (ButtonData buttonAction in this.ButtonActions)
        {
            // Actions whose tag matched no button in Init, or whose button is inactive in the
            // hierarchy, are skipped.
            if (buttonAction.Button == null || !buttonAction.Button.gameObject.activeInHierarchy)
                continue;

            //Ignore current input
            if (buttonAction.IgnoreCurrentInput)
            {
                // The release that clears the flag is itself consumed, so the next press is the
                // first one acted on.
                if (InputManager.Instance.MenuGroup.IsReleased((int)buttonAction.InputCode))
                {
                    buttonAction.ClearIgnoreCurrentInput();
                }
                continue;
            }

            //Check if we can or not do onRelease
            if (buttonAction.OnRelease)
            {
                if (InputManager.Instance.MenuGroup.IsPressed((int)buttonAction.InputCode))
                {
                    // Only OnPress(true) is sent here; the click follows on the release frame.
                    buttonAction.Button.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
                    continue;
                }
                else if (InputManager.Instance.MenuGroup.IsReleased((int)buttonAction.InputCode))
                {
                    buttonAction.Button.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
                    continue;
                }

            } else if (InputManager.Instance.MenuGroup.IsPressed((int)buttonAction.InputCode)) {
                buttonAction.Button.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
                continue;
            }
        }
    }
}
