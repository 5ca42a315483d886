using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lorrevia.Utils
{
    /// <summary>
    /// Simple JSON attribute getter functionality.
    /// Mostly the functions retrun a value from 
    /// the given JSON object for the specified property
    /// name or return the provided default value.
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Gets the string from a json object or returns the defaultValue if not found
        /// </summary>
        public static string GetAttribute(this JObject json, string strAttr, string defaultValue = "")
        {
            // A null object returns defaultValue instead of throwing, so callers can pass an
            // optional nested object straight in.
            if (json == null)
                return defaultValue;

            JProperty prop = json.Property(strAttr);
            // A property that is present but holds JSON null yields null, not defaultValue.
            return (prop != null) ? (string)prop.Value : defaultValue;
        }

        public static JValue GetAttributeValue(this JObject json, string strAttr)
        {
            if (json == null)
                return null;

            JProperty prop = json.Property(strAttr);
            // Objects and arrays are not JValue, so they come back as null, and the Parse* readers
            // below treat them like a missing property.
            return (prop != null) ? prop.Value as JValue : null;

        }

        /// <summary>
        /// Gets the attribute as enum type.
        /// </summary>
        public static T ParseEnumAttribute<T>(this JObject json, string attr) where T : struct, IConvertible
        {
            // default(T) is the enum's zero value.
            return ParseEnumAttribute(json, attr, default(T));
        }
        public static T ParseEnumAttribute<T>(this JObject json, string attr, T defaultValue) where T : struct, IConvertible
        {
            string enumString = GetAttribute(json, attr, string.Empty);
            return GameMath.ParseEnum(enumString, defaultValue);
        }

        /// <summary>
        /// Gets the int property for the given name from a json object or returns the defaultValue when not found
        /// </summary>
        public static int ParseIntAttribute(this JObject json, string strAttr, int defaultValue = 0)
        {
            JValue val = GetAttributeValue(json, strAttr);
            if (val == null) return defaultValue;
            // Integer tokens box an Int64. Narrowing to int keeps only the low 32 bits, so
            // 4294967297 reads as 1. Other token types take the string path.
            if (val.Type == JTokenType.Integer)
                return (int)((Int64)val.Value); //already an int in the json dictionary or JValue not initialized from string to long but it has the int value
            else return GameMath.FastParseInt((string)val, defaultValue); //parse the string
        }

        /// <summary>
        /// Gets the ulong.
        /// </summary>
        public static ulong ParseULongAttribute(this JObject json, string strAttr, ulong defaultValue = 0UL)
        {
            // The value is always read as text first, so numeric tokens are converted to a string
            // before parsing.
            string ulongSTR = GetAttribute(json, strAttr, string.Empty);
            return GameMath.FastParseULong(ulongSTR, defaultValue);
        }

        public static long ParseLongAttribute(this JObject json, string strAttr, long defaultValue = 0)
        {
            JValue val = GetAttributeValue(json, strAttr);
            if (val == null) return defaultValue;
            // Integer tokens box an Int64, so this unboxes exactly.
            if (val.Type == JTokenType.Integer) return (long)val.Value;
            else return GameMath.FastParseLong((string)val, defaultValue);
        }

        public static uint ParseUIntAttribute(this JObject json, string strAttr, uint defaultValue = 0)
        {
            JValue val = GetAttributeValue(json, strAttr);
            if (val == null) return defaultValue;
            // Narrowing from Int64 wraps, so -1 reads as 4294967295.
            if (val.Type == JTokenType.Integer)
                return (uint)((Int64)val.Value); //already an int in the json dictionary or JValue not initialized from string to long but it has the int value
            else return GameMath.FastParseUInt((string)val, defaultValue); //parse the string
        }

        /// <summary>
        /// Gets the bool property for the given name from a json object or returns the defaultValue when not found
        /// </summary>
        public static bool ParseBoolAttribute(this JObject json, string strAttr, bool defaultValue = false)
        {
            // Bool, float and Int2 are read as text and handed to GameMath, so missing or
            // unparsable values come back as defaultValue.
            string s = GetAttribute(json, strAttr, string.Empty);
            return GameMath.ParseBool(s, defaultValue);
        }

        /// <summary>
        /// Parses the property of the given name as float or returns the defaultValue if not found or 0.0f when missing default value
        /// </summary>
        public static float ParseFloatAttribute(this JObject json, string strAttr, float defaultValue = 0.0f)
        {
            string floatString = GetAttribute(json, strAttr, string.Empty);
            return GameMath.ParseFloat(floatString, defaultValue);

        }

        /// <summary>
        /// Parses the property of the given name as Int2 or returns the defaultValue if not found
        /// </summary>
        public static Int2 ParseInt2Attribute(this JObject json, string strAttr, Int2 defaultValue)
        {
            string strInt2 = GetAttribute(json, strAttr, string.Empty);
            return GameMath.FastParseInt2(strInt2, defaultValue);
        }

        /// <summary>
        /// With no default given, the result for a missing or bad value is whatever FastParseInt2
        /// returns.
        /// </summary>
        public static Int2 ParseInt2Attribute(this JObject json, string strAttr)
        {
            string strInt2 = GetAttribute(json, strAttr, string.Empty);
            return GameMath.FastParseInt2(strInt2);
        }

        public static void SetBoolAttribute(this JObject json, string strAttr, bool value)
        {
            // JObject.Add throws if strAttr already exists, so each Set* may run only once per
            // name on a non-null object. Every Set* stores a string, which the Parse* readers
            // accept.
            json.Add(strAttr, GameMath.BoolToString(value));
        }

        public static void SetInt2Attribute(this JObject json, string attrName, Int2 attrValue)
        {
            json.Add(attrName, GameMath.Int2ToString(attrValue));
        }

        public static void SetFloatAttribute(this JObject json, string attrName, float attrValue)
        {
            json.Add(attrName, GameMath.FloatToString(attrValue));
        }

        public static void SetEnumAttribute<T>(this JObject json, string attrName, T attrValue) where T : struct, IConvertible
        {
            json.Add(attrName, GameMath.EnumToString(attrValue));
        }


        public static void SetInt2ListAttribute(this JObject json, string attrName, List<Int2> list)
        {
            json.Add(attrName, GameMath.Int2ListToString(list));
        }

        public static List<Int2> ParseInt2ListAttribute(this JObject json, string strAttr)
        {
            string strInt2List = GetAttribute(json, strAttr, string.Empty);
            return GameMath.ParseInt2List(strInt2List);
        }


        //JsonTextWriter methods
        public static void AddProperty(this JsonTextWriter writer, string attrName, string value)
        {
            // Every overload writes its value as a string through GameMath, so numbers appear
            // quoted. The writer must be inside an object.
            writer.WritePropertyName(attrName);
            writer.WriteValue(value);
        }

        public static void AddProperty(this JsonTextWriter writer, string attrName, Int2 value)
        {
            writer.WritePropertyName(attrName);
            writer.WriteValue(GameMath.Int2ToString(value));
        }

        public static void AddProperty(this JsonTextWriter writer, string attrName, bool value)
        {
            writer.WritePropertyName(attrName);
            writer.WriteValue(GameMath.BoolToString(value));
        }

        public static void AddProperty(this JsonTextWriter writer, string attrName, int value)
        {
            writer.WritePropertyName(attrName);
            writer.WriteValue(GameMath.IntToString(value));
        }

        public static void AddProperty(this JsonTextWriter writer, string attrName, uint value)
        {
            writer.WritePropertyName(attrName);
            writer.WriteValue(GameMath.UIntToString(value));
        }

        public static void AddProperty(this JsonTextWriter writer, string attrName, long value)
        {
            writer.WritePropertyName(attrName);
            writer.WriteValue(GameMath.LongToString(value));
        }
    }
}
