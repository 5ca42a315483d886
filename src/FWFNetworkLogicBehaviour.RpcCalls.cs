/*
 * Builds server-to-client RPC messages for FWFNetworkLogicBehaviour and sends them, with one
 * public method per remote call. Every method first checks NetworkServer.active and, if it is
 * false, logs an error and returns without writing anything, so these calls only take effect on a
 * server or host. Each message is assembled by hand in a fresh NetworkWriter. It holds a zero
 * short, MsgType.Rpc, the packed kRpc identifier of the call and the netId of this object's
 * NetworkIdentity, followed by the call's own arguments. The finished writer goes to
 * SendRPCInternal on channel 0 with the call's name, and whatever reads the message must take the
 * fields in exactly the order written here.
 */
using UnityEngine.Networking;

public partial class FWFNetworkLogicBehaviour : NetworkBehaviour {
		/// <summary>
		/// Sends the player slot only after the header. RpcEndWork, RpcEndGesture, RpcSendExitHouse
		/// and RpcEmptyFarm use the same shape, so on the wire they differ only in their kRpc
		/// identifier.
		/// </summary>
		public void CallRpcUnpinQuest(byte playerSlot) {
				// The guard runs before the writer is allocated, so a call on a client costs a log
				// line and puts nothing on the network.
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcUnpinQuest called on client.");
						return;
				}
				// A new writer per call means no buffer is shared between RPCs; it is used only by
				// this method and then handed to SendRPCInternal.
				NetworkWriter writer = new NetworkWriter();
				// The zero short reserves the leading two-byte slot of the message header ahead of
				// the message type; it carries no argument data.
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				// The kRpc constant tells the receiver which RPC the payload belongs to. It is
				// cast to uint and packed, so the reader must unpack it the same way before the
				// netId can be read.
				writer.WritePackedUInt32((uint)kRpcRpcUnpinQuest);
				// The netId identifies the networked object that should handle the call on each
				// client. GetComponent is looked up again on every call rather than cached.
				writer.Write(GetComponent<NetworkIdentity>().netId);
				// The byte slot is widened to uint and packed, so small slot numbers take a single
				// byte on the wire.
				writer.WritePackedUInt32(playerSlot);
				// The name string is passed alongside the writer and is not written into the
				// payload built above.
				SendRPCInternal(writer, 0, "RpcUnpinQuest");
		}

		/// <summary>
		/// Adds the permission value after the slot, so the receiver reads a packed slot and then a
		/// fixed four-byte integer.
		/// </summary>
		public void CallRpcSetPermissions(byte slot, PlayerPermissions permissions) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcSetPermissions called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcSetPermissions);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(slot);
				// The enum is cast to int and written at full width, so whatever integer value
				// PlayerPermissions holds arrives unchanged.
				writer.Write((int)permissions);
				SendRPCInternal(writer, 0, "RpcSetPermissions");
		}

		/// <summary>
		/// Unlike the other player-facing calls this one has no slot, so the payload after the
		/// header is only the four-byte customPermissions value.
		/// </summary>
		public void CallRpcSetCustomPermissions(SpecificPermissionActions customPermissions) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcSetCustomPermissions called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcSetCustomPermissions);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.Write((int)customPermissions);
				SendRPCInternal(writer, 0, "RpcSetCustomPermissions");
		}

		/// <summary>
		/// Payload order is slot, work type, item hash, rotation, then tiles. CallRpcPerformWork
		/// puts the tiles before the rotation, so the two receivers cannot read their fields in the
		/// same order.
		/// </summary>
		public void CallRpcStartWork(byte playerSlot, WorkType workType, int itemHash, short rotation, FarmTileId[] tiles) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcStartWork called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcStartWork);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.Write((int)workType);
				// The int hash is reinterpreted as uint before packing. A negative hash such as -5
				// goes out as 4294967291 in the widest packed form, and the reader must cast it
				// back to int to get -5.
				writer.WritePackedUInt32((uint)itemHash);
				// The short rotation is sign-extended to int and then reinterpreted as uint, so
				// -90 is sent as 4294967206. A positive angle such as 90 stays small and packs
				// compactly.
				writer.WritePackedUInt32((uint)rotation);
				// The tile array is written by the _Copy2 FarmTileId helper, while the perform
				// calls use the _Copy3 helpers. Each receiver has to decode with the matching
				// layout.
				Unity.GeneratedNetworkCode._WriteArrayFarmTileId_Copy2(writer, tiles);
				SendRPCInternal(writer, 0, "RpcStartWork");
		}

		/// <summary>
		/// Same layout as CallRpcStartWork except that the trailing array holds HouseTileData
		/// entries written by the _Copy2 HouseTileData helper.
		/// </summary>
		public void CallRpcStartWorkHouse(byte playerSlot, WorkType workType, int itemHash, short rotation, FWFNetworkLogicBehaviour.HouseTileData[] tiles) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcStartWorkHouse called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcStartWorkHouse);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.Write((int)workType);
				writer.WritePackedUInt32((uint)itemHash);
				writer.WritePackedUInt32((uint)rotation);
				Unity.GeneratedNetworkCode._WriteArrayHouseTileData_Copy2(writer, tiles);
				SendRPCInternal(writer, 0, "RpcStartWorkHouse");
		}

		/// <summary>
		/// Order is slot, work type, item hash, tiles, rotation and then the vehicle flag. Rotation
		/// is an int here rather than a short, so values beyond the short range can be carried, and
		/// a negative one is packed as its uint bit pattern.
		/// </summary>
		public void CallRpcPerformWork(byte playerSlot, WorkType workType, int itemHash, FarmTileId[] tiles, int rotation, bool usingVehicle) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcPerformWork called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcPerformWork);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.Write((int)workType);
				writer.WritePackedUInt32((uint)itemHash);
				// The tiles are written before the rotation in this call, the reverse of
				// CallRpcStartWork.
				Unity.GeneratedNetworkCode._WriteArrayFarmTileId_Copy3(writer, tiles);
				writer.WritePackedUInt32((uint)rotation);
				// The vehicle flag is the last field, written as a single bool;
				// CallRpcPerformWorkHouse has no such field.
				writer.Write(usingVehicle);
				SendRPCInternal(writer, 0, "RpcPerformWork");
		}

		/// <summary>
		/// Matches CallRpcPerformWork field for field, except that the array holds HouseTileData
		/// and no vehicle flag follows the rotation.
		/// </summary>
		public void CallRpcPerformWorkHouse(byte playerSlot, WorkType workType, int itemHash, FWFNetworkLogicBehaviour.HouseTileData[] tiles, int rotation) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcPerformWorkHouse called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcPerformWorkHouse);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.Write((int)workType);
				writer.WritePackedUInt32((uint)itemHash);
				Unity.GeneratedNetworkCode._WriteArrayHouseTileData_Copy3(writer, tiles);
				writer.WritePackedUInt32((uint)rotation);
				SendRPCInternal(writer, 0, "RpcPerformWorkHouse");
		}

		/// <summary>
		/// Header plus the packed slot only, the same shape as CallRpcUnpinQuest.
		/// </summary>
		public void CallRpcEndWork(byte playerSlot) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcEndWork called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcEndWork);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				SendRPCInternal(writer, 0, "RpcEndWork");
		}

		/// <summary>
		/// After the slot, a single FarmTileId is written with the _WriteFarmTileId_None helper.
		/// Orientation and direction then follow as fixed four-byte ints in that order.
		/// </summary>
		public void CallRpcJumpFence(byte playerSlot, FarmTileId tileId, FenceOrientation orientation, Border direction) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcJumpFence called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcJumpFence);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				Unity.GeneratedNetworkCode._WriteFarmTileId_None(writer, tileId);
				writer.Write((int)orientation);
				writer.Write((int)direction);
				SendRPCInternal(writer, 0, "RpcJumpFence");
		}

		/// <summary>
		/// The gesture index is written as a full int after the packed slot rather than packed.
		/// </summary>
		public void CallRpcStartGesture(byte playerSlot, GestureIndex index) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcStartGesture called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcStartGesture);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.Write((int)index);
				SendRPCInternal(writer, 0, "RpcStartGesture");
		}

		/// <summary>
		/// decorationId is already a uint and is packed as is. gestureSlot is cast from int, so a
		/// negative slot would go out as a large uint. The isWork bool closes the payload.
		/// </summary>
		public void CallRpcStartDecorationGesture(byte playerSlot, uint decorationId, int gestureSlot, bool isWork) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcStartDecorationGesture called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcStartDecorationGesture);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.WritePackedUInt32(decorationId);
				writer.WritePackedUInt32((uint)gestureSlot);
				writer.Write(isWork);
				SendRPCInternal(writer, 0, "RpcStartDecorationGesture");
		}

		/// <summary>
		/// Header plus slot only; the receiver gets no gesture index here.
		/// </summary>
		public void CallRpcEndGesture(byte playerSlot) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcEndGesture called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcEndGesture);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				SendRPCInternal(writer, 0, "RpcEndGesture");
		}

		/// <summary>
		/// Slot followed by the decoration id of the house being entered, both packed.
		/// </summary>
		public void CallRpcSendEnterHouse(byte playerSlot, uint decorationId) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcSendEnterHouse called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcSendEnterHouse);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.WritePackedUInt32(decorationId);
				SendRPCInternal(writer, 0, "RpcSendEnterHouse");
		}

		/// <summary>
		/// Header plus slot only, with no decoration id, unlike CallRpcSendEnterHouse.
		/// </summary>
		public void CallRpcSendExitHouse(byte playerSlot) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcSendExitHouse called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcSendExitHouse);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				SendRPCInternal(writer, 0, "RpcSendExitHouse");
		}

		/// <summary>
		/// After the slot come houseId, roomIndex and definitionHash, all packed. A negative
		/// roomIndex or hash travels as its uint bit pattern and has to be cast back to int on the
		/// receiving side.
		/// </summary>
		public void CallRpcSetRoomMaterial(byte playerSlot, uint houseId, int roomIndex, int definitionHash) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcSetRoomMaterial called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcSetRoomMaterial);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.WritePackedUInt32(houseId);
				writer.WritePackedUInt32((uint)roomIndex);
				writer.WritePackedUInt32((uint)definitionHash);
				SendRPCInternal(writer, 0, "RpcSetRoomMaterial");
		}

		/// <summary>
		/// Slot and building id, both packed; there is no tile or position in this payload.
		/// </summary>
		public void CallRpcTeleport(byte playerSlot, uint buildingId) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcTeleport called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcTeleport);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.WritePackedUInt32(buildingId);
				SendRPCInternal(writer, 0, "RpcTeleport");
		}

		/// <summary>
		/// Slot, decoration id and item hash, all packed. CallRpcSetFlagData and
		/// CallRpcSetPlanterData write the identical sequence, so only the kRpc identifier tells
		/// the three apart.
		/// </summary>
		public void CallRpcSetSignData(byte playerSlot, uint decorationId, int itemHash) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcSetSignData called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcSetSignData);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.WritePackedUInt32(decorationId);
				writer.WritePackedUInt32((uint)itemHash);
				SendRPCInternal(writer, 0, "RpcSetSignData");
		}

		/// <summary>
		/// Same field sequence as CallRpcSetSignData; only kRpcRpcSetFlagData distinguishes it on
		/// the wire.
		/// </summary>
		public void CallRpcSetFlagData(byte playerSlot, uint decorationId, int itemHash) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcSetFlagData called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcSetFlagData);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.WritePackedUInt32(decorationId);
				writer.WritePackedUInt32((uint)itemHash);
				SendRPCInternal(writer, 0, "RpcSetFlagData");
		}

		/// <summary>
		/// Packs slot, houseId, toolId and itemHash in that order. The two uint ids go in directly,
		/// while the hash is reinterpreted from int.
		/// </summary>
		public void CallRpcStartRecipe(byte playerSlot, uint houseId, uint toolId, int itemHash) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcStartRecipe called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcStartRecipe);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.WritePackedUInt32(houseId);
				writer.WritePackedUInt32(toolId);
				writer.WritePackedUInt32((uint)itemHash);
				SendRPCInternal(writer, 0, "RpcStartRecipe");
		}

		/// <summary>
		/// Same field sequence as CallRpcSetSignData; the kRpc identifier alone selects the planter
		/// handler.
		/// </summary>
		public void CallRpcSetPlanterData(byte playerSlot, uint decorationId, int itemHash) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcSetPlanterData called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcSetPlanterData);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.WritePackedUInt32(decorationId);
				writer.WritePackedUInt32((uint)itemHash);
				SendRPCInternal(writer, 0, "RpcSetPlanterData");
		}

		/// <summary>
		/// The text id is an int cast to uint and packed after the decoration id. It carries no
		/// text, only the number.
		/// </summary>
		public void CallRpcSendSignGuestBook(byte playerSlot, uint decorationId, int textId) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcSendSignGuestBook called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcSendSignGuestBook);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.WritePackedUInt32(decorationId);
				writer.WritePackedUInt32((uint)textId);
				SendRPCInternal(writer, 0, "RpcSendSignGuestBook");
		}

		/// <summary>
		/// Header plus slot only; any farm state to clear is not part of this payload.
		/// </summary>
		public void CallRpcEmptyFarm(byte playerSlot) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcEmptyFarm called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcEmptyFarm);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				SendRPCInternal(writer, 0, "RpcEmptyFarm");
		}

		/// <summary>
		/// Slot and decoration id. CallRpcResetBall writes exactly the same fields, so the kRpc
		/// identifier is the only difference between them.
		/// </summary>
		public void CallRpcInteractionTrigger(byte playerSlot, uint decorationId) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcInteractionTrigger called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcInteractionTrigger);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.WritePackedUInt32(decorationId);
				SendRPCInternal(writer, 0, "RpcInteractionTrigger");
		}

		/// <summary>
		/// Same payload as CallRpcInteractionTrigger under a different identifier.
		/// </summary>
		public void CallRpcResetBall(byte playerSlot, uint decorationId) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcResetBall called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcResetBall);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.WritePackedUInt32(decorationId);
				SendRPCInternal(writer, 0, "RpcResetBall");
		}

		/// <summary>
		/// The farmhand calls key the target by buildingId and carry no player slot. This one adds
		/// a single FarmTileId after the id, as CallRpcFarmhandPerformWork, CallRpcFarmhandGoToTile
		/// and CallRpcFarmhandTeleport do.
		/// </summary>
		public void CallRpcFarmhandStartWork(uint buildingId, FarmTileId tile) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcFarmhandStartWork called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcFarmhandStartWork);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(buildingId);
				Unity.GeneratedNetworkCode._WriteFarmTileId_None(writer, tile);
				SendRPCInternal(writer, 0, "RpcFarmhandStartWork");
		}

		/// <summary>
		/// Building id only; the receiver gets no tile.
		/// </summary>
		public void CallRpcFarmhandIdle(uint buildingId) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcFarmhandIdle called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcFarmhandIdle);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(buildingId);
				SendRPCInternal(writer, 0, "RpcFarmhandIdle");
		}

		/// <summary>
		/// Same layout as CallRpcFarmhandStartWork, buildingId and then one tile, under its own
		/// identifier.
		/// </summary>
		public void CallRpcFarmhandPerformWork(uint buildingId, FarmTileId farmTile) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcFarmhandPerformWork called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcFarmhandPerformWork);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(buildingId);
				Unity.GeneratedNetworkCode._WriteFarmTileId_None(writer, farmTile);
				SendRPCInternal(writer, 0, "RpcFarmhandPerformWork");
		}

		/// <summary>
		/// Building id followed by the destination tile, written with the single-value FarmTileId
		/// helper.
		/// </summary>
		public void CallRpcFarmhandGoToTile(uint buildingId, FarmTileId farmTile) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcFarmhandGoToTile called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcFarmhandGoToTile);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(buildingId);
				Unity.GeneratedNetworkCode._WriteFarmTileId_None(writer, farmTile);
				SendRPCInternal(writer, 0, "RpcFarmhandGoToTile");
		}

		/// <summary>
		/// Carries the target tile, while CallRpcFarmhandStartTeleport below sends only the
		/// building id.
		/// </summary>
		public void CallRpcFarmhandTeleport(uint buildingId, FarmTileId farmTile) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcFarmhandTeleport called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcFarmhandTeleport);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(buildingId);
				Unity.GeneratedNetworkCode._WriteFarmTileId_None(writer, farmTile);
				SendRPCInternal(writer, 0, "RpcFarmhandTeleport");
		}

		/// <summary>
		/// Building id only; no destination tile is written in this message.
		/// </summary>
		public void CallRpcFarmhandStartTeleport(uint buildingId) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcFarmhandStartTeleport called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcFarmhandStartTeleport);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(buildingId);
				SendRPCInternal(writer, 0, "RpcFarmhandStartTeleport");
		}

		/// <summary>
		/// Building id only. Unlike CallRpcJumpFence it sends no tile, orientation or direction.
		/// </summary>
		public void CallRpcFarmhandJumpFence(uint buildingId) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcFarmhandJumpFence called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcFarmhandJumpFence);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(buildingId);
				SendRPCInternal(writer, 0, "RpcFarmhandJumpFence");
		}

		/// <summary>
		/// Like CallRpcInteractionTrigger but with houseId packed between the slot and the
		/// decoration id, so the reader must take three packed values in that order.
		/// </summary>
		public void CallRpcHouseInteractionTrigger(byte playerSlot, uint houseId, uint decorationId) {
				if (!NetworkServer.active) {
						UnityEngine.Debug.LogError("RPC Function RpcHouseInteractionTrigger called on client.");
						return;
				}
				NetworkWriter writer = new NetworkWriter();
				writer.Write((short)0);
				writer.Write(MsgType.Rpc);
				writer.WritePackedUInt32((uint)kRpcRpcHouseInteractionTrigger);
				writer.Write(GetComponent<NetworkIdentity>().netId);
				writer.WritePackedUInt32(playerSlot);
				writer.WritePackedUInt32(houseId);
				writer.WritePackedUInt32(decorationId);
				SendRPCInternal(writer, 0, "RpcHouseInteractionTrigger");
		}
}
