/*
 * Persists a tree of config sections as one XML file through the storage manager. Load resets
 * every item to its defaults and then posts a read, after which OnConfigLoaded applies the values
 * and calls the optional callback. Save gathers live values into the items and then posts a write.
 * The storage overload used depends on whether a player index was given. The file has a root
 * element named after this object with one child per item: a file object named Settings holding
 * General and Graphics sections gives
 * <Settings><General>…</General><Graphics>…</Graphics></Settings>.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using Lorrevia.Game.Storage;
using Lorrevia.Utils;
using UnityEngine;

namespace Lorrevia.GameUtils.Config
{
	public class ConfigFile : ConfigSection
	{
		private string filename;
		/// <summary>
		/// Set only in OnConfigLoaded and never cleared here.
		/// </summary>
		protected bool configLoaded;

		private PlayerIndex? playerIndex = null;

		public ConfigFile(string filename, string name) : base(name)
		{
			this.filename = filename;
		}

		public ConfigFile(string filename, string name, PlayerIndex playerIndex) : this(filename, name)
		{
			this.playerIndex = playerIndex;
		}

		public bool ConfigLoaded
		{
			get { return configLoaded; }
		}

		public void Load(Action configLoaded = null)
		{
			// Resetting first means a missing file, or a missing element inside it, leaves the
			// default values in place.
			SetDefaults();

			if (playerIndex == null)
				StorageManager.Instance.Post(loadData, configLoaded, OnConfigLoaded);
			else
				StorageManager.Instance.Post(playerIndex.Value, loadData_Player, configLoaded, OnConfigLoaded);
		}

		/// <summary>
		/// Treats parameters as the optional Action passed to Load. Apply runs and the flag is set
		/// even when ex is non-null.
		/// </summary>
		private void OnConfigLoaded(object parameters, Exception ex)
		{
			Apply();
			configLoaded = true;
			Action configLoadedDelegate = parameters as Action;
			if (configLoadedDelegate != null)
				configLoadedDelegate();
		}

		public void Save()
		{
			Gather();

			if (playerIndex == null)
				StorageManager.Instance.Post(saveData);
			else
				StorageManager.Instance.Post(playerIndex.Value, saveData_Player);
		}

		private void loadData_Player(IStorageFile container, object parameters, Future<string> debugInfo)
		{
			loadData(container, parameters);
		}

		private void loadData(IStorageFile container, object parameters)
		{
			if (container == null) return;
			// When the file is absent nothing is read, so every item keeps its default.
			if (container.FileExists(filename))
			{
				try
				{
					using (Stream file = container.OpenFile(filename, FileMode.Open))
					{
						XDocument xml;
						xml = XDocument.Load(XmlReader.Create(file));
						foreach (IConfigItem cfgItem in items.Values)
						{
							// Each item looks up its own child under the root, so the root's own
							// name is never checked.
							cfgItem.FromXml(xml.Root);
						}
						file.Close();
					}
				} catch (Exception e)
				{
					// On a parse error, items already read keep their new values and the rest keep
					// their defaults.
					Debug.LogError(e);
				}				
			}
		}


		private void saveData_Player(IStorageFile container, object parameters, Future<string> debugInfo)
		{
			saveData(container, parameters);
		}

		private void saveData(IStorageFile container, object parameters)
		{
			if (container == null) return;
			try
			{
				XDocument xml = new XDocument();

				// The root takes this object's name, and each item writes its own child under it,
				// which matches what loadData expects to find under the root.
				XElement xConfig = new XElement(name);

				foreach (IConfigItem cfgItem in items.Values)
				{
					cfgItem.ToXml(xConfig);
				}

				xml.Add(xConfig);
				
				// FileMode.Create truncates any previous file.
				using (Stream fileStream = container.OpenFile(filename, FileMode.Create))
				{
					XmlWriterSettings settings = new XmlWriterSettings();
					settings.OmitXmlDeclaration = true;
					settings.Indent = true;

					using (XmlWriter writer = XmlWriter.Create(fileStream, settings))
					{
						xml.Save(writer);
						writer.Close();
					}
					
					fileStream.Close();
				}

			}
			catch (Exception ioe)
			{
				Debug.LogError(ioe.Message);
			}
		}
	}
}
