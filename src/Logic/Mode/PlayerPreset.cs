/*
 * Stores a named combination of avatar and farmhand choice. Every constructor, and Rename, replace
 * a null or empty name with the localized DefaultPresetName text. ParseXml and ParseJson rebuild a
 * preset and substitute default parts for any that are absent.
 */
using Lorrevia.Utils;
using System.Xml.Linq;
using UnityEngine;

using Newtonsoft.Json.Linq;

namespace Logic.Mode
{
	public class PlayerPreset
	{
		private const string DefaultPresetName = "DefaultPresetName";
		private string name;
		private PlayerAvatar avatar;
		private FarmhandSelection farmhand;

		public PlayerPreset(
			PlayerAvatar avatar,
			FarmhandSelection farmhand,
			string name = null)
		{
            
			if (string.IsNullOrEmpty(name))
			{
				name = Localization.Get("DefaultPresetName", true);
			}
			this.name = name;
			this.avatar = avatar;
			this.farmhand = farmhand;
		}

		/// <summary>
		/// Builds a new avatar and farmhand from the other preset's parts. The other preset's name
		/// is not copied: the argument, or the default, is used instead.
		/// </summary>
		public PlayerPreset(PlayerPreset preset, string name = null)
		{
			if (string.IsNullOrEmpty(name))
			{
				name = Localization.Get("DefaultPresetName", true);
			}
			this.name = name;
			this.avatar = new PlayerAvatar(preset.avatar);
			this.farmhand = new FarmhandSelection(preset.farmhand);
		}

		public PlayerPreset(string name = null)
		{
			if (string.IsNullOrEmpty(name))
			{
				name = Localization.Get("DefaultPresetName", true);
			}
			this.name = name;
			this.avatar = new PlayerAvatar();
			this.farmhand = new FarmhandSelection();
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public PlayerAvatar Avatar
		{
			get
			{
				return this.avatar;
			}
		}

		public FarmhandSelection Farmhand
		{
			get
			{
				return this.farmhand;
			}
		}

		public void Rename(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				name = Localization.Get("DefaultPresetName", true);
			}
			this.name = name;
		}

		public JObject ToJson()
		{
			JObject jObject = new JObject();
			jObject.Add("name", this.name);
			jObject.Add("Avatar", avatar.ToJson());
			jObject.Add("Farmhand", farmhand.ToJson());

            return jObject;
		}

		/// <summary>
		/// A null element gives a preset with the default name and default parts.
		/// </summary>
		public static PlayerPreset ParseXml(XElement xe)
		{
			if (xe == null)
			{
				return new PlayerPreset(null as string);
			}
			string name = XDocHelper.GetAttribute(xe, "name");
			PlayerAvatar playerAvatar = null;
			FarmhandSelection fmSelect = null;
			XElement xElement = xe.Element("Avatar");
			if (xElement != null)
			{
				playerAvatar = PlayerAvatar.Parse(xElement);
			}
			XElement xElement2 = xe.Element("Farmhand");
			if (xElement2 != null)
			{
				fmSelect = FarmhandSelection.FromXml(xElement2);
			}
			if (playerAvatar == null)
			{
				playerAvatar = new PlayerAvatar();
			}
			if (xElement2 == null)
			{
				fmSelect = new FarmhandSelection();
			}
			// A blank name read here is replaced by the localized default inside the constructor.
			return new PlayerPreset(playerAvatar, fmSelect, name);
		}

		/// <summary>
		/// ToJson nests the avatar's JSON under "Avatar", and that object itself holds "Avatar",
		/// "Vehicle" and "Pet", which PlayerAvatar.ParseJson expects.
		/// </summary>
		public static PlayerPreset ParseJson(JObject json)
		{
			if(json == null)
			{
				return new PlayerPreset(null as string);
			}
			string name = json.GetAttribute("name", string.Empty);
			PlayerAvatar playerAvatar = null;
			FarmhandSelection fmSelect = null;
			JObject avatarJson = json.GetValue("Avatar") as JObject;
			if (avatarJson != null)
			{
				playerAvatar = PlayerAvatar.ParseJson(avatarJson);
			}
			JObject farmhandJson = json.GetValue("Farmhand") as JObject;
			if (farmhandJson != null)
			{
				fmSelect = FarmhandSelection.FromJson(farmhandJson);
			}
			if (playerAvatar == null)
			{
				playerAvatar = new PlayerAvatar();
			}
			if (farmhandJson == null)
			{
				fmSelect = new FarmhandSelection();
			}
			return new PlayerPreset(playerAvatar, fmSelect, name);
		}
	}
}
