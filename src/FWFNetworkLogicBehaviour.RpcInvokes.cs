/*
 * Carries this behaviour's remote calls in both directions over the UNET high-level API. The
 * CallCmd methods run on a client. Each one stops with an error when no client is active, and runs
 * the command body directly when this instance is also the server. Otherwise it writes a header
 * (length slot, Command message type, command id, this object's netId) and then the arguments, and
 * passes the writer to SendCommandInternal on channel 0. The static InvokeRpc methods run on
 * receiving clients: they read the arguments back in the same order and encoding, then call the
 * matching Rpc body on the target. The CallRpc methods send from the server and build the same
 * header with the Rpc message type.
 */
using UnityEngine.Networking;

public partial class FWFNetworkLogicBehaviour
{
    /// <summary>
    /// Asks the server to run CmdInteractionTrigger for this object. A host runs the body locally,
    /// a pure client sends the message, and a process with no active client logs and drops the
    /// call.
    /// </summary>
    public void CallCmdInteractionTrigger(byte playerSlot, uint decorationId)
    {
        // A process where only the server is running has no client connection to send through. It
        // logs the error and returns without running the body.
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("Command function CmdInteractionTrigger called on server.");
            return;
        }

        // On a host the client and server share this instance, so the command body runs at once
        // and nothing is serialised or sent.
        if (isServer)
        {
            CmdInteractionTrigger(playerSlot, decorationId);
            return;
        }

        // A fresh writer per call keeps one message's bytes out of another; the writer is not
        // reused or pooled here.
        NetworkWriter networkWriter = new NetworkWriter();
        // Reserves a two-byte zero at the start of the message as the length slot, ahead of the
        // message type. Removing or reordering it would shift every later field the receiver
        // reads.
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        // Packed command id that tells the receiver which handler to dispatch to. It must match
        // the id registered for CmdInteractionTrigger, or the server runs the wrong command or
        // none.
        networkWriter.WritePackedUInt32((uint)kCmdCmdInteractionTrigger);
        // The netId selects which networked object on the server receives the command.
        // GetComponent is called on each send instead of being cached.
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        // The byte slot is widened to uint and packed, so slots below 128 take one byte. The
        // server side narrows it back with a byte cast.
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.WritePackedUInt32(decorationId);
        // Sends on channel 0. The name string is used only for the send path's logging and
        // statistics and does not travel as a field.
        SendCommandInternal(networkWriter, 0, "CmdInteractionTrigger");
    }

    /// <summary>
    /// Same guard, host shortcut and layout as CallCmdInteractionTrigger: slot then decoration id,
    /// both packed. Only the command id and name differ, so the server tells the two apart by id
    /// alone.
    /// </summary>
    public void CallCmdResetBall(byte playerSlot, uint decorationId)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("Command function CmdResetBall called on server.");
            return;
        }

        if (isServer)
        {
            CmdResetBall(playerSlot, decorationId);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        // Uses the ResetBall command id. Copying the interaction block without changing this
        // constant would route the call to the wrong handler.
        networkWriter.WritePackedUInt32((uint)kCmdCmdResetBall);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.WritePackedUInt32(decorationId);
        SendCommandInternal(networkWriter, 0, "CmdResetBall");
    }

    /// <summary>
    /// Sends a building id and one farm tile. The tile is serialised by a helper rather than a
    /// primitive write, so its layout is defined there.
    /// </summary>
    public void CallCmdFarmhandStartWork(uint buildingId, FarmTileId tile)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("Command function CmdFarmhandStartWork called on server.");
            return;
        }

        if (isServer)
        {
            CmdFarmhandStartWork(buildingId, tile);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdFarmhandStartWork);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(buildingId);
        // The tile written here must be read back with the matching _ReadFarmTileId_None helper on
        // the server, in the same position after the building id.
        Unity.GeneratedNetworkCode._WriteFarmTileId_None(networkWriter, tile);
        SendCommandInternal(networkWriter, 0, "CmdFarmhandStartWork");
    }

    /// <summary>
    /// Carries only the building id, so the message after the header is a single packed uint.
    /// </summary>
    public void CallCmdFarmhandIdle(uint buildingId)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("Command function CmdFarmhandIdle called on server.");
            return;
        }

        if (isServer)
        {
            CmdFarmhandIdle(buildingId);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdFarmhandIdle);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(buildingId);
        SendCommandInternal(networkWriter, 0, "CmdFarmhandIdle");
    }

    /// <summary>
    /// Same layout as CallCmdFarmhandStartWork (building id, then tile), with its own command id.
    /// </summary>
    public void CallCmdFarmhandPerformWork(uint buildingId, FarmTileId farmTile)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("Command function CmdFarmhandPerformWork called on server.");
            return;
        }

        if (isServer)
        {
            CmdFarmhandPerformWork(buildingId, farmTile);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdFarmhandPerformWork);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(buildingId);
        // The tile is the last field, so the server reads it only after consuming the packed
        // building id.
        Unity.GeneratedNetworkCode._WriteFarmTileId_None(networkWriter, farmTile);
        SendCommandInternal(networkWriter, 0, "CmdFarmhandPerformWork");
    }

    /// <summary>
    /// Building id then tile, like the other tile-bearing farmhand commands; only
    /// kCmdCmdFarmhandGoToTile distinguishes it on the wire.
    /// </summary>
    public void CallCmdFarmhandGoToTile(uint buildingId, FarmTileId farmTile)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("Command function CmdFarmhandGoToTile called on server.");
            return;
        }

        if (isServer)
        {
            CmdFarmhandGoToTile(buildingId, farmTile);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdFarmhandGoToTile);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(buildingId);
        Unity.GeneratedNetworkCode._WriteFarmTileId_None(networkWriter, farmTile);
        SendCommandInternal(networkWriter, 0, "CmdFarmhandGoToTile");
    }

    /// <summary>
    /// Sends the destination tile together with the building id. CallCmdFarmhandStartTeleport sends
    /// no tile.
    /// </summary>
    public void CallCmdFarmhandTeleport(uint buildingId, FarmTileId farmTile)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("Command function CmdFarmhandTeleport called on server.");
            return;
        }

        if (isServer)
        {
            CmdFarmhandTeleport(buildingId, farmTile);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdFarmhandTeleport);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(buildingId);
        Unity.GeneratedNetworkCode._WriteFarmTileId_None(networkWriter, farmTile);
        SendCommandInternal(networkWriter, 0, "CmdFarmhandTeleport");
    }

    /// <summary>
    /// Building id only, written as one packed uint after the header.
    /// </summary>
    public void CallCmdFarmhandStartTeleport(uint buildingId)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("Command function CmdFarmhandStartTeleport called on server.");
            return;
        }

        if (isServer)
        {
            CmdFarmhandStartTeleport(buildingId);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdFarmhandStartTeleport);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(buildingId);
        SendCommandInternal(networkWriter, 0, "CmdFarmhandStartTeleport");
    }

    /// <summary>
    /// Building id only. The fence crossing sends no tile or orientation, so anything further must
    /// come from state the server already holds.
    /// </summary>
    public void CallCmdFarmhandJumpFence(uint buildingId)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("Command function CmdFarmhandJumpFence called on server.");
            return;
        }

        if (isServer)
        {
            CmdFarmhandJumpFence(buildingId);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdFarmhandJumpFence);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(buildingId);
        SendCommandInternal(networkWriter, 0, "CmdFarmhandJumpFence");
    }

    /// <summary>
    /// The only command here with three arguments: slot, house id, decoration id, each packed in
    /// that order.
    /// </summary>
    public void CallCmdHouseInteractionTrigger(byte playerSlot, uint houseId, uint decorationId)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("Command function CmdHouseInteractionTrigger called on server.");
            return;
        }

        if (isServer)
        {
            CmdHouseInteractionTrigger(playerSlot, houseId, decorationId);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdHouseInteractionTrigger);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        // The order here is slot, house id, decoration id. The server must read them in the same
        // order, because swapping two uints still parses without error and silently mixes up the
        // ids.
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.WritePackedUInt32(houseId);
        networkWriter.WritePackedUInt32(decorationId);
        SendCommandInternal(networkWriter, 0, "CmdHouseInteractionTrigger");
    }

    /// <summary>
    /// Handles a received RpcTick on a client. It reads one packed uint and passes it as the tick
    /// count. The target is cast to FWFNetworkLogicBehaviour, so a registration against any other
    /// behaviour type would throw an invalid cast.
    /// </summary>
    protected static void InvokeRpcRpcTick(NetworkBehaviour obj, NetworkReader reader)
    {
        // The server-only branch logs and returns before reading, so the reader's bytes are left
        // unconsumed for this call.
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcTick called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcTick(reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads the seed as a packed ulong and casts it to long, reversing CallRpcSanityCheck. The
    /// bits survive the round trip: -1 is sent as 0xFFFFFFFFFFFFFFFF, which takes the longest
    /// packed form, and is cast back to -1.
    /// </summary>
    protected static void InvokeRpcRpcSanityCheck(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcSanityCheck called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcSanityCheck((long)reader.ReadPackedUInt64());
    }

    /// <summary>
    /// The slot comes packed and the quest length as a fixed four-byte Int32. Because C# evaluates
    /// arguments left to right, the reads happen in parameter order, matching CallRpcAbandonQuest's
    /// write order.
    /// </summary>
    protected static void InvokeRpcRpcAbandonQuest(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcAbandonQuest called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcAbandonQuest((byte)reader.ReadPackedUInt32(), (QuestLengths)reader.ReadInt32());
    }

    /// <summary>
    /// Same layout as RpcAbandonQuest (packed slot, then Int32 enum), read under a different RPC
    /// id.
    /// </summary>
    protected static void InvokeRpcRpcPinQuest(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcPinQuest called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcPinQuest((byte)reader.ReadPackedUInt32(), (QuestLengths)reader.ReadInt32());
    }

    /// <summary>
    /// Carries only the slot. Unlike pin, no quest length is sent.
    /// </summary>
    protected static void InvokeRpcRpcUnpinQuest(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcUnpinQuest called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcUnpinQuest((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Permissions travel as a raw Int32 cast to PlayerPermissions. Values outside the named
    /// members are passed through unchecked.
    /// </summary>
    protected static void InvokeRpcRpcSetPermissions(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcSetPermissions called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcSetPermissions((byte)reader.ReadPackedUInt32(), (PlayerPermissions)reader.ReadInt32());
    }

    /// <summary>
    /// No slot is read, so the value applies to whatever the Rpc body targets without a per-player
    /// selector.
    /// </summary>
    protected static void InvokeRpcRpcSetCustomPermissions(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcSetCustomPermissions called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcSetCustomPermissions((SpecificPermissionActions)reader.ReadInt32());
    }

    /// <summary>
    /// Five fields read in order: slot, work type as Int32, a packed int, a packed value narrowed
    /// to short, then a tile array. The short cast keeps only the low 16 bits, so 65535 becomes -1
    /// and 70000 becomes 4464.
    /// </summary>
    protected static void InvokeRpcRpcStartWork(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcStartWork called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcStartWork((byte)reader.ReadPackedUInt32(), (WorkType)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), (short)reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadArrayFarmTileId_None(reader));
    }

    /// <summary>
    /// Same first four fields as RpcStartWork, but the array holds house tile data. Only the RPC id
    /// decides which of the two array readers consumes the tail.
    /// </summary>
    protected static void InvokeRpcRpcStartWorkHouse(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcStartWorkHouse called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcStartWorkHouse((byte)reader.ReadPackedUInt32(), (WorkType)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), (short)reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadArrayHouseTileData_None(reader));
    }

    /// <summary>
    /// After the tile array come a packed int and a Boolean. The array must be read completely
    /// before them, or the trailing fields come from the wrong bytes.
    /// </summary>
    protected static void InvokeRpcRpcPerformWork(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcPerformWork called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcPerformWork((byte)reader.ReadPackedUInt32(), (WorkType)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadArrayFarmTileId_None(reader), (int)reader.ReadPackedUInt32(), reader.ReadBoolean());
    }

    /// <summary>
    /// Like RpcPerformWork with house tile data, but it ends after the last packed int and reads no
    /// Boolean.
    /// </summary>
    protected static void InvokeRpcRpcPerformWorkHouse(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcPerformWorkHouse called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcPerformWorkHouse((byte)reader.ReadPackedUInt32(), (WorkType)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadArrayHouseTileData_None(reader), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Carries only the slot, ending whatever work state the body tracks for it.
    /// </summary>
    protected static void InvokeRpcRpcEndWork(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcEndWork called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcEndWork((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads the slot, one tile through the helper, then two Int32 enums: orientation first, then
    /// border.
    /// </summary>
    protected static void InvokeRpcRpcJumpFence(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcJumpFence called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcJumpFence((byte)reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadFarmTileId_None(reader), (FenceOrientation)reader.ReadInt32(), (Border)reader.ReadInt32());
    }

    /// <summary>
    /// The gesture index is a fixed four-byte Int32, not packed, so it always takes four bytes.
    /// </summary>
    protected static void InvokeRpcRpcStartGesture(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcStartGesture called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcStartGesture((byte)reader.ReadPackedUInt32(), (GestureIndex)reader.ReadInt32());
    }

    /// <summary>
    /// Reads the slot, a packed uint kept unsigned, a packed uint cast to int, then a Boolean. A
    /// value above int.MaxValue would wrap negative in that cast.
    /// </summary>
    protected static void InvokeRpcRpcStartDecorationGesture(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcStartDecorationGesture called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcStartDecorationGesture((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBoolean());
    }

    /// <summary>
    /// Carries only the slot.
    /// </summary>
    protected static void InvokeRpcRpcEndGesture(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcEndGesture called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcEndGesture((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads the slot and a packed uint passed on unchanged to RpcSendEnterHouse.
    /// </summary>
    protected static void InvokeRpcRpcSendEnterHouse(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcSendEnterHouse called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcSendEnterHouse((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Carries only the slot; no house id is needed to leave.
    /// </summary>
    protected static void InvokeRpcRpcSendExitHouse(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcSendExitHouse called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcSendExitHouse((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads the slot, one unsigned packed id and two packed values cast to int, in that order.
    /// </summary>
    protected static void InvokeRpcRpcSetRoomMaterial(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcSetRoomMaterial called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcSetRoomMaterial((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads the slot and one packed uint.
    /// </summary>
    protected static void InvokeRpcRpcTeleport(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcTeleport called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcTeleport((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Sign and flag data share a layout (slot, unsigned id, int) and are told apart only by the
    /// RPC id.
    /// </summary>
    protected static void InvokeRpcRpcSetSignData(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcSetSignData called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcSetSignData((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Same three fields as RpcSetSignData, for flags.
    /// </summary>
    protected static void InvokeRpcRpcSetFlagData(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcSetFlagData called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcSetFlagData((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads the slot, two unsigned packed ids, then a packed int. The two uints have the same
    /// encoding, so their order is all that separates them.
    /// </summary>
    protected static void InvokeRpcRpcStartRecipe(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcStartRecipe called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcStartRecipe((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Slot, unsigned id, int; same shape as the sign and flag handlers.
    /// </summary>
    protected static void InvokeRpcRpcSetPlanterData(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcSetPlanterData called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcSetPlanterData((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Slot, unsigned id, int, read in that order.
    /// </summary>
    protected static void InvokeRpcRpcSendSignGuestBook(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcSendSignGuestBook called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcSendSignGuestBook((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Carries only the slot.
    /// </summary>
    protected static void InvokeRpcRpcEmptyFarm(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcEmptyFarm called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcEmptyFarm((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reverses CallCmdInteractionTrigger's argument layout (packed slot, packed decoration id),
    /// now flowing from server to clients.
    /// </summary>
    protected static void InvokeRpcRpcInteractionTrigger(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcInteractionTrigger called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcInteractionTrigger((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reverses CallCmdResetBall's argument layout on the client side.
    /// </summary>
    protected static void InvokeRpcRpcResetBall(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcResetBall called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcResetBall((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Farmhand RPCs carry no slot. The first field is the building id, kept as uint, followed by
    /// the tile read through the helper.
    /// </summary>
    protected static void InvokeRpcRpcFarmhandStartWork(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcFarmhandStartWork called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcFarmhandStartWork(reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadFarmTileId_None(reader));
    }

    /// <summary>
    /// Building id only.
    /// </summary>
    protected static void InvokeRpcRpcFarmhandIdle(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcFarmhandIdle called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcFarmhandIdle(reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Building id then tile, in the same order as CallCmdFarmhandPerformWork.
    /// </summary>
    protected static void InvokeRpcRpcFarmhandPerformWork(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcFarmhandPerformWork called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcFarmhandPerformWork(reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadFarmTileId_None(reader));
    }

    /// <summary>
    /// Building id then tile.
    /// </summary>
    protected static void InvokeRpcRpcFarmhandGoToTile(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcFarmhandGoToTile called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcFarmhandGoToTile(reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadFarmTileId_None(reader));
    }

    /// <summary>
    /// Building id then destination tile.
    /// </summary>
    protected static void InvokeRpcRpcFarmhandTeleport(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcFarmhandTeleport called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcFarmhandTeleport(reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadFarmTileId_None(reader));
    }

    /// <summary>
    /// Building id only.
    /// </summary>
    protected static void InvokeRpcRpcFarmhandStartTeleport(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcFarmhandStartTeleport called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcFarmhandStartTeleport(reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Building id only, as in the matching command.
    /// </summary>
    protected static void InvokeRpcRpcFarmhandJumpFence(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcFarmhandJumpFence called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcFarmhandJumpFence(reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads slot, house id, decoration id in the order CallCmdHouseInteractionTrigger writes them.
    /// </summary>
    protected static void InvokeRpcRpcHouseInteractionTrigger(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError("RPC RpcHouseInteractionTrigger called on server.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).RpcHouseInteractionTrigger((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Sends the tick count to clients from the server. It is written packed, so small counts cost
    /// fewer bytes.
    /// </summary>
    public void CallRpcTick(uint ticks)
    {
        // Has no host shortcut like the commands have: a process without an active server logs and
        // sends nothing.
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcTick called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        // The Rpc message type routes this to client RPC handling instead of server command
        // handling.
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)kRpcRpcTick);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(ticks);
        // Channel 0, with the name used for diagnostics only.
        SendRPCInternal(networkWriter, 0, "RpcTick");
    }

    /// <summary>
    /// The seed is signed, but packed encoding needs an unsigned value.
    /// </summary>
    public void CallRpcSanityCheck(long randSeed)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcSanityCheck called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)kRpcRpcSanityCheck);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        // The cast reinterprets the bits, so negative seeds survive and InvokeRpcRpcSanityCheck
        // casts them back to long.
        networkWriter.WritePackedUInt64((ulong)randSeed);
        SendRPCInternal(networkWriter, 0, "RpcSanityCheck");
    }

    /// <summary>
    /// Sends the slot packed and the quest length as a fixed Int32, which is what
    /// InvokeRpcRpcAbandonQuest reads.
    /// </summary>
    public void CallRpcAbandonQuest(byte playerSlot, QuestLengths questLength)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcAbandonQuest called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)kRpcRpcAbandonQuest);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        // The enum goes out as a plain four-byte int, not packed. Changing this to a packed write
        // without changing the reader would desynchronise the stream.
        networkWriter.Write((int)questLength);
        SendRPCInternal(networkWriter, 0, "RpcAbandonQuest");
    }

    /// <summary>
    /// Same layout as CallRpcAbandonQuest, sent under the PinQuest RPC id.
    /// </summary>
    public void CallRpcPinQuest(byte playerSlot, QuestLengths questLength)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcPinQuest called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)kRpcRpcPinQuest);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        // Fixed Int32 to match the ReadInt32 in InvokeRpcRpcPinQuest.
        networkWriter.Write((int)questLength);
        SendRPCInternal(networkWriter, 0, "RpcPinQuest");
    }
}
