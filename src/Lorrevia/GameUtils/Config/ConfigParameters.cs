/*
 * Builds ConfigParameter<T> objects for bool, int, float, string and Int2 values, each paired with
 * a TextParser that turns an element's text into a value and back. Numbers are parsed and written
 * with the invariant culture, so a saved file reads the same whatever the machine's locale. Bad
 * text never stops loading: the parser hands back the default it is given.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using Lorrevia.Utils;

namespace Lorrevia.GameUtils.Config
{
    /// <summary>
    /// Parameters of the value types a config holds, written as invariant-culture text ("x,y" for
    /// an Int2).
    /// </summary>
    public static class ConfigParameter
    {
        /// <summary>
        /// Adapts a pair of string functions to IValueParser; the parse function sees the element's
        /// whole text content, and formatting replaces that content.
        /// </summary>
        private class TextParser<T> : IValueParser<T>
        {
            private readonly Func<string, T> parse;
            private readonly Func<T, string> format;

            public TextParser(Func<string, T> parse, Func<T, string> format)
            {
                this.parse = parse;
                this.format = format;
            }

            public T Parse(XElement element, T defaultValue)
            {
                // Only FormatException and OverflowException fall back to the default, so "abc" or
                // "99999999999" for an int gives defaultValue; any other exception the parse
                // function throws passes to the caller.
                try
                {
                    return parse(element.Value);
                }
                catch (FormatException)
                {
                    return defaultValue;
                }
                catch (OverflowException)
                {
                    return defaultValue;
                }
            }

            public void ToXml(XElement element, T value)
            {
                element.Value = format(value);
            }
        }

        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public static ConfigParameter<bool> CreateBoolParameter(string name, bool defaultValue)
        {
            return new ConfigParameter<bool>(name, defaultValue, new TextParser<bool>(bool.Parse, v => v.ToString()));
        }

        public static ConfigParameter<int> CreateIntParameter(string name, int defaultValue)
        {
            return new ConfigParameter<int>(name, defaultValue, new TextParser<int>(s => int.Parse(s, Invariant), v => v.ToString(Invariant)));
        }

        public static ConfigParameter<float> CreateFloatParameter(string name, float defaultValue)
        {
            // The round-trip "R" format writes enough digits that parsing the saved text gives
            // back the same float.
            return new ConfigParameter<float>(name, defaultValue, new TextParser<float>(s => float.Parse(s, Invariant), v => v.ToString("R", Invariant)));
        }

        public static ConfigParameter<string> CreateStringParameter(string name, string defaultValue)
        {
            // A null value is written as empty text, and reading returns the text unchanged, so a
            // null string comes back as an empty string.
            return new ConfigParameter<string>(name, defaultValue, new TextParser<string>(s => s, v => v ?? string.Empty));
        }

        public static ConfigParameter<Int2> CreateInt2Parameter(string name, Int2 defaultValue)
        {
            return new ConfigParameter<Int2>(name, defaultValue, new TextParser<Int2>(ParseInt2, v => v.x.ToString(Invariant) + "," + v.y.ToString(Invariant)));
        }

        /// <summary>
        /// "3,4" gives Int2(3, 4), and "3, 4" also parses because int.Parse allows surrounding
        /// spaces; "3" or "1,2,3" throws FormatException, which TextParser.Parse turns into the
        /// default.
        /// </summary>
        private static Int2 ParseInt2(string text)
        {
            string[] parts = text.Split(',');
            if (parts.Length != 2)
            {
                throw new FormatException("Int2 needs two numbers: " + text);
            }
            return new Int2(int.Parse(parts[0], Invariant), int.Parse(parts[1], Invariant));
        }
    }
}
