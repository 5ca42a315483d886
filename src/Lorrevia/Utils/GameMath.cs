/*
 * Static helpers shared across the game: vector and angle maths, random choices drawn from one
 * shared seeded stream, and the text forms of numbers, flags, enums and Int2 lists used in save
 * files. Writers and readers come in pairs: Int2ToString and Int2ListToString produce what
 * FastParseInt2 and ParseInt2List read, and every number goes through the invariant culture, so
 * text written under one locale reads back under another. Parsers never throw on bad text but
 * return the caller's default, which XDocHelper relies on for missing attributes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Lorrevia.Utils
{
    /// <summary>
    /// Maths, random picks and the invariant number formats of the save files. Angles are in
    /// radians, counted from +x towards +y.
    /// </summary>
    public static class GameMath
    {
        /// <summary>
        /// Each alias has the value of the name it equals, so parsing "TOP" gives the same value as
        /// "Up"; there are four distinct values, 0 to 3.
        /// </summary>
        public enum Direction
        {
            Up,
            Right,
            Down,
            Left,
            TOP = Up,
            RIGHT = Right,
            BOTTOM = Down,
            LEFT = Left,
        }

        /// <summary>
        /// One stream feeds every random helper here; it starts from FastRandom's fixed default
        /// seed rather than from a clock.
        /// </summary>
        public static FastRandom Random { get; } = new FastRandom();

        public static Int2 DirectionToInt2(this Direction direction)
        {
            // Any value other than Up, Down and Left, including a cast integer outside the enum,
            // falls through to Int2.Right.
            switch (direction)
            {
                case Direction.Up:
                    return Int2.Up;
                case Direction.Down:
                    return Int2.Down;
                case Direction.Left:
                    return Int2.Left;
                default:
                    return Int2.Right;
            }
        }

        public static bool Between(int min, int max, int value) => value >= min && value <= max;

        public static bool Between(float min, float max, float value) => value >= min && value <= max;

        /// <summary>
        /// Arguments come as (min, max, value), not value first: Clamp(0, 10, 12) gives 10.
        /// </summary>
        public static int Clamp(int min, int max, int value) => value < min ? min : value > max ? max : value;

        public static float Clamp(float min, float max, float value) => value < min ? min : value > max ? max : value;

        /// <summary>
        /// Both edges count as inside, on each axis, through Between.
        /// </summary>
        public static bool InsideBounds(Vector2 min, Vector2 max, Vector2 point) => Between(min.x, max.x, point.x) && Between(min.y, max.y, point.y);

        public static bool InsideBounds(Int2 min, Int2 max, Int2 point) => Between(min.x, max.x, point.x) && Between(min.y, max.y, point.y);

        /// <summary>
        /// Atan2 gives radians from -π to π, so (0, -1) gives -π/2 rather than 3π/2.
        /// </summary>
        public static float VectorAngle(Vector2 v) => Mathf.Atan2(v.y, v.x);

        public static float VectorAngle(ref Vector2 v) => Mathf.Atan2(v.y, v.x);

        public static Vector2 VectorFromAngle(float angle, float length = 1f) => new Vector2(Mathf.Cos(angle) * length, Mathf.Sin(angle) * length);

        /// <summary>
        /// Turns from +x towards +y by the angle in radians: (1, 0) turned by π/2 gives about (0,
        /// 1).
        /// </summary>
        public static Vector2 RotateVector(Vector2 v, float angle)
        {
            float cos = Mathf.Cos(angle);
            float sin = Mathf.Sin(angle);
            return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
        }

        /// <summary>
        /// The screen direction nearest an angle, the screen being turned a quarter from the
        /// farm's borders (BorderHelper.GetDirection): the angle 0 (+x) is Up, a quarter turn on
        /// (+y) Left, then Down and Right.
        /// </summary>
        public static Direction AngleTo4Direction(float angle)
        {
            // Rounds to the nearest whole quarter turn: 1.7 divided by π/2 is about 1.08, which
            // rounds to 1, so the result is Left.
            int quarter = Mathf.RoundToInt(angle / (Mathf.PI * 0.5f));
            // C#'s % keeps the sign of the dividend, so -1 % 4 is -1; adding 4 and taking % 4
            // again gives 3, so -π/2 gives Right, and angles beyond a full turn wrap the same way.
            switch ((quarter % 4 + 4) % 4)
            {
                case 0:
                    return Direction.Up;
                case 1:
                    return Direction.Left;
                case 2:
                    return Direction.Down;
                default:
                    return Direction.Right;
            }
        }

        public static float RandomAngle() => Random.NextFloat(Mathf.PI * 2f);

        public static Vector2 RandomVector2(float min, float max) => new Vector2(Random.NextFloat(min, max), Random.NextFloat(min, max));

        /// <summary>
        /// Taking the square root of the uniform draw spreads the points evenly over the disc's
        /// area, where a plain uniform radius would crowd them towards the centre.
        /// </summary>
        public static Vector2 RandomPointInCircle(float radius = 1f) => VectorFromAngle(RandomAngle(), Mathf.Sqrt(Random.NextFloat()) * radius);

        /// <summary>
        /// An empty list gives default(T) instead of throwing.
        /// </summary>
        public static T PickOne<T>(this IList<T> list) => Random.PickOne(list);

        /// <summary> Adds count different items of source, chosen at random, to result. </summary>
        public static void Pick<T>(IList<T> source, int count, List<T> result)
        {
            // Drawing from a copy leaves source untouched and stops any item from being picked
            // twice. Result is appended to, not cleared, and a count above source.Count stops once
            // the copy is empty.
            var left = new List<T>(source);
            for (int i = 0; i < count && left.Count > 0; i++)
            {
                int index = Random.Next(left.Count);
                result.Add(left[index]);
                left.RemoveAt(index);
            }
        }

        public static void Shuffle<T>(this IList<T> list)
        {
            // Walking from the end, each slot swaps with a random slot at or before it, itself
            // included, so an item may stay where it is.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Next(i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }

        /// <summary>
        /// Places a ground-plane point in 3D: its y becomes z and the height is 0.
        /// </summary>
        public static Vector3 _X0Y(this Vector2 v) => new Vector3(v.x, 0f, v.y);

        public static Vector3 _X0Z(this Vector3 v) => new Vector3(v.x, 0f, v.z);

        public static Vector2 _XY(Vector3 v) => new Vector2(v.x, v.y);

        public static Vector2 _XZ(Vector3 v) => new Vector2(v.x, v.z);

        public static Vector3 ToVector3XZ(Vector2 v, float y) => new Vector3(v.x, y, v.y);

        public static string BoolToString(bool value) => value ? "true" : "false";

        public static string IntToString(int value) => value.ToString(CultureInfo.InvariantCulture);

        public static string UIntToString(uint value) => value.ToString(CultureInfo.InvariantCulture);

        public static string LongToString(long value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// The "R" format writes enough digits that ParseFloat reads back the same float.
        /// </summary>
        public static string FloatToString(float value) => value.ToString("R", CultureInfo.InvariantCulture);

        public static string FloatToString(float value, string format) => value.ToString(format, CultureInfo.InvariantCulture);

        public static string EnumToString<T>(T value) => value.ToString();

        /// <summary>
        /// Writes "x,y" with no spaces, so (3, -4) becomes "3,-4".
        /// </summary>
        public static string Int2ToString(Int2 value) => IntToString(value.x) + "," + IntToString(value.y);

        /// <summary>
        /// Items are joined with ';', so [(1,2), (3,-4)] gives "1,2;3,-4"; an empty list gives an
        /// empty string, which ParseInt2List reads back as an empty list.
        /// </summary>
        public static string Int2ListToString(List<Int2> list)
        {
            var sb = new StringBuilder();
            foreach (Int2 value in list)
            {
                if (sb.Length > 0)
                    sb.Append(';');
                sb.Append(Int2ToString(value));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Accepts "1", "0", and true or false in any letter case; null or any other text gives
        /// defaultValue.
        /// </summary>
        public static bool ParseBool(string s, bool defaultValue = false)
        {
            if (s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase))
                return true;
            if (s == "0" || string.Equals(s, "false", StringComparison.OrdinalIgnoreCase))
                return false;
            return defaultValue;
        }

        public static int ParseInt(string s, int defaultValue = 0) => FastParseInt(s, defaultValue);

        public static int FastParseInt(string s, int defaultValue = 0)
        {
            int value;
            // NumberStyles.Integer allows surrounding spaces and a leading sign but no decimal
            // point, so "12.5", an overflowing number or null gives defaultValue.
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static uint FastParseUInt(string s, uint defaultValue = 0)
        {
            uint value;
            // "-1" does not fit a uint, so it gives defaultValue.
            return uint.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static long FastParseLong(string s, long defaultValue = 0)
        {
            long value;
            return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static ulong FastParseULong(string s, ulong defaultValue = 0)
        {
            ulong value;
            return ulong.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static float ParseFloat(string s, float defaultValue = 0f)
        {
            float value;
            // NumberStyles.Float takes a '.' decimal point and an exponent but no thousands
            // separator, so "1,5" gives defaultValue.
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static T ParseEnum<T>(string s, T defaultValue) where T : struct
        {
            T value;
            // Names must match in exact case, and numeric text is also accepted, so "2" gives the
            // enum value 2 even when no member has that value.
            return Enum.TryParse(s, out value) ? value : defaultValue;
        }

        /// <summary> Reads "x,y" as written by Int2ToString. </summary>
        public static Int2 FastParseInt2(string s, Int2 defaultValue = default(Int2))
        {
            // A null string gives an empty array, which fails the length check and returns
            // defaultValue.
            string[] parts = s != null ? s.Split(',') : new string[0];
            int x, y;
            // Exactly two readable parts are needed: "3,-4" gives (3, -4), while "3,4,5", "3" or
            // "a,4" give defaultValue.
            if (parts.Length == 2 && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out x) && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out y))
                return new Int2(x, y);
            return defaultValue;
        }

        public static List<Int2> ParseInt2List(string s)
        {
            var list = new List<Int2>();
            // This check comes first because splitting an empty string would give one empty part,
            // and so one default item.
            if (string.IsNullOrEmpty(s))
                return list;
            // An unreadable part still adds an item, (0, 0), so "1,2;;3,4" gives three entries.
            foreach (string part in s.Split(';'))
                list.Add(FastParseInt2(part));
            return list;
        }
    }
}
