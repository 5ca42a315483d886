/*
 * Asset for a backpack avatar item; it only fixes the Backpack category, which the base class
 * prefixes to its id.
 */
using UnityEngine;

using Lorrevia.Utils;

[CreateAssetMenu(menuName = "Definitions/Character/Backpack Definition")]
public class CharacterBackpackDefinition : CharacterItemDefinition
{
    public override AvatarCustomizationCategory Category => AvatarCustomizationCategory.Backpack;
}
