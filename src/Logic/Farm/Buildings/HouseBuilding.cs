using System.IO;
using Logic.Farm.Contents;
using Logic.Farm.House;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm.Buildings {
  /// <summary>
  /// A building that is paid for in construction steps; each step waits for a tick interval, then
  /// needs a payment, until the defined step count is reached, after which house data ticks.
  /// </summary>
  public class HouseBuilding : BaseBuilding {

    public enum HouseConstructionState {
      Waiting,
      ReadyToUpgrade,
      Complete
    }

    private const string JSON_STATE = "HouseState";
    private const string JSON_TIMEELAPSED = "HouseWaitTime";
    private const string JSON_COMPLETESTEPS = "HouseCompleteSteps";

    private HouseData houseData;
    private HouseConstructionState state;
    /// <summary>
    /// Stored as one byte in the binary format, so only counts up to 255 survive a binary round
    /// trip.
    /// </summary>
    private uint completedConstructionSteps;
    /// <summary>
    /// Ticks counted inside the current step only; reset to 0 when a step finishes or a new step is
    /// paid.
    /// </summary>
    private uint constructionTimeElapsed;

    public HouseBuilding(FarmData data, HouseDefinition definition, FarmTileId topLeftTile, float floorHeight, int rotation, uint id) : base(data, definition, topLeftTile, floorHeight, rotation, id) {
      houseData = new HouseData(this);
    }

    public HouseBuilding(FarmData farmData) : base(farmData) {}

    public event System.Action<HouseBuilding, uint> OnPayNextStep;

    /// <summary>
    /// Returns the definition of this house.
    /// </summary>
    public HouseDefinition Definition => definition as HouseDefinition;

    /// <summary>
    /// Returns the house data for this building.
    /// </summary>
    public HouseData HouseData => houseData;

    /// <summary>
    /// Fetches the current construction state of the building.
    ///
    /// Waiting - It's waiting for the construction steps to timeout.
    /// ReadyToUpgrade - Player must pay the next step to proceed.
    /// Complete - The house is completely built.
    /// </summary>
    public HouseConstructionState State => state;

    /// <summary>
    /// Returns true if the house is complete, also known as <c>state == HouseConstructionState.Complete</c>.
    /// </summary>
    public bool IsComplete => state == HouseConstructionState.Complete;

    /// <summary>
    /// Returns how much it will cost to pay for the next construction step.
    /// </summary>
    public FarmMoney ConstructionStepPrice => Definition.ConstructionStepPrice(completedConstructionSteps);

    /// <summary>
    /// Returns how much xp you will earn by paying for the next construction step.
    /// </summary>
    public uint ConstructionStepXp => Definition.ConstructionStepXp(completedConstructionSteps);

    /// <summary>
    /// How many steps did this house completed so far.
    /// </summary>
    public uint CompletedConstructionSteps => completedConstructionSteps;

    /// <summary>
    /// Called when a construction step is completed.
    ///
    /// param1 - This house building.
    /// param2 - How many steps this house has completed so far.
    /// </summary>
    public event System.Action<HouseBuilding, uint> OnStepComplete;

    /// <summary>
    /// How much time is remaining until the next step is available to pay.
    /// </summary>
    public float WaitProgress =>
      state == HouseConstructionState.Complete
        ? 1
        : (float) (Definition.ConstructionStepInterval * completedConstructionSteps + constructionTimeElapsed) /
          (Definition.ConstructionStepInterval * Definition.ConstructionSteps);

    /// <summary>
    /// How much time in ticks is remaining until the next step is available to pay.
    /// </summary>
    public uint RemainingTime => Definition.ConstructionStepInterval - constructionTimeElapsed;

    /// <summary>
    /// Checks if the player can complete any harvest or recycle interactions here.
    /// </summary>
    public bool CanInteract(PlayerScript player, out FailedActionReason failReason) {
      return Work(player, false, WorkType.Harvest, out failReason);
    }

    /// <summary>
    /// Returns the world position where the players will exit the building.
    /// </summary>
    public Vector3 ExitPosition => WorldPosition + (Vector3) GameMath._X0Y(GameMath.RotateVector(Definition.ExitOffset * 2f, 90 * Rotation * Mathf.Deg2Rad));

    /// <summary>
    /// Returns the angle that the player will face when exitting the building.
    /// </summary>
    public float ExitRotation => -GameMath.VectorAngle(GameMath.RotateVector(Definition.ExitOffset, Mathf.PI * 0.5f * (Rotation - 1))) * Mathf.Rad2Deg;

    /// <summary>
    /// Returns the total amount of money that will be earned if you recycle this building.
    /// </summary>
    public FarmMoney GetRecycleMoney() {
      // Recycle value is the base refund plus half of each paid step price; for example steps
      // priced 100 and 200 give 150 on top of the base.
      FarmMoney recyclePrice = Definition.RecycleMoney;
      Debug.Log("House Recycle Money - Base:" + recyclePrice);
      FarmMoney stepRecyclePrice = FarmMoney.zero;

      for (uint i = 0; i < completedConstructionSteps; i++) {
        stepRecyclePrice += ((Definition.ConstructionStepPrice(i) * 0.5f));
      }

      recyclePrice += stepRecyclePrice;
      
      Debug.Log("House Recycle Money From Steps:" + stepRecyclePrice);
      

      // House contents add to the refund only once construction is complete.
      if (state == HouseConstructionState.Complete && houseData != null) {
        FarmMoney houseMoney = houseData.GetRecycleMoney();
        recyclePrice += houseMoney;
        Debug.Log("House Recycle Money From House:" + houseMoney);
      }
      
      Debug.Log("Total House Recycle Money:" + recyclePrice);
      return recyclePrice;
    }

    /// <summary>
    /// Performs a harvest or a recycle.
    ///
    /// player - The player performing the action.
    /// performWork - If set to false, it will only check if the action can be performed. Set to true to actually perform the action.
    /// workType - The type of action that will be performed.
    /// failReason - If the action fails, this will denote the reason why the action failed.
    /// </summary>
    public bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason) {
      switch (workType) {
        case WorkType.Harvest: {
          // Paying is only possible between steps; while waiting or when complete this reports
          // BuildingNotReady.
          if (this.state != HouseConstructionState.ReadyToUpgrade) {
            failReason = FailedActionReason.BuildingNotReady;
            return false;
          }

          if (!farmData.CheckPermissions(player, PlayerPermissions.Full, out failReason)) {
            return false;
          }

          if (!farmData.CanPay(ConstructionStepPrice, out failReason)) {
            return false;
          }

          // Checks above run for both modes, so a dry run returns the same verdict as a real
          // payment.
          if (performWork) {
            farmData.TryBuy(ConstructionStepPrice, player);
            var xp = farmData.EarnXp(ConstructionStepXp, player);
            farmData.ActionPerformed(WorldPosition, xp, -ConstructionStepPrice);
            // Payment restarts the timer but does not advance the step count; Tick increments it
            // when the interval elapses.
            state = HouseConstructionState.Waiting;
            constructionTimeElapsed = 0;

            OnPayNextStep?.Invoke(this, completedConstructionSteps);
          }

          failReason = FailedActionReason.None;
          return true;
        }
        case WorkType.Recycle: {
          if (!farmData.CheckPermissions(player, PlayerPermissions.Full, out failReason)) {
            return false;
          }
          
          // An occupied house cannot be recycled, even by a player with full permissions.
          if ( StageScript.Instance.IsHouseOccupied(this)) {
              failReason = FailedActionReason.NotPermitted;
              return false;
          }

          if (performWork) {
            // Money is computed before removal so it still sees this building's steps and house
            // data.
            FarmMoney recyclePrice = GetRecycleMoney();
            farmData.EarnMoney(recyclePrice, player);
            farmData.RemoveBuilding(this);
            farmData.ActionPerformed(WorldPosition, 0, recyclePrice);
          }

          failReason = FailedActionReason.None;
          return true;
        }
        // Any other work type is refused without a reason.
        default:
          failReason = FailedActionReason.None;
          return false;
      }
    }

    // On each tick, update the construction steps and houseData.
    public override void Tick(uint ticksPassed) {
      switch (state) {
        case HouseConstructionState.Waiting:
          // Excess ticks beyond the interval are discarded, not carried into the next step.
          constructionTimeElapsed += ticksPassed;

          if (constructionTimeElapsed >= Definition.ConstructionStepInterval) {
            constructionTimeElapsed = 0;
            completedConstructionSteps++;

            // The final step goes straight to Complete, so no payment is asked after the last
            // interval.
            if (completedConstructionSteps >= Definition.ConstructionSteps) {
              state = HouseConstructionState.Complete;
            } else {
              state = HouseConstructionState.ReadyToUpgrade;
            }
            
            OnStepComplete?.Invoke(this,completedConstructionSteps);
          }
          break;
        // ReadyToUpgrade does nothing here; time only passes while Waiting.
        case HouseConstructionState.Complete:
          houseData?.Tick(ticksPassed);
          break;
      }
    }

    public override BaseBuildingTileContents CreateTile(FarmTile tile) {
      return new HouseBuildingTileContents(this, tile);
    }

    public override JObject ToJson() {
      var result = base.ToJson();
      var houseJson = houseData.ToJson();
      result.Add("House", houseJson);
      result.Add(JSON_STATE, (int) state);
      result.Add(JSON_COMPLETESTEPS, completedConstructionSteps);

      // Elapsed time is written only while waiting; the readers read it under the same condition,
      // so both formats must keep this rule.
      if (state == HouseConstructionState.Waiting) {
        result.Add(JSON_TIMEELAPSED, constructionTimeElapsed);
      }

      return result;
    }

    public override void ToJson(JsonTextWriter writer, bool writeObjectTags = true) {
      if (writeObjectTags) {
        writer.WriteStartObject();
      }

      base.ToJson(writer, false);
      houseData.ToJson(writer, "House");
      JsonHelper.AddProperty(writer, JSON_STATE, (int) state);
      JsonHelper.AddProperty(writer, JSON_COMPLETESTEPS, completedConstructionSteps);

      if (state == HouseConstructionState.Waiting) {
        JsonHelper.AddProperty(writer, JSON_TIMEELAPSED, constructionTimeElapsed);
      }

      if (writeObjectTags) {
        writer.WriteEndObject();
      }
    }

    public override bool FromJson(JObject json) {
      if (!base.FromJson(json)) {
        return false;
      }
      
      // A missing state falls back to Waiting.
      state = (HouseConstructionState) JsonHelper.ParseIntAttribute(json, JSON_STATE, (int) HouseConstructionState.Waiting );
      completedConstructionSteps = JsonHelper.ParseUIntAttribute(json, JSON_COMPLETESTEPS);

      if (state == HouseConstructionState.Waiting) {
        constructionTimeElapsed = JsonHelper.ParseUIntAttribute(json, JSON_TIMEELAPSED);
      }

      var houseJson = json.GetValue("House") as JObject;
      
      if (houseJson != null) {
        houseData = HouseData.FromJson(this, houseJson);
      } else {
        Debug.LogError("House data not found!");
        // Without house data the load fails, even though the base part loaded.
        return false;
      }

      return true;
    }

    public override void FromBinary(BinaryReader reader) {
      base.FromBinary(reader);
      // Field order must match ToBinary exactly: base, state byte, step byte, optional elapsed
      // time, house data.
      state = (HouseConstructionState) reader.ReadByte();
      completedConstructionSteps = reader.ReadByte();

      if (state == HouseConstructionState.Waiting) {
        constructionTimeElapsed = reader.ReadUInt32();
      }

      houseData = HouseData.FromBinary(this, reader);
    }

    public override void ToBinary(BinaryWriter writer) {
      base.ToBinary(writer);
      writer.Write((byte) state);
      writer.Write((byte) completedConstructionSteps);

      if (state == HouseConstructionState.Waiting) {
        writer.Write(constructionTimeElapsed);
      }

      houseData.ToBinary(writer);
    }
  }
}
