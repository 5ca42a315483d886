/*
 * Names the unlock state that counts an item as owned: Unlocked.
 */
namespace Logic.Farm
{
    public static class UnlockedUtils
    {
        public static class IsUnlockedReturnValues
        {
            public const UnlockState IsOwned = UnlockState.Unlocked;
        }
    }
}
