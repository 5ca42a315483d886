/*
 * Base for avatar item assets. It builds the full id by prefixing the subclass's category name to
 * Id, then caches that string and its hash.
 */
using UnityEngine;

public abstract class CharacterItemDefinition : CustomizationItemDefinition
{
    public abstract AvatarCustomizationCategory Category { get; }

    private string cachedId;
    private int cachedHash;

    public override string FullId => cachedId;
    public override int FullIdHash => cachedHash;

    /// <summary>
    /// Unity runs OnEnable when the asset loads, so FullId is null before then and doesn't follow
    /// later edits to Id.
    /// </summary>
    private void OnEnable()
    {
        cachedId = Category.ToString() + Id;
        cachedHash = cachedId.GetHashCode();
    }
}
