/*
 * Holds an avatar's body type, scale and colour indexes. The default constructor sets a female
 * body at scale 0.5 with fixed colour indexes. The copy constructor duplicates every field from a
 * non-null source; all fields are value types, so the copy shares nothing with it.
 */
using UnityEngine;

using Lorrevia.Utils;

public class CharacterFeatures
{
    public BodyTypes BodyType;
    public float Scale = 0.5f;
    public int SkinColor;
    public int HairColor;
    public int EyeColor;

    private const int DefaultSkinColor = 1;
    private const int DefaultHairColor = 7;
    private const int DefaultEyeColor = 6;

    public CharacterFeatures()
    {
        BodyType = BodyTypes.Female;
        Scale = 0.5f;
        SkinColor = DefaultSkinColor;
        HairColor = DefaultHairColor;
        EyeColor = DefaultEyeColor;
    }

    public CharacterFeatures(CharacterFeatures other)
    {
        BodyType = other.BodyType;
        Scale = other.Scale;
        SkinColor = other.SkinColor;
        HairColor = other.HairColor;
        EyeColor = other.EyeColor;
    }
}
