/*
 * Turns one device control into a vector each frame for InputGroup, which compares these vectors
 * by length to pick the strongest. Keyboard and mouse controls ignore the pad argument and read
 * Unity's input statics. Pad controls read the Gamepad passed in, and the stick-based ones run the
 * value through the input's dead zone first. All of them report held values, never edges;
 * InputState derives presses and releases.
 */
using UnityEngine;

namespace Lorrevia.Input
{
    /// <summary>
    /// One device control feeding an input list. Buttons read 0 or 1 on x, axes -1 to 1 on x,
    /// sticks and key crosses a vector with up positive.
    /// </summary>
    public abstract class BaseInput
    {
        /// <summary> Read from the keyboard and mouse rather than from a pad. </summary>
        public abstract bool IsKeyboard { get; }

        /// <summary> The value for a pad (ignored by keyboard inputs). </summary>
        public abstract Vector2 Read(Gamepad pad);
    }

    public abstract class KeyboardInput : BaseInput
    {
        public override bool IsKeyboard => true;

        /// <summary>
        /// GetKey is the held state, so a key reads 1 on every frame it is down.
        /// </summary>
        protected static float Key(KeyCode key) => UnityEngine.Input.GetKey(key) ? 1f : 0f;
    }

    public abstract class GamepadInput : BaseInput
    {
        /// <summary>
        /// Each input starts with the default dead zone until SetDeadZone swaps it.
        /// </summary>
        protected Gamepad.DeadZoneSetting deadZone = Gamepad.DefaultDeadZone;

        public override bool IsKeyboard => false;

        public void SetDeadZone(Gamepad.DeadZoneSetting setting)
        {
            deadZone = setting;
        }

        protected static float Button(Gamepad pad, Buttons button) => pad.ButtonStatus(button) ? 1f : 0f;
    }

    public class KeyboardButtonInput : KeyboardInput
    {
        private readonly KeyCode key;

        public KeyboardButtonInput(KeyCode key)
        {
            this.key = key;
        }

        public override Vector2 Read(Gamepad pad) => new Vector2(Key(key), 0f);
    }

    public class KeyboardAxisInput : KeyboardInput
    {
        private readonly KeyCode negative;
        private readonly KeyCode positive;

        public KeyboardAxisInput(KeyCode negative, KeyCode positive)
        {
            this.negative = negative;
            this.positive = positive;
        }

        /// <summary>
        /// Both keys held cancel out to 0; positive alone gives 1, negative alone gives -1.
        /// </summary>
        public override Vector2 Read(Gamepad pad) => new Vector2(Key(positive) - Key(negative), 0f);
    }

    public class KeyboardAxis2Input : KeyboardInput
    {
        private readonly KeyCode left;
        private readonly KeyCode right;
        private readonly KeyCode down;
        private readonly KeyCode up;

        public KeyboardAxis2Input(KeyCode left, KeyCode right, KeyCode down, KeyCode up)
        {
            this.left = left;
            this.right = right;
            this.down = down;
            this.up = up;
        }

        /// <summary>
        /// Clamping keeps a diagonal at length 1, so right and up together give about (0.71, 0.71)
        /// rather than (1, 1), the same strength as a single key.
        /// </summary>
        public override Vector2 Read(Gamepad pad) => Vector2.ClampMagnitude(new Vector2(Key(right) - Key(left), Key(up) - Key(down)), 1f);
    }

    /// <summary>
    /// A mouse button read as a trigger (0 or 1).
    /// </summary>
    public class MouseButton2TriggerInput : KeyboardInput
    {
        private readonly int button;

        public MouseButton2TriggerInput(int button)
        {
            this.button = button;
        }

        /// <summary>
        /// Counted as keyboard, so InputGroup reads it only for a source without a Gamepad
        /// instance.
        /// </summary>
        public override Vector2 Read(Gamepad pad) => new Vector2(UnityEngine.Input.GetMouseButton(button) ? 1f : 0f, 0f);
    }

    public class GamepadButtonInput : GamepadInput
    {
        private readonly Buttons button;

        public GamepadButtonInput(Buttons button)
        {
            this.button = button;
        }

        public override Vector2 Read(Gamepad pad) => new Vector2(Button(pad, button), 0f);
    }

    public class GamepadButtonAxisInput : GamepadInput
    {
        private readonly Buttons negative;
        private readonly Buttons positive;

        public GamepadButtonAxisInput(Buttons negative, Buttons positive)
        {
            this.negative = negative;
            this.positive = positive;
        }

        /// <summary>
        /// Both buttons held together read 0.
        /// </summary>
        public override Vector2 Read(Gamepad pad) => new Vector2(Button(pad, positive) - Button(pad, negative), 0f);
    }

    public class GamepadButtonAxis2Input : GamepadInput
    {
        private readonly Buttons left;
        private readonly Buttons right;
        private readonly Buttons down;
        private readonly Buttons up;

        public GamepadButtonAxis2Input(Buttons left, Buttons right, Buttons down, Buttons up)
        {
            this.left = left;
            this.right = right;
            this.down = down;
            this.up = up;
        }

        /// <summary>
        /// Clamped like the key cross, so a D-pad diagonal matches a full stick push at length 1.
        /// </summary>
        public override Vector2 Read(Gamepad pad) => Vector2.ClampMagnitude(new Vector2(Button(pad, right) - Button(pad, left), Button(pad, up) - Button(pad, down)), 1f);
    }

    public class GamepadAxisInput : GamepadInput
    {
        private readonly Stick stick;
        private readonly Axis axis;

        public GamepadAxisInput(Stick stick, Axis axis)
        {
            this.stick = stick;
            this.axis = axis;
        }

        public override Vector2 Read(Gamepad pad)
        {
            Vector2 value = pad.GetStick(stick);
            // The dead zone applies to the chosen component alone, not to the stick's whole
            // vector.
            return new Vector2(deadZone.Apply(axis == Axis.Horizontal ? value.x : value.y), 0f);
        }
    }

    /// <summary>
    /// One direction of a stick, 0 to 1.
    /// </summary>
    public class GamepadStickDirectionInput : GamepadInput
    {
        private readonly Stick stick;
        private readonly StickDirection direction;

        public GamepadStickDirectionInput(Stick stick, StickDirection direction)
        {
            this.stick = stick;
            this.direction = direction;
        }

        public override Vector2 Read(Gamepad pad)
        {
            // Here the dead zone applies to the whole vector before it is projected onto the
            // direction.
            Vector2 value = deadZone.Apply(pad.GetStick(stick));
            // Down and Left negate the component so the wanted direction is positive. Example:
            // Left with (-0.8, 0.1) gives 0.8; Right with the same vector gives -0.8, which is cut
            // to 0 below.
            float along = direction == StickDirection.Up ? value.y : direction == StickDirection.Down ? -value.y : direction == StickDirection.Right ? value.x : -value.x;
            return new Vector2(Mathf.Max(0f, along), 0f);
        }
    }

    public class GamepadAxis2Input : GamepadInput
    {
        private readonly Stick stick;

        public GamepadAxis2Input(Stick stick)
        {
            this.stick = stick;
        }

        /// <summary>
        /// Up is positive, because the device layer flips the y axis.
        /// </summary>
        public override Vector2 Read(Gamepad pad) => deadZone.Apply(pad.GetStick(stick));
    }

    public class GamepadTriggerInput : GamepadInput
    {
        private readonly Trigger trigger;

        public GamepadTriggerInput(Trigger trigger)
        {
            this.trigger = trigger;
        }

        /// <summary>
        /// No dead zone is applied: the trigger's value passes through as read.
        /// </summary>
        public override Vector2 Read(Gamepad pad) => new Vector2(pad.GetTrigger(trigger), 0f);
    }
}
