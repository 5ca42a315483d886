/*
 * Owns the menu input group, built in the constructor, plus the groups registered with
 * AddInputGroup, and updates them in Update with the menu group first. The static player indices
 * decide which devices drive the menu group and every group created without its own pad.
 * CreateInputGroup does not register what it returns, so such a group stays idle until it is
 * passed to AddInputGroup. The static menu helpers go through Instance and need an InputManager to
 * exist.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorrevia.Input
{
    /// <summary>
    /// Holds the input groups and the menu group, and which devices the main player uses.
    /// Created with the GamepadManager; Update runs once a frame after Gamepad.UpdateStatus.
    /// </summary>
    public class InputManager
    {
        /// <summary> The menu group's lists; the first six are the panels' quick actions. </summary>
        public enum MenuInputCodes
        {
            Submit,
            Cancel,
            Secondary,
            Terciary,
            NextPage,
            PrevPage,
            Movement,
            Aim,
        }

        private static readonly List<GamepadIndex> playerIndices = new List<GamepadIndex>();
        /// <summary>
        /// Separates a cleared state, where every device counts, from one set to an empty list,
        /// where no device does.
        /// </summary>
        private static bool indicesSet;

        private readonly List<InputGroup> groups = new List<InputGroup>();

        public InputManager()
        {
            MenuGroup = CreateMenuGroup();
        }

        public static InputManager Instance { get; internal set; }

        public InputGroup MenuGroup { get; }

        public bool Enabled { get; set; } = true;

        public bool AllowInputOnlyWhenInFocus { get; set; } = true;

        /// <summary>
        /// The devices that drive the menus and groups with no pad of their own: every device
        /// (the keyboard first, then each pad) until set.
        /// </summary>
        public static List<GamepadIndex> PlayerIndices
        {
            get
            {
                // Returns a copy each time, so a caller can change the list without touching the
                // stored indices.
                if (indicesSet)
                    return new List<GamepadIndex>(playerIndices);
                // The keyboard comes first, so it wins a tie with a pad in InputGroup.Update,
                // which keeps the first of equally strong values.
                var all = new List<GamepadIndex> { GamepadIndex.KeyboardAndMouse };
                // Adds each index from the enum's default value up to MaxGamepadIndex inclusive.
                for (GamepadIndex i = default(GamepadIndex); i <= Gamepad.MaxGamepadIndex; i++)
                    all.Add(i);
                return all;
            }
        }

        public static bool PlayerIndicesHasGamepad => PlayerIndices.Exists(i => Gamepad.Instance(i) != null);

        public static void SetIndex(GamepadIndex index)
        {
            SetIndices(new[] { index });
        }

        public static void SetIndices(IEnumerable<GamepadIndex> indices)
        {
            // The input is read in full into a copy while the old indices are still in place,
            // before Clear empties them.
            var copy = new List<GamepadIndex>(indices);
            playerIndices.Clear();
            playerIndices.AddRange(copy);
            indicesSet = true;
        }

        public static void ClearIndices()
        {
            playerIndices.Clear();
            indicesSet = false;
        }

        public InputGroup CreateInputGroup()
        {
            return new InputGroup();
        }

        public InputGroup CreateInputGroup(GamepadIndex index)
        {
            return new InputGroup(index);
        }

        public void AddInputGroup(InputGroup group)
        {
            // A group added twice is kept once, so it still updates once a frame.
            if (!groups.Contains(group))
                groups.Add(group);
        }

        public void RemoveGroup(InputGroup group)
        {
            groups.Remove(group);
        }

        public void Update()
        {
            MenuGroup.Update();
            // Loops over a snapshot, so adding or removing a group during the loop doesn't break
            // the enumeration.
            foreach (InputGroup group in groups.ToArray())
                group.Update();
        }

        public static Vector2 MenuMovement() => Instance.MenuGroup.GetAxis2Value((int)MenuInputCodes.Movement);

        public static Vector2 MenuAim() => Instance.MenuGroup.GetAxis2Value((int)MenuInputCodes.Aim);

        /// <summary>
        /// Always an Axis2InputState, because CreateMenuGroup creates the Movement list with that
        /// type.
        /// </summary>
        private static Axis2InputState MenuMovementState => Instance.MenuGroup.GetInputState<Axis2InputState>((int)MenuInputCodes.Movement);

        /// <summary>
        /// Each of these fires on the first frame movement passes half travel that way, again after
        /// 0.4 s held, then every 0.1 s.
        /// </summary>
        public static bool MenuUpRepeat() => MenuMovementState.RepeatUp;

        public static bool MenuDownRepeat() => MenuMovementState.RepeatDown;

        public static bool MenuLeftRepeat() => MenuMovementState.RepeatLeft;

        public static bool MenuRightRepeat() => MenuMovementState.RepeatRight;

        private static InputGroup CreateMenuGroup()
        {
            var group = new InputGroup();
            AddButton(group, MenuInputCodes.Submit, Buttons.A, KeyCode.Return, KeyCode.KeypadEnter);
            AddButton(group, MenuInputCodes.Cancel, Buttons.B, KeyCode.Escape, KeyCode.Backspace);
            AddButton(group, MenuInputCodes.Secondary, Buttons.X, KeyCode.LeftControl, KeyCode.RightControl);
            AddButton(group, MenuInputCodes.Terciary, Buttons.Y, KeyCode.LeftAlt, KeyCode.RightAlt);
            // The same key is given twice here, and AddButton adds it only once.
            AddButton(group, MenuInputCodes.NextPage, Buttons.RightShoulder, KeyCode.PageDown, KeyCode.PageDown);
            AddButton(group, MenuInputCodes.PrevPage, Buttons.LeftShoulder, KeyCode.PageUp, KeyCode.PageUp);
            int movement = (int)MenuInputCodes.Movement;
            // Arrows, left stick and D-pad share one list, and each frame the strongest of them is
            // the menu movement. Two arrows held together give about (0.71, 0.71) after clamping.
            group.AddInput<Axis2InputState>(movement, new KeyboardAxis2Input(KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.UpArrow));
            group.AddInput<Axis2InputState>(movement, new GamepadAxis2Input(Stick.Left));
            group.AddInput<Axis2InputState>(movement, new GamepadButtonAxis2Input(Buttons.DpadLeft, Buttons.DpadRight, Buttons.DpadDown, Buttons.DpadUp));
            // Aim has no keyboard control.
            group.AddInput<Axis2InputState>((int)MenuInputCodes.Aim, new GamepadAxis2Input(Stick.Right));
            return group;
        }

        private static void AddButton(InputGroup group, MenuInputCodes code, Buttons button, KeyCode key, KeyCode otherKey)
        {
            group.AddInput<ButtonInputState>((int)code, new GamepadButtonInput(button));
            group.AddInput<ButtonInputState>((int)code, new KeyboardButtonInput(key));
            if (otherKey != key)
                group.AddInput<ButtonInputState>((int)code, new KeyboardButtonInput(otherKey));
        }
    }

    /// <summary>
    /// Menu group ids under the names some panels use.
    /// </summary>
    public static class AxisButton
    {
        /// <summary>
        /// Same id as Submit, so both names read the one list.
        /// </summary>
        public const int Select = (int)InputManager.MenuInputCodes.Submit;
    }
}
