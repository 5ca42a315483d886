using UnityEngine;

using Logic.Mode;

using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using static Lorrevia.Input.Gamepad;

using Lorrevia;

/// <summary>
/// Wraps one player's input group: builds the action lists, loads that player's binds and exposes
/// per-frame queries.
/// </summary>
public class CharacterInput
{
    public enum InputActions
    {
        /// <summary> Vector2. </summary>
        Move,
        /// <summary> Vector2. </summary>
        Aim,
        /// <summary> Bool. </summary>
        Run,
        /// <summary> Bool. Press to execute interaction; even if the player does not have a target. </summary>
        Interact,
        /// <summary> Bool. Used to interrupt interactions in progress. </summary>
        Cancel,
        /// <summary> Bool. Opens the shop. </summary>
        Shop,
        /// <summary> Bool. Press to execute (button still must be held, though). </summary>
        Recycle,
        /// <summary> Bool. Press to execute (button still must be held, though). </summary>
        MoveContent,
        /// <summary> Bool. Only applicable when there's an active target, currentMachine, or we're refilling fuel. </summary>
        Vehicle,
        /// <summary> Bool. Switches between X and Z axis for camera movement </summary>
        Camera,
        /// <summary> Bool. Allows the player to send text messages </summary>
        TextChat,
        /// <summary> Bool. Allows the player to use voice chat when enabled, must hold down the player to send messages. </summary>
        VoiceChat,
        /// <summary>
        /// The gesture actions get no input list in SetupInputGroup and are read in Gesture() by
        /// their enum order, so these four must stay consecutive.
        /// </summary>
        Gesture1,
        Gesture2,
        Gesture3,
        Gesture4,
        /// <summary> Bool. While held down shows player names and statuses; at top of the screen. </summary>
        ShowPlayers,
        /// <summary> Bool </summary>
        QuestLog,
        /// <summary> Bool </summary>
        Map,
        /// <summary> Bool </summary>
        Pause,
        /// <summary>
        /// Count is not an action; it must stay last.
        /// </summary>
        Count,
    }

    protected InputGroup inputGroup;
    private GamepadIndex? gamepadIndex = null;

    public CharacterInput()
	{
        CreateInputGroup();
	}

    public InputGroup InputGroup => inputGroup;

    /// <summary>
    /// Rebuilds the group from scratch, keeping the previous enabled state. With no InputManager it
    /// does nothing and inputGroup may stay null.
    /// </summary>
    public void CreateInputGroup()
    {
        if (InputManager.Instance != null)
        {
            bool enabled = true;
            if (inputGroup != null)
            {
                enabled = inputGroup.Enabled;
                // The old group is removed before the new one is created so the manager never
                // holds two groups for this character.
                InputManager.Instance.RemoveGroup(inputGroup);
            }
            
            if (gamepadIndex.HasValue)
                inputGroup = InputManager.Instance.CreateInputGroup(gamepadIndex.Value);
            else
                inputGroup = InputManager.Instance.CreateInputGroup();
            // Lists and binds must exist before the group is registered with the manager.
            SetupInputGroup();
            InputManager.Instance.AddInputGroup(inputGroup);

            inputGroup.Enabled = enabled;
        }
    }

    /// <summary>
    /// Only stores the index when no group exists yet; CreateInputGroup uses it later.
    /// </summary>
    public void SetGamepadIndex(GamepadIndex? gamepadIndex)
    {
        if (this.gamepadIndex != gamepadIndex)
        {
            this.gamepadIndex = gamepadIndex;
            if (inputGroup != null)
            {
                if (gamepadIndex.HasValue)
                    inputGroup.SetGamepadIndex(gamepadIndex.Value);
                else
                    inputGroup.ClearGamepadIndex();
            }
        }
    }

    protected void SetupInputGroup()
    {
        // InputActions enumerations are NOT matching the order that their InputLists are created; the gesture actions get no list here.
        inputGroup.CreateInputList((int)InputActions.Move, InputType.Value);
        inputGroup.CreateInputList((int)InputActions.Aim, InputType.Value);
        inputGroup.CreateInputList((int)InputActions.Run, InputType.Trigger);
        inputGroup.CreateInputList((int)InputActions.Interact, InputType.Trigger);
        inputGroup.CreateInputList((int)InputActions.Cancel, InputType.Trigger);
        inputGroup.CreateInputList((int)InputActions.Shop, InputType.Trigger);
        inputGroup.CreateInputList((int)InputActions.Recycle, InputType.Trigger);
        inputGroup.CreateInputList((int)InputActions.MoveContent, InputType.Trigger);
        inputGroup.CreateInputList((int)InputActions.Vehicle, InputType.Trigger);
        inputGroup.CreateInputList((int)InputActions.Camera, InputType.Trigger);
        inputGroup.CreateInputList((int)InputActions.TextChat, InputType.Trigger);
        inputGroup.CreateInputList((int)InputActions.VoiceChat, InputType.Trigger);
        inputGroup.CreateInputList((int)InputActions.ShowPlayers, InputType.Trigger);
        inputGroup.CreateInputList((int)InputActions.QuestLog, InputType.Trigger);
        inputGroup.CreateInputList((int)InputActions.Map, InputType.Trigger);
        inputGroup.CreateInputList((int)InputActions.Pause, InputType.Trigger);

        // The cast result is used without a null check, so this assumes the current setup is a
        // FarmWithFriendsGameSetup.
        var farmWithFriendsGameSetup = GameManager.CurrentSetup as FarmWithFriendsGameSetup;
        // To not waste time we use the Id of each InputAction in the character config file to ensure they match up.
        var gameController = GameControllerManager.Instance.GetPlayerController(farmWithFriendsGameSetup.PlayerIndex);
        var bindList = gameController.GetBindList();
        foreach (var bind in bindList)
        {
            var inputs = bind.GetInputs();
            foreach (var input in inputs)
            {
                // Bind Ids are used directly as action indices, so they must match the
                // InputActions values.
                inputGroup.AddInput(bind.Id, input);

                var g2input = input as GamepadAxis2Input;
                if (g2input != null)
                    g2input.SetDeadZone(new DeadZoneSetting(DeadZoneTypes.Scaled, 0.30f, 0.15f));
            }
        }

        // Pause is always added on top of the configured binds, so Start and Escape work whatever
        // the config holds.
        inputGroup.AddInput((int)InputActions.Pause, new GamepadButtonInput(Buttons.Start));
        inputGroup.AddInput((int)InputActions.Pause, new KeyboardButtonInput(KeyCode.Escape));

        ControllerBindsText.RefreshIfNeeded();
    }

    public void ResetInputGroup()
    {
        CreateInputGroup();
    }

    public void RemoveInputGroup()
    {
        if (InputManager.Instance != null && inputGroup != null)
        {
            InputManager.Instance.RemoveGroup(inputGroup);
        }
    }

    private bool runToggle = false;
    /// <summary>
    /// Whether I should handle run input as a toggle instead of just relaying values
    /// </summary>
    public bool RunToggle
    {
        get => runToggle;
        set
        {
            runToggle = value;
            if (!runToggle)
                runValue = false;
        }
    }

    public Vector2 Movement => inputGroup.GetAxis2Value((int)InputActions.Move);

    public Vector2 Aim => inputGroup.GetAxis2Value((int)InputActions.Aim);

    private bool runValue = false;
    public bool Run
    {
        // In toggle mode each press flips the latched value. Read this once per frame, since the
        // press is seen on that frame only.
        get
        {
            if (!runToggle)
                return inputGroup.GetButtonValue((int)InputActions.Run);

            if (inputGroup.IsPressed((int)InputActions.Run))
                runValue = !runValue;
            return runValue;
        }
    }

    /// <summary>
    /// Will return true only on the frame when the button used for this action is pressed
    /// </summary>
    public bool Interact => inputGroup.IsPressed((int)InputActions.Interact);
    /// <summary>
    /// Will return true as long as the button used for this action is held down/pressed
    /// </summary>
    public bool InteractStatus => inputGroup.GetButtonValue((int)InputActions.Interact);
    /// <summary>
    /// Will return true only on the frame when the button used for this action is released
    /// </summary>
    public bool InteractReleased => inputGroup.IsReleased((int)InputActions.Interact);
    /// <summary>
    /// Will return true only on the frame when the button used for this action is pressed
    /// </summary>
    public bool Cancel => inputGroup.IsPressed((int)InputActions.Cancel);
    /// <summary>
    /// Will return true only on the frame when the button used for this action is released
    /// </summary>
    public bool Pause => inputGroup.IsReleased((int)InputActions.Pause);

    /// <summary>
    /// Returns the first gesture pressed this frame, checked from Gesture1 to Gesture4. With none
    /// pressed it returns false and gestureIndex is set to One.
    /// </summary>
    public bool Gesture(out GestureIndex gestureIndex)
    {
        for (var i = InputActions.Gesture1; i <= InputActions.Gesture4; ++i)
        {
            if (inputGroup.IsPressed((int) i))
            {
                // The offset from Gesture1 maps onto GestureIndex, e.g. Gesture3 gives One + 2.
                gestureIndex = GestureIndex.One + (i - InputActions.Gesture1);
                return true;
            }
        }

        gestureIndex = GestureIndex.One;
        return false;
    }

    /// <summary>
    /// Will return true only on the frame when the button used for this action is released
    /// </summary>
    public bool Shop => inputGroup.IsReleased((int)InputActions.Shop);

    /// <summary>
    /// Will return true only on the frame when the button used for this action is released
    /// </summary>
    public bool QuestLog => inputGroup.IsReleased((int)InputActions.QuestLog);
    /// <summary>
    /// Will return true only on the frame when the button used for this action is pressed
    /// </summary>
    public bool Map => inputGroup.IsPressed((int)InputActions.Map);

    /// <summary>
    /// Will return true only on the frame when the button used for this action is released
    /// </summary>
    public bool Recycle => inputGroup.IsReleased((int)InputActions.Recycle);
    /// <summary>
    /// Will return true as long as the button used for this action is held down/pressed
    /// </summary>
    public bool RecycleStatus => inputGroup.GetButtonValue((int)InputActions.Recycle);
    /// <summary>
    /// Will return true only on the frame when the button used for this action is pressed
    /// </summary>
    
    public bool RecyclePress => inputGroup.IsPressed((int)InputActions.Recycle);

    /// <summary>
    /// Will return true only on the frame when the button used for this action is released
    /// </summary>
    public bool MoveContent => inputGroup.IsReleased((int)InputActions.MoveContent);
    /// <summary>
    /// Will return true as long as the button used for this action is held down/pressed
    /// </summary>
    public bool MoveContentStatus => inputGroup.GetButtonValue((int)InputActions.MoveContent);

    /// <summary>
    /// Will return true only on the frame when the button used for this action is released
    /// </summary>
    public bool Vehicle => inputGroup.IsReleased((int)InputActions.Vehicle);

    /// <summary>
    /// Will return true only on the frame when the button used for this action is pressed
    /// </summary>
    public bool SwitchCamera => inputGroup.IsPressed((int)InputActions.Camera);
}
