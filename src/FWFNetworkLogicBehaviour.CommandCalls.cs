/*
 * Carries this behaviour's commands between client and server over UnityEngine.Networking. The
 * static InvokeCmd handlers run on the server: each refuses to act unless NetworkServer.active,
 * then reads arguments from the NetworkReader and calls the matching Cmd method on the instance
 * cast from obj. The public CallCmd methods run on a client: each refuses when
 * NetworkClient.active is false, and calls the Cmd method directly when this instance is also the
 * server. Otherwise it writes a header (a zero short, MsgType.Command, the command's kCmd hash and
 * this object's netId), then the arguments, and hands the writer to SendCommandInternal on channel
 * 0. For a command that has both halves here, the CallCmd write order and encodings must match its
 * InvokeCmd read order.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Types;

public partial class FWFNetworkLogicBehaviour : NetworkBehaviour
{
    /// <summary>
    /// Server-side handler for CmdEndGesture. It reads the player slot as a packed uint and casts
    /// it to byte, so only the low 8 bits survive: a wire value of 300 becomes 44. Its signature
    /// fits the command-delegate form that UnityEngine.Networking uses to dispatch an incoming
    /// command to a handler.
    /// </summary>
    static protected void InvokeCmdCmdEndGesture(NetworkBehaviour obj, NetworkReader reader)
    {
        // The server check comes before any read, so on a client the reader is left untouched and
        // the Cmd method never runs.
        if (!NetworkServer.active)
        {
            // Logged as an error rather than thrown, so the dispatch that called this handler
            // carries on normally.
            Debug.LogError("Command CmdEndGesture called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdEndGesture((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads the slot, then the decoration id. C# evaluates arguments left to right, so the reads
    /// happen in parameter order, the same order in which CallCmdSendEnterHouse writes them as
    /// packed uints.
    /// </summary>
    static protected void InvokeCmdCmdSendEnterHouse(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSendEnterHouse called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdSendEnterHouse((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads one packed value, the player slot, cast to byte, which matches the single slot that
    /// CallCmdSendExitHouse writes.
    /// </summary>
    static protected void InvokeCmdCmdSendExitHouse(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSendExitHouse called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdSendExitHouse((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads four packed values in order: slot, house id, room index and definition hash. The
    /// sender cast the last two ints to uint and the (int) casts here undo that, so a hash of -1
    /// travels as 4294967295 and comes back as -1.
    /// </summary>
    static protected void InvokeCmdCmdSetRoomMaterial(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetRoomMaterial called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdSetRoomMaterial((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads the slot, then the building id, both as packed uints, in the order CallCmdTeleport
    /// writes them.
    /// </summary>
    static protected void InvokeCmdCmdTeleport(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdTeleport called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdTeleport((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads the slot, the decoration id and the item hash. The hash goes back to int through the
    /// cast, so negative hashes written by CallCmdSetSignData survive the trip.
    /// </summary>
    static protected void InvokeCmdCmdSetSignData(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetSignData called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdSetSignData((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Uses the same three-field layout as the sign handler: slot, decoration id and int item hash.
    /// Only the Cmd method receiving the values differs.
    /// </summary>
    static protected void InvokeCmdCmdSetFlagData(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetFlagData called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdSetFlagData((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads the slot, house id, tool id and item hash. The house id and tool id share the same
    /// encoding, so swapping either the reads here or the writes in CallCmdStartRecipe would
    /// silently exchange the two ids instead of failing.
    /// </summary>
    static protected void InvokeCmdCmdStartRecipe(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdStartRecipe called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdStartRecipe((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads the slot, the decoration id and the int item hash, in the order CallCmdSetPlanterData
    /// writes them.
    /// </summary>
    static protected void InvokeCmdCmdSetPlanterData(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetPlanterData called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdSetPlanterData((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads the slot, the decoration id and a text id. The text id is recovered as int by the
    /// cast, matching the (uint) cast in CallCmdSendSignGuestBook.
    /// </summary>
    static protected void InvokeCmdCmdSendSignGuestBook(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSendSignGuestBook called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdSendSignGuestBook((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads only the player slot, cast to byte.
    /// </summary>
    static protected void InvokeCmdCmdEmptyFarm(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdEmptyFarm called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdEmptyFarm((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads a byte slot followed by one packed uint, which is passed through unchanged.
    /// </summary>
    static protected void InvokeCmdCmdInteractionTrigger(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdInteractionTrigger called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdInteractionTrigger((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads a byte slot and one packed uint, the same shape as the interaction-trigger handler.
    /// </summary>
    static protected void InvokeCmdCmdResetBall(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdResetBall called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdResetBall((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// The first value is kept as a full uint with no byte cast, unlike the player-slot handlers. A
    /// FarmTileId follows, decoded by the generated _ReadFarmTileId_None helper.
    /// </summary>
    static protected void InvokeCmdCmdFarmhandStartWork(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdFarmhandStartWork called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdFarmhandStartWork(reader.ReadPackedUInt32(), global::Unity.GeneratedNetworkCode._ReadFarmTileId_None(reader));
    }

    /// <summary>
    /// Reads a single packed uint and no tile.
    /// </summary>
    static protected void InvokeCmdCmdFarmhandIdle(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdFarmhandIdle called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdFarmhandIdle(reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Uses the same layout as the farmhand start-work handler: a uint followed by a FarmTileId
    /// read through the generated helper.
    /// </summary>
    static protected void InvokeCmdCmdFarmhandPerformWork(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdFarmhandPerformWork called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdFarmhandPerformWork(reader.ReadPackedUInt32(), global::Unity.GeneratedNetworkCode._ReadFarmTileId_None(reader));
    }

    /// <summary>
    /// Reads a uint and a FarmTileId, in that order.
    /// </summary>
    static protected void InvokeCmdCmdFarmhandGoToTile(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdFarmhandGoToTile called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdFarmhandGoToTile(reader.ReadPackedUInt32(), global::Unity.GeneratedNetworkCode._ReadFarmTileId_None(reader));
    }

    /// <summary>
    /// Reads a uint plus a tile id. The start-teleport handler below reads only the uint.
    /// </summary>
    static protected void InvokeCmdCmdFarmhandTeleport(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdFarmhandTeleport called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdFarmhandTeleport(reader.ReadPackedUInt32(), global::Unity.GeneratedNetworkCode._ReadFarmTileId_None(reader));
    }

    /// <summary>
    /// Reads one packed uint and nothing else.
    /// </summary>
    static protected void InvokeCmdCmdFarmhandStartTeleport(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdFarmhandStartTeleport called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdFarmhandStartTeleport(reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads only a uint. The player version of jumping a fence, CallCmdJumpFence, also sends a
    /// tile, an orientation and a direction.
    /// </summary>
    static protected void InvokeCmdCmdFarmhandJumpFence(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdFarmhandJumpFence called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdFarmhandJumpFence(reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads a byte slot and two packed uints. The two uints share one encoding, so their order is
    /// the only thing that tells them apart.
    /// </summary>
    static protected void InvokeCmdCmdHouseInteractionTrigger(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdHouseInteractionTrigger called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdHouseInteractionTrigger((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Requests abandoning a quest for a player slot. The slot goes out packed, but the
    /// QuestLengths enum is written with Write as a fixed four-byte int.
    /// </summary>
    public void CallCmdAbandonQuest(byte playerSlot, QuestLengths questLength)
    {
        // Commands start on a client. When no client is active, the request is logged and dropped
        // and nothing is sent.
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdAbandonQuest called on server.");
            return;
        }

        // On a host, the Cmd method runs in place with the original arguments. No bytes are
        // written, so none of the casts or encodings below apply on this path.
        if (isServer)
        {
            CmdAbandonQuest(playerSlot, questLength);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        // A zero short leads the buffer ahead of the message type. The whole buffer, header
        // included, is what SendCommandInternal receives.
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        // The kCmd constant selects which server handler decodes the payload. Pairing it with
        // another command's constant would make that command's read sequence consume these bytes.
        networkWriter.WritePackedUInt32((uint)kCmdCmdAbandonQuest);
        // The netId tells the server which networked object the command targets. GetComponent runs
        // again on every call.
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.Write((int)questLength);
        // Sent on channel 0 together with the command name.
        SendCommandInternal(networkWriter, 0, "CmdAbandonQuest");
    }

    /// <summary>
    /// Uses the same layout as CallCmdAbandonQuest: a packed slot, then the enum as a fixed int.
    /// Only the hash constant and the host-path method differ.
    /// </summary>
    public void CallCmdPinQuest(byte playerSlot, QuestLengths questLength)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdPinQuest called on server.");
            return;
        }

        if (isServer)
        {
            CmdPinQuest(playerSlot, questLength);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdPinQuest);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.Write((int)questLength);
        SendCommandInternal(networkWriter, 0, "CmdPinQuest");
    }

    /// <summary>
    /// Sends only the player slot, with no quest length.
    /// </summary>
    public void CallCmdUnpinQuest(byte playerSlot)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdUnpinQuest called on server.");
            return;
        }

        if (isServer)
        {
            CmdUnpinQuest(playerSlot);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdUnpinQuest);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        SendCommandInternal(networkWriter, 0, "CmdUnpinQuest");
    }

    /// <summary>
    /// Field order is slot, work type as a fixed int, item hash, rotation, then the tile array
    /// last.
    /// </summary>
    public void CallCmdStartWork(byte playerSlot, WorkType workType, int itemHash, short rotation, FarmTileId[] tiles)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdStartWork called on server.");
            return;
        }

        // On the host path the Cmd method gets the caller's own tiles array object, so any change
        // it makes to the elements is visible to the caller.
        if (isServer)
        {
            CmdStartWork(playerSlot, workType, itemHash, rotation, tiles);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdStartWork);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.Write((int)workType);
        // A negative item hash is reinterpreted by the cast: -5 is written as 4294967291 and takes
        // the longest packed form.
        networkWriter.WritePackedUInt32((uint)itemHash);
        // Casting the short rotation to uint sign-extends it, so -90 is written as 4294967206, not
        // 65446.
        networkWriter.WritePackedUInt32((uint)rotation);
        // The array goes after every fixed-size field and is serialized by a generated writer
        // helper.
        global::Unity.GeneratedNetworkCode._WriteArrayFarmTileId_None(networkWriter, tiles);
        SendCommandInternal(networkWriter, 0, "CmdStartWork");
    }

    /// <summary>
    /// Uses the same layout as CallCmdStartWork, except that the tiles are HouseTileData, written
    /// by their own generated array helper.
    /// </summary>
    public void CallCmdStartWorkHouse(byte playerSlot, WorkType workType, int itemHash, short rotation, HouseTileData[] tiles)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdStartWorkHouse called on server.");
            return;
        }

        if (isServer)
        {
            CmdStartWorkHouse(playerSlot, workType, itemHash, rotation, tiles);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdStartWorkHouse);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.Write((int)workType);
        networkWriter.WritePackedUInt32((uint)itemHash);
        networkWriter.WritePackedUInt32((uint)rotation);
        global::Unity.GeneratedNetworkCode._WriteArrayHouseTileData_None(networkWriter, tiles);
        SendCommandInternal(networkWriter, 0, "CmdStartWorkHouse");
    }

    /// <summary>
    /// Unlike CallCmdStartWork, the tile array comes before rotation here, and a bool for vehicle
    /// use closes the message. Any reader of this command must follow this exact order.
    /// </summary>
    public void CallCmdPerformWork(byte playerSlot, WorkType workType, int itemHash, FarmTileId[] tiles, int rotation, bool usingVehicle)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdPerformWork called on server.");
            return;
        }

        if (isServer)
        {
            CmdPerformWork(playerSlot, workType, itemHash, tiles, rotation, usingVehicle);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdPerformWork);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.Write((int)workType);
        networkWriter.WritePackedUInt32((uint)itemHash);
        // The array is written by the _Copy1 generated helper, not the _None one used by the
        // start-work calls.
        global::Unity.GeneratedNetworkCode._WriteArrayFarmTileId_Copy1(networkWriter, tiles);
        // Rotation is an int here, and the cast keeps its bits: -90 becomes 4294967206, and an
        // (int) cast on read restores it.
        networkWriter.WritePackedUInt32((uint)rotation);
        networkWriter.Write(usingVehicle);
        SendCommandInternal(networkWriter, 0, "CmdPerformWork");
    }

    /// <summary>
    /// Uses the same order as CallCmdPerformWork (slot, type, hash, array, rotation) but carries
    /// HouseTileData and has no vehicle flag.
    /// </summary>
    public void CallCmdPerformWorkHouse(byte playerSlot, WorkType workType, int itemHash, HouseTileData[] tiles, int rotation)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdPerformWorkHouse called on server.");
            return;
        }

        if (isServer)
        {
            CmdPerformWorkHouse(playerSlot, workType, itemHash, tiles, rotation);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdPerformWorkHouse);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.Write((int)workType);
        networkWriter.WritePackedUInt32((uint)itemHash);
        global::Unity.GeneratedNetworkCode._WriteArrayHouseTileData_Copy1(networkWriter, tiles);
        networkWriter.WritePackedUInt32((uint)rotation);
        SendCommandInternal(networkWriter, 0, "CmdPerformWorkHouse");
    }

    /// <summary>
    /// Sends only the player slot.
    /// </summary>
    public void CallCmdEndWork(byte playerSlot)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdEndWork called on server.");
            return;
        }

        if (isServer)
        {
            CmdEndWork(playerSlot);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdEndWork);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        SendCommandInternal(networkWriter, 0, "CmdEndWork");
    }

    /// <summary>
    /// Writes the slot, then the tile id through the generated single-value writer. The orientation
    /// and direction follow, each as a fixed four-byte int rather than packed.
    /// </summary>
    public void CallCmdJumpFence(byte playerSlot, FarmTileId tileId, FenceOrientation orientation, Border direction)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdJumpFence called on server.");
            return;
        }

        if (isServer)
        {
            CmdJumpFence(playerSlot, tileId, orientation, direction);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdJumpFence);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        global::Unity.GeneratedNetworkCode._WriteFarmTileId_None(networkWriter, tileId);
        networkWriter.Write((int)orientation);
        networkWriter.Write((int)direction);
        SendCommandInternal(networkWriter, 0, "CmdJumpFence");
    }

    /// <summary>
    /// The GestureIndex enum goes out as a fixed four-byte int after the packed slot.
    /// </summary>
    public void CallCmdStartGesture(byte playerSlot, GestureIndex index)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdStartGesture called on server.");
            return;
        }

        if (isServer)
        {
            CmdStartGesture(playerSlot, index);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdStartGesture);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.Write((int)index);
        SendCommandInternal(networkWriter, 0, "CmdStartGesture");
    }

    /// <summary>
    /// Writes the slot, then the decoration id, then the gesture slot cast to uint, then the isWork
    /// bool last.
    /// </summary>
    public void CallCmdStartDecorationGesture(byte playerSlot, uint decorationId, int gestureSlot, bool isWork)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdStartDecorationGesture called on server.");
            return;
        }

        if (isServer)
        {
            CmdStartDecorationGesture(playerSlot, decorationId, gestureSlot, isWork);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdStartDecorationGesture);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.WritePackedUInt32(decorationId);
        networkWriter.WritePackedUInt32((uint)gestureSlot);
        networkWriter.Write(isWork);
        SendCommandInternal(networkWriter, 0, "CmdStartDecorationGesture");
    }

    /// <summary>
    /// Writes only the slot. InvokeCmdCmdEndGesture reads it back as a packed uint and casts it to
    /// byte.
    /// </summary>
    public void CallCmdEndGesture(byte playerSlot)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdEndGesture called on server.");
            return;
        }

        if (isServer)
        {
            CmdEndGesture(playerSlot);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdEndGesture);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        SendCommandInternal(networkWriter, 0, "CmdEndGesture");
    }

    /// <summary>
    /// Writes the slot and then the decoration id, the order InvokeCmdCmdSendEnterHouse reads them
    /// in.
    /// </summary>
    public void CallCmdSendEnterHouse(byte playerSlot, uint decorationId)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSendEnterHouse called on server.");
            return;
        }

        if (isServer)
        {
            CmdSendEnterHouse(playerSlot, decorationId);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSendEnterHouse);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.WritePackedUInt32(decorationId);
        SendCommandInternal(networkWriter, 0, "CmdSendEnterHouse");
    }

    /// <summary>
    /// Sends only the slot, read back by InvokeCmdCmdSendExitHouse.
    /// </summary>
    public void CallCmdSendExitHouse(byte playerSlot)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSendExitHouse called on server.");
            return;
        }

        if (isServer)
        {
            CmdSendExitHouse(playerSlot);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSendExitHouse);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        SendCommandInternal(networkWriter, 0, "CmdSendExitHouse");
    }

    /// <summary>
    /// Writes four packed values. roomIndex and definitionHash are cast to uint here and cast back
    /// to int by InvokeCmdCmdSetRoomMaterial, so negative values round-trip: -2 travels as
    /// 4294967294.
    /// </summary>
    public void CallCmdSetRoomMaterial(byte playerSlot, uint houseId, int roomIndex, int definitionHash)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetRoomMaterial called on server.");
            return;
        }

        if (isServer)
        {
            CmdSetRoomMaterial(playerSlot, houseId, roomIndex, definitionHash);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSetRoomMaterial);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.WritePackedUInt32(houseId);
        networkWriter.WritePackedUInt32((uint)roomIndex);
        networkWriter.WritePackedUInt32((uint)definitionHash);
        SendCommandInternal(networkWriter, 0, "CmdSetRoomMaterial");
    }

    /// <summary>
    /// Sends the slot and the building id as packed uints, matching InvokeCmdCmdTeleport.
    /// </summary>
    public void CallCmdTeleport(byte playerSlot, uint buildingId)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdTeleport called on server.");
            return;
        }

        if (isServer)
        {
            CmdTeleport(playerSlot, buildingId);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdTeleport);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.WritePackedUInt32(buildingId);
        SendCommandInternal(networkWriter, 0, "CmdTeleport");
    }

    /// <summary>
    /// Writes the slot, the decoration id and the item hash cast to uint, the same three fields
    /// InvokeCmdCmdSetSignData reads.
    /// </summary>
    public void CallCmdSetSignData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetSignData called on server.");
            return;
        }

        if (isServer)
        {
            CmdSetSignData(playerSlot, decorationId, itemHash);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSetSignData);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.WritePackedUInt32(decorationId);
        networkWriter.WritePackedUInt32((uint)itemHash);
        SendCommandInternal(networkWriter, 0, "CmdSetSignData");
    }

    /// <summary>
    /// Uses the same layout as CallCmdSetSignData; only the kCmd constant and the target method
    /// differ.
    /// </summary>
    public void CallCmdSetFlagData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetFlagData called on server.");
            return;
        }

        if (isServer)
        {
            CmdSetFlagData(playerSlot, decorationId, itemHash);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSetFlagData);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.WritePackedUInt32(decorationId);
        networkWriter.WritePackedUInt32((uint)itemHash);
        SendCommandInternal(networkWriter, 0, "CmdSetFlagData");
    }

    /// <summary>
    /// The house id is written before the tool id, the order InvokeCmdCmdStartRecipe expects. The
    /// item hash comes last as a uint cast.
    /// </summary>
    public void CallCmdStartRecipe(byte playerSlot, uint houseId, uint toolId, int itemHash)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdStartRecipe called on server.");
            return;
        }

        if (isServer)
        {
            CmdStartRecipe(playerSlot, houseId, toolId, itemHash);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdStartRecipe);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.WritePackedUInt32(houseId);
        networkWriter.WritePackedUInt32(toolId);
        networkWriter.WritePackedUInt32((uint)itemHash);
        SendCommandInternal(networkWriter, 0, "CmdStartRecipe");
    }

    /// <summary>
    /// Writes the slot, the decoration id and the item hash, read back by
    /// InvokeCmdCmdSetPlanterData with the hash cast to int.
    /// </summary>
    public void CallCmdSetPlanterData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetPlanterData called on server.");
            return;
        }

        if (isServer)
        {
            CmdSetPlanterData(playerSlot, decorationId, itemHash);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSetPlanterData);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.WritePackedUInt32(decorationId);
        networkWriter.WritePackedUInt32((uint)itemHash);
        SendCommandInternal(networkWriter, 0, "CmdSetPlanterData");
    }

    /// <summary>
    /// The text id is written as a uint cast of the int and restored by the (int) cast in
    /// InvokeCmdCmdSendSignGuestBook.
    /// </summary>
    public void CallCmdSendSignGuestBook(byte playerSlot, uint decorationId, int textId)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSendSignGuestBook called on server.");
            return;
        }

        if (isServer)
        {
            CmdSendSignGuestBook(playerSlot, decorationId, textId);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSendSignGuestBook);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        networkWriter.WritePackedUInt32(decorationId);
        networkWriter.WritePackedUInt32((uint)textId);
        SendCommandInternal(networkWriter, 0, "CmdSendSignGuestBook");
    }

    /// <summary>
    /// Sends only the slot. InvokeCmdCmdEmptyFarm reads it back as a byte.
    /// </summary>
    public void CallCmdEmptyFarm(byte playerSlot)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdEmptyFarm called on server.");
            return;
        }

        if (isServer)
        {
            CmdEmptyFarm(playerSlot);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdEmptyFarm);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32(playerSlot);
        SendCommandInternal(networkWriter, 0, "CmdEmptyFarm");
    }

}
