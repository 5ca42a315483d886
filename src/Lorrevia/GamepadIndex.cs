namespace Lorrevia
{
    /// <summary>
    /// Gamepads count from 0. Every name below 0 means the keyboard and mouse, that is, no gamepad,
    /// so a loop from Invalid up to the last gamepad visits the keyboard first.
    /// </summary>
    public enum GamepadIndex
    {
        Invalid = -1,
        None = Invalid,
        NONE = Invalid,
        KeyboardAndMouse = Invalid
    }
}
