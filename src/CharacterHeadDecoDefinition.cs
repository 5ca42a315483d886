/*
 * Asset for a head decoration avatar item carrying a deco type, a body type and a flag saying
 * whether that body type is required. Whatever the deco type, the item is filed under the Glasses
 * category.
 */
using UnityEngine;

using Lorrevia.Utils;

[CreateAssetMenu(menuName = "Definitions/Character/Head Decoration Definition")]
public class CharacterHeadDecoDefinition : CharacterItemDefinition
{
    public bool RequiresBodyType;
    public BodyTypes BodyType;
    public CharacterHeadDecoTypes DecoType;

    public override AvatarCustomizationCategory Category => AvatarCustomizationCategory.Glasses;
}
