/*
 * Serializes the networked transform snapshots, farm tile ids and house tile data for
 * NetworkReader and NetworkWriter. Each reader consumes fields in exactly the order its writer
 * emits them, because the stream carries no field names or tags. Arrays are sent as a UInt16 count
 * followed by each element; a null array is written as count 0 and is always read back as an empty
 * array. The Copy1 to Copy3 writers produce the same bytes as their _None counterpart, and a
 * single reader serves each array type.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Runtime.InteropServices;
namespace Unity
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class GeneratedNetworkCode
    {
        /// <summary>
        /// Object initializers assign in source order, so the reads happen as position, speed,
        /// rotation, rotationSpeed, matching the writer below.
        /// </summary>
        public static FarmNetworkedTransform.PlayerSnapshot _ReadPlayerSnapshot_FarmNetworkedTransform(NetworkReader reader)
        {
            return new FarmNetworkedTransform.PlayerSnapshot
            {
                position = reader.ReadVector3(),
                speed = reader.ReadVector3(),
                rotation = reader.ReadQuaternion(),
                rotationSpeed = reader.ReadVector3()
            };
        }
        /// <summary>
        /// Writes three Vector3 values and one full Quaternion; reorder them only together with the
        /// reader.
        /// </summary>
        public static void _WritePlayerSnapshot_FarmNetworkedTransform(NetworkWriter writer, FarmNetworkedTransform.PlayerSnapshot value)
        {
            writer.Write(value.position);
            writer.Write(value.speed);
            writer.Write(value.rotation);
            writer.Write(value.rotationSpeed);
        }

        /// <summary>
        /// Unlike the snapshot above, rotation here is a single float, read with ReadSingle.
        /// </summary>
        public static NetworkFarmhandTransform.FarmhandSnapshot _ReadFarmhandSnapshot_NetworkFarmhandTransform(NetworkReader reader)
        {
            return new NetworkFarmhandTransform.FarmhandSnapshot
			{
                position = reader.ReadVector3(),
                speed = reader.ReadVector3(),
                rotation = reader.ReadSingle()
            };
        }
        /// <summary>
        /// Uses the same field order as the reader: position, speed, rotation.
        /// </summary>
        public static void _WriteFarmhandSnapshot_NetworkFarmhandTransform(NetworkWriter writer, NetworkFarmhandTransform.FarmhandSnapshot value)
        {
            writer.Write(value.position);
            writer.Write(value.speed);
            writer.Write(value.rotation);
        }

        /// <summary>
        /// Same layout as the farmhand snapshot: two Vector3 values, then one float.
        /// </summary>
        public static NetworkPetTransform.PetSnapshot _ReadPetSnapshot_NetworkPetTransform(NetworkReader reader)
        {
            return new NetworkPetTransform.PetSnapshot
            {
                position = reader.ReadVector3(),
                speed = reader.ReadVector3(),
                rotation = reader.ReadSingle()
            };
        }
        public static void _WritePetSnapshot_NetworkPetTransform(NetworkWriter writer, NetworkPetTransform.PetSnapshot value)
        {
            writer.Write(value.position);
            writer.Write(value.speed);
            writer.Write(value.rotation);
        }

        /// <summary>
        /// Extends the pet layout with two booleans after rotation: running, then vehicle.
        /// </summary>
        public static NetworkPlayerTransform.PlayerSnapshot _ReadPlayerSnapshot_NetworkPlayerTransform(NetworkReader reader)
        {
            return new NetworkPlayerTransform.PlayerSnapshot
            {
                position = reader.ReadVector3(),
                speed = reader.ReadVector3(),
                rotation = reader.ReadSingle(),
                running = reader.ReadBoolean(),
                vehicle = reader.ReadBoolean()
            };
        }
        /// <summary>
        /// Must mirror the reader, since a bool written out of order would be read into the other
        /// field.
        /// </summary>
        public static void _WritePlayerSnapshot_NetworkPlayerTransform(NetworkWriter writer, NetworkPlayerTransform.PlayerSnapshot value)
        {
            writer.Write(value.position);
            writer.Write(value.speed);
            writer.Write(value.rotation);
            writer.Write(value.running);
            writer.Write(value.vehicle);
        }

        /// <summary>
        /// Each coordinate comes back from a packed UInt32 and is cast to Int32, undoing the
        /// writer's cast; e.g. 4294967295 returns to -1.
        /// </summary>
        public static FarmTileId _ReadFarmTileId_None(NetworkReader reader)
        {
            return new FarmTileId
            {
                _TileX = (Int32)reader.ReadPackedUInt32(),
                _TileY = (Int32)reader.ReadPackedUInt32()
            };
        }

        /// <summary>
        /// Reads a UInt16 count, so lengths run from 0 to 65535; a count of 0 gives a new empty
        /// array, never null, even when the writer was given null.
        /// </summary>
        public static FarmTileId[] _ReadArrayFarmTileId_None(NetworkReader reader)
        {
            int length = reader.ReadUInt16();
            if (length == 0)
                return new FarmTileId[0];
            FarmTileId[] value = new FarmTileId[length];
            for(int i=0;i< length;i++)
            {
                value[i] = _ReadFarmTileId_None(reader);
            }
            return value;
        }

        /// <summary>
        /// Writes X before Y; in an unchecked context the cast to UInt32 keeps the bit pattern, so
        /// -1 is sent as 4294967295, while small non-negative coordinates get the shorter packed
        /// forms.
        /// </summary>
        public static void _WriteFarmTileId_None(NetworkWriter writer, FarmTileId value)
        {
            writer.WritePackedUInt32((UInt32)value._TileX);
            writer.WritePackedUInt32((UInt32)value._TileY);
        }

        public static void _WriteArrayFarmTileId_None(NetworkWriter writer, FarmTileId[] value)
        {
            // Null and empty arrays both produce a single zero count, so the reader cannot tell
            // them apart.
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            // The count is a UInt16, so an array must hold at most 65535 entries for the reader to
            // see the same length.
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 i = 0; i < value.Length; i++)
            {
                _WriteFarmTileId_None(writer, value[i]);
            }
        }

        /// <summary>
        /// houseId stays unsigned, while valueX and valueY are cast back to Int32 like tile
        /// coordinates; the read order houseId, X, Y matches the writer.
        /// </summary>
        public static FWFNetworkLogicBehaviour.HouseTileData _ReadHouseTileData_FWFNetworkLogicBehaviour(NetworkReader reader)
        {
            return new FWFNetworkLogicBehaviour.HouseTileData
            {
                houseId = reader.ReadPackedUInt32(),
                valueX = (Int32)reader.ReadPackedUInt32(),
                valueY = (Int32)reader.ReadPackedUInt32()
            };
        }

        /// <summary>
        /// Uses the same count-prefixed scheme as the FarmTileId array reader, with the same
        /// empty-array result for count 0.
        /// </summary>
        public static FWFNetworkLogicBehaviour.HouseTileData[] _ReadArrayHouseTileData_None(NetworkReader reader)
        {
            int length = reader.ReadUInt16();
            if (length == 0)
                return new FWFNetworkLogicBehaviour.HouseTileData[0];
            FWFNetworkLogicBehaviour.HouseTileData[] value = new FWFNetworkLogicBehaviour.HouseTileData[length];
            for(int i=0;i< length;i++)
            {
                value[i] = _ReadHouseTileData_FWFNetworkLogicBehaviour(reader);
            }
            return value;
        }

        /// <summary>
        /// Writes three packed UInt32 values; a negative valueX or valueY keeps its bits through
        /// the cast and is read back as negative.
        /// </summary>
        public static void _WriteHouseTileData_FWFNetworkLogicBehaviour(NetworkWriter writer, FWFNetworkLogicBehaviour.HouseTileData value)
        {
            writer.WritePackedUInt32(value.houseId);
            writer.WritePackedUInt32((UInt32)value.valueX);
            writer.WritePackedUInt32((UInt32)value.valueY);
        }

        /// <summary>
        /// A null array becomes a zero count, as with FarmTileId arrays.
        /// </summary>
        public static void _WriteArrayHouseTileData_None(NetworkWriter writer, FWFNetworkLogicBehaviour.HouseTileData[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 i = 0; i < value.Length; i++)
            {
                _WriteHouseTileData_FWFNetworkLogicBehaviour(writer, value[i]);
            }
        }

        /// <summary>
        /// Writes the same bytes as _WriteArrayFarmTileId_None, and _ReadArrayFarmTileId_None is
        /// the only FarmTileId array reader here, so this format must stay identical to it.
        /// </summary>
        public static void _WriteArrayFarmTileId_Copy1(NetworkWriter writer, FarmTileId[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 i = 0; i < value.Length; i++)
            {
                _WriteFarmTileId_None(writer, value[i]);
            }
        }

        /// <summary>
        /// Identical to Copy1 and the _None writer; keep all four in step.
        /// </summary>
        public static void _WriteArrayFarmTileId_Copy2(NetworkWriter writer, FarmTileId[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 i = 0; i < value.Length; i++)
            {
                _WriteFarmTileId_None(writer, value[i]);
            }
        }

        /// <summary>
        /// The third identical FarmTileId array writer; its output is read by
        /// _ReadArrayFarmTileId_None.
        /// </summary>
        public static void _WriteArrayFarmTileId_Copy3(NetworkWriter writer, FarmTileId[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 i = 0; i < value.Length; i++)
            {
                _WriteFarmTileId_None(writer, value[i]);
            }
        }

        /// <summary>
        /// Writes the same bytes as _WriteArrayHouseTileData_None and is read back by
        /// _ReadArrayHouseTileData_None, so any format change must reach every HouseTileData array
        /// writer.
        /// </summary>
        public static void _WriteArrayHouseTileData_Copy1(NetworkWriter writer, FWFNetworkLogicBehaviour.HouseTileData[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 i = 0; i < value.Length; i++)
            {
                _WriteHouseTileData_FWFNetworkLogicBehaviour(writer, value[i]);
            }
        }

        /// <summary>
        /// Identical to Copy1 and the _None writer.
        /// </summary>
        public static void _WriteArrayHouseTileData_Copy2(NetworkWriter writer, FWFNetworkLogicBehaviour.HouseTileData[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 i = 0; i < value.Length; i++)
            {
                _WriteHouseTileData_FWFNetworkLogicBehaviour(writer, value[i]);
            }
        }

        /// <summary>
        /// Identical again; each element goes through _WriteHouseTileData_FWFNetworkLogicBehaviour.
        /// </summary>
        public static void _WriteArrayHouseTileData_Copy3(NetworkWriter writer, FWFNetworkLogicBehaviour.HouseTileData[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 i = 0; i < value.Length; i++)
            {
                _WriteHouseTileData_FWFNetworkLogicBehaviour(writer, value[i]);
            }
        }

    }
}
