/*
 * Tile contents for a decoration. It keeps a typed reference to it and forwards interactions
 * without the rotation argument; it does nothing per tick.
 */
using System.IO;
using Logic.Farm.Buildings;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm.Contents {
  class DecorationTileContents : BaseBuildingTileContents {
    private Logic.Farm.Buildings.Decoration decoration;
    public DecorationTileContents(Logic.Farm.Buildings.Decoration decoration, FarmTile farmTile) : base(FarmTileContentsType.Decoration, decoration, farmTile) {
      this.decoration = decoration;
    }

    public DecorationTileContents(FarmTile farmTile) : base(FarmTileContentsType.Decoration, farmTile) {}

    public Logic.Farm.Buildings.Decoration Decoration => decoration;

    public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1) {
      return decoration.Work(player, performWork, workType, out failReason);
    }

    public override void Tick(uint ticksPassed) {
    }

    protected override bool FromJson(JObject json) {
      if (!base.FromJson(json)) {
        return false;
      }
      
      // Unlike BuildingTileContents, loading succeeds even if the building is not a Decoration,
      // and the reference is left null.
      decoration = baseBuilding as Logic.Farm.Buildings.Decoration;
      return true;
    }

    protected override void FromBinary(BinaryReader reader) {
      base.FromBinary(reader);
      // Resolves the typed reference the same way, after the base class has looked up the building
      // by id.
      decoration = baseBuilding as Logic.Farm.Buildings.Decoration;
    }
  }
}
