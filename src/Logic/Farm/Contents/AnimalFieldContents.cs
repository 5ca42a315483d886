/*
 * Represents one animal standing on a farm tile as part of an AnimalField building. It tracks the
 * food eaten toward the next harvest and whether the animal is growing or ready. It grows only
 * through ConsumeFood, which switches it to ReadyToHarvest once the food reaches HarvestInterval.
 * Work then handles refill, harvest and recycle, and a harvest pays xp, money and resources and
 * resets the food to zero. Loading, moving and recycling add this contents to its field or remove
 * it from there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Logic.Farm.Buildings;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm.Contents {
  public class AnimalFieldContents : FarmTileContents {
    /// <summary>
    /// Scratch list shared by every instance. It is cleared at the start of each harvest and filled
    /// there before being handed to EarnResources and ActionPerformed.
    /// </summary>
    private static List<FarmResource> harvestedResources = new List<FarmResource>(2);
    
    public enum AnimalState {
      Growing, ReadyToHarvest
    }

    private AnimalState state;
    private uint foodConsumed;
    protected AnimalField field;

    public AnimalFieldContents(AnimalField field, AnimalDefinition definition, FarmTile farmTile) : base(FarmTileContentsType.Animal, farmTile, definition) {
      this.field = field;
    }

    public AnimalFieldContents(FarmTile farmTile) : base(FarmTileContentsType.Animal, farmTile) {}

    public event System.Action<AnimalState> OnStateChange;
    public event System.Action<AnimalField,AnimalField> OnFieldChanged;
    public event System.Action<bool> OnHarvest;
    
    /// <summary>
    /// Assigning through this setter raises OnStateChange only when the value actually differs.
    /// Code that writes the state field directly raises nothing.
    /// </summary>
    public AnimalState State {
      get => state; 
      protected set {
        var oldState = state;
        state = value;
        if (oldState != state) {
          OnStateChange?.Invoke(state);
        }
      }
    }
    
    public event System.Action<bool> OnMainTileChanged;
    public void MainTileChanged(bool isMainTile) {
      OnMainTileChanged?.Invoke(isMainTile);
    }

    public int FieldTileIndex => field.GetTileIndex(this);
    public uint FoodConsumed => foodConsumed;
    public float FoodProgress => (float)foodConsumed / HarvestInterval;
    public uint RemainingTime => HarvestInterval - foodConsumed;
    public bool IsMainTile => field.MainTile == farmTile.TileId;

    public uint HarvestInterval => Definition.HarvestInterval;
    
    /// <summary>
    /// Money for one harvest at the current level, scaled by the farm's animal money multiplier
    /// times the player's money boost, or times 1 when no player is given.
    /// </summary>
    public FarmMoney HarvestMoney(PlayerScript player) => Definition.GetHarvestMoney(Level,farmTile.FarmData.GetMoneyMultiplier(FarmBoostCategories.Animal) * (player!= null ? player.FarmMoneyBoost : 1));

    /// <summary>
    /// Returns the building in the game that this tile belongs to.
    /// </summary>
    public AnimalField Field => field;

    /// <summary>
    /// Returns the current level of this animal.
    /// </summary>
    public uint Level => Tile.FarmData.GetItemLevel(Definition);

    public float LevelProgress => Tile.FarmData.GetItemLevelProgress(Definition);

    /// <summary>
    /// Two tiles can be handled together only if both are animals in the same field. Outside
    /// recycling, both must also be ReadyToHarvest.
    /// </summary>
    public override bool IsVehicleCompatible(FarmTileContents otherTile, bool forRecycle) {
      if (otherTile.Category != FarmTileContentsType.Animal) {
        return false;
      }

      var tile = otherTile as AnimalFieldContents;

      if (!forRecycle) {
        if (state != AnimalState.ReadyToHarvest || state != tile.state) {
          return false;
        }
      }
      
      if (tile.Field != field) {
        return false;
      }

      return true;
    }
    
    public override bool CanBeMoved => true;

    public AnimalDefinition Definition => shopItemDefinition as AnimalDefinition;

    public void SetField(AnimalField field) {
      var prev = this.field;
      this.field = field;
      OnFieldChanged?.Invoke(prev,field);
    }

    /// <summary>
    /// Nothing happens per tick here; growth only advances through ConsumeFood.
    /// </summary>
    public override void Tick(uint ticksPassed) {
      
    }

    public void Randomize() {
      //Produce at least 2/3 during the first and 4/5 and the second.
      foodConsumed = (uint)GameMath.Random.Next((int)(HarvestInterval * 2/3), (int)(HarvestInterval*4)/5);
    }
    
    public override void Reposition(FarmTileId oldTile, FarmTileId newTile) {
      if (field != null) {
        field.RepositionTile(this, oldTile, newTile);
      }
    }

    public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1) {
      failReason = FailedActionReason.None;

      switch (workType) {
        case WorkType.Refill: {
          if (player == null && farmTile.FarmData.ItemMustBeHarvestedByPlayer(Definition))
            return false;
            
          // The field decides whether refilling is possible and carries it out when performWork is
          // set. The player only gains effort when that succeeds.
          var refillReason = field.Refill(this, player, performWork, out failReason);
          if (refillReason && player != null) {
            player.EarnEffort();
          }
          return refillReason;
        }
        case WorkType.Harvest: {
          if (State == AnimalState.ReadyToHarvest) {
            if (player == null && farmTile.FarmData.ItemMustBeHarvestedByPlayer(Definition))
              return false;
            
            if (performWork) {
              var xp = field.Data.EarnXp(Definition.HarvestXp, player, true);
              field.Data.ItemHarvested(Definition, player, 1);
              int resourceMultiplier = 1;
              
              if (player != null) {
                player.EarnEffort();
                resourceMultiplier = player.FarmResourceBoost;
              }
              
              FarmMoney harvestMoney = HarvestMoney(player);
              field.Data.EarnMoney(harvestMoney, player);

              harvestedResources.Clear();
              harvestedResources.Add(Definition.Resource * resourceMultiplier);

              // A successful roll adds the super-harvest resource on top of the base resources,
              // with a chance that depends on the animal level.
              bool superharvestRoll = farmTile.FarmData.FarmRandom.RollDice(GameGlobals.AnimalSuperHarvestChance(Level));

              if (superharvestRoll) {
                FarmResource.AddToList(harvestedResources, GameGlobals.SuperHarvestResource);
              }

              farmTile.FarmData.EarnResources(harvestedResources,player);
              // Resetting food and state here means the animal has to eat a full interval again
              // before the next harvest. The setter raises OnStateChange.
              foodConsumed = 0;
              State = AnimalState.Growing;
              farmTile.FarmData.CheckQuestProgress(player, Definition);
              field.Data.ActionPerformed(farmTile.WorldPosition, xp, harvestMoney, harvestedResources);
              
              if (superharvestRoll) {
                farmTile.FarmData.SuperHarvestPerformed(player);
              }
              OnHarvest?.Invoke(superharvestRoll);
      
            }

            return true;
          }

          failReason = FailedActionReason.AnimalNotReady;
          return false;
        }
        // Recycling has no precondition and reports true even when performWork is false. The
        // contents are cleared before the tile leaves its field, and then the tile becomes grass.
        case WorkType.Recycle:
          if (performWork) {
            var recyclePrice = farmTile.FarmData.GetRecycleMoney(Definition);
            farmTile.FarmData.EarnMoney(recyclePrice, player);
            farmTile.ClearContents();
            field.RemoveTile(this, true);
            farmTile.SetGrass();
            farmTile.FarmData.ActionPerformed(farmTile.WorldPosition, 0, recyclePrice);
          }
          
          return true;
      }

      return false;
    }

    /// <summary>
    /// Moving removes this animal from its field and places a fresh animal of the same definition
    /// on the destination tile through PlaceAnimal.
    /// </summary>
    public override void Moved(FarmTile from, FarmTile to) {
      field.RemoveTile(this, true);
      
      if (field.Tiles.Count > 1) {
        field.Data.AnimalFieldUpdated(field);
      }
      
      from.ClearContents();
      from.SetGrass();
      // If placement succeeds, state and food are copied straight into the new contents' fields,
      // so the new tile keeps its progress without raising OnStateChange. If it fails, the source
      // has already been turned to grass.
      if (farmTile.FarmData.PlaceAnimal(Definition,to.TileId, out var failReason )) {
        var newget = to.Contents as AnimalFieldContents;
        newget.state = State;
        newget.foodConsumed = foodConsumed;
      }
    }

    /// <summary>
    /// Eats the smallest of ticksPassed, the food still needed and availableFood, and returns that
    /// amount; a ready animal eats nothing. For example, with interval 100, food 90, 30 ticks and 5
    /// available: min(30, 10) = 10, then min(10, 5) = 5, so food becomes 95 and 5 is returned.
    /// </summary>
    public uint ConsumeFood(uint ticksPassed, uint availableFood) {
      switch (state) {
        case AnimalState.Growing:
          var maxInterval = Math.Min(ticksPassed, HarvestInterval - foodConsumed);
          var canEat = Math.Min(maxInterval, availableFood);
          foodConsumed += canEat;

          if (foodConsumed == HarvestInterval) {
            State = AnimalState.ReadyToHarvest;
          }

          return canEat;
        case AnimalState.ReadyToHarvest:
          return 0;
        default:
          return 0;
      }
    }

    public override JObject ToJson() {
      var result = base.ToJson();
      result.Add("building_id", field.Id);
      result.Add("state", (int)state);
      result.Add("food", foodConsumed);
      result.Add("id", shopItemDefinition.FullId);
      return result;
    }

    public override void ToJson(JsonTextWriter writer, bool writeObjectTags = true) {
      if(writeObjectTags) {
        writer.WriteStartObject();
      }
      
      base.ToJson(writer, false);
      JsonHelper.AddProperty(writer, "building_id", field.Id);
      JsonHelper.AddProperty(writer, "state", (int) state);
      JsonHelper.AddProperty(writer, "food", foodConsumed);
      JsonHelper.AddProperty(writer, "id", shopItemDefinition.FullId);
      
      if(writeObjectTags) {
        writer.WriteEndObject();
      }
    }

    /// <summary>
    /// The field must already exist, since the tile looks it up by id and fails if it is missing.
    /// Saves from version 16 or earlier have no definition id, so the definition comes from the
    /// field's first race.
    /// </summary>
    protected override bool FromJson(JObject json) {
      if (!base.FromJson(json)) {
        return false;
      }

      var fieldId = JsonHelper.ParseUIntAttribute(json, "building_id");
      field = farmTile.FarmData.GetAnimalField(fieldId);

      if (field == null) {
        Debug.LogError("Field not found! ");
        return false;
      }
      
      if (farmTile.FarmData.VersionBeingLoaded <= 16) {
        if (!UpgradeFromVersion16(json)) {
          return false;
        }
      } else {
        var id = JsonHelper.GetAttribute(json, "id", string.Empty);
        shopItemDefinition = ShopManager.GetFarmItem<AnimalDefinition>(id);

        if (shopItemDefinition == null) {
          Debug.LogError("Animal definition not found!" );
          return false;
        }
      }

      field.AddTile(this);
      State = (AnimalState) JsonHelper.ParseIntAttribute(json, "state");
      // Food is clamped after the definition is set, because HarvestInterval reads it. A saved
      // value above the interval is cut down to it.
      foodConsumed = Math.Min(JsonHelper.ParseUIntAttribute(json, "food"), HarvestInterval);
      return true;
    }

    private bool UpgradeFromVersion16(JObject json) {
      shopItemDefinition = field.Races[0].Definition;
      return true;
    }
    
    public override void ToBinary(BinaryWriter writer)
    {
      
      base.ToBinary(writer);
      writer.Write(field.Id);
      writer.Write(shopItemDefinition.FullIdHash);
      writer.Write((byte)state);
      writer.Write(foodConsumed);
    }
    
    /// <summary>
    /// Unlike FromJson, a missing field or definition does not fail here. The tile is simply not
    /// added to a field, and food is only clamped when the definition was found.
    /// </summary>
    protected override void FromBinary(BinaryReader reader) {
      base.FromBinary(reader);
      var fieldId = reader.ReadUInt32();
      field = farmTile.FarmData.GetAnimalField(fieldId);

      var idHash = reader.ReadInt32();
      shopItemDefinition = ShopManager.GetFarmItemByHash<AnimalDefinition>(idHash);

      if (field != null) {
        field.AddTile(this);
      }

      State = (AnimalState) reader.ReadByte();
      foodConsumed = reader.ReadUInt32();
      if (Definition != null) {
        foodConsumed = Math.Min(foodConsumed, HarvestInterval);
      }
    }
  }
}
