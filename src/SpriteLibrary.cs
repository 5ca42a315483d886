using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The item icons by sprite id. No art is shipped: each id gets its own blank sprite.
/// </summary>
public static class SpriteLibrary
{
    private static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    public static Sprite GetSprite(string spriteId)
    {
        if (string.IsNullOrEmpty(spriteId))
            return null;
        Sprite sprite;
        if (!sprites.TryGetValue(spriteId, out sprite) || sprite == null)
        {
            sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            sprite.name = spriteId;
            sprites[spriteId] = sprite;
        }
        return sprite;
    }
}
