/*
 * Marker attribute with no settings; the animal and building definitions tag their timing fields
 * with it so a property drawer can recognize them.
 */
using UnityEngine;

public class TimeUnitsAttribute : PropertyAttribute
{
    public TimeUnitsAttribute()
    {
    }
}
