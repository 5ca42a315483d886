/// <summary>
/// Unlock results under the names that older callers use; each is an UnlockState.
/// </summary>
public static class ShopUnlockMethod
{
    public const UnlockState None = UnlockState.Unlocked;
}

public static class Farm
{
    public static class ShopUnlockedStatus
    {
        public const UnlockState Unlocked = UnlockState.Unlocked;
    }
}
