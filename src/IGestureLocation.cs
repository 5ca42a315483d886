using System;
using System.Collections.Generic;
using Logic.Farm;
using UnityEngine;

/// <summary>
/// A farm or house item a player can gesture at, or sit in one of its slots.
/// </summary>
public interface IGestureLocation
{
    uint Id { get; }
    bool IsSlotted { get; }
    int SlotCount { get; }
    bool IsOccupied { get; }
    Vector3 WorldPosition { get; }
    DecorationSlot GetSlot(int slotIndex);
    IGestureResourceDefinition GetResources();
    event Action<IGestureLocation> OnMovedOrRecycled;
}

/// <summary>
/// The emotes a gesture location plays, one per slot gesture index.
/// </summary>
public interface IGestureResourceDefinition
{
    List<ResourceEmoteDefinition> Emotes { get; }
}
