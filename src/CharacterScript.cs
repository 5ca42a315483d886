/// <summary>
/// Animator states shared by the character animators, numbered as the animator controllers use them.
/// </summary>
public static class CharacterScript
{
    public enum PlayerState
    {
        Idle = 0,
        Working = 1,
        Jump = 2,
        Gesturing = 4,
        Animation = 5,
        GesturingEnd = 6
    }
}
