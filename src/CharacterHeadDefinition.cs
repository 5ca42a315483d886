/*
 * Asset for an avatar head item, tagged with a body type and filed under the Head customization
 * category.
 */
using UnityEngine;

using Lorrevia.Utils;

[CreateAssetMenu(menuName = "Definitions/Character/Head Definition")]
public class CharacterHeadDefinition : CharacterItemDefinition
{
    public BodyTypes BodyType;

    public override AvatarCustomizationCategory Category => AvatarCustomizationCategory.Head;
}
