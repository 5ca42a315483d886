namespace Lorrevia.Input
{
    /// <summary>
    /// Pad buttons in SDL's game controller order, so a value is also the device's button index.
    /// </summary>
    public enum Buttons
    {
        A,
        B,
        X,
        Y,
        Back,
        Guide,
        Start,
        LeftStick,
        RightStick,
        LeftShoulder,
        RightShoulder,
        DpadUp,
        DpadDown,
        DpadLeft,
        DpadRight,
        ButtonA = A,
        ButtonB = B,
        ButtonX = X,
        LB = LeftShoulder,
        RB = RightShoulder,
    }

    public enum Stick
    {
        Left,
        Right,
    }

    public enum Axis
    {
        Horizontal,
        Vertical,
    }

    public enum Trigger
    {
        Left,
        Right,
    }

    public enum StickDirection
    {
        Up,
        Down,
        Left,
        Right,
    }

    public enum GamepadTypes
    {
        Unknown,
        Xbox360,
        XboxOne,
        PS4,
        Switch,
    }
}
