/*
 * Seasons as single bits that combine into masks, plus the list of seasonal events.
 */
using UnityEngine;

/// <summary>
/// Spring 1, Summer 2, Fall 4 and Winter 8 each take one bit, so Any, 15, is all four OR'd
/// together.
/// </summary>
public enum Season { None=0, Spring=1, Summer=2, Fall=4, Winter=8, Any = 15 };

/// <summary>
/// Events count up from None at 0; Count is 21.
/// </summary>
public enum SeasonalEvents
{
    None,
    Easter,
    Halloween,
    StPatricks,
    Hanami,
    StValentine,
    Xmas,
    Solstice,
    Summer,
    FishingContest,
    MusicFestival,
    Lunar,
    Archaeology,
    Celtic,
    Steampunk,
    Snow,
    Relax,
    Aquatic,
    Alchemy,
    Earth,
    Anniversary,
    Count
}
