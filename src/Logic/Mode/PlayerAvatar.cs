/*
 * Groups a player's character, vehicle and pet selections and moves them between memory, JSON, XML
 * and the network stream. Every format handles the parts in the same order: character, vehicle,
 * pet. Both parsers replace a part whose element or object is missing with a freshly constructed
 * default. Read must consume the stream in the order Write produced it.
 */
using System.Xml.Linq;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Networking;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Logic.Mode
{
	public class PlayerAvatar
	{
		private CharacterSelection selection;
		private VehicleSelection vehicleSelection;
		private PetSelection petSelection;

		public PlayerAvatar()
		{
			this.selection = new CharacterSelection();
			this.vehicleSelection = new VehicleSelection();
			this.petSelection = new PetSelection();
		}

		/// <summary>
		/// Builds each part through that part's own constructor from the other avatar's part, so
		/// the new avatar does not share the other avatar's part objects.
		/// </summary>
		public PlayerAvatar(PlayerAvatar otherAvatar)
		{
			this.selection = new CharacterSelection(otherAvatar.selection);
			this.vehicleSelection = new VehicleSelection(otherAvatar.vehicleSelection);
			this.petSelection = new PetSelection(otherAvatar.petSelection);
		}

		/// <summary>
		/// Used by Read, Parse and ParseJson to take already built parts as they are.
		/// </summary>
		private PlayerAvatar(CharacterSelection selection, VehicleSelection vehicleSelection, PetSelection petSelection)
		{
			this.selection = selection;
			this.vehicleSelection = vehicleSelection;
			this.petSelection = petSelection;
		}

		public CharacterSelection Selection
		{
			get
			{
				return this.selection;
			}
		}

		public VehicleSelection VehicleSelection
		{
			get
			{
				return this.vehicleSelection;
			}
		}

		public PetSelection PetSelection
		{
			get
			{
				return this.petSelection;
			}
		}

		public JObject ToJson()
		{
			JObject jObject = new JObject();
			jObject.Add("Avatar", this.selection.ToJson());
			jObject.Add("Vehicle", this.vehicleSelection.ToJson());
			jObject.Add("Pet", this.petSelection.ToJson());

			return jObject;
		}

		/// <summary>
		/// This order must stay in step with Read; changing one side alone shifts every field that
		/// follows.
		/// </summary>
		public void Write(NetworkWriter writer)
		{
			this.selection.Write(writer);
			this.vehicleSelection.Write(writer);
			this.petSelection.Write(writer);
		}

		public static PlayerAvatar Read(NetworkReader reader)
		{
			CharacterSelection selection = CharacterSelection.Read(reader);
			VehicleSelection vehicleSelection = global::VehicleSelection.Read(reader);
			PetSelection petSelection = global::PetSelection.Read(reader);
			return new PlayerAvatar(selection, vehicleSelection, petSelection);
		}

		/// <summary>
		/// Expects an element whose children are Avatar, Vehicle and Pet. PlayerPreset passes its
		/// own Avatar element, so the character data sits in an Avatar nested inside an Avatar.
		/// </summary>
		public static PlayerAvatar Parse(XElement xe)
		{
			XElement xElement = xe.Element("Avatar");
			CharacterSelection selection = null;
			if (xElement == null)
			{
				selection = new CharacterSelection();
			}
			else
			{
				selection = CharacterSelection.FromXml(xElement);
			}
			XElement xElement2 = xe.Element("Vehicle");
			VehicleSelection vehicleSelection = null;
			if (xElement2 == null)
			{
				vehicleSelection = new VehicleSelection();
			}
			else
			{
				vehicleSelection = global::VehicleSelection.FromXml(xElement2);
			}
			XElement xElement3 = xe.Element("Pet");
			PetSelection petSelection = null;
			if (xElement3 == null)
			{
				petSelection = new PetSelection();
			}
			else
			{
				petSelection = global::PetSelection.FromXml(xElement3);
			}
			PlayerAvatar playerAvatar = new PlayerAvatar(selection, vehicleSelection, petSelection);
			return playerAvatar;
		}

		/// <summary>
		/// Reads the same three keys that ToJson writes; a key that is absent or not an object
		/// yields a default part.
		/// </summary>
		public static PlayerAvatar ParseJson(JObject json)
		{
			JObject avatarJson = json.GetValue("Avatar") as JObject;
			CharacterSelection selection = null;
			if (avatarJson == null)
			{
				selection = new CharacterSelection();
			}
			else
			{
				selection = CharacterSelection.FromJson(avatarJson);
			}
			JObject vehicleJson = json.GetValue("Vehicle") as JObject;
			VehicleSelection vehicleSelection = null;
			if (vehicleJson == null)
			{
				vehicleSelection = new VehicleSelection();
			}
			else
			{
				vehicleSelection = global::VehicleSelection.FromJson(vehicleJson);
			}
			JObject petJson = json.GetValue("Pet") as JObject;
			PetSelection petSelection = null;
			if (petJson == null)
			{
				petSelection = new PetSelection();
			}
			else
			{
				petSelection = global::PetSelection.FromJson(petJson);
			}
			PlayerAvatar playerAvatar = new PlayerAvatar(selection, vehicleSelection, petSelection);
			return playerAvatar;
		}
	}
}
