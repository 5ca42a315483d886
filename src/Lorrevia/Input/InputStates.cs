using UnityEngine;

namespace Lorrevia.Input
{
    /// <summary>
    /// Where an input came from: a pad slot, or a non-pad index for the keyboard and mouse.
    /// </summary>
    public struct InputSource
    {
        public GamepadIndex Gamepad;

        public InputSource(GamepadIndex gamepad)
        {
            Gamepad = gamepad;
        }
    }

    /// <summary>
    /// The value of one input list this frame (the strongest of its inputs), with the edges of
    /// its held state and the menu-style repeats of each direction.
    /// </summary>
    public class InputState
    {
        public const float PressThreshold = 0.5f;
        public const float RepeatDelay = 0.4f;
        public const float RepeatInterval = 0.1f;

        private readonly float[] held = { -1f, -1f, -1f, -1f };
        private InputSource who;
        private readonly bool[] repeat = new bool[4];

        public Vector2 Value { get; private set; }
        public bool Status { get; private set; }
        public bool Pressed { get; private set; }
        public bool Released { get; private set; }
        public InputSource WhoReleased { get; private set; }

        protected bool RepeatPositiveX => repeat[0];
        protected bool RepeatNegativeX => repeat[1];
        protected bool RepeatPositiveY => repeat[2];
        protected bool RepeatNegativeY => repeat[3];

        internal void Set(Vector2 value, InputSource source, float deltaTime)
        {
            bool status = value.magnitude >= PressThreshold;
            Pressed = status && !Status;
            Released = !status && Status;
            if (Released)
                WhoReleased = who;
            Status = status;
            Value = value;
            if (status)
                who = source;
            repeat[0] = Repeat(0, value.x >= PressThreshold, deltaTime);
            repeat[1] = Repeat(1, value.x <= -PressThreshold, deltaTime);
            repeat[2] = Repeat(2, value.y >= PressThreshold, deltaTime);
            repeat[3] = Repeat(3, value.y <= -PressThreshold, deltaTime);
        }

        /// <summary>
        /// True on the first frame of a hold, then once RepeatDelay has passed, then every
        /// RepeatInterval.
        /// </summary>
        private bool Repeat(int direction, bool active, float deltaTime)
        {
            float before = held[direction];
            if (!active)
            {
                held[direction] = -1f;
                return false;
            }
            if (before < 0f)
            {
                held[direction] = 0f;
                return true;
            }
            float after = before + deltaTime;
            held[direction] = after;
            if (after < RepeatDelay)
                return false;
            return before < RepeatDelay || Mathf.FloorToInt((after - RepeatDelay) / RepeatInterval) > Mathf.FloorToInt((before - RepeatDelay) / RepeatInterval);
        }

        internal void Reset()
        {
            Set(Vector2.zero, default(InputSource), 0f);
            Pressed = false;
            Released = false;
        }
    }

    public class ButtonInputState : InputState
    {
    }

    public class TriggerInputState : InputState
    {
    }

    /// <summary>
    /// A one-dimensional value: up is its positive end.
    /// </summary>
    public class AxisInputState : InputState
    {
        public bool RepeatUp => RepeatPositiveX;
        public bool RepeatDown => RepeatNegativeX;
    }

    public class Axis2InputState : InputState
    {
        public bool RepeatUp => RepeatPositiveY;
        public bool RepeatDown => RepeatNegativeY;
        public bool RepeatRight => RepeatPositiveX;
        public bool RepeatLeft => RepeatNegativeX;
    }
}
