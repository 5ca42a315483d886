// Stand-in for UnityEngine (Unity engine): the gamepads plugged in, as a device library (SDL2) sees them; a caller (host or test) connects pads and presses their buttons.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class InputDevices
    {
        private static readonly List<GamepadDevice> pads = new List<GamepadDevice>();

        /// <summary>The connected pads, in the order they were connected.</summary>
        public static GamepadDevice[] Gamepads
        {
            get
            {
                lock (pads)
                {
                    return pads.ToArray();
                }
            }
        }

        public static GamepadDevice ConnectGamepad(string name = "Stand-in Gamepad")
        {
            var pad = new GamepadDevice(name);
            lock (pads)
            {
                pads.Add(pad);
            }
            return pad;
        }

        public static void Disconnect(GamepadDevice pad)
        {
            lock (pads)
            {
                pads.Remove(pad);
            }
            pad.Connected = false;
        }

        internal static void NewFrame()
        {
            foreach (GamepadDevice pad in Gamepads)
                pad.NewFrame();
        }
    }

    /// <summary>
    /// A pad's buttons and axes by index, in SDL's game controller order: buttons A, B, X, Y, Back,
    /// Guide, Start, LeftStick, RightStick, LeftShoulder, RightShoulder, DpadUp, DpadDown,
    /// DpadLeft, DpadRight; axes LeftX, LeftY (down positive), RightX, RightY, TriggerLeft,
    /// TriggerRight. Presses and axis values set show from the next frame on.
    /// </summary>
    public class GamepadDevice
    {
        private readonly HashSet<int> held = new HashSet<int>();
        private readonly HashSet<int> tapped = new HashSet<int>();
        private readonly Dictionary<int, float> setAxes = new Dictionary<int, float>();
        private HashSet<int> buttons = new HashSet<int>();
        private Dictionary<int, float> axes = new Dictionary<int, float>();

        public GamepadDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public bool Connected { get; internal set; } = true;

        public bool GetButton(int button) => buttons.Contains(button);

        public float GetAxis(int axis)
        {
            float value;
            axes.TryGetValue(axis, out value);
            return value;
        }

        public void Press(int button)
        {
            lock (held)
            {
                held.Add(button);
                tapped.Add(button);
            }
        }

        public void Release(int button)
        {
            lock (held)
            {
                held.Remove(button);
            }
        }

        public void SetAxis(int axis, float value)
        {
            lock (held)
            {
                setAxes[axis] = Mathf.Clamp(value, -1f, 1f);
            }
        }

        internal void NewFrame()
        {
            lock (held)
            {
                buttons = new HashSet<int>(held);
                buttons.UnionWith(tapped);
                tapped.Clear();
                axes = new Dictionary<int, float>(setAxes);
            }
        }
    }
}
