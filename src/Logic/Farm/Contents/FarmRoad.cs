/*
 * Places a road on a farm tile. The road never changes over time, and the only work it accepts is
 * recycling, which clears the tile to grass and pays the recycle money for its definition. Its
 * saved state is only the base data plus the definition id (or the id's hash in binary form), and
 * loading resolves that id back to a RoadDefinition.
 */
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lorrevia.Utils;

using UnityEngine;

namespace Logic.Farm.Contents {
	class FarmRoad : FarmTileContents {
		RoadDefinition definition = null;

		#region Properties
		public RoadDefinition Definition => definition;
		public override bool CanBeMoved => true;
		#endregion

		#region Constructor
		public FarmRoad(FarmTile farmTile)
			: base(FarmTileContentsType.Road, farmTile, null) { }

		public FarmRoad(RoadDefinition definition, FarmTile farmTile)
			: base(FarmTileContentsType.Road, farmTile, definition) {
			this.definition = definition;
		}
		#endregion

		public override void Tick(uint ticksPassed) { }

		/// <summary>
		/// Any work other than Recycle returns false; recycling is always allowed, and with
		/// performWork false the call only reports that.
		/// </summary>
		public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1) {
			failReason = FailedActionReason.None;

			switch (workType) {
				case WorkType.Recycle:
					// The tile is cleared before the payout, but the money is computed from this
					// road's own definition field, so the order does not change the amount.
					if (performWork) {
						farmTile.ClearContents();
						farmTile.SetGrass();

						var money = farmTile.FarmData.GetRecycleMoney(definition);
						farmTile.FarmData.EarnMoney(money, player);
						farmTile.FarmData.ActionPerformed(farmTile.WorldPosition, 0, money, null);
					}

					return true;
			}

			return false;
		}

		#region JSON
		public override JObject ToJson() {
			var json = base.ToJson();
			json.Add("id", definition.FullId);
			return json;
		}

		public override void ToJson(JsonTextWriter writer, bool writeObjectTags = true) {
			if (writeObjectTags) {
				writer.WriteStartObject();
			}

			base.ToJson(writer, false);
			JsonHelper.AddProperty(writer, "id", definition.FullId);

			if (writeObjectTags) {
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// An unknown id fails the load; there is no fallback road.
		/// </summary>
		protected override bool FromJson(JObject json) {
			if (!base.FromJson(json)) {
				return false;
			}

			var typeId = JsonHelper.GetAttribute(json, "id", string.Empty);
			shopItemDefinition = definition = ShopManager.GetFarmItem<RoadDefinition>(typeId);
			if (definition == null) {
				Debug.LogError("Road definition not found! " + typeId);
				return false;
			}

			return true;
		}

		public override void ToBinary(BinaryWriter writer) {
			base.ToBinary(writer);
			writer.Write(definition.FullIdHash);
		}

		/// <summary>
		/// Reads in the same order ToBinary writes: base data, then the id hash as a 32-bit
		/// integer.
		/// </summary>
		protected override void FromBinary(BinaryReader reader) {
			base.FromBinary(reader);

			var typeId = reader.ReadInt32();
			shopItemDefinition = definition = ShopManager.GetFarmItemByHash<RoadDefinition>(typeId);
			if (definition == null) {
				Debug.LogError("Road definition not found! " + typeId);
			}
		}
		#endregion
	}
}
