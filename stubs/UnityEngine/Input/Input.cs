// Stand-in for UnityEngine (Unity engine): Input, the keyboard and mouse as devices that a caller (host or test) presses and releases; changes show from the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly object sync = new object();
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> tapped = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> suppressed = new HashSet<KeyCode>();
        private static HashSet<KeyCode> current = new HashSet<KeyCode>();
        private static HashSet<KeyCode> previous = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> setAxes = new Dictionary<string, float>();
        private static string typed = string.Empty;
        private static Vector3 pendingMouse;
        private static Vector2 pendingScroll;
        private static Vector3 mouseDelta;

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static string inputString { get; private set; } = string.Empty;
        public static int touchCount => 0;

        public static bool anyKeyDown
        {
            get
            {
                foreach (KeyCode key in current)
                {
                    if (!previous.Contains(key))
                        return true;
                }
                return false;
            }
        }

        public static bool GetKey(KeyCode key) => current.Contains(key);
        public static bool GetKeyDown(KeyCode key) => current.Contains(key) && !previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !current.Contains(key) && previous.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static bool GetButton(string buttonName)
        {
            if (buttonName == "Run")
                return GetKey(KeyCode.LeftShift) || GetKey(KeyCode.RightShift);
            throw new ArgumentException("Input Button " + buttonName + " is not setup.");
        }

        public static float GetAxisRaw(string axisName)
        {
            float value;
            lock (sync)
            {
                setAxes.TryGetValue(axisName, out value);
            }
            switch (axisName)
            {
                case "Horizontal":
                    return Mathf.Clamp(value + KeyAxis(KeyCode.D, KeyCode.RightArrow) - KeyAxis(KeyCode.A, KeyCode.LeftArrow), -1f, 1f);
                case "Vertical":
                    return Mathf.Clamp(value + KeyAxis(KeyCode.W, KeyCode.UpArrow) - KeyAxis(KeyCode.S, KeyCode.DownArrow), -1f, 1f);
                case "Mouse X":
                    return value + mouseDelta.x * 0.1f;
                case "Mouse Y":
                    return value + mouseDelta.y * 0.1f;
                case "Mouse ScrollWheel":
                    return value + mouseScrollDelta.y * 0.1f;
            }
            return value;
        }

        private static float KeyAxis(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }

        /// <summary>Keys held now read as released until they are released and pressed again.</summary>
        public static void ResetInputAxes()
        {
            lock (sync)
            {
                suppressed.UnionWith(current);
                current.Clear();
                previous.Clear();
                mouseDelta = Vector3.zero;
                mouseScrollDelta = Vector2.zero;
            }
        }

        // The caller's side: what it sets shows from the next frame on. A press and release
        // between two frames still reads as one press.
        // Keys that type go to inputString as Unity gives them: letters, digits and space as
        // themselves, Backspace as '\b', Return and Enter as '\n'. While a text field has the
        // keyboard focus, the keys that edit its text go to it alone (so Backspace is not the
        // menus' Cancel); Return, which ends the editing, still reads as a key.
        public static void Press(KeyCode key)
        {
            lock (sync)
            {
                char c = key >= KeyCode.A && key <= KeyCode.Z || key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9 || key == KeyCode.Space ? (char)key
                    : key == KeyCode.Backspace ? '\b'
                    : key == KeyCode.Return || key == KeyCode.KeypadEnter ? '\n'
                    : '\0';
                if (c != '\0')
                    typed += c;
                if (c != '\0' && c != '\n' && textFocus != null)
                    return;
                held.Add(key);
                tapped.Add(key);
            }
        }

        /// <summary>The text field that has the keyboard focus (set by the UI's text fields).</summary>
        internal static Object textFocus;

        public static void Release(KeyCode key)
        {
            lock (sync)
            {
                held.Remove(key);
            }
        }

        public static void PressMouseButton(int button) => Press(KeyCode.Mouse0 + button);

        public static void ReleaseMouseButton(int button) => Release(KeyCode.Mouse0 + button);

        public static void SetMousePosition(Vector3 position)
        {
            lock (sync)
            {
                pendingMouse = position;
            }
        }

        public static void Scroll(Vector2 delta)
        {
            lock (sync)
            {
                pendingScroll += delta;
            }
        }

        /// <summary>Adds a value to a named axis (for a joystick or the mouse) until set back to 0.</summary>
        public static void SetAxis(string axisName, float value)
        {
            lock (sync)
            {
                setAxes[axisName] = value;
            }
        }

        public static void TypeText(string text)
        {
            lock (sync)
            {
                typed += text;
            }
        }

        /// <summary>The frame edge: Engine.Step calls it when a frame starts.</summary>
        internal static void NewFrame()
        {
            lock (sync)
            {
                previous = current;
                suppressed.IntersectWith(held);
                current = new HashSet<KeyCode>(held);
                current.UnionWith(tapped);
                current.ExceptWith(suppressed);
                tapped.Clear();
                mouseDelta = pendingMouse - mousePosition;
                mousePosition = pendingMouse;
                mouseScrollDelta = pendingScroll;
                pendingScroll = Vector2.zero;
                inputString = typed;
                typed = string.Empty;
            }
            InputDevices.NewFrame();
        }
    }
}
