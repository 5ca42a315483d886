/*
 * Marker attribute with no settings, which lets a property drawer recognize fields tagged as
 * sprite ids.
 */
using UnityEngine;

public class SpriteIdAttribute : PropertyAttribute
{
    public SpriteIdAttribute()
    {
    }
}
