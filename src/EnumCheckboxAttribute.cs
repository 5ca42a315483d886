/*
 * Property attribute carrying a texture size, texture names and a start index; the parameterless
 * form leaves an empty array rather than null.
 */
using UnityEngine;

public class EnumCheckboxAttribute : PropertyAttribute
{
    public float textureSize;
    public int startIndex;
    public string[] textures;

    public EnumCheckboxAttribute()
    {
        this.textures = new string[0];
    }

    public EnumCheckboxAttribute(float _textureSize, string[] _textures, int _startIndex = 0)
    {
        this.textureSize = _textureSize;
        this.textures = _textures;
        this.startIndex = _startIndex;
    }
}
