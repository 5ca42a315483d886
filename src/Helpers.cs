/*
 * Packs small move and rotation values into single ints as decimal digits and unpacks them again.
 * It also maps between fence borders, grid offsets and input directions, counts and steps through
 * seasons, remaps stored permission numbers from older saves and groups item categories. Each
 * encode works with its matching decode only while every packed part fits its digit range.
 */
using Lorrevia.Utils;
using Lorrevia;
using UnityEngine;

public static class ApplianceHelper
{
    /// <summary>
    /// slotFrom takes the ones digit, slotTo the tens and rotationTo the hundreds. For example
    /// (3,5,2) gives 3+50+200 = 253. Slots must be 0 to 9 or they spill into the next digit.
    /// </summary>
    public static int EncodeApplianceMove(int slotFrom, int slotTo, int rotationTo)
    {
        return slotFrom + 10 * slotTo + 100 * rotationTo;
    }

    public static void DecodeApplianceMove(int value, out int slotFrom, out int slotTo, out int rotationTo)
    {
        // Reversing 253 gives rotation 253/100 = 2, slotTo (25)%10 = 5 and slotFrom 253%10 = 3.
        rotationTo = value / 100;
        slotTo = (value / 10) % 10;
        slotFrom = value % 10;
    }

    public static int EncodeApplianceSlot(int slot, int rotation)
    {
        // Slot 4 with rotation 3 packs to 34, and DecodeApplianceSlot returns 4 with rotation 3.
        return slot + rotation * 10;
    }

    public static int DecodeApplianceSlot(int value, out int rotation)
    {
        rotation = value / 10;
        return value % 10;
    }
}


public static class BorderHelper
{
    public static int EncodeBorder_Move(Border fromBorder, Border toBorder, bool flip)
    {
        // fromBorder counts in steps of 20, flip adds 10 and toBorder fills the ones digit. For
        // example from 2, to 1 with flip gives 40+1+10 = 51. toBorder must stay below 10.
        return (int)fromBorder * 20 + (int)toBorder + (flip ? 10 : 0);
    }

    public static void DecodeBorder_Move(int value, out Border fromBorder, out Border toBorder, out bool flip)
    {
        // Decoding 51 gives fromBorder 51/20 = 2, rem 11 so flip is true, and toBorder 51%10 = 1.
        fromBorder = (Border)(value / 20);
        int rem = value % 20;
        flip = rem >= 10;
        toBorder = (Border)(value % 10);
    }

    public static int EncodeBorderFlip(Border border, bool flip)
    {
        return (int)border + (flip ? 10 : 0);
    }

    public static Border DecodeBorderFlip(int value, out bool flip)
    {
        // A value of 13 decodes to border 3 with flip set. A border of 10 or more cannot be packed
        // here.
        flip = value >= 10;
        return (Border)(value % 10);
    }

    public static Int2 GetBorderOffset(this Border border)
    {
        switch (border)
        {
            case Border.Top:
                return Int2.Up;
            case Border.Left:
                return Int2.Left;
            case Border.Right:
                return Int2.Right;
            case Border.Bottom:
                return Int2.Down;
			// Values outside the four named borders fall back to Up.
			default:
				return Int2.Up;
        }
    }

    public static Border GetOpposite(this Border border)
    {
        switch (border)
        {
            case Border.Top:
                return Border.Bottom;
            case Border.Left:
                return Border.Right;
            case Border.Right:
                return Border.Left;
            case Border.Bottom:
                return Border.Top;
			default:
				return Border.Bottom;
        }
    }

    /// <summary>
    /// Reverses GetBorderOffset for the four unit offsets. Zero, diagonal or longer offsets return
    /// null.
    /// </summary>
    public static Border? GetBorder(Int2 offset)
    {
        if (offset == Int2.Right)
            return Border.Right;
        if (offset == Int2.Left)
            return Border.Left;
        if (offset == Int2.Down)
            return Border.Bottom;
        if (offset == Int2.Up)
            return Border.Top;

        return null;
    }

    public static Int2 GetOrientationOffset(this FenceOrientation orientation)
    {
        switch (orientation)
        {
            case FenceOrientation.Horizontal:
                return Int2.Down;
            case FenceOrientation.Vertical:
                return Int2.Left;
			// Values other than Horizontal and Vertical fall back to Down, the same as Horizontal.
			default:
				return Int2.Down;
        }
    }

    public static Border? GetDirection(Vector2 value)
    {
        // A zero vector has no angle, so it yields no direction.
        if (value.sqrMagnitude == 0)
            return null;

        var dir = GameMath.AngleTo4Direction(GameMath.VectorAngle(value));
        // The vector's angle is snapped to one of four directions and then remapped instead of
        // mapped one to one: Right gives Bottom, Down gives Left, Up gives Right and Left gives
        // Top.
        switch (dir)
        {
            case GameMath.Direction.Right:
                return Border.Bottom;
            case GameMath.Direction.Down:
                return Border.Left;
            case GameMath.Direction.Up:
                return Border.Right;
            case GameMath.Direction.Left:
                return Border.Top;
            default:
                return null;
        }
    }

    public static bool IsValidFenceJumpDirection(Border direction, Vector2 posInCell)
    {
        // A jump counts only inside the 0.3 band next to the edge being crossed. posInCell (0.5,
        // 0.8) passes for Top, since 0.8 > 0.7, but fails for Bottom.
        const float offset = 0.3f;

        switch (direction)
        {
            case Border.Top:
                return posInCell.y > 1 - offset;
            case Border.Right:
                return posInCell.x > 1 - offset;
            case Border.Left:
                return posInCell.x < offset;
            case Border.Bottom:
                return posInCell.y < offset;
            default:
                return false;
        }
    }
}

public static class SeasonsHelper
{
    /// <summary>
    /// Counts how many of the four season flags are set, so Fall|Winter gives 2.
    /// </summary>
    public static int NumberOfSeasons(this Season season)
    {
        int result = 0;
        if ((season & Season.Fall) != 0)
            result++;
        if ((season & Season.Winter) != 0)
            result++;
        if ((season & Season.Spring) != 0)
            result++;
        if ((season & Season.Summer) != 0)
            result++;
        return result;
    }

    public static Season NextSeason(Season season)
    {
        // Combined flags, or any value that is not a single season, fall through to the Winter
        // case and return Spring.
        switch (season)
        {
            case Season.Spring:
                return Season.Summer;
            case Season.Summer:
                return Season.Fall;
            case Season.Fall:
                return Season.Winter;
            case Season.Winter:
            default:
                return Season.Spring;
        }
    }

    public static Season PrevSeason(Season season)
    {
        // As in NextSeason, combined or unknown values return Fall.
        switch (season)
        {
            case Season.Spring:
                return Season.Winter;
            case Season.Summer:
                return Season.Spring;
            case Season.Fall:
                return Season.Summer;
            case Season.Winter:
            default:
                return Season.Fall;
        }
    }
}

public static class PlayerPermissionsHelper
{
    public static PlayerPermissions ParsePermissions(int parsedNumber, int versionBeingLoaded)
    {
        // Saves older than version 3 have stored values of 2 or more moved up by one. A stored 2
        // becomes 3, while 0 and 1 stay as they are.
        if (versionBeingLoaded < 3 && parsedNumber >= 2)
        {
            parsedNumber = parsedNumber + 1;
        }

        return (PlayerPermissions)parsedNumber;
    }
}

public static class ShopItemTypeHelper
{
    /// <summary>
    /// Treats four shop categories as buildings. The FarmTileContentsType overload below uses the
    /// same four names.
    /// </summary>
    public static bool IsBuilding(this ShopItemType shopItemType)
    {
        switch(shopItemType)
        {
            case ShopItemType.Building:
            case ShopItemType.House:
            case ShopItemType.Decoration:
            case ShopItemType.InternalBuilding:
                return true;
            default:
                return false;
        }
    }

    public static bool IsFurniture(this HouseItemType shopItemType)
    {
        switch(shopItemType)
        {
            case HouseItemType.Tools:
            case HouseItemType.Decoration:
            case HouseItemType.InternalBuilding:
                return true;
            default:
                return false;
        }
    }

    public static bool IsBuilding(this FarmTileContentsType shopItemType)
    {
        switch (shopItemType)
        {
            case FarmTileContentsType.Building:
            case FarmTileContentsType.House:
            case FarmTileContentsType.Decoration:
            case FarmTileContentsType.InternalBuilding:
                return true;
            default:
                return false;
        }
    }
}
