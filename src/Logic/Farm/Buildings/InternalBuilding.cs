using System.IO;
using Logic.Farm.Contents;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Logic.Farm.Buildings {
  /// <summary>
  /// These are special buildings that can only be placed inside the chunk tiles.
  /// These basically act as interactable systems.
  /// </summary>
  public class InternalBuilding : BaseBuilding {
    private Int2 targetChunk;

    public InternalBuilding(FarmData data, InternalBuildingDefinition definition, FarmTileId topLeftTile, float floorHeight, int rotation, uint id): base(data, definition, topLeftTile, floorHeight, rotation, id) {
      if (definition.InternalType == InternalBuildingTypes.UnlockChunk) {
        // The target chunk is derived from where the marker sits inside its chunk, so it must be
        // recomputed whenever the building moves or loads.
        targetChunk = topLeftTile.Chunk + InternalBuildingDefinition.InferChunkOffset(topLeftTile.ChunkTile);
      }
    }

    public InternalBuilding(FarmData farmData): base(farmData) {}

    public event System.Action OnInteract;
     
    /// <summary>
    /// Returns the definition of this internal building.
    /// </summary>
    public InternalBuildingDefinition Definition => definition as InternalBuildingDefinition;

    /// <summary>
    /// The type of internal building that this is.
    /// </summary>
    public InternalBuildingTypes InternalType => Definition.InternalType;

    /// <summary>
    /// The target chunk that this internal building points to.
    /// Not all internal buildings need a target chunk.
    ///
    /// TargetChunk is set only if <c>InternalType == InternalBuildingTypes.UnlockChunk</c>.
    /// </summary>
    public Int2 TargetChunk => targetChunk;

    /// <summary>
    /// Repositions the building and correctly sets the target chunk.
    /// </summary>
    public override void Reposition(FarmTile topLeftTile, int rotation) {
      base.Reposition(topLeftTile, rotation);

      if (InternalType == InternalBuildingTypes.UnlockChunk) {
        // Unlike the constructor and loaders, this uses the tile's chunk position from the moved
        // tile.
        targetChunk = topLeftTile.Chunk.ChunkPosition + InternalBuildingDefinition.InferChunkOffset(topLeftTile.ChunkTile);
      }
    }

    /// <summary>
    /// Checks if the player can interact with this internal building.
    /// This is the same as calling <c>Work(player, false, WorkType.Harvest, out failReason);</c>
    /// </summary>
    public bool CanInteract(PlayerScript player, out FailedActionReason failReason) {
      return Work(player, false, WorkType.Harvest, out failReason);
    }

    public bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason) {
      // Only unlock markers respond; spawn points and other types never report success.
      switch (Definition.InternalType) {
        case InternalBuildingTypes.SpawnPoint: {
          failReason = FailedActionReason.None;
          return false;
        } 
        default:
          failReason = FailedActionReason.None;
          return false;
        case InternalBuildingTypes.UnlockChunk: {
          if (workType == WorkType.Harvest) {
            var chunk = farmData.GetChunk(targetChunk);

            // The same check gates both the dry run and the real unlock; failReason is filled by
            // it.
            if (farmData.CanUnlockChunk(player, chunk, out failReason)) {
              if (performWork) {
                // The event fires before the unlock itself runs.
                OnInteract?.Invoke();
                farmData.UnlockChunk(player, chunk, out failReason);
              }
              return true;
            }

            return false;
          } else {
            failReason = FailedActionReason.None;
            return false;
          }
        }
      }
    }

    public override BaseBuildingTileContents CreateTile(FarmTile tile) {
      return new InternalBuildingTileContents(this, tile);
    }

    public override bool FromJson(JObject json) {
      if (base.FromJson(json)) {
        // Target chunk is not stored; it is rebuilt from the loaded top left tile.
        if (Definition.InternalType == InternalBuildingTypes.UnlockChunk) {
          targetChunk = topLeftTile.Chunk + InternalBuildingDefinition.InferChunkOffset(topLeftTile.ChunkTile);
        }
        return true;
      }

      return false;
    }

    public override void FromBinary(BinaryReader reader) {
      base.FromBinary(reader);

      if (Definition.InternalType == InternalBuildingTypes.UnlockChunk) {
        targetChunk = topLeftTile.Chunk + InternalBuildingDefinition.InferChunkOffset(topLeftTile.ChunkTile);
      }
    }
  }
}
