/*
 * Base for the contents of the tiles covered by a placed building: each tile holds a reference to
 * the shared building and takes its definition from it. Only the tile at the building's top-left
 * position passes a move on, so a building spanning several tiles is repositioned once. Both save
 * forms store just the building id, and loading resolves it through the farm data, so buildings
 * must be loaded before their tiles.
 */
using System.IO;
using Logic.Farm.Buildings;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm.Contents {
  public abstract class BaseBuildingTileContents : FarmTileContents {
    
    protected BaseBuilding baseBuilding;

    public BaseBuildingTileContents(FarmTileContentsType type, BaseBuilding baseBuilding, FarmTile farmTile) : base(type, farmTile, baseBuilding.Definition) {
      this.baseBuilding = baseBuilding;
    }

    /// <summary>
    /// Used when loading. The definition is null here, and ShopItemDefinition reads it from the
    /// building once it is resolved.
    /// </summary>
    public BaseBuildingTileContents(FarmTileContentsType type, FarmTile farmTile) : base(type, farmTile, null) {
      
    }

    public BaseBuilding BaseBuilding => baseBuilding;

    public override bool CanBeMoved => true;

    public override FarmItemDefinition ShopItemDefinition => baseBuilding.Definition;

    public override void Reposition(FarmTileId oldTile, FarmTileId newTile) {
      if (baseBuilding.TopLeftTile == oldTile) {
        Debug.Log($"Repositioning building from {oldTile} {oldTile.Chunk} {oldTile.ChunkTile} to {newTile} {newTile.Chunk} {newTile.ChunkTile}");
        baseBuilding.Reposition(farmTile, baseBuilding.Rotation);
      }
    }
    
    public override JObject ToJson() {
      var result = base.ToJson();
      result.Add("building_id", baseBuilding.Id);
      return result;
    }

    public override void ToJson(JsonTextWriter writer, bool writeObjectTags = true) {
      if (writeObjectTags) {
        writer.WriteStartObject();
      }

      base.ToJson(writer,false);
      JsonHelper.AddProperty(writer, "building_id", baseBuilding.Id);
      
      if (writeObjectTags) {
        writer.WriteEndObject();
      }
    }

    protected override bool FromJson(JObject json) {
      if (!base.FromJson(json)) {
        return false;
      }
      
      // Loading fails when no building has the saved id.
      var id = JsonHelper.ParseUIntAttribute(json, "building_id");
      baseBuilding = farmTile.FarmData.GetBuilding(id);

      if (baseBuilding == null) {
        Debug.LogError("Building not found!");
        return false;
      }
      return true;
    }

    public override void ToBinary(BinaryWriter writer) {
      
      base.ToBinary(writer);
      // This must mirror FromBinary, which reads this id right after the base data.
      writer.Write(baseBuilding.Id);
    }
    
    protected override void FromBinary(BinaryReader reader) {
      base.FromBinary(reader);
      var id = reader.ReadUInt32();
      // A missing building is checked by the static FarmTileContents.FromBinary, which drops the tile.
      baseBuilding = farmTile.FarmData.GetBuilding(id);
    }
  }
}
