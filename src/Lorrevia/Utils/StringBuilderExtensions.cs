using System.Globalization;
using System.Text;

namespace Lorrevia.Utils
{
    public enum AppendNumberOptions
    {
        None,
        /// <summary> Two digits at least: 5 gives "05". </summary>
        AddLeadingZero,
        /// <summary> "+5" for 5; 0 and negatives as usual. </summary>
        AddSignForPositiveValue,
    }

    public static class StringBuilderExtensions
    {
        public static StringBuilder AppendNumber(this StringBuilder sb, long value, AppendNumberOptions options = AppendNumberOptions.None)
        {
            if (options == AppendNumberOptions.AddSignForPositiveValue && value > 0)
                sb.Append('+');
            if (options == AppendNumberOptions.AddLeadingZero && value >= 0 && value < 10)
                sb.Append('0');
            return sb.Append(value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary> With the given number of decimals, or up to two when not given. </summary>
        public static StringBuilder AppendNumber(this StringBuilder sb, float value, int decimals = -1)
        {
            return sb.Append(value.ToString(decimals < 0 ? "0.##" : "F" + decimals, CultureInfo.InvariantCulture));
        }
    }
}
