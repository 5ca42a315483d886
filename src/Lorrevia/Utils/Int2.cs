/*
 * An integer pair with value equality, used as grid coordinates and offsets; it converts to and
 * from Unity's Vector2 and maps unit offsets to borders. Operators work per component, and ==,
 * Equals and GetHashCode agree, so it can serve as a dictionary key.
 */
using System;
using UnityEngine;

namespace Lorrevia.Utils
{
    /// <summary>
    /// A pair of ints (tiles, chunks, sizes), compared and hashed by value.
    /// </summary>
    [Serializable]
    public struct Int2 : IEquatable<Int2>
    {
        public int x;
        public int y;

        public Int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static Int2 Zero => new Int2(0, 0);
        public static Int2 One => new Int2(1, 1);
        public static Int2 Up => new Int2(0, 1);
        public static Int2 Down => new Int2(0, -1);
        public static Int2 Left => new Int2(-1, 0);
        public static Int2 Right => new Int2(1, 0);

        public int SumAbsCoords => Math.Abs(x) + Math.Abs(y);
        public int MaxAbsCoord => Math.Max(Math.Abs(x), Math.Abs(y));

        public Vector2 ToVector2() => new Vector2(x, y);

        /// <summary> The border a unit offset points to (as Helpers.GetBorderOffset), else null. </summary>
        public Border? GetBorder()
        {
            // Only the four unit offsets match; (1, 1) or (0, 2) give null.
            if (this == Up)
                return Border.Top;
            if (this == Down)
                return Border.Bottom;
            if (this == Left)
                return Border.Left;
            if (this == Right)
                return Border.Right;
            return null;
        }

        public static Int2 Max(Int2 a, Int2 b) => new Int2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        public static Int2 Min(Int2 a, Int2 b) => new Int2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));

        public static Int2 operator +(Int2 a, Int2 b) => new Int2(a.x + b.x, a.y + b.y);
        public static Int2 operator -(Int2 a, Int2 b) => new Int2(a.x - b.x, a.y - b.y);
        public static Int2 operator -(Int2 a) => new Int2(-a.x, -a.y);
        public static Int2 operator *(Int2 a, Int2 b) => new Int2(a.x * b.x, a.y * b.y);
        public static Int2 operator *(Int2 a, int b) => new Int2(a.x * b, a.y * b);
        public static Int2 operator *(int a, Int2 b) => new Int2(a * b.x, a * b.y);
        /// <summary>
        /// Integer division truncates towards zero in each component: (-3, 5) / 2 gives (-1, 2).
        /// </summary>
        public static Int2 operator /(Int2 a, int b) => new Int2(a.x / b, a.y / b);
        public static Int2 operator /(Int2 a, Int2 b) => new Int2(a.x / b.x, a.y / b.y);
        public static Vector2 operator *(Int2 a, float b) => new Vector2(a.x * b, a.y * b);
        public static bool operator ==(Int2 a, Int2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Int2 a, Int2 b) => !(a == b);

        public static implicit operator Vector2(Int2 value) => new Vector2(value.x, value.y);
        /// <summary>
        /// The cast truncates towards zero, so (1.7, -1.7) becomes (1, -1), not (1, -2).
        /// </summary>
        public static explicit operator Int2(Vector2 value) => new Int2((int)value.x, (int)value.y);

        public bool Equals(Int2 other) => this == other;
        /// <summary>
        /// A boxed Int2 compares by value; null or any other type is unequal.
        /// </summary>
        public override bool Equals(object obj) => obj is Int2 && this == (Int2)obj;
        /// <summary>
        /// Each coordinate is multiplied by a different large constant before the XOR, so swapping
        /// x and y generally changes the hash; unchecked lets the products wrap instead of
        /// throwing.
        /// </summary>
        public override int GetHashCode() => unchecked(x * 73856093 ^ y * 19349663);
        public override string ToString() => "(" + x + ", " + y + ")";
    }
}
