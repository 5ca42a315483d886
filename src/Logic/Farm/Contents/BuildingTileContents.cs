/*
 * Tile contents for a Building. It keeps a typed reference to the building and forwards every
 * interaction, rotation included, to that building; it does nothing per tick.
 */
using System.IO;
using Logic.Farm.Buildings;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm.Contents {
  class BuildingTileContents : BaseBuildingTileContents {
    private Building building;
    public BuildingTileContents(Building building, FarmTile farmTile) : base(FarmTileContentsType.Building, building, farmTile) {
      this.building = building;
    }

    public BuildingTileContents(FarmTile farmTile) : base(FarmTileContentsType.Building, farmTile) {}

    public Building Building => building;

    public override void Tick(uint ticksPassed) {
    }

    public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1) {
      return building.Work(player, performWork, workType, out failReason, rotation);
    }

    protected override bool FromJson(JObject json) {
      if (!base.FromJson(json)) {
        return false;
      }
      
      // Loading fails when the referenced building is not a Building.
      building = baseBuilding as Building;

      if (building == null) {
        Debug.LogError("Building not found!");
        return false;
      }
      return true;
    }

    protected override void FromBinary(BinaryReader reader) {
      base.FromBinary(reader);
      // The binary path does not check the cast, so building stays null when the id resolves to
      // another building type.
      building = baseBuilding as Building;

    }
  }
}
