/*
 * Keeps one Gamepad per slot, 0 to MaxGamepadIndex, in a static array built once. UpdateStatus
 * copies each pad's buttons into its previous-frame array, then reads new buttons and six axis
 * values from GamepadManager. Pressed and released are the differences between the two arrays, so
 * UpdateStatus must run once per frame before the queries. A pad whose read fails, or every pad
 * when there is no GamepadManager, reads as disconnected with all values zeroed. The static
 * helpers run the per-pad queries over a set of indices and skip any that name no pad.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorrevia.Input
{
    /// <summary>
    /// One pad slot, read from the GamepadManager once a frame by UpdateStatus.
    /// </summary>
    public class Gamepad
    {
        public enum DeadZoneTypes
        {
            /// <summary> Each axis on its own. </summary>
            Axial,
            /// <summary> On the stick's length, rescaled so the edge of the dead zone reads 0. </summary>
            Scaled,
        }

        /// <summary>
        /// Values up to Inner read 0, and from 1 - Outer on they read full.
        /// </summary>
        public struct DeadZoneSetting
        {
            public DeadZoneTypes Type;
            public float Inner;
            public float Outer;

            public DeadZoneSetting(DeadZoneTypes type, float inner, float outer)
            {
                Type = type;
                Inner = inner;
                Outer = outer;
            }

            public float Apply(float value)
            {
                // With the default 0.2 inner and 0.05 outer the span is 1 - 0.2 - 0.05 = 0.75, so
                // 0.2 reads 0, 0.575 reads 0.5, and 0.95 or more reads 1; the input's sign is
                // kept.
                float magnitude = Mathf.Clamp01((Mathf.Abs(value) - Inner) / (1f - Inner - Outer));
                return value < 0f ? -magnitude : magnitude;
            }

            public Vector2 Apply(Vector2 value)
            {
                if (Type == DeadZoneTypes.Axial)
                    return new Vector2(Apply(value.x), Apply(value.y));
                float length = value.magnitude;
                // The curve is applied to the stick's length and the direction is kept: (0.6, 0.8)
                // has length 1, which reads 1, so it stays (0.6, 0.8). A zero vector is returned
                // directly, which avoids dividing by zero.
                return length > 0f ? value * (Apply(length) / length) : Vector2.zero;
            }
        }

        internal static readonly DeadZoneSetting DefaultDeadZone = new DeadZoneSetting(DeadZoneTypes.Scaled, 0.2f, 0.05f);

        /// <summary>
        /// Four slots, 0 to 3; the pads array has MaxGamepadIndex + 1 entries.
        /// </summary>
        public const GamepadIndex MaxGamepadIndex = (GamepadIndex)3;

        public static bool VibrationEnabled = true;

        private static readonly Gamepad[] pads = CreatePads();

        private readonly int slot;
        /// <summary>
        /// Indexed by the Buttons value, with room for every value up to DpadRight.
        /// </summary>
        private readonly bool[] buttons = new bool[(int)Buttons.DpadRight + 1];
        private readonly bool[] previous = new bool[(int)Buttons.DpadRight + 1];
        /// <summary>
        /// Left stick x and y, right stick x and y, then the left and right triggers, in that
        /// order.
        /// </summary>
        private readonly float[] axes = new float[6];

        private Gamepad(int slot)
        {
            this.slot = slot;
        }

        public bool Connected { get; private set; }

        private static Gamepad[] CreatePads()
        {
            var result = new Gamepad[(int)MaxGamepadIndex + 1];
            for (int i = 0; i < result.Length; i++)
                result[i] = new Gamepad(i);
            return result;
        }

        /// <summary>
        /// The pad of a slot, or null for an index that names no pad (the keyboard).
        /// </summary>
        public static Gamepad Instance(GamepadIndex index)
        {
            int i = (int)index;
            // Negative indices such as KeyboardAndMouse, and indices past the last slot, give
            // null.
            return i >= 0 && i < pads.Length ? pads[i] : null;
        }

        public static void UpdateStatus()
        {
            foreach (Gamepad pad in pads)
            {
                // Copying before the read lets ButtonPressed and ButtonReleased compare this frame
                // with the last one.
                System.Array.Copy(pad.buttons, pad.previous, pad.buttons.Length);
                pad.Connected = GamepadManager.Instance != null && GamepadManager.Instance.ReadState(pad.slot, pad.buttons, pad.axes);
                if (!pad.Connected)
                {
                    // A disconnected pad reads as all released and centered; a button held when
                    // the pad drops shows as released on that frame.
                    System.Array.Clear(pad.buttons, 0, pad.buttons.Length);
                    System.Array.Clear(pad.axes, 0, pad.axes.Length);
                }
            }
        }

        public bool ButtonStatus(Buttons button) => buttons[(int)button];

        public bool ButtonPressed(Buttons button) => buttons[(int)button] && !previous[(int)button];

        public bool ButtonReleased(Buttons button) => !buttons[(int)button] && previous[(int)button];

        /// <summary>
        /// The stick with up and right positive.
        /// </summary>
        public Vector2 GetStick(Stick stick)
        {
            // Any Stick value other than Left reads axes 2 and 3.
            int i = stick == Stick.Left ? 0 : 2;
            return new Vector2(axes[i], axes[i + 1]);
        }

        /// <summary>
        /// Any Trigger value other than Left reads axis 5.
        /// </summary>
        public float GetTrigger(Trigger trigger) => axes[trigger == Trigger.Left ? 4 : 5];

        public void vibrateFor(float left, float right, float time)
        {
            // Does nothing while vibration is switched off for all pads, while the pad is
            // disconnected, or when there is no GamepadManager.
            if (VibrationEnabled && Connected && GamepadManager.Instance != null)
                GamepadManager.Instance.Vibrate(slot, left, right, time);
        }

        public static void VibrateFor(IEnumerable<GamepadIndex> indices, float left, float right, float time)
        {
            foreach (GamepadIndex index in indices)
                Instance(index)?.vibrateFor(left, right, time);
        }

        public static bool ButtonStatus(IEnumerable<GamepadIndex> indices, Buttons button)
        {
            // True as soon as any listed pad holds the button; an empty list gives false.
            foreach (GamepadIndex index in indices)
            {
                Gamepad pad = Instance(index);
                if (pad != null && pad.ButtonStatus(button))
                    return true;
            }
            return false;
        }

        public static bool ButtonReleased(IEnumerable<GamepadIndex> indices, Buttons button)
        {
            foreach (GamepadIndex index in indices)
            {
                Gamepad pad = Instance(index);
                if (pad != null && pad.ButtonReleased(button))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The first button pressed this frame on any pad, and its pad.
        /// </summary>
        public static bool AnyButtonPressed(out Buttons button, ref GamepadIndex index)
        {
            // Pads are scanned in slot order and buttons in Buttons order, so on a frame with
            // several presses the lowest slot wins, then the lowest button. index is written only
            // on success; on failure it keeps the caller's value and button is set to A.
            foreach (Gamepad pad in pads)
            {
                for (int b = 0; b < pad.buttons.Length; b++)
                {
                    if (pad.ButtonPressed((Buttons)b))
                    {
                        button = (Buttons)b;
                        index = (GamepadIndex)pad.slot;
                        return true;
                    }
                }
            }
            button = Buttons.A;
            return false;
        }

        public static Axis DirectionToAxis(StickDirection direction)
        {
            // Left and Right map to Horizontal; any other direction maps to Vertical.
            return direction == StickDirection.Left || direction == StickDirection.Right ? Axis.Horizontal : Axis.Vertical;
        }
    }
}
