/*
 * Maps the library's connected gamepads onto fixed slots and serves their state and type by slot.
 * Device re-syncs the slots on every call. Slots whose device is gone are emptied, then each
 * unassigned device takes the lowest free slot. A pad therefore keeps its slot while it stays
 * plugged in.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorrevia.Input.SDL2
{
    /// <summary>
    /// Pads found through the device library (the engine's InputDevices): a pad takes the first
    /// free slot when it is plugged in and keeps it until it is unplugged.
    /// </summary>
    public class SDL2GamepadManager : GamepadManager
    {
        private readonly GamepadDevice[] slots = new GamepadDevice[(int)Gamepad.MaxGamepadIndex + 1];

        public static void Init()
        {
            new SDL2GamepadManager();
        }

        private GamepadDevice Device(int slot)
        {
            var connected = new List<GamepadDevice>(InputDevices.Gamepads);
            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i] != null && !connected.Contains(slots[i]))
                    slots[i] = null;
            }
            foreach (GamepadDevice device in connected)
            {
                // With every slot taken, extra pads wait until one is freed.
                int free = System.Array.IndexOf(slots, null);
                if (free >= 0 && System.Array.IndexOf(slots, device) < 0)
                    slots[free] = device;
            }
            // An out-of-range slot yields null, which ReadState reports as no pad.
            return slot >= 0 && slot < slots.Length ? slots[slot] : null;
        }

        public override bool ReadState(int slot, bool[] buttons, float[] axes)
        {
            GamepadDevice device = Device(slot);
            if (device == null)
                return false;
            // The arrays' lengths, set by the caller, decide how many buttons and axes are read.
            for (int b = 0; b < buttons.Length; b++)
                buttons[b] = device.GetButton(b);
            // SDL's stick axes point down on y; the game's point up.
            for (int a = 0; a < axes.Length; a++)
                axes[a] = a == 1 || a == 3 ? -device.GetAxis(a) : device.GetAxis(a);
            return true;
        }

        public override GamepadTypes GetGamepadType(GamepadIndex index)
        {
            GamepadDevice device = Device((int)index);
            // No device gives an empty name and so Unknown. Order matters: a name holding both
            // "Xbox" and "360" matches 360 first.
            string name = device != null ? device.Name : string.Empty;
            if (name.Contains("PS4") || name.Contains("DualShock"))
                return GamepadTypes.PS4;
            if (name.Contains("Switch"))
                return GamepadTypes.Switch;
            if (name.Contains("360"))
                return GamepadTypes.Xbox360;
            if (name.Contains("Xbox"))
                return GamepadTypes.XboxOne;
            return GamepadTypes.Unknown;
        }
    }
}
