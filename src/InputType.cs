/// <summary>
/// Kinds of input, as plain ints: the kind of a bind (Binary, State, Axis, QuadState; Button and
/// Direction name the two-key and four-key keyboard forms) and of an input list (Value is a
/// vector, Trigger a button that may be analog). Cancel is the character's cancel action.
/// </summary>
public static class InputType
{
    public const int Binary = 0;
    public const int State = 1;
    public const int Axis = 2;
    public const int QuadState = 3;
    public const int Button = Axis;
    public const int Direction = QuadState;
    public const int Trigger = State;
    public const int Value = QuadState;
    public const int Cancel = (int)CharacterInput.InputActions.Cancel;
}
