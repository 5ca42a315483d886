/*
 * Inspector attribute holding settings for drawing a flags enum as checkboxes: icon size, icon
 * asset paths, ignored values and a start index. The parameterless form leaves textures empty and
 * ignored null.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlagEnumCheckboxAttribute : PropertyAttribute
{
    public float textureSize;
    public int startIndex;
    public string[] textures;
    public List<int> ignored;

    public FlagEnumCheckboxAttribute()
    {
        textures = new string[0];
    }

    public FlagEnumCheckboxAttribute(float _textureSize, string[] _textures, int[] _ignored, int _startIndex = 0)
    {
        textureSize = _textureSize;
        textures = _textures;
        startIndex = _startIndex;

        ignored = new List<int>();
        // Copies the array into a list, so a null array throws here.
        for (int i = 0; i < _ignored.Length; i++)
        {
            ignored.Add(_ignored[i]);
        }
    }
}
