using System.Xml.Linq;

namespace Lorrevia.GameUtils.Config
{
    /// <summary>
    /// A config value or section, read from and written to its element under a parent element.
    /// </summary>
    public interface IConfigItem
    {
        string Name { get; }
        void Apply();
        void SetDefaults();
        void ToXml(XElement parent);
        void FromXml(XElement parent);
    }

    /// <summary>
    /// Turns a value into an element's content and back.
    /// </summary>
    public interface IValueParser<T>
    {
        /// <summary>
        /// Content that does not parse gives defaultValue.
        /// </summary>
        T Parse(XElement element, T defaultValue);
        void ToXml(XElement element, T value);
    }
}
