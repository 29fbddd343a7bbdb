/*
 * Shows the main player's control bindings as a list of rows and lets the player rebind each one.
 * Awake fetches the player's bind sets and sorts them. Start builds one row per set that has binds
 * for the chosen Controller, keyed by bind Id so later handlers can redraw a single row. Clicking
 * a row pushes an InputMapDialog. Its keyboard, gamepad, mouse and cancel events write the new
 * bind, clear clashing binds in overlapping groups and redraw the affected rows. BackButtonClick
 * saves the bindings and pops the panel.
 */
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using Lorrevia.Utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class InputMappings : MonoBehaviour
{
    public UIGrid Container;
    public UIScrollView ScrollView;
    public GameObject InputButtonPrefab;
    /// <summary>
    /// Device type whose binds this screen lists and edits. It is passed to every GetBindList call,
    /// to each dialog and to the text lookup that fills the rows.
    /// </summary>
    public Lorrevia.Input.Controller.Controller Controller;

    GameController gc;
    List<GameControllerBinds> gameControllerInputCodeList;
    Dictionary<string, GameControllerBind> gameControllerInputs;

    /// <summary>
    /// Row objects keyed by GameControllerBinds.Id and filled by CreateButtons, so a handler can
    /// redraw one row from a bind set's Id.
    /// </summary>
    Dictionary<int, GameObject> buttons;

    /// <summary>
    /// Set when a gamepad dialog ends with invalid input while B is held, so the B release that
    /// follows is not taken as a back press.
    /// </summary>
    bool ignoreGamepadCancel;

    void Awake()
    {
        // Replaces any value set on the component with the first UIGrid found under this object.
        Container = GetComponentInChildren<UIGrid>();

        buttons = new Dictionary<int, GameObject>();

        gc = GameControllerManager.Instance.GetPlayerController(GameManager.MainPlayerIndex.Value);
        gameControllerInputCodeList = gc.GetBindList();

        // Sorted here and again on revert, so rows appear by Order and then by Id.
        gameControllerInputCodeList.Sort(CompareBinds);

        gameControllerInputs = new Dictionary<string, GameControllerBind>(gameControllerInputCodeList.Count);
    }

    public void BackButtonClick()
    {
        // Swallows one B release after a gamepad dialog closed with B held. The flag is cleared,
        // and nothing is saved or popped.
        if (ignoreGamepadCancel && Gamepad.ButtonReleased(InputManager.PlayerIndices, Buttons.B))
        {
            ignoreGamepadCancel = false;
            return;
        }

        // Saves the main player's bindings and refreshes the shared bind text before the panel is
        // popped.
        GameControllerManager.Instance.Save(GameManager.MainPlayerIndex.Value);

        ControllerBindsText.Refresh();

        PanelManager.Instance.Pop(true);
    }

    void Start()
    {

        // Order matters: rows must exist before their keys are rebound and before a default row
        // can be found among the grid's children.
        CreateButtons();
        RebindKeys();
        SelectDefaultButton();
    }

    void RebindKeys()
    {
        // The true argument makes the search include inactive children.
        MilkUIAutoButtonKeys milkUIAutoButtonKeys = Container.GetComponentInChildren<MilkUIAutoButtonKeys>(true);
        if (milkUIAutoButtonKeys)
        {
            milkUIAutoButtonKeys.RebindKeys(true);

        }
    }

    void SelectDefaultButton()
    {
        MilkUIButtonController buttonController = GetComponent<MilkUIButtonController>();

        // The loop also tests buttonController, so setting it to null after the first match ends
        // the loop. The first child flagged startsSelected wins, and without a
        // MilkUIButtonController the loop never runs.
        for (int i = 0; buttonController != null && i < Container.transform.childCount; ++i)
        {
            Transform child = Container.transform.GetChild(i);
            MilkUIButtonKeys defaultButton = child.GetComponent<MilkUIButtonKeys>();
            if (defaultButton != null && defaultButton.startsSelected)
            {
                buttonController.selectedObject = child.gameObject;
                buttonController = null;
            }

        }

    }

    void CreateButtons()
    {

        // Removes rows from an earlier build, as on revert, so rows are not duplicated.
        Container.gameObject.DestroyChildren(true, false);



        buttons.Clear();



        for (int i = 0; i < gameControllerInputCodeList.Count; ++i)
        {
            GameControllerBinds gameControllerInputCode = gameControllerInputCodeList[i];



            List<GameControllerBind> binds = gameControllerInputCode.GetBindList(Controller);
            // Bind sets with no list for this Controller get no row and no entry in buttons.
            if (binds == null)
            {
                continue;
            }



            GameObject control = Instantiate(InputButtonPrefab);
            control.transform.parent = Container.transform;
            control.transform.Reset();
            // Rows are named by their position in the sorted list, not by bind Id; the second row
            // is named "1".
            control.name = "" + i;



            UIButton button = control.GetComponent<UIButton>();

            // Copied to a per-iteration local, so each click closure captures its own Id rather
            // than a shared loop variable.
            int inputId = gameControllerInputCode.Id;



            EventDelegate.Add(button.onClick, () => { OnInputControl(inputId); });

            FillInputControl(control, gameControllerInputCode);



            // Dictionary.Add throws if two bind sets share an Id.
            buttons.Add(inputId, control);
        }


        // Lays out the newly created children in the grid.
        Container.Reposition();
    }

    public void RevertToDefaults()
    {
        // Drops the main player's stored controller and fetches it again, so gc and every later
        // dialog and conflict check use the new object.
        GameControllerManager.Instance.ClearPlayerController(GameManager.MainPlayerIndex.Value);
        gc = GameControllerManager.Instance.GetPlayerController(GameManager.MainPlayerIndex.Value);

        // Copied into a new list before sorting, so the list returned by GetBindList is not itself
        // reordered.
        gameControllerInputCodeList = new List<GameControllerBinds>(gc.GetBindList());

        gameControllerInputCodeList.Sort(CompareBinds);

        gameControllerInputs = new Dictionary<string, GameControllerBind>(gameControllerInputCodeList.Count);

        CreateButtons();
        RebindKeys();
        SelectDefaultButton();

    }

    /// <summary>
    /// Orders by Order, using Id as a tiebreak. For example, (Order 1, Id 5) comes before (Order 2,
    /// Id 0); with equal Order 3, Id 2 comes before Id 7.
    /// </summary>
    int CompareBinds(GameControllerBinds b1, GameControllerBinds b2)
    {
        if (b1.Order != b2.Order)
        {
            return b1.Order.CompareTo(b2.Order);
        }
        return b1.Id.CompareTo(b2.Id);
    }

    void OnInputControl(int inputId)
    {

        GameObject inputMapDialogInstance = PanelManager.Instance.Push("UI/Menu/InputMapDialog", true);
        // When Push returns null, no dialog opens and no handlers are attached.
        if (inputMapDialogInstance != null)
        {
            InputMapDialog inputMapDialog = inputMapDialogInstance.GetComponent<InputMapDialog>();
            // Binds are fetched from gc by Id at click time, so after a revert the dialog edits
            // the current controller's set.
            GameControllerBinds binds = gc.GetBinds(inputId);
            inputMapDialog.Init(Controller, binds);

            // The four handlers act on the dialog's Binds and Controller rather than on this
            // screen's fields.
            inputMapDialog.OnKeyboardInteraction += controlDialog_OnKeyboardInteraction;
            inputMapDialog.OnGamepadInteraction += controlDialog_OnGamepadInteraction;
            inputMapDialog.OnMouseInteraction += controlDialog_OnMouseInteraction;
            inputMapDialog.OnCancel += controlDialog_OnCancel;
        }
    }

    /// <summary>
    /// Returns true when any other bind set lost its binds. Only the first bind of the newly
    /// assigned set is compared. Another set is affected if it shares at least one Group bit and
    /// has any bind for which CheckConflict is true. Each such set has all its binds for that
    /// controller cleared and its row redrawn.
    /// </summary>
    bool ConflictCheck(Lorrevia.Input.Controller.Controller controller, GameControllerBinds bindsBeingAssigned)
    {
        bool conflict = false;

        List<GameControllerBinds> binds = gc.GetBindList();

        List<GameControllerBind> inputCodesBeingAssigned = bindsBeingAssigned.GetBindList(controller);

        // There is nothing to compare, for example after a dialog that captured too few inputs.
        if (inputCodesBeingAssigned == null || inputCodesBeingAssigned.Count == 0)
        {
            return false;
        }

        GameControllerBind inputCodeBeingAssigned = inputCodesBeingAssigned[0];


        for (int i = 0; i < binds.Count; ++i)
        {
            if (binds[i] == bindsBeingAssigned)
            {
                continue;
            }

            // Group is tested as bit flags. Groups 0b01 and 0b10 give 0 and are skipped, while
            // 0b011 and 0b010 give 0b010 and are checked.
            if ((binds[i].Group & bindsBeingAssigned.Group) == 0)
            {



                continue;
            }

            List<GameControllerBind> inputCodes = binds[i].GetBindList(controller);



            if (inputCodes == null)
            {
                continue;
            }



            bool localConflict = inputCodes.Any(r => r.CheckConflict(inputCodeBeingAssigned));



            if (localConflict)
            {
                // The other set loses its binds, while the set just assigned keeps its own.
                binds[i].ClearBinds(controller);
                FillInputControl(buttons[binds[i].Id], binds[i]);
                conflict = true;
            }
        }
        return conflict;
    }

    void ShowConflictMessage()
    {
    }

    void controlDialog_OnCancel(InputMapDialog controlDialog)
    {
        // Cancel clears the bind for the dialog's controller and redraws the row; the previous
        // bind is not restored.
        GameControllerBinds binds = controlDialog.Binds;
        binds.ClearBinds(controlDialog.Controller);
        FillInputControl(buttons[binds.Id], binds);
    }

    /// <summary>
    /// Writes a keyboard bind from the captured keys, using the keyboard code type derived from the
    /// bind's InputType. Axis needs two keys, Digital and DigitalAction need one, and StickAxis
    /// needs four, taken in capture order. With fewer keys nothing is set, but the conflict check
    /// still runs on the set's current binds.
    /// </summary>
    void controlDialog_OnKeyboardInteraction(InputMapDialog controlDialog, bool valid, List<KeyCode> inputKeys)
    {
        bool conflict = false;
        GameControllerBinds binds = controlDialog.Binds;
        if (!valid)
        {
            binds.ClearBinds(controlDialog.Controller);
        }
        else
        {
            switch (binds.Type)
            {
                case InputType.Axis:
                    if (inputKeys.Count >= 2)
                    {
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetKeyboardEquivalent(binds.Type), (int)inputKeys[0], (int)inputKeys[1]));
                    }
                    break;
                case InputType.Digital:
                case InputType.DigitalAction:
                    if (inputKeys.Count >= 1)
                    {
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetKeyboardEquivalent(binds.Type), (int)inputKeys[0]));
                    }
                    break;
                case InputType.StickAxis:
                    if (inputKeys.Count >= 4)
                    {
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetKeyboardEquivalent(binds.Type), (int)inputKeys[0], (int)inputKeys[1], (int)inputKeys[2], (int)inputKeys[3]));
                    }
                    break;
            }
            // Runs only for valid input and after the new bind is set, so other sets are compared
            // against it.
            conflict = ConflictCheck(controlDialog.Controller, binds);
        }
        // The edited row is redrawn in every case; rows of other sets were already redrawn inside
        // ConflictCheck.
        FillInputControl(buttons[binds.Id], binds);

        if (conflict)
        {
            ShowConflictMessage();
        }

        ControllerBindsText.Refresh();
    }

    /// <summary>
    /// Gamepad handler with a fixed preference per InputType. DigitalAction takes a trigger, then a
    /// button, then a stick direction. StickAxis takes a whole stick, then four buttons. Axis takes
    /// a stick, then two buttons. Digital and any other type take a button, then a stick direction,
    /// then a trigger. Buttons are passed as long and the other codes as int.
    /// </summary>
    void controlDialog_OnGamepadInteraction(InputMapDialog controlDialog, bool valid, List<Buttons> inputButtons, List<Trigger> inputTrigger, List<Stick> inputSticks, List<StickDirection> inputDirections)
    {
        bool conflict = false;
        GameControllerBinds binds = controlDialog.Binds;
        if (!valid)
        {
            binds.ClearBinds(controlDialog.Controller);

            // Marks the B press that ended the dialog, so BackButtonClick ignores its release.
            if (Gamepad.ButtonStatus(InputManager.PlayerIndices, Buttons.B))
            {
                ignoreGamepadCancel = true;
            }
        }
        else
        {
            switch (binds.Type)
            {
                case InputType.DigitalAction:



                    if (inputTrigger.Count > 0)
                    {
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.TriggerAction, (int)inputTrigger[0]));
                    }
                    else if (inputButtons.Count > 0)
                    {
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.ButtonAction, (long)inputButtons[0]));
                    }
                    else if (inputSticks.Count > 0)
                    {
                        // Reads inputDirections[0] alongside inputSticks[0], so every captured
                        // stick needs a matching direction entry.
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.StickDirectionAction, (int)inputSticks[0], (int)inputDirections[0]));
                    }
                    break;
                case InputType.StickAxis:
                    if (inputSticks.Count > 0)
                    {
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.Stick, (int)inputSticks[0]));
                    }
                    else if (inputButtons.Count >= 4)
                    {
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.ButtonBoth, (long)inputButtons[0], (long)inputButtons[1], (long)inputButtons[2], (long)inputButtons[3]));
                    }
                    break;
                case InputType.Axis:
                    if (inputSticks.Count > 0)
                    {
                        // The captured stick direction is converted to an axis value, so the bind
                        // follows one axis of that stick.
                        Axis axis = Gamepad.DirectionToAxis(inputDirections[0]);
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.StickAxis, (int)inputSticks[0], (int)axis));
                    }
                    else if (inputButtons.Count > 1)
                    {
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.ButtonAxis, (long)inputButtons[0], (long)inputButtons[1]));
                    }
                    break;
                case InputType.Digital:
                default:
                    if (inputButtons.Count > 0)
                    {
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.Button, (long)inputButtons[0]));
                    }
                    else if (inputSticks.Count > 0)
                    {
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.StickDirection, (int)inputSticks[0], (int)inputDirections[0]));
                    }
                    else if (inputTrigger.Count > 0)
                    {
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.Trigger, (int)inputTrigger[0]));
                    }
                    break;
            }
            conflict = ConflictCheck(controlDialog.Controller, binds);
        }
        FillInputControl(buttons[binds.Id], binds);

        if (conflict)
        {
            ShowConflictMessage();
        }

        ControllerBindsText.Refresh();
    }

    /// <summary>
    /// Mouse handler: Axis takes two buttons and StickAxis takes four. Digital and DigitalAction
    /// take one button, or else a nonzero wheel value passed with its sign. Unlike the keyboard and
    /// gamepad handlers, it does not refresh ControllerBindsText.
    /// </summary>
    void controlDialog_OnMouseInteraction(InputMapDialog controlDialog, bool valid, List<int> inputButtons, int mouseWheel)
    {
        bool conflict = false;
        GameControllerBinds binds = controlDialog.Binds;
        if (!valid)
        {
            binds.ClearBinds(controlDialog.Controller);
        }
        else
        {
            switch (binds.Type)
            {
                case InputType.Axis:
                    if (inputButtons.Count >= 2)
                    {
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetMouseEquivalent(binds.Type), inputButtons[0], inputButtons[1]));
                    }
                    break;
                case InputType.Digital:
                case InputType.DigitalAction:

                    if (inputButtons.Count >= 1)
                    {
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetMouseEquivalent(binds.Type), inputButtons[0]));
                    }
                    else if (mouseWheel != 0)
                    {
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetMouseWheelEquivalent(binds.Type), mouseWheel));
                    }
                    break;
                case InputType.StickAxis:
                    if (inputButtons.Count >= 4)
                    {
                        binds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetMouseEquivalent(binds.Type), inputButtons[0], inputButtons[1], inputButtons[2], inputButtons[3]));
                    }
                    break;
            }
            conflict = ConflictCheck(controlDialog.Controller, binds);
        }
        FillInputControl(buttons[binds.Id], binds);

        if (conflict)
        {
            ShowConflictMessage();
        }
    }

    void FillInputControl(GameObject button, GameControllerBinds gameControllerInputCode)
    {
        // Redraws one row: its Text label shows the localized bind name and its Key label shows
        // the bound input text.
        string text = ControllerBindsText.GetInputText(gameControllerInputCode, Controller);

        UILabel textLabel = button.GetChildWithSuffix("Text", true).GetComponent<UILabel>();
        UILabel keyLabel = button.GetChildWithSuffix("Key", true).GetComponent<UILabel>();
        // The lookup key is "BIND_" plus the upper-cased name; for example, "jump" gives
        // "BIND_JUMP".
        textLabel.text = Localization.Get("BIND_" + gameControllerInputCode.Name.ToUpperInvariant());
        keyLabel.text = text;

        // If the UI controller still holds this row as pressed, its press state is cleared so the
        // row is not treated as held after the redraw.
        if (UICamera.controller.pressed == button)
        {
            UICamera.controller.pressed = null;
            UICamera.controller.current = null;
            UICamera.controller.pressStarted = false;
        }
    }
}
