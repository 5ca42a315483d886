/*
 * Represents an appliance placed in one slot of a house decoration. Its world position is derived
 * from the decoration's base position and rotation plus that slot's offset. It writes itself as a
 * JObject, as properties on a streaming JSON writer, or as compact binary. The static FromJson and
 * FromBinary factories first create a bare instance tied to a decoration and slot, then fill in
 * id, definition and rotation, and finally compute the position.
 */
using Logic.Farm.House.Furniture;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using UnityEngine;

namespace Logic.Farm.House
{
	public partial class HouseAppliance
	{
		public event Action<HouseAppliance> OnMoved;

		public event Action<HouseAppliance> OnRemoved;

		protected HouseApplianceDefinition definition;

		protected HouseDecoration decoration;

		protected int slotIndex;

		protected int rotation;

		protected uint id;
		protected Vector3 basePosition;

		public HouseApplianceDefinition Definition => definition;

		public HouseDecoration Decoration => decoration;

		public int SlotIndex => slotIndex;

		public int Rotation => rotation;

		public Vector3 WorldPosition => basePosition;

		public uint Id => id;

		public HouseAppliance(HouseDecoration decoration, HouseApplianceDefinition definition, int slotIndex, int rotation, uint id)
		{
			this.definition = definition;
			this.slotIndex = slotIndex;
			this.decoration = decoration;
			this.rotation = rotation;
			// UpdateCenter reads decoration and slotIndex, so both must be assigned before this
			// call.
			UpdateCenter();
			this.id = id;
		}

		public HouseAppliance(HouseDecoration decoration, int slotIndex)
		{
			this.decoration = decoration;
			this.slotIndex = slotIndex;
		}

		private void UpdateCenter()
		{
			// Decoration rotation counts quarter turns, so a rotation of 1 turns a slot offset of
			// (1,0,0) into (0,0,-1).
			Quaternion quaternion = Quaternion.AngleAxis(decoration.Rotation * 90, Vector3.up);
			basePosition = decoration.BasePosition + quaternion * decoration.Definition.ApplianceSlots[slotIndex].PositionOffset;
		}

		public virtual JObject ToJson()
		{
			JObject jSONObject = new JObject();
			jSONObject.Add("building_id", (int)id);
			jSONObject.Add("id", definition.FullId);
			jSONObject.Add("rotation", rotation);
			return jSONObject;
		}

		public virtual void ToJson(JsonTextWriter writer, bool writeObjectTags = true)
		{
			if (writeObjectTags)
			{
				writer.WriteStartObject();
			}
			JsonHelper.AddProperty(writer, "building_id", (int)id);
			JsonHelper.AddProperty(writer, "id", definition.FullId);
			JsonHelper.AddProperty(writer, "rotation", rotation);
			if (writeObjectTags)
			{
				writer.WriteEndObject();
			}
		}

		public virtual void ToBinary(BinaryWriter writer)
		{
			// The layout is a uint id, then an int definition hash, then a single rotation byte.
			// FromBinary reads them back in the same order.
			writer.Write(id);
			writer.Write(definition.FullIdHash);
			writer.Write((byte)rotation);
		}

		public virtual bool FromJson(JObject json)
		{
			id = json.ParseUIntAttribute("building_id", 0u);
			string attribute = json.GetAttribute("id", string.Empty);
			definition = ShopManager.GetHouseItem<HouseApplianceDefinition>(attribute);
			rotation = json.ParseIntAttribute("rotation", 0);
			// On a missing definition the position is never computed, and the static FromJson
			// returns null.
			if (definition == null)
			{
				Debug.LogError("Appliance definition not found! " + attribute);
				return false;
			}
			UpdateCenter();
			return true;
		}

		public void Removed()
		{
			// This only notifies subscribers; the appliance's own state is left unchanged.
			if (OnRemoved != null)
			{
				OnRemoved(this);
			}
		}

		public virtual void FromBinary(BinaryReader reader)
		{
			id = reader.ReadUInt32();
			int itemHash = reader.ReadInt32();
			definition = ShopManager.GetHouseItemByHash<HouseApplianceDefinition>(itemHash);
			// Unlike the JSON path, reading goes on after a lookup miss, so the rotation byte is
			// still consumed and the stream stays in step.
			if (definition == null)
			{
				Debug.LogError("Appliance definition not found! " + itemHash);
			}
			rotation = reader.ReadByte();
			UpdateCenter();
		}

		public static HouseAppliance FromJson(HouseDecoration decoration, int slotIndex, JObject json)
		{
			// The two-argument constructor skips UpdateCenter, because definition and rotation are
			// not known until parsing.
			HouseAppliance houseAppliance = new HouseAppliance(decoration, slotIndex);
			if (!houseAppliance.FromJson(json))
			{
				return null;
			}
			return houseAppliance;
		}

		public static HouseAppliance FromBinary(HouseDecoration decoration, int slotIndex, BinaryReader reader)
		{
			HouseAppliance houseAppliance = new HouseAppliance(decoration, slotIndex);
			houseAppliance.FromBinary(reader);
			return houseAppliance;
		}
	}
}
