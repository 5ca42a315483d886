/*
 * Builds a scrollable list of remappable actions for the main player and lets the player rebind
 * each one for the panel's chosen Controller. Awake fetches the player's bind list and sorts it;
 * whenever the panel becomes interactable, updateButtons rebuilds one button per shown action.
 * Clicking a button pushes an InputMapDialog, whose keyboard, gamepad, mouse and cancel events
 * come back to the handlers here. Each handler writes or clears that action's binds, clears any
 * other action in an overlapping group that now conflicts, and redraws the affected rows. Leaving
 * the panel saves the controller and refreshes ControllerBindsText.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Lorrevia;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using Lorrevia.Utils;
using UnityEngine.UI;
using TMPro;
using Lorrevia.GameUtils.Mode;
using Logic.Mode;



/// <summary>
/// Input mappings panel.
/// </summary>
internal class InputMappings : MilkPanel
{
    /// <summary>
    /// Parent of the generated buttons: the child named Content under the UICenterOnSelected
    /// object, found in Awake.
    /// </summary>
    private Transform buttonRoot;
    public GameObject InputButtonPrefab;
    /// <summary>
    /// The controller whose binds are shown, edited and cleared; it is passed to GetBindList, to
    /// the dialog and to ControllerBindsText.
    /// </summary>
    public Lorrevia.Input.Controller.Controller Controller;

    /// <summary>
    /// Bind set of the main player, fetched in Awake and replaced by ActionRevert; the dialog's
    /// binds are taken from here by id.
    /// </summary>
    private GameController gc;

    /// <summary>
    /// The player's binds ordered by CompareBinds; positions in this list are the ids given to
    /// setButton and to the click handler.
    /// </summary>
    private List<GameControllerBinds> gameControllerInputCodeList;
    private Dictionary<string, GameControllerBind> gameControllerInputs;

    /// <summary>
    /// Generated buttons keyed by the id passed to setButton; the interaction handlers look rows up
    /// here to redraw them after a change.
    /// </summary>
    private Dictionary<int, GameObject> buttons;

    private UICenterOnSelected centerOnSelectedRef;

    /// <summary>
    /// Display position of the last clicked button, so a rebuild reselects the same row instead of
    /// the first.
    /// </summary>
    private int lastSelectIndex;

    /// <summary>
    /// Set when a gamepad capture ends invalid while B is held, so that B press does not also close
    /// this panel.
    /// </summary>
    private bool ignoreGamepadCancel = false;

    public override void Awake()
    {
        base.Awake();

        // Content is looked up under the centering component, so the panel needs a
        // UICenterOnSelected among its children.
        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
        buttonRoot = centerOnSelectedRef.gameObject.GetChild("Content", false, false).transform;

        buttons = new Dictionary<int, GameObject>();

        gc = GameControllerManager.Instance.GetPlayerController(GameManager.MainPlayerIndex.Value);
        gameControllerInputCodeList = gc.GetBindList();

        // Sorts the list returned by GetBindList in place; ActionRevert sorts a copy instead.
        gameControllerInputCodeList.Sort(CompareBinds);

        gameControllerInputs = new Dictionary<string, GameControllerBind>(gameControllerInputCodeList.Count);
    }

    public override void ActionBack()
    {
        // Swallows one back action: once B has been released, the flag is cleared and the method
        // returns without saving or closing. If the flag is set but B has not been released, the
        // normal back path runs and the flag stays set.
        if (ignoreGamepadCancel)
        {
            if(Gamepad.ButtonReleased(InputManager.PlayerIndices, Buttons.B))
            {
                ignoreGamepadCancel = false;
                return;
            }
        }

        // Saving happens on every exit, so binds edited here persist even when nothing changed.
        GameControllerManager.Instance.Save(GameManager.MainPlayerIndex.Value);

        ControllerBindsText.Refresh();
        base.ActionBack();
    }

    protected override void OnInteractable(bool value)
    {
        if (value)
        {
            // Stopping first keeps an earlier rebuild from running alongside this one and adding a
            // second set of buttons.
            StopAllCoroutines();
            StartCoroutine(updateButtons(lastSelectIndex));
        }
    }

    private IEnumerator updateButtons(int selectIndex = 0)
    {
        // A frame is waited on each side of the clear before new buttons are created. The
        // selection and widget array below read buttonRoot's children by index and count, so they
        // must see only the new buttons.
        yield return null;
        buttonRoot.gameObject.DestroyChildren(false, false);
        yield return null;

        // Emptied together with the objects so old ids no longer point at destroyed buttons.
        buttons.Clear();

        for (int a = 0; a < gameControllerInputCodeList.Count; a++)
        {
            GameControllerBinds gcb = gameControllerInputCodeList[a];

            // The action with Id 11 is left out when there is no network interface or its voice
            // support mode is None.
            if (gcb.Id == 11 && (Lorrevia.Game.Network.NetworkInterface.Instance == null || Lorrevia.Game.Network.NetworkInterface.Instance.VoiceSupport == Lorrevia.Game.Network.VoiceSupportMode.None))
                continue;

            // Only actions with a bind list for this Controller get a button. a is the sorted-list
            // position and buttons.Count the next display position, so skipped actions leave gaps
            // in the first but not in the second.
            if (gcb.GetBindList(Controller) != null)
            {
                setButton(a, buttons.Count, gcb);
            }
        }

        // The saved position is clamped to the last created button; e.g. a saved 9 with 6 buttons
        // selects index 5.
        selectIndex = Mathf.Clamp(selectIndex, 0, buttons.Count - 1);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(buttonRoot.GetChild(selectIndex).gameObject);

        // Every child of buttonRoot, in display order, is handed to the centering component as its
        // widget list.
        Button[] buttonArray = new Button[buttonRoot.childCount];
        for(int a = 0; a < buttonArray.Length; a++)
        {
            buttonArray[a] = buttonRoot.GetChild(a).GetComponent<Button>();
        }
        centerOnSelectedRef.SetWidgets(buttonArray);
    }

    /// <summary>
    /// Creates one row under buttonRoot: id goes to the click handler and keys the row in buttons,
    /// and index is the row's display position, which becomes lastSelectIndex on click.
    /// </summary>
    private void setButton(int id, int index, GameControllerBinds gcb)
    {
        GameObject buttonObject = Instantiate(InputButtonPrefab, buttonRoot);

        Button button = buttonObject.GetComponent<Button>();

        button.onClick.AddListener(()
            => OnInputControl(id, index));

        FillInputControl(buttonObject, gcb);
        buttons.Add(id, buttonObject);
    }

    /// <summary>
    /// Drops the main player's controller, fetches it again and rebuilds the list from the fresh
    /// binds, keeping the current row selected.
    /// </summary>
    public void ActionRevert()
    {
        GameControllerManager.Instance.ClearPlayerController(GameManager.MainPlayerIndex.Value);
        gc = GameControllerManager.Instance.GetPlayerController(GameManager.MainPlayerIndex.Value);

        // A copy is sorted here, so the order of the list returned by GetBindList is left as is.
        gameControllerInputCodeList = new List<GameControllerBinds>(gc.GetBindList());
        gameControllerInputCodeList.Sort(CompareBinds);

        gameControllerInputs = new Dictionary<string, GameControllerBind>(gameControllerInputCodeList.Count);

        

        StartCoroutine(updateButtons(lastSelectIndex));
    }

    /// <summary>
    /// Orders by Order, with Id breaking ties: Order 1/Id 9 sorts before Order 2/Id 3, and Order
    /// 2/Id 3 sorts before Order 2/Id 5.
    /// </summary>
    private int CompareBinds(GameControllerBinds b1, GameControllerBinds b2)
    {
        if (b1.Order != b2.Order)
            return b1.Order.CompareTo(b2.Order);
        return b1.Id.CompareTo(b2.Id);
    }

    private void OnInputControl(int inputId, int buttonIndex)
    {
        // Stored so the next rebuild reselects this row.
        lastSelectIndex = buttonIndex;

        GameObject dialog = PanelManager.Instance.Push("UI/Menu/InputMapDialog");
        // Push can return null, in which case nothing is initialised or subscribed.
        if (dialog != null)
        {
            InputMapDialog controlDialog = dialog.GetComponent<InputMapDialog>();
            GameControllerBinds gcb = gc.GetBinds(inputId);
            controlDialog.Init(Controller, gcb);
            // Each handler receives the dialog itself and reads the edited binds and controller
            // from it.
            controlDialog.OnKeyboardInteraction += controlDialog_OnKeyboardInteraction;
            controlDialog.OnGamepadInteraction += controlDialog_OnGamepadInteraction;
            controlDialog.OnMouseInteraction += controlDialog_OnMouseInteraction;
            controlDialog.OnCancel += controlDialog_OnCancel;
        }
    }

    /// <summary>
    /// Returns true if binds were changed.
    /// </summary>
    private bool ConflictCheck(Lorrevia.Input.Controller.Controller controller, GameControllerBinds bindsBeingAssigned)
    {
        List<GameControllerBinds> lst = gc.GetBindList();

        // Only the first bind of the newly assigned list is compared against the others; a missing
        // or empty list means there is nothing to check.
        List<GameControllerBind> newBinds = bindsBeingAssigned.GetBindList(controller);
        if (newBinds == null || newBinds.Count == 0)
            return false;

        GameControllerBind newAssignedBind = newBinds[0];

        bool changed = false;

        //Only binds that share a group can conflict; only the first new bind is checked

        foreach (GameControllerBinds binds in lst)
        {
            // The action being assigned is never compared with itself.
            if (binds == bindsBeingAssigned)
                continue;

            // Group is a bit mask, and actions are compared only when they share a bit: groups 3
            // and 2 are compared, but 1 and 2 are skipped.
            if ((binds.Group & bindsBeingAssigned.Group) == 0)
                continue;

            List<GameControllerBind> lstControllerBinds = binds.GetBindList(controller);
            if (lstControllerBinds == null)
                continue;

            bool containsAnyConflict = false;

            foreach (GameControllerBind b in lstControllerBinds)
            {
                // CheckConflict decides whether two binds collide; a single hit is enough.
                if (b.CheckConflict(newAssignedBind))
                {
                    containsAnyConflict = true;
                    break;
                }
            }

            if (containsAnyConflict)
            {
                // The other action's whole bind list for this controller is cleared, not just the
                // colliding entry, and its row is redrawn if it has one in buttons.
                binds.ClearBinds(controller);
                GameObject conflictButton;
                if (buttons.TryGetValue(binds.Id, out conflictButton))
                    FillInputControl(conflictButton, binds);
                changed = true;
            }
        }

        return changed;
    }

    private void ShowConflictMessage()
    {
    }

    /// <summary>
    /// Cancelling clears the action's binds for the dialog's controller and redraws its row, so a
    /// cancelled rebind leaves the action unbound.
    /// </summary>
    private void controlDialog_OnCancel(InputMapDialog controlDialog)
    {
        GameControllerBinds currentInput = controlDialog.Binds;
        currentInput.ClearBinds(controlDialog.Controller);
        FillInputControl(buttons[currentInput.Id], currentInput);
    }

    private void controlDialog_OnKeyboardInteraction(InputMapDialog controlDialog, bool valid, List<KeyCode> inputKeys)
    {
        bool conflictChanged = false;

        GameControllerBinds currentInput = controlDialog.Binds;

        // An invalid capture clears the binds for this controller.
        if (!valid)
        {
            currentInput.ClearBinds(controlDialog.Controller);
        }
        else
        {
            // The action type decides how many keys are used: Axis takes the first two, Binary and
            // State the first one, QuadState the first four. With fewer keys no bind is set and
            // the existing one stays. GetKeyboardEquivalent picks the code type from the action
            // type, and each KeyCode is stored as a long.
            switch (currentInput.Type)
            {
                case InputType.Axis:
                    if (inputKeys.Count >= 2)
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetKeyboardEquivalent(currentInput.Type), (long)inputKeys[0], (long)inputKeys[1]));
                    break;
                case InputType.Binary:
                case InputType.State:
                    if (inputKeys.Count >= 1)
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetKeyboardEquivalent(currentInput.Type), (long)inputKeys[0]));
                    break;
                case InputType.QuadState:
                    if (inputKeys.Count >= 4)
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetKeyboardEquivalent(currentInput.Type), (long)inputKeys[0], (long)inputKeys[1], (long)inputKeys[2], (long)inputKeys[3]));
                    break;
            }

            // The conflict pass runs even when no new bind was set, checking whatever bind the
            // action already has.
            conflictChanged = ConflictCheck(controlDialog.Controller, currentInput);
        }

        // The row is redrawn on both the clear path and the set path.
        FillInputControl(buttons[currentInput.Id], currentInput);

        if (conflictChanged)
            ShowConflictMessage();
    }

    private void controlDialog_OnGamepadInteraction(InputMapDialog controlDialog, bool valid, List<Buttons> inputButtons, List<Trigger> inputTrigger, List<Stick> inputSticks, List<StickDirection> inputDirections)
    {
        bool conflictChanged = false;

        GameControllerBinds currentInput = controlDialog.Binds;

        if (!valid)
        {
            currentInput.ClearBinds(controlDialog.Controller);

            // If B is down when the capture is invalid, the flag makes ActionBack ignore the
            // matching release.
            if (Gamepad.ButtonStatus(InputManager.PlayerIndices, Buttons.B))
            {
                ignoreGamepadCancel = true;
            }
        }
        else
        {
            // Each action type tries input sources in a fixed priority and takes the first match.
            // Stick branches read inputDirections[0] alongside inputSticks[0].
            switch (currentInput.Type)
            {
                // State: a trigger first, then a button, then a stick together with its direction.
                case InputType.State:
                    if (inputTrigger.Count > 0)
                    {
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.AnalogTrigger, (long)inputTrigger[0]));
                    }
                    else if (inputButtons.Count > 0)
                    {
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.AnalogButton, (long)inputButtons[0]));
                    }
                    else if (inputSticks.Count > 0)
                    {
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.Stick, (long)inputSticks[0], (long)inputDirections[0]));
                    }
                    break;
                // QuadState: a whole stick as a DigitalStick, otherwise the first four buttons.
                case InputType.QuadState:
                    if (inputSticks.Count > 0)
                    {
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.DigitalStick, (long)inputSticks[0]));
                    }
                    else if (inputButtons.Count >= 4)
                    {
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.Buttons, (long)inputButtons[0], (long)inputButtons[1], (long)inputButtons[2], (long)inputButtons[3]));
                    }
                    break;
                // Axis: a stick whose captured direction Gamepad.DirectionToAxis turns into an
                // Axis, otherwise the first two buttons as a button pair.
                case InputType.Axis:
                    if (inputSticks.Count > 0)
                    {
                        Axis a = Gamepad.DirectionToAxis(inputDirections[0]);
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.StickAxis, (long)inputSticks[0], (long)a));
                    }
                    else if (inputButtons.Count > 1)
                    {
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.ButtonButton, (long)inputButtons[0], (long)inputButtons[1]));
                    }
                    break;
                // Binary and any other type: a button first, then a stick direction, then a
                // trigger.
                case InputType.Binary:
                default:
                    if (inputButtons.Count > 0)
                    {
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.Button, (long)inputButtons[0]));
                    }
                    else if (inputSticks.Count > 0)
                    {
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.StickDirection, (long)inputSticks[0], (long)inputDirections[0]));
                    }
                    else if (inputTrigger.Count > 0)
                    {
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.Trigger, (long)inputTrigger[0]));
                    }
                    break;
            }

            conflictChanged = ConflictCheck(controlDialog.Controller, currentInput);
        }

        FillInputControl(buttons[currentInput.Id], currentInput);

        if (conflictChanged)
            ShowConflictMessage();
    }

    private void controlDialog_OnMouseInteraction(InputMapDialog controlDialog, bool valid, List<int> inputButtons, int mouseWheel)
    {
        bool conflictChanged = false;

        GameControllerBinds currentInput = controlDialog.Binds;

        if (!valid)
        {
            currentInput.ClearBinds(controlDialog.Controller);
        }
        else
        {
            // Axis takes two mouse buttons and QuadState four. Binary and State take one button,
            // or, when no button was pressed and the wheel moved, the wheel value stored as a long
            // with its sign.
            switch (currentInput.Type)
            {
                case InputType.Axis:
                    if (inputButtons.Count >= 2)
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetMouseEquivalent(currentInput.Type), (long)inputButtons[0], (long)inputButtons[1]));
                    break;
                case InputType.State:
                case InputType.Binary:
                    if (inputButtons.Count >= 1)
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetMouseEquivalent(currentInput.Type), (long)inputButtons[0]));
                    else if (mouseWheel != 0)
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetMouseWheelEquivalent(currentInput.Type), (long)mouseWheel));
                    break;
                case InputType.QuadState:
                    if (inputButtons.Count >= 4)
                        currentInput.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetMouseEquivalent(currentInput.Type), (long)inputButtons[0], (long)inputButtons[1], (long)inputButtons[2], (long)inputButtons[3]));
                    break;
            }

            conflictChanged = ConflictCheck(controlDialog.Controller, currentInput);
        }

        FillInputControl(buttons[currentInput.Id], currentInput);

        if (conflictChanged)
            ShowConflictMessage();
    }

    /// <summary>
    /// Redraws one row. The child ending in Text shows the localized action name from BIND_ plus
    /// Name in upper case (Name jump gives BIND_JUMP). The child ending in Key shows
    /// ControllerBindsText's description of the binds for Controller.
    /// </summary>
    private void FillInputControl(GameObject button, GameControllerBinds gameControllerInputCode)
    {
        string sInput = ControllerBindsText.GetInputText(gameControllerInputCode, Controller);

        TextMeshProUGUI label = button.GetChildWithSuffix("Text", true).GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI input = button.GetChildWithSuffix("Key", true).GetComponent<TextMeshProUGUI>();

        label.text = Localization.Get("BIND_" + gameControllerInputCode.Name.ToUpperInvariant(), true);
        input.text = sInput;
    }
}
