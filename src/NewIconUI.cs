using System.Collections.Generic;
using Logic.Mode;

/// <summary>
/// Whether a customisation category holds an unlocked item that the player has not looked at yet,
/// for the "new" mark on its tab.
/// </summary>
public static class NewIconUI
{
    public static bool CheckAvatarNewItems(AvatarCustomizationCategory category, BodyTypes bodyType)
    {
        return HasNewItems(CharacterManager.GetItemEnum(category, bodyType));
    }

    public static bool CheckPetNewItems(PetCustomizationCategory category)
    {
        return HasNewItems(PetManager.GetItemEnum(category));
    }

    public static bool CheckTractorNewItems(VehicleCustomizationCategory category, VehicleBodyDefinition body)
    {
        return HasNewItems(VehicleManager.GetItemEnum(category, body));
    }

    private static bool HasNewItems(IEnumerable<CustomizationItemDefinition> items)
    {
        if (FarmManager.Instance == null)
        {
            return false;
        }

        foreach (var item in items)
        {
            if (!FarmManager.Instance.IsItemVisited(item) && FarmManager.Instance.IsUnlocked(item, null) == UnlockState.Unlocked)
            {
                return true;
            }
        }
        return false;
    }
}
