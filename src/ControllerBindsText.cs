/*
 * Builds display text for input bindings and registers it as localization snippet aliases, so
 * localized text containing tokens such as "{ActionJump}" shows the keys or buttons currently
 * bound. Refresh walks the action values and asks the main player's controller, or the default
 * controller, for each action's binds. GetInputText turns the first bind for a device into sprite
 * or label text through the per-device helpers. Refresh then sets three aliases per action plus a
 * fixed pause alias. Static fields remember the player and input mode the aliases were last built
 * for, so RefreshIfNeeded and Get rebuild only when those change or nothing has been built yet.
 */
using System.Collections.Generic;
using Lorrevia;
using Lorrevia.Input;
using Lorrevia.Input.Controller;

public static class ControllerBindsText
{
    /// <summary>
    /// Doubled braces are literal in string.Format, so formatting with an action name gives a
    /// single-braced token: Format(ActionFormat, "Pause") yields "{ActionPause}". The two variants
    /// below add "_Controller" or "_KBMouse" before the closing brace.
    /// </summary>
    public const string ActionFormat = "{{Action{0}}}";
    public const string ActionFormat_Controller = "{{Action{0}_Controller}}";
    public const string ActionFormat_KBMouse = "{{Action{0}_KBMouse}}";
    /// <summary>
    /// These hold the main player index and gamepad-input flag seen at the last Refresh.
    /// NeedRefresh compares against them, and isInitialized forces the first build.
    /// </summary>
    private static PlayerIndex? lastPlayer;
    private static bool lastGamepadInput;
    private static bool isInitialized = false;

    /// <summary>
    /// Sprite-name prefix taken from the globally set gamepad type. PS4 and Switch get their own
    /// prefix, and every other type falls back to the XboxOne one.
    /// </summary>
    private static string GamepadPrefix
    {
        get
        {
            switch (GameInit.Instance.GamepadType)
            {
                case GamepadTypes.PS4:
                    return "PS4_";
                case GamepadTypes.Switch:
                    return "Switch_";
                default:
                    return "XboxOne_";
            }
        }
    }

    /// <summary>
    /// Uses the same mapping as GamepadPrefix but for one specific gamepad. An Invalid index skips
    /// the GamepadManager lookup and is treated as Unknown, so it returns "XboxOne_".
    /// </summary>
    public static string GetGamepadPrefix(GamepadIndex gamepadIndex)
    {
        GamepadTypes gamepadType = gamepadIndex == GamepadIndex.Invalid ? GamepadTypes.Unknown : GamepadManager.Instance.GetGamepadType(gamepadIndex);
        switch (gamepadType)
        {
            case GamepadTypes.PS4:
                return "PS4_";
            case GamepadTypes.Switch:
                return "Switch_";
            default:
                return "XboxOne_";
        }
    }

    /// <summary>
    /// A code of -1 marks an unbound slot and gives an empty string, so a joined pair such as "A, "
    /// can appear when only one side is bound.
    /// </summary>
    private static string GetCodeText(long code)
    {
        if (code == -1L)
        {
            return string.Empty;
        }
        UnityEngine.KeyCode key = (UnityEngine.KeyCode)code;
        // Letters map directly by enum name, e.g. KeyCode.Q becomes the sprite "Key_Q".
        if (key >= UnityEngine.KeyCode.A && key <= UnityEngine.KeyCode.Z)
        {
            return Localization.GetSpriteText("Key_" + key.ToString());
        }
        if (key >= UnityEngine.KeyCode.Alpha0 && key <= UnityEngine.KeyCode.Alpha9)
        {
            // Digits use the bare digit rather than the enum name: Alpha7 minus Alpha0 is 7, and
            // '0' plus 7 is '7', giving "Key_7".
            return Localization.GetSpriteText("Key_" + (char)((int)'0' + (key - UnityEngine.KeyCode.Alpha0)));
        }
        // Keys whose enum name matches their sprite name reuse it; the keys after them need a
        // different sprite name.
        switch ((UnityEngine.KeyCode)code)
        {
            case UnityEngine.KeyCode.RightShift:
            case UnityEngine.KeyCode.LeftShift:
            case UnityEngine.KeyCode.RightAlt:
            case UnityEngine.KeyCode.LeftAlt:
            case UnityEngine.KeyCode.Insert:
            case UnityEngine.KeyCode.Home:
            case UnityEngine.KeyCode.End:
            case UnityEngine.KeyCode.Backspace:
            case UnityEngine.KeyCode.Tab:
            case UnityEngine.KeyCode.Escape:
            case UnityEngine.KeyCode.Space:
            case UnityEngine.KeyCode.Delete:
                return Localization.GetSpriteText("Key_" + key.ToString());
            case UnityEngine.KeyCode.PageDown:
                return Localization.GetSpriteText("Key_PgDown");
            case UnityEngine.KeyCode.PageUp:
                return Localization.GetSpriteText("Key_PgUp");
            case UnityEngine.KeyCode.LeftControl:
                return Localization.GetSpriteText("Key_LeftCtrl");
            case UnityEngine.KeyCode.RightControl:
                return Localization.GetSpriteText("Key_RightCtrl");
            case UnityEngine.KeyCode.Return:
                return Localization.GetSpriteText("Key_Enter");
            default:
                // Any key without a sprite is shown as its enum name inside a color tag.
                return "<color=#ffdc7f>" + ((UnityEngine.KeyCode)code).ToString() + "</color>";
        }
    }

    /// <summary>
    /// The value is cast to the Buttons enum and its name is appended, e.g. Start on a PS4 pad
    /// gives the sprite "PS4_Gamepad_Start".
    /// </summary>
    private static string GetControllerButtonText(long button)
    {
        if (button == -1L)
        {
            return string.Empty;
        }
        return Localization.GetSpriteText(GamepadPrefix + "Gamepad_" + (Buttons)button);
    }

    private static string GetMouseButtonText(long button)
    {
        if (button == -1L)
        {
            return string.Empty;
        }
        // Only buttons 0 to 2 have sprites, numbered from 1: button 0 gives "Mouse_Button1", while
        // button 3 gives the plain text "4".
        if (button <= 2L)
        {
            return Localization.GetSpriteText("Mouse_Button" + (button + 1L));
        }
        return (button + 1L).ToString();
    }

    /// <summary>
    /// Builds text from only the first bind in the device's list. A null or empty list, or a device
    /// other than Keyboard, Gamepad1 or Mouse, returns an empty string. Each InputCodeType reads
    /// the Id fields differently.
    /// </summary>
    public static string GetInputText(GameControllerBinds gameControllerInputCode, Controller controller)
    {
        var bindList = gameControllerInputCode.GetBindList(controller);
        string text = string.Empty;
        if (bindList != null && bindList.Count > 0)
        {

            var bind = bindList[0];
            switch (controller)
            {
                case Controller.Keyboard:
                    switch (gameControllerInputCode.Type)
                    {
                        case InputType.Button:
                            // Button inputs list IdDown first, then IdUp.
                            text = GetCodeText(bind.IdDown) + ", " + GetCodeText(bind.IdUp);
                            break;
                        case InputType.Direction:
                            // Two exact four-key layouts are shown as one combined sprite. Any
                            // other set lists all four keys in up, down, left, right order.
                            if (bind.IdUp == 273 && bind.IdDown == 274 && bind.IdLeft == 276 && bind.IdRight == 275)
                                text = Localization.GetSpriteText("Key_Arrows");
                            else if (bind.IdUp == 119 && bind.IdDown == 115 && bind.IdLeft == 97 && bind.IdRight == 100)
                                text = Localization.GetSpriteText("Key_WSAD");
                            else
                                text = GetCodeText(bind.IdUp) + ", " + GetCodeText(bind.IdDown) + ", " + GetCodeText(bind.IdLeft) + ", " + GetCodeText(bind.IdRight);
                            break;
                        default:
                            text = GetCodeText(bind.Id);
                            break;
                    }
                    break;
                case Controller.Gamepad1:
                    switch (bind.InputCodeType)
                    {
                        // For this type IdDown picks the stick (0 is left, otherwise right) and
                        // IdUp picks the axis (0 is horizontal, otherwise vertical). For example,
                        // IdDown 1 with IdUp 0 gives the right-stick sprite plus the
                        // horizontal-axis label.
                        case GameControllerBind.InputCodeTypes.AN:
                            {
                                if (bind.IdDown == 0)
                                {
                                    text = Localization.GetSpriteText(GamepadPrefix + "Gamepad_LStick") + " ";
                                }
                                else
                                {
                                    text = Localization.GetSpriteText(GamepadPrefix + "Gamepad_RStick") + " ";
                                }

                                if (bind.IdUp == 0)
                                {
                                    text += Localization.Get("INPUT_AXIS_HORIZONTAL");
                                }
                                else
                                {
                                    text += Localization.Get("INPUT_AXIS_VERTICAL");
                                }
                            }
                            break;
                        // Here the stick is chosen by Id instead of IdDown, and no axis label is
                        // added.
                        case GameControllerBind.InputCodeTypes.AC:
                            if (bind.Id == 0)
                            {
                                text = Localization.GetSpriteText(GamepadPrefix + "Gamepad_LStick");
                            }
                            else
                            {
                                text = Localization.GetSpriteText(GamepadPrefix + "Gamepad_RStick");
                            }
                            break;
                        case GameControllerBind.InputCodeTypes.BN:
                            text = GetControllerButtonText(bind.IdDown) + ", " + GetControllerButtonText(bind.IdUp);
                            break;
                        // Both trigger-axis types pick the left or right trigger by Id, where 0 is
                        // left.
                        case GameControllerBind.InputCodeTypes.AT:
                        case GameControllerBind.InputCodeTypes.TA:
                            if (bind.Id == 0)
                            {
                                text = Localization.GetSpriteText(GamepadPrefix + "Gamepad_LT");
                            }
                            else
                            {
                                text = Localization.GetSpriteText(GamepadPrefix + "Gamepad_RT");
                            }
                            break;
                        // IdDown picks the stick as above, and IdUp is read as a StickDirection;
                        // Up and Left give the negative sign, so Up shows "Y-". A value outside
                        // the four cases leaves only the stick sprite and a trailing space.
                        case GameControllerBind.InputCodeTypes.AD:
                        case GameControllerBind.InputCodeTypes.DA:
                            if (bind.IdDown == 0)
                            {
                                text = Localization.GetSpriteText(GamepadPrefix + "Gamepad_LStick") + " ";
                            }
                            else
                            {
                                text = Localization.GetSpriteText(GamepadPrefix + "Gamepad_RStick") + " ";
                            }

                            switch ((StickDirection)bind.IdUp)
                            {
                                case StickDirection.Down:
                                    text += "<color=#ffdc7f>Y+</color>";
                                    break;
                                case StickDirection.Up:
                                    text += "<color=#ffdc7f>Y-</color>";
                                    break;
                                case StickDirection.Left:
                                    text += "<color=#ffdc7f>X-</color>";
                                    break;
                                case StickDirection.Right:
                                    text += "<color=#ffdc7f>X+</color>";
                                    break;
                            }
                            break;
                        case GameControllerBind.InputCodeTypes.Button:
                        case GameControllerBind.InputCodeTypes.Trigger:
                            text = GetControllerButtonText(bind.Id);
                            break;
                        case GameControllerBind.InputCodeTypes.ButtonArrows:
                            text = GetControllerButtonText(bind.IdUp) + ", " + GetControllerButtonText(bind.IdDown) + ", " + GetControllerButtonText(bind.IdLeft) + ", " + GetControllerButtonText(bind.IdRight);
                            break;
                        // Gamepad bind types not listed above show a literal "???".
                        default:
                            text = "???";
                            break;
                    }
                    break;
                case Controller.Mouse:
                    switch (bind.InputCodeType)
                    {
                        case GameControllerBind.InputCodeTypes.AD:
                        case GameControllerBind.InputCodeTypes.DA:
                            // For wheel binds, the sign of Id picks the label: a positive Id is
                            // wheel up, and zero or negative is wheel down.
                            text = "<color=#ffdc7f>" + Localization.Get(bind.Id > 0 ? "INPUT_MOUSE_WHEEL_UP" : "INPUT_MOUSE_WHEEL_DOWN") + "</color>";
                            break;
                        // Case order does not matter in a C# switch; this default handles every
                        // mouse bind type not named in the other cases.
                        default:
                            // Numbering matches GetMouseButtonText, but higher buttons get the
                            // localized mouse-button label plus the number, e.g. Id 4 shows the
                            // label followed by 5.
                            if (bind.Id <= 2)
                            {
                                text = Localization.GetSpriteText("Mouse_Button" + (bind.Id + 1));
                            }
                            else
                            {
                                text = "<color=#ffdc7f>" + Localization.Get("INPUT_MOUSE_BUTTON") + " " + (bind.Id + 1) + "</color>";
                            }
                            break;
                        case GameControllerBind.InputCodeTypes.AC:
                        case GameControllerBind.InputCodeTypes.ButtonArrows:
                            text = GetMouseButtonText(bind.IdUp) + ", " + GetMouseButtonText(bind.IdDown) + ", " + GetMouseButtonText(bind.IdLeft) + ", " + GetMouseButtonText(bind.IdRight);
                            break;
                        case GameControllerBind.InputCodeTypes.AN:
                        case GameControllerBind.InputCodeTypes.BN:
                            text = GetMouseButtonText(bind.IdUp) + ", " + GetMouseButtonText(bind.IdDown) + ", " + GetMouseButtonText(bind.IdLeft) + ", " + GetMouseButtonText(bind.IdRight);
                            break;
                    }
                    break;
            }
        }
        return text;
    }

    /// <summary>
    /// True before the first Refresh, or when the main player index or the gamepad-input flag
    /// differs from the values stored at the end of the last Refresh.
    /// </summary>
    private static bool NeedRefresh
    {
        get
        {
            return !isInitialized || (lastPlayer != Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex || GameInit.Instance.GamepadInput != lastGamepadInput);
        }
    }

    public static void RefreshIfNeeded()
    {
        if (NeedRefresh)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Rebuilds all action aliases for the current main player and input mode. It then records that
    /// state and asks Localization to refresh its widgets so visible text picks up the new aliases.
    /// </summary>
    public static void Refresh()
    {
        isInitialized = true;
        PlayerIndex? playerIndex = Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex;
        bool invalidGamer = false;
        if (playerIndex == null)
        {
            invalidGamer = true;
        }
        Lorrevia.Game.ISignedInGamer gamer = invalidGamer ? null : Lorrevia.Game.PlatformInterface.Instance.GetGamer(playerIndex.Value);
        bool isUsingGamepad = GameInit.Instance.GamepadInput;

        // With no main player, the default controller supplies the binds; otherwise the main
        // player's own controller does.
        GameController gameController = invalidGamer ? GameControllerManager.Instance.GetDefaultController() : GameControllerManager.Instance.GetPlayerController(playerIndex.Value);

        // Walks action values by integer, starting at Move and stopping before 20, and formats
        // each one into its "{Action...}" token.
        for (
            var actionType = CharacterInput.InputActions.Move;
            (int)actionType < 20;
            actionType += 1
        )
        {
            var gameControllerBinds = gameController.GetBinds((int)actionType);
            var snippetAlias = string.Format(ActionFormat, actionType);

            // Not a remappable bind
            if (gameControllerBinds == null)
            {
                // Actions without binds are skipped, so none of their three aliases is set here.
                continue;
            }

            // Override the snippet alias, {{Action_XXX}}, with the bind for the current controller mode
            List<GameControllerBind> bindList = null;
            var actionController = Controller.Gamepad1;
            var kbmController = Controller.Keyboard;
            // The keyboard/mouse side uses the Mouse binds when that list has at least one entry,
            // otherwise the Keyboard binds. The main alias uses that side unless gamepad input is
            // active, in which case it uses Gamepad1.
            bindList = gameControllerBinds.GetBindList(Controller.Mouse);
            if (bindList != null && bindList.Count > 0)
            {
                kbmController = Controller.Mouse;
            }

            if (!isUsingGamepad)
            {
                actionController = kbmController;
            }

            Localization.SetSnippetAlias(snippetAlias, GetInputText(gameControllerBinds, actionController));

            // Set input aliases for mouse/keyboard-only and gamepad-only games
            var snippetAliasController = string.Format(ActionFormat_Controller, actionType);
            // The _Controller and _KBMouse aliases are set in every mode, so text can name one
            // specific device whatever is in use.
            Localization.SetSnippetAlias(snippetAliasController, GetInputText(gameControllerBinds, Controller.Gamepad1));

            var snippetKBMouseAlias = string.Format(ActionFormat_KBMouse, actionType);
            Localization.SetSnippetAlias(snippetKBMouseAlias, GetInputText(gameControllerBinds, kbmController));
        }

        // Handle pause button
        var pauseSnippet = string.Format(ActionFormat, "Pause");
        // Pause is not read from binds: its alias is fixed to Escape for keyboard and mouse, or to
        // the Start button for a gamepad.
        if (!isUsingGamepad)
        {
            Localization.SetSnippetAlias(pauseSnippet, GetCodeText((long)UnityEngine.KeyCode.Escape));
        }
        else
        {
            Localization.SetSnippetAlias(pauseSnippet, GetControllerButtonText((long)Buttons.Start));
        }

        // Stored after the rebuild, so NeedRefresh compares against the state the aliases were
        // built for.
        lastPlayer = playerIndex;
        lastGamepadInput = isUsingGamepad;
        Localization.RefreshWidgets();
    }

    /// <summary>
    /// Rebuilds first when needed, then looks up the plain "{Action&lt;name&gt;}" token rather than
    /// the _Controller or _KBMouse variants.
    /// </summary>
    public static string Get(CharacterInput.InputActions inputAction)
    {
        if (NeedRefresh)
        {
            Refresh();
        }
        return Localization.GetSnippet(string.Format(ActionFormat, inputAction));
    }
}
