namespace Lorrevia
{
    /// <summary>
    /// A local player's sign-in slot.
    /// </summary>
    public enum PlayerIndex
    {
        One
    }
}
