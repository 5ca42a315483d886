/*
 * Describes one tile's starting setup: whether it is valid, whether it is a slope, its height,
 * whether it is plowed, and an optional starting item with its rotation.
 */
using System;
using UnityEngine;

[Serializable]
public class TileDefinition
{
    public bool IsValid;
    public bool IsSlope;
    public float Height;
    public bool Plow;
    public FarmItemDefinition StartItem;
    public int StartItemRotation;

    public TileDefinition(bool isValid, bool isSlope, float height, bool plow, FarmItemDefinition startItem, int startItemRotation)
    {
        IsValid = isValid;
        IsSlope = isSlope;
        Height = height;
        Plow = plow;
        StartItem = startItem;
        StartItemRotation = startItemRotation;
    }
}
