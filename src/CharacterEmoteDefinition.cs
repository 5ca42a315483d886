/*
 * Asset for an avatar emote item; it only fixes the Emote category, which the base class prefixes
 * to its id.
 */
using UnityEngine;

using Lorrevia.Utils;

[CreateAssetMenu(menuName = "Definitions/Character/Emote Definition")]
public class CharacterEmoteDefinition : CharacterItemDefinition
{
    public override AvatarCustomizationCategory Category => AvatarCustomizationCategory.Emote;
}
