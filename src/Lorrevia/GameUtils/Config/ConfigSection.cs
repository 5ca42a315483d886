/*
 * A named group of config items that is itself an item, so sections can nest. Items are keyed by
 * their Name. XML reading and writing, defaults and Apply are passed down to every child, and each
 * section adds one element named after itself.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Lorrevia.GameUtils.Config
{
	public class ConfigSection : IConfigItem
	{
		protected string name;
		protected Dictionary<string, IConfigItem> items = new Dictionary<string, IConfigItem>(4);

		public ConfigSection(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		public void AddItem(IConfigItem configItem)
		{
			// Dictionary.Add throws on a duplicate name, so two items in one section can't share a
			// name.
			items.Add(configItem.Name, configItem);
		}

		public IConfigItem GetItem(string name)
		{
			IConfigItem item;
			if (items.TryGetValue(name, out item))
			{
				return item;
			}
			return null;
		}

		/// <summary>
		/// Only nested sections are visited because parameters have no gather step, so subclasses
		/// override this to copy live values into their parameters.
		/// </summary>
		protected virtual void Gather()
		{
			foreach (KeyValuePair<string, IConfigItem> item in items)
			{
				if (item.Value is ConfigSection)
				{
					(item.Value as ConfigSection).Gather();
				}
			}
		}

		public virtual void Apply()
		{
			foreach (IConfigItem item in items.Values)
			{
				item.Apply();
			}
		}

		public ConfigSection GetSectionItem(string name)
		{
			return GetItem(name) as ConfigSection;
		}

		public ConfigParameter<T> GetItem<T>(string name)
		{
			// Returns null when the name is missing or the stored item has a different T, for
			// example asking GetItem<int> for a float parameter.
			return GetItem(name) as ConfigParameter<T>;
		}

		public virtual void FromXml(XElement xe)
		{
			XElement xConfig = xe.Element(Name);
			if (xConfig != null)
			{
				foreach (IConfigItem item in items.Values)
				{
					item.FromXml(xConfig);
				}
			}
			else
			{
				// When this section has no element, all its items go back to their defaults rather
				// than keeping stale values.
				SetDefaults();
			}
		}

		public virtual void ToXml(XElement xe)
		{
			XElement xConfig = new XElement(Name);

			foreach (IConfigItem item in items.Values)
			{
				item.ToXml(xConfig);
			}

			xe.Add(xConfig);
		}

		public virtual void SetDefaults()
		{
			foreach (IConfigItem item in items.Values)
			{
				item.SetDefaults();
			}
		}
	}
}
