/*
 * Extension methods that read and write typed attributes on XML elements, converting through
 * GameMath's invariant-culture writers and parsers. Each Parse method looks the attribute up with
 * a null default, so a missing attribute and unreadable text both give the caller's default. Each
 * Set method writes text that the matching Parse method reads back.
 */
using System;
using System.Xml.Linq;
using UnityEngine;

namespace Lorrevia.Utils
{
    /// <summary>
    /// Attributes of the save files' XML elements, in the invariant formats of GameMath; a missing
    /// or unreadable attribute gives the default.
    /// </summary>
    public static class XDocHelper
    {
        public static bool HasAttribute(this XElement xe, string name) => xe.Attribute(name) != null;

        public static string GetAttribute(this XElement xe, string name, string defaultValue = "")
        {
            XAttribute attribute = xe.Attribute(name);
            return attribute != null ? attribute.Value : defaultValue;
        }

        /// <summary>
        /// Passing null rather than "" as the lookup default makes an absent attribute fail
        /// TryParse, so FastParseInt returns defaultValue.
        /// </summary>
        public static int ParseIntAttribute(this XElement xe, string name, int defaultValue = 0) => GameMath.FastParseInt(GetAttribute(xe, name, null), defaultValue);

        public static uint ParseUIntAttribute(this XElement xe, string name, uint defaultValue = 0) => GameMath.FastParseUInt(GetAttribute(xe, name, null), defaultValue);

        public static long ParseLongAttribute(this XElement xe, string name, long defaultValue = 0) => GameMath.FastParseLong(GetAttribute(xe, name, null), defaultValue);

        public static float ParseFloatAttribute(this XElement xe, string name, float defaultValue = 0f) => GameMath.ParseFloat(GetAttribute(xe, name, null), defaultValue);

        public static T ParseEnumAttribute<T>(this XElement xe, string name, T defaultValue = default(T)) where T : struct => GameMath.ParseEnum(GetAttribute(xe, name, null), defaultValue);

        public static Vector3 ParseVector3Attribute(this XElement xe, string name)
        {
            // A missing attribute gives "", which splits into one part and so returns
            // Vector3.zero; with three parts, an unreadable part becomes 0 while the others keep
            // their values.
            string[] parts = GetAttribute(xe, name).Split(',');
            if (parts.Length != 3)
                return Vector3.zero;
            return new Vector3(GameMath.ParseFloat(parts[0]), GameMath.ParseFloat(parts[1]), GameMath.ParseFloat(parts[2]));
        }

        /// <summary>
        /// SetAttributeValue replaces any existing attribute of that name, and a null value removes
        /// it.
        /// </summary>
        public static void SetAttribute(this XElement xe, string name, string value) => xe.SetAttributeValue(name, value);

        public static void SetIntAttribute(this XElement xe, string name, int value) => SetAttribute(xe, name, GameMath.IntToString(value));

        public static void SetUIntAttribute(this XElement xe, string name, uint value) => SetAttribute(xe, name, GameMath.UIntToString(value));

        public static void SetFloatAttribute(this XElement xe, string name, float value) => SetAttribute(xe, name, GameMath.FloatToString(value));

        public static void SetEnumAttribute<T>(this XElement xe, string name, T value) where T : struct => SetAttribute(xe, name, value.ToString());

        /// <summary>
        /// Writes "x,y,z" with round-trip floats, the form ParseVector3Attribute splits.
        /// </summary>
        public static void SetVector3Attribute(this XElement xe, string name, Vector3 value) => SetAttribute(xe, name, GameMath.FloatToString(value.x) + "," + GameMath.FloatToString(value.y) + "," + GameMath.FloatToString(value.z));
    }
}
