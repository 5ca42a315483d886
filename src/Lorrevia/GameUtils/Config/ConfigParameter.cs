/*
 * Holds one typed setting with a default value, and hands conversion to and from an XML element to
 * an IValueParser.
 */
using System.Xml.Linq;

namespace Lorrevia.GameUtils.Config
{
	public class ConfigParameter<T> : IConfigItem
	{
		private T value;
		private T defaultValue;

		private IValueParser<T> parser;
		private string name;

		public ConfigParameter(string name, T defaultValue, IValueParser<T> parser)
		{
			this.defaultValue = defaultValue;
			value = defaultValue;
			this.name = name;
			this.parser = parser;
		}

		public string Name
		{
			get { return name; }
		}

		public T Value
		{
			get { return value; }
			set { this.value = value; }
		}

		/// <summary>
		/// A bare value has nothing to apply; the owning sections act on it in their own Apply.
		/// </summary>
		public void Apply()
		{
		}

		public void SetDefaults()
		{
			value = defaultValue;
		}

		public void ToXml(XElement parent)
		{
			XElement xe = new XElement(name);
			parser.ToXml(xe, value);
			parent.Add(xe);
		}

		public void FromXml(XElement parent)
		{
			XElement xe = parent.Element(name);
			// A missing element leaves the current value unchanged, while a present one is parsed
			// with defaultValue handed to the parser.
			if (xe != null)
			{
				value = parser.Parse(xe, defaultValue);
			}
		}
	}
}
