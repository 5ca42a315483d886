/*
 * A piece of house furniture that serves as a gesture location for players and, when its
 * definition marks it as a surface, holds one appliance per slot. Both constructors route the base
 * move and remove events into OnMovedOrRecycled, so gesture listeners hear about either through
 * one event. Placing or removing an appliance updates the slot array and raises OnApplianceAdded
 * or OnApplianceRemoved. Slot positions and rotations come from this decoration's quarter-turn
 * rotation plus per-slot offsets in the definition. Saving writes the base fields first and then
 * the occupied slots, and loading rebuilds the slot array through InitAppliances before filling
 * it.
 */
using System;
using System.IO;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Logic.Farm.House.Furniture
{
    public class HouseDecoration : BaseFurniture, IGestureLocation
    {
        /// <summary>
        /// Holds one entry per appliance slot in the definition, with null where a slot is empty.
        /// It stays null for non-surface decorations because InitAppliances only allocates it for
        /// surfaces.
        /// </summary>
        private HouseAppliance[] applianceSlots;

        public HouseDecoration(HouseData data, HouseDecorationDefinition definition, Int2 topLeftTile, int rotation, uint id)
            : base(data, definition, topLeftTile, rotation, id)
        {
            // Moving and removal both go to the same handler, so OnMovedOrRecycled fires for
            // either one.
            this.OnMoved += this.HouseDecoration_OnMoved;
            this.OnRemoved += this.HouseDecoration_OnMoved;

            // This runs after base setup because it reads Definition to size the array.
            this.InitAppliances();
        }

        /// <summary>
        /// Load constructor: events are wired here and slots are created later by FromJson or
        /// FromBinary through InitAppliances.
        /// </summary>
        public HouseDecoration(HouseData farmData)
            : base(farmData)
        {
            this.OnMoved += this.HouseDecoration_OnMoved;
            this.OnRemoved += this.HouseDecoration_OnMoved;
        }

        /// <summary>
        /// InteractionTrigger raises this on every call, online or offline; only the network send
        /// depends on the player being local.
        /// </summary>
        public event Action OnInteractionTrigger;

        public HouseDecorationDefinition Definition
        {
            get
            {
                // The definition held by the base is cast here, and the result is null if it is of
                // another type.
                return this.definition as HouseDecorationDefinition;
            }
        }

        /// <summary>
        /// Both events carry the appliance and the slot index it occupies.
        /// </summary>
        public event Action<HouseAppliance, int> OnApplianceAdded;
        public event Action<HouseAppliance, int> OnApplianceRemoved;

        /// <summary>
        /// Handles both OnMoved and OnRemoved. The furniture argument is ignored, and this
        /// decoration is reported as the gesture location.
        /// </summary>
        private void HouseDecoration_OnMoved(BaseFurniture obj)
        {
            if (this.OnMovedOrRecycled != null)
            {
                this.OnMovedOrRecycled(this);
            }
        }

        public event Action<IGestureLocation> OnMovedOrRecycled;

        bool IGestureLocation.IsSlotted
        {
            get
            {
                return this.Definition.Interaction == HouseDecorationDefinition.HouseDecorationInteractionTypes.GestureSlotted;
            }
        }

        IGestureResourceDefinition IGestureLocation.GetResources()
        {
            // Looks up the gesture resources the shop holds for this decoration's definition.
            return ShopManager.GetResources<HouseGestureResourceDefinition>(Definition);
        }

        int IGestureLocation.SlotCount
        {
            get
            {
                return this.Definition.GestureSlots.Count;
            }
        }

        bool IGestureLocation.IsOccupied
        {
            get
            {
                // Only slotted gestures can be occupied; any other interaction type always reports
                // false.
                if (this.Definition.Interaction == HouseDecorationDefinition.HouseDecorationInteractionTypes.GestureSlotted)
                {
                    // Occupied means some player in the stage is gesturing at this exact instance.
                    // Null player entries are skipped.
                    foreach (var p in StageScript.Instance.Players)
                    {
                        if (p == null)
                        {
                            continue;
                        }

                        if (p.DecorationBeingGestured == this)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        DecorationSlot IGestureLocation.GetSlot(int slotIndex)
        {
            // The index goes straight to the definition's slot list with no range check.
            return this.Definition.GestureSlots[slotIndex];
        }

        public HouseAppliance[] ApplianceSlots
        {
            get
            {
                return this.applianceSlots;
            }
        }

        public bool HasFreeApplianceSlots
        {
            get
            {
                // Non-surface decorations report false before the slot array is touched.
                if (!this.Definition.IsSurface)
                {
                    return false;
                }

                for (int i = 0; i < this.applianceSlots.Length; i++)
                {
                    if (this.applianceSlots[i] == null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        
        Vector3 IGestureLocation.WorldPosition
        {
            get
            {
                // The world position depends on which stage house slot holds this furniture's
                // building.
                var slot = StageScript.Instance.GetHouseSlot(this.houseData.Building);
                return this.WorldPosition(slot);
            }
        }

        public bool IsSlotFree(int slotIndex)
        {
            // An out-of-range index counts as not free instead of throwing, so callers can probe
            // any index.
            if (slotIndex < 0 || slotIndex >= this.applianceSlots.Length)
            {
                return false;
            }

            return this.applianceSlots[slotIndex] == null;
        }

        /// <summary>
        /// Returns -1 when every slot is taken. The comparison is strict, so ties keep the lower
        /// index. For example, free slots 0 and 2, both at distance 2.0, give 0.
        /// </summary>
        public int GetClosestFreeApplianceSlot(Vector3 position)
        {
            int closestSlot = -1;
            float closestDistance = float.MaxValue;
            for (int i = 0; i < this.applianceSlots.Length; i++)
            {
                if (this.applianceSlots[i] != null)
                {
                    continue;
                }

                Vector3 slotPosition = GetApplianceBasePosition(i);
                float dist = Vector3.Distance(slotPosition, position);
                if (dist < closestDistance)
                {
                    closestDistance = dist;
                    closestSlot = i;
                }
            }

            return closestSlot;
        }

        /// <summary>
        /// Mirrors GetClosestFreeApplianceSlot but only considers filled slots. It returns null
        /// when no slot holds an appliance.
        /// </summary>
        public HouseAppliance GetClosestUsedAppliance(Vector3 position)
        {
            int closestSlot = -1;
            float closestDistance = float.MaxValue;
            for (int i = 0; i < this.applianceSlots.Length; i++)
            {
                if (this.applianceSlots[i] == null)
                {
                    continue;
                }

                Vector3 slotPosition = GetApplianceBasePosition(i);
                float dist = Vector3.Distance(slotPosition, position);
                if (dist < closestDistance)
                {
                    closestDistance = dist;
                    closestSlot = i;
                }
            }

            if (closestSlot >= 0)
            {
                return this.applianceSlots[closestSlot];
            }
            else
            {
                return null;
            }
        }

        public Vector3 GetApplianceBasePosition(int slotIndex)
        {
            // The rotation counts quarter turns and is negated around the up axis. For example,
            // rotation 1 gives -90 degrees, which turns a slot offset of (1,0,0) into (0,0,1)
            // before it is added to BasePosition.
            Quaternion myRot = Quaternion.AngleAxis(-rotation * 90, Vector3.up);
            return BasePosition + myRot * Definition.ApplianceSlots[slotIndex].PositionOffset;
        }

        public Quaternion GetApplianceWorldRotation(HouseApplianceDefinition def, int slotIndex, int rotation)
        {
            Quaternion myRot = Quaternion.AngleAxis(-this.rotation * 90, Vector3.up);
            // The rotation parameter is the appliance's own, and this.rotation is the
            // decoration's. Appliance steps are 90 degrees if its definition allows quarter turns
            // and 180 otherwise, added to the slot angle and then composed with the decoration's
            // turn. For example, slot angle 0 and rotation 1 without quarter turns gives 180
            // degrees before the decoration turn.
            return myRot * Quaternion.AngleAxis(Definition.ApplianceSlots[slotIndex].Rotation + rotation * (def.AllowQuarterRotation ? 90 : 180), Vector3.up);
        }

        public HouseDecorationDefinition.ApplianceSlot GetApplianceOffset(int slotIndex)
        {
            return this.Definition.ApplianceSlots[slotIndex];
        }

        public void PlaceAppliance(HouseApplianceDefinition definition, int slot, int rotation, uint id)
        {
            // The appliance is stored before the event fires, so handlers already see it in
            // ApplianceSlots.
            HouseAppliance app = new HouseAppliance(this, definition, slot, rotation, id);
            this.applianceSlots[slot] = app;

            if (this.OnApplianceAdded != null)
            {
                this.OnApplianceAdded(app, slot);
            }
        }

        public HouseAppliance GetAppliance(int slotIndex)
        {
            if (slotIndex < 0 || slotIndex >= this.applianceSlots.Length)
            {
                return null;
            }
            else
            {
                return this.applianceSlots[slotIndex];
            }
        }

        public void RemoveAppliance(HouseAppliance appliance)
        {
            var slotApp = GetAppliance(appliance.SlotIndex);
            // A mismatch is only logged. The slot the appliance names is cleared anyway, and the
            // removed event still fires.
            if (slotApp != appliance)
            {
                Debug.LogError("RemoveAppliance: Wrong slot index!");
            }

            this.applianceSlots[appliance.SlotIndex] = null;

            if (this.OnApplianceRemoved != null)
            {
                this.OnApplianceRemoved.Invoke(appliance, appliance.SlotIndex);
            }
        }

        public bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason)
        {
            switch (workType)
            {
                case WorkType.Recycle:
                    // Recycling is refused while a player is gesturing at a slotted decoration.
                    if (((IGestureLocation)this).IsOccupied)
                    {
                        failReason = FailedActionReason.NotPermitted;
                        return false;
                    }

                    // When performWork is false, this only checks permission. When it is true,
                    // money is earned before the furniture is removed, and the house action is
                    // then reported with the base position and the reward.
                    if (performWork)
                    {
                        var moneyReward = houseData.Building.FarmData.GetRecycleMoney(this.Definition);
                        houseData.Building.FarmData.EarnMoney(moneyReward, player);
                        houseData.RemoveFurniture(this);
                        houseData.Building.FarmData.HouseActionPerformed(houseData, 
                            this.BasePosition, 0, moneyReward, null, false);
                    }

                    failReason = FailedActionReason.None;
                    return true;
            }
            // Any other work type returns false with no fail reason.
            failReason = FailedActionReason.None;
            return false;
        }

        public bool Interact(LocalPlayerScript player, bool performWork, bool openDialogs)
        {
            // Gesture and trigger interactions act only when openDialogs is true. performWork is
            // not read, and other interaction types return false.
            switch (Definition.Interaction)
            {
                case HouseDecorationDefinition.HouseDecorationInteractionTypes.GestureSlotted:
                case HouseDecorationDefinition.HouseDecorationInteractionTypes.Gesture:
                    if (openDialogs)
                    {
                        player.StartDecorationGesture(this);
                        return true;
                    }
                    break;

                case HouseDecorationDefinition.HouseDecorationInteractionTypes.Trigger:
                    if (openDialogs)
                    {
                        InteractionTrigger(player);
                        return true;
                    }
                    break;
            }

            return false;
        }

        private void InitAppliances()
        {
            // Non-surface decorations leave the array null, and the serializers check IsSurface
            // before touching it.
            if (this.Definition.IsSurface)
            {
                applianceSlots = new HouseAppliance[Definition.ApplianceSlots.Length];
            }
        }

        public void InteractionTrigger(PlayerScript player)
        {
            // When online, the event is raised and, for a non-remote player, the trigger is also
            // sent through NetworkLogic. Remote players raise the event without sending.
            if (StageScript.Instance.IsOnline)
            {
                if (this.OnInteractionTrigger != null)
                {
                    this.OnInteractionTrigger();
                }

                if (!player.IsRemote)
                {
                    StageScript.Instance.NetworkLogic.SendHouseInteractionTrigger(player, this);
                }
            }
            else if (this.OnInteractionTrigger != null)
            {
                this.OnInteractionTrigger();
            }
        }

        public override JObject ToJson()
        {
            JObject root = base.ToJson();

            if (Definition.IsSurface)
            {
                // Only filled slots are written, each with its index, so the array can be shorter
                // than the slot count and gaps between slots survive a round trip.
                JArray jsonSlots = new JArray();
                for (int i = 0; i < applianceSlots.Length; i++)
                {
                    if (applianceSlots[i] == null)
                    {
                        continue;
                    }

                    JObject jsonSlot = new JObject();
                    jsonSlot.Add("Slot", i);
                    jsonSlot.Add("Appliance", applianceSlots[i].ToJson());

                    jsonSlots.Add(jsonSlot);
                }

                root.Add("Appliances", jsonSlots);
            }

            return root;
        }

        public override void ToJson(JsonTextWriter writer, bool writeObjectTags = true)
        {
            if (writeObjectTags)
            {
                writer.WriteStartObject();
            }

            // Passing false stops the base from writing its own braces, so its properties land
            // inside this object.
            base.ToJson(writer, false);

            if (Definition.IsSurface)
            {
                writer.WritePropertyName("Appliances");
                writer.WriteStartArray();

                for (int i = 0; i < applianceSlots.Length; i++)
                {
                    if (applianceSlots[i] == null)
                    {
                        continue;
                    }

                    writer.WriteStartObject();
                    JsonHelper.AddProperty(writer, "Slot", i);
                    writer.WritePropertyName("Appliance");
                    applianceSlots[i].ToJson(writer, true);
                    writer.WriteEndObject();
                }

                writer.WriteEndArray();
            }

            if (writeObjectTags)
            {
                writer.WriteEndObject();
            }
        }

        public override void ToBinary(BinaryWriter writer)
        {
            base.ToBinary(writer);

            if (Definition.IsSurface)
            {
                // Every slot writes a presence flag, so FromBinary has to read exactly one flag
                // per definition slot, in the same order.
                for (int i = 0; i < applianceSlots.Length; i++)
                {
                    if (applianceSlots[i] == null)
                    {
                        writer.Write(false);
                    }
                    else
                    {
                        writer.Write(true);
                        applianceSlots[i].ToBinary(writer);
                    }
                }
            }
        }

        public override bool FromJson(JObject json)
        {
            if (!base.FromJson(json))
            {
                return false;
            }

            // This runs after base.FromJson, which is when Definition becomes available to size
            // the array.
            InitAppliances();

            if (Definition.IsSurface)
            {
                JArray jsonSlots = json.GetValue("Appliances") as JArray;
                if (jsonSlots != null)
                {
                    for (int i = 0; i < jsonSlots.Count; i++)
                    {
                        JObject jsonSlot = jsonSlots[i] as JObject;
                        // A missing Slot key defaults to 0, and an index outside the slot array
                        // fails the whole load. Entries without an Appliance object leave the slot
                        // empty.
                        int slotIndex = JsonHelper.ParseIntAttribute(jsonSlot, "Slot", 0);
                        if (slotIndex < 0 || slotIndex >= applianceSlots.Length)
                        {
                            Debug.LogError("Invalid Appliance slot!");
                            return false;
                        }

                        JObject jsonApp = jsonSlot.GetValue("Appliance") as JObject;
                        if (jsonApp != null)
                        {
                            var app = HouseAppliance.FromJson(this, slotIndex, jsonApp);
                            applianceSlots[slotIndex] = app;
                        }
                    }
                }
            }
            
            return true;
        }

        public override void FromBinary(BinaryReader reader)
        {
            base.FromBinary(reader);

            this.InitAppliances();

            if (Definition.IsSurface)
            {
                for (int i = 0; i < applianceSlots.Length; i++)
                {
                    // Appliance data follows only a true flag and is built with its slot index.
                    bool hasSlot = reader.ReadBoolean();
                    if (!hasSlot)
                    {
                        continue;
                    }

                    var app = HouseAppliance.FromBinary(this, i, reader);
                    applianceSlots[i] = app;
                }
            }
        }

        public override HouseTileContents CreateTile(HouseTile tile)
        {
            // Gives the tile contents that refer back to this decoration.
            return new Logic.Farm.House.Contents.HouseDecorationTileContents(this, tile);
        }
    }
}
