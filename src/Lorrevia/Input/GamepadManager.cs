using System;

namespace Lorrevia.Input
{
    /// <summary>
    /// The device layer that Gamepad reads; creating one also creates the InputManager.
    /// </summary>
    public abstract class GamepadManager : IDisposable
    {
        public static GamepadManager Instance { get; private set; }

        protected GamepadManager()
        {
            Instance = this;
            if (InputManager.Instance == null)
                InputManager.Instance = new InputManager();
        }

        public abstract GamepadTypes GetGamepadType(GamepadIndex index);

        /// <summary>
        /// Fills the slot's buttons (by Buttons) and axes (left x, y, right x, y with up positive,
        /// then the left and right triggers); false when no pad is in the slot.
        /// </summary>
        public abstract bool ReadState(int slot, bool[] buttons, float[] axes);

        public virtual void Vibrate(int slot, float left, float right, float time)
        {
        }

        public virtual void Dispose()
        {
            if (Instance == this)
                Instance = null;
        }
    }

    /// <summary>
    /// No pads at all (the -disableController option).
    /// </summary>
    public class DummyGamepadManager : GamepadManager
    {
        public static void Init()
        {
            new DummyGamepadManager();
        }

        public override GamepadTypes GetGamepadType(GamepadIndex index) => GamepadTypes.Unknown;

        public override bool ReadState(int slot, bool[] buttons, float[] axes) => false;
    }
}
