/*
 * Holds one room's wall, floor and door material definitions, identified by the room's index
 * within its HouseData. Materials change through CanSetMaterial, which rejects a material already
 * in place, and SetMaterial, which stores it in the slot for its category and raises
 * OnMaterialChanged. A room saves each definition's FullId to JSON or its FullIdHash to binary.
 * FromJson and FromBinary rebuild the room by looking those keys up through ShopManager. A key
 * that resolves to nothing leaves that slot null and only logs an error.
 */
using System;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm.House {
    /* A class that define a group of tiles with walls and floor materials */
    public class HouseRoom {
        private int roomIndex;
        private HouseData houseData;
        private HouseRoomWallDefinition wall;
        private HouseRoomFloorDefinition floor;
        private HouseRoomDoorDefinition door;

        public event Action<HouseRoom> OnMaterialChanged;

        public HouseRoom(HouseData houseData, int roomIndex, HouseRoomDefinition definition) {
            this.houseData = houseData;
            this.roomIndex = roomIndex;
            this.wall = definition.DefaultWallDecoration;
            this.door = definition.DefaultDoorDecoration;
            this.floor = definition.DefaultFloorDecoration;
        }

        /// <summary>
        /// Leaves all three materials null; FromJson and FromBinary fill them.
        /// </summary>
        public HouseRoom(HouseData houseData, int roomIndex) {
            this.houseData = houseData;
            this.roomIndex = roomIndex;
        }

        public int RoomIndex => roomIndex;

        public HouseData HouseData => houseData;

        public HouseRoomWallDefinition Wall => wall;

        public HouseRoomFloorDefinition Floor => floor;

        public HouseRoomDoorDefinition Door => door;

        /// <summary>
        /// Each slot is compared with == after an as cast, and a definition whose Category does not
        /// match its class casts to null. Categories outside the three cases pass with reason None.
        /// </summary>
        public bool CanSetMaterial(HouseRoomMaterialDefinition definition, out FailedActionReason failReason) {
            switch (definition.Category) {
                case HouseMaterialType.Wall:
                    if (this.wall == definition as HouseRoomWallDefinition) {
                        failReason = FailedActionReason.MaterialAlreadySet;
                        return false;
                    }

                    break;
                case HouseMaterialType.Door:
                    if (this.door == definition as HouseRoomDoorDefinition) {
                        failReason = FailedActionReason.MaterialAlreadySet;
                        return false;
                    }

                    break;
                case HouseMaterialType.Floor:
                    if (this.floor == definition as HouseRoomFloorDefinition) {
                        failReason = FailedActionReason.MaterialAlreadySet;
                        return false;
                    }

                    break;
            }

            failReason = FailedActionReason.None;
            return true;
        }

        /// <summary>
        /// The event fires on every call, even when the value is unchanged or the category matches
        /// no case.
        /// </summary>
        public void SetMaterial(HouseRoomMaterialDefinition definition) {
            switch (definition.Category) {
                case HouseMaterialType.Wall:
                    this.wall = definition as HouseRoomWallDefinition;
                    break;
                case HouseMaterialType.Door:
                    this.door = definition as HouseRoomDoorDefinition;
                    break;
                case HouseMaterialType.Floor:
                    this.floor = definition as HouseRoomFloorDefinition;
                    break;
            }

            OnMaterialChanged?.Invoke(this);
        }

        /// <summary>
        /// Every slot must be set, since FullId is read from each one.
        /// </summary>
        public JObject ToJson() {
            var json = new JObject();
            json.Add("index", roomIndex);
            json.Add("wall", wall.FullId);
            json.Add("floor", floor.FullId);
            json.Add("door", door.FullId);
            return json;
        }

        public void ToJson(JsonTextWriter writer) {
            writer.WriteStartObject();
            JsonHelper.AddProperty(writer, "index", roomIndex);
            JsonHelper.AddProperty(writer, "wall", wall.FullId);
            JsonHelper.AddProperty(writer, "floor", floor.FullId);
            JsonHelper.AddProperty(writer, "door", door.FullId);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes only the three hashes, in wall, floor, door order, and no index. FromBinary reads
        /// the same order and takes the index from its caller, so rooms must be written and read in
        /// the same order.
        /// </summary>
        public void ToBinary(System.IO.BinaryWriter writer) {
            writer.Write(wall.FullIdHash);
            writer.Write(floor.FullIdHash);
            writer.Write(door.FullIdHash);
        }

        public static HouseRoom FromJson(HouseData houseData, JObject json) {
            // A missing index defaults to 0, and missing ids become the empty string passed on to
            // the lookup.
            int roomIndex = JsonHelper.ParseIntAttribute(json, "index", 0);
            var room = new HouseRoom(houseData, roomIndex);
            string wallId = JsonHelper.GetAttribute(json, "wall", String.Empty);
            string floorId = JsonHelper.GetAttribute(json, "floor", String.Empty);
            string doorId = JsonHelper.GetAttribute(json, "door", String.Empty);

            room.wall = ShopManager.GetHouseMaterial<HouseRoomWallDefinition>(wallId);
            room.floor = ShopManager.GetHouseMaterial<HouseRoomFloorDefinition>(floorId);
            room.door = ShopManager.GetHouseMaterial<HouseRoomDoorDefinition>(doorId);

            if (room.door == null) {
                Debug.LogError("Door definition not found! " + doorId);
            }

            if (room.wall == null) {
                Debug.LogError("Wall definition not found! " + wallId);
            }

            if (room.floor == null) {
                Debug.LogError("Floor definition not found! " + floorId);
            }

            return room;
        }

        public static HouseRoom FromBinary(HouseData houseData, int roomIndex, System.IO.BinaryReader reader) {
            var room = new HouseRoom(houseData, roomIndex);
            int wallHash = reader.ReadInt32();
            int floorHash = reader.ReadInt32();
            int doorHash = reader.ReadInt32();

            room.wall = ShopManager.GetHouseMaterialByHash<HouseRoomWallDefinition>(wallHash);
            room.floor = ShopManager.GetHouseMaterialByHash<HouseRoomFloorDefinition>(floorHash);
            room.door = ShopManager.GetHouseMaterialByHash<HouseRoomDoorDefinition>(doorHash);

            if (room.door == null) {
                Debug.LogError("Door definition not found! " + doorHash);
            }

            if (room.wall == null) {
                Debug.LogError("Wall definition not found! " + wallHash);
            }

            if (room.floor == null) {
                Debug.LogError("Floor definition not found! " + floorHash);
            }

            return room;
        }
    }
}

public class HouseRoomGroup : MonoBehaviour {
}
