/*
 * Captures the controls for one bind from the device named by Controller. Across frames it gathers
 * distinct keys, mouse buttons, pad buttons, triggers and stick directions until there are enough.
 * Finish then marks the dialog done, reports through that device's event, and closes through the
 * base ActionBack, skipping this class's cancel path. An ActionBack from outside raises OnCancel
 * instead. The reported lists are the dialog's own, in the order each control was first seen.
 */
using System;
using System.Collections.Generic;
using Lorrevia.Input.Controller;
using UnityEngine;

namespace Lorrevia.Input
{
    /// <summary>
    /// Waits for the controls of one bind on one controller: one for a binary or state bind, two
    /// for an axis, four (up, down, left, right) for a quad state; a stick counts whole. Escape,
    /// or B on a pad, ends it as not valid on its release, as the panels' quick actions fire, so
    /// the panel below doesn't take the same release as its own Cancel. Closes itself once it has
    /// reported.
    /// </summary>
    public class InputMapDialog : MilkPanel
    {
        private readonly List<KeyCode> keys = new List<KeyCode>();
        private readonly List<int> mouseButtons = new List<int>();
        private readonly List<Buttons> buttons = new List<Buttons>();
        private readonly List<Trigger> triggers = new List<Trigger>();
        private readonly List<Stick> sticks = new List<Stick>();
        private readonly List<StickDirection> directions = new List<StickDirection>();
        /// <summary>
        /// Set once a result or cancel is reported, so later frames and backs do nothing.
        /// </summary>
        private bool done;

        public event Action<InputMapDialog, bool, List<KeyCode>> OnKeyboardInteraction;
        public event Action<InputMapDialog, bool, List<Buttons>, List<Trigger>, List<Stick>, List<StickDirection>> OnGamepadInteraction;
        public event Action<InputMapDialog, bool, List<int>, int> OnMouseInteraction;
        public event Action<InputMapDialog> OnCancel;

        public Lorrevia.Input.Controller.Controller Controller { get; private set; }
        public GameControllerBinds Binds { get; private set; }

        /// <summary>
        /// Controls required: QuadState needs 4, Axis needs 2, anything else needs 1.
        /// </summary>
        private int Needed => Binds.Type == InputType.QuadState ? 4 : Binds.Type == InputType.Axis ? 2 : 1;

        public void Init(Lorrevia.Input.Controller.Controller controller, GameControllerBinds binds)
        {
            Controller = controller;
            Binds = binds;
        }

        public override void Update()
        {
            // Nothing runs before Init supplies the binds.
            if (done || Binds == null)
                return;
            switch (Controller)
            {
                case Lorrevia.Input.Controller.Controller.Keyboard:
                    UpdateKeyboard();
                    break;
                case Lorrevia.Input.Controller.Controller.Mouse:
                    UpdateMouse();
                    break;
                // Any controller other than keyboard or mouse is read as a pad.
                default:
                    UpdateGamepad();
                    break;
            }
        }

        private void UpdateKeyboard()
        {
            // Cancel waits for Escape's release, and Escape is never captured, so it can't be
            // bound.
            if (UnityEngine.Input.GetKeyUp(KeyCode.Escape))
            {
                Finish(() => OnKeyboardInteraction?.Invoke(this, false, keys));
                return;
            }
            foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
            {
                // Unity numbers mouse and joystick codes from Mouse0 upward, so this limits
                // capture to keyboard keys. Several keys going down in one frame are all added, so
                // the count can exceed Needed.
                if (key != KeyCode.None && key != KeyCode.Escape && key < KeyCode.Mouse0 && UnityEngine.Input.GetKeyDown(key) && !keys.Contains(key))
                    keys.Add(key);
            }
            if (keys.Count >= Needed)
                Finish(() => OnKeyboardInteraction?.Invoke(this, true, keys));
        }

        private void UpdateMouse()
        {
            if (UnityEngine.Input.GetKeyUp(KeyCode.Escape))
            {
                Finish(() => OnMouseInteraction?.Invoke(this, false, mouseButtons, 0));
                return;
            }
            // Mouse buttons 0 through 6.
            for (int b = 0; b < 7; b++)
            {
                if (UnityEngine.Input.GetMouseButtonDown(b) && !mouseButtons.Contains(b))
                    mouseButtons.Add(b);
            }
            // The wheel's sign is -1, 0 or 1. It completes a one-control bind and is reported with
            // whatever buttons were gathered.
            int wheel = Math.Sign(UnityEngine.Input.mouseScrollDelta.y);
            if (mouseButtons.Count >= Needed || wheel != 0 && Needed == 1)
                Finish(() => OnMouseInteraction?.Invoke(this, true, mouseButtons, wheel));
        }

        private void UpdateGamepad()
        {
            // B on any player device cancels on release.
            if (Gamepad.ButtonReleased(InputManager.PlayerIndices, Buttons.B))
            {
                Finish(() => OnGamepadInteraction?.Invoke(this, false, buttons, triggers, sticks, directions));
                return;
            }
            // While B is down nothing is captured, so the press that starts a cancel never becomes
            // a bind.
            if (Gamepad.ButtonStatus(InputManager.PlayerIndices, Buttons.B))
                return;
            foreach (GamepadIndex index in InputManager.PlayerIndices)
            {
                Gamepad pad = Gamepad.Instance(index);
                if (pad == null || !pad.Connected)
                    continue;
                foreach (Buttons button in Enum.GetValues(typeof(Buttons)))
                {
                    if (pad.ButtonPressed(button) && !buttons.Contains(button))
                        buttons.Add(button);
                }
                foreach (Trigger trigger in Enum.GetValues(typeof(Trigger)))
                {
                    // Triggers count at half travel and only for one-control binds.
                    if (pad.GetTrigger(trigger) >= 0.5f && !triggers.Contains(trigger) && Needed == 1)
                        triggers.Add(trigger);
                }
                foreach (Stick stick in Enum.GetValues(typeof(Stick)))
                {
                    Vector2 v = pad.GetStick(stick);
                    // A stick counts past 0.7 of its reach, with its direction taken from the
                    // larger component. Example: (0.6, -0.5) has length about 0.78 and |x| > |y|,
                    // so it records Right; equal components go to the vertical branch.
                    if (v.magnitude < 0.7f || sticks.Contains(stick))
                        continue;
                    sticks.Add(stick);
                    if (Mathf.Abs(v.x) > Mathf.Abs(v.y))
                        directions.Add(v.x > 0f ? StickDirection.Right : StickDirection.Left);
                    else
                        directions.Add(v.y > 0f ? StickDirection.Up : StickDirection.Down);
                }
            }
            // A stick or trigger ends capture at once, even for a quad bind, since a stick stands
            // for all its directions; buttons must reach Needed.
            if (sticks.Count > 0 || triggers.Count > 0 || buttons.Count >= Needed)
                Finish(() => OnGamepadInteraction?.Invoke(this, true, buttons, triggers, sticks, directions));
        }

        private void Finish(Action report)
        {
            // Done is set before the report, so a handler that calls ActionBack gets no OnCancel.
            done = true;
            report();
            base.ActionBack();
        }

        public override void ActionBack()
        {
            if (done)
                return;
            done = true;
            OnCancel?.Invoke(this);
            base.ActionBack();
        }
    }
}
