/*
 * Defines the messages peers exchange: a chat line tagged with a player slot, one new player's
 * spawn data, the farm's bytes split into fixed-size chunks, and the current players with the
 * receiver's permissions and farmhand selection. Each Deserialize reads fields in the order its
 * Serialize wrote them. The parameterless constructors leave fields at their defaults for
 * Deserialize to fill.
 */
using System;
using System.Collections.Generic;
using Logic.Farm;
using Logic.Mode;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class ChatNetworkMsg : MessageBase
{
    public byte slot;
    public string text;

    public ChatNetworkMsg()
    {
        this.slot = 0;
        this.text = string.Empty;
    }

    /// <summary>
    /// Takes the slot from MilkNetworkManager.singleton, so the manager must exist when the message
    /// is built.
    /// </summary>
    public ChatNetworkMsg(string text)
    {
        this.slot = MilkNetworkManager.singleton.LocalSlot;
        this.text = text;
    }

    public ChatNetworkMsg(byte slot, string text)
    {
        this.slot = slot;
        this.text = text;
    }

    public override void Serialize(NetworkWriter writer)
    {
        // Packed encoding keeps small slot numbers to one byte on the wire; Deserialize narrows
        // the value back to a byte.
        writer.WritePackedUInt32((uint) this.slot);
        writer.Write(this.text);
    }

    public override void Deserialize(NetworkReader reader)
    {
        this.slot = (byte) reader.ReadPackedUInt32();
        this.text = reader.ReadString();
    }
}

public class NewPlayerDataMsg : MessageBase
{
    private RemotePlayerSpawnData spawnData;
    
    public NewPlayerDataMsg(PlayerAvatar avatar, byte slot, Experience experience, Effort effort, PlayerSpawnInfo spawnInfo)
    {
        this.spawnData = new RemotePlayerSpawnData(avatar, false, slot, experience, effort, spawnInfo);
    }

    public NewPlayerDataMsg()
    {
    }

    public RemotePlayerSpawnData SpawnData
    {
        get { return this.spawnData; }
    }

    public override void Serialize(NetworkWriter writer)
    {
        this.spawnData.Write(writer);
        base.Serialize(writer);
    }

    public override void Deserialize(NetworkReader reader)
    {
        this.spawnData = RemotePlayerSpawnData.Read(reader);
        base.Deserialize(reader);
    }
}

/// <summary>
/// Each instance holds the whole byte array plus a chunk index, and Serialize sends only that
/// index's slice of up to FarmDataContentsSize bytes. For 70000 bytes in three messages, the slices
/// start at 0, 32768 and 65536 and carry 32768, 32768 and 4464 bytes. Only message 0 also carries
/// the full length of 70000.
/// </summary>
public class FarmDataMsg : MessageBase
{
    private FarmData farmData;

    private byte[] data;

    private ushort messageIndex;

    private ushort totalMessageCount;

    private int dataSize;

    private ushort dataRead;

    public const ushort FarmDataContentsSize = 32768;

    public FarmDataMsg(StageScript stage, byte[] data, ushort messageIndex, ushort totalMessageCount)
    {
        this.data = data;
        this.farmData = stage.FarmData;
        this.messageIndex = messageIndex;
        this.totalMessageCount = totalMessageCount;
        
    }

    public FarmDataMsg()
    {
    }

    public byte[] DataBuffer
    {
        get { return data; }
    }

    public bool IsFirstMessage
    {
        get { return this.messageIndex == 0; }
    }

    public ushort MessageIndex
    {
        get { return messageIndex; }
    }

    /// <summary>
    /// Compared as int, so a totalMessageCount of 0 gives -1 and no index counts as last.
    /// </summary>
    public bool IsLastMessage
    {
        get { return this.messageIndex == this.totalMessageCount - 1; }
    }

    public ushort MessageCount
    {
        get { return totalMessageCount; }
    }

    /// <summary>
    /// Set only when message 0 is deserialized; on later messages it stays 0.
    /// </summary>
    public int FarmDataSize
    {
        get { return this.dataSize; }
    }

    public ushort DataRead
    {
        get { return this.dataRead; }
    }

    /// <summary>
    /// Where this message's slice belongs in the reassembled array; index 2 gives 65536.
    /// </summary>
    public int DataBufferOffset
    {
        get { return messageIndex * FarmDataContentsSize; }
    }

    /// <summary>
    /// Static, so every instance shares this one chunk-sized buffer; dataWrite never exceeds its
    /// length.
    /// </summary>
    private static byte[] tempBuffer = new byte[FarmDataContentsSize];
    
    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(this.messageIndex);
        writer.Write(this.totalMessageCount);

        if (this.messageIndex == 0)
        {
            // Only send first time
            writer.Write(this.data.Length);
        }


        int offset = this.messageIndex * FarmDataContentsSize;

        // messageIndex must be below the chunk count for data.Length so that offset stays inside
        // the array. The largest slice, 32768, fits in a ushort.
        ushort dataWrite = (ushort) Math.Min(FarmDataContentsSize, this.data.Length - offset);


        Debug.Log("Sending data: " + this.data.Length + " - " + offset + " - " + dataWrite);

        writer.Write(dataWrite);

        // We need the temp buffer because the Write(byte[], int) can't accept a data offset
        Array.Copy(this.data, offset, tempBuffer, 0, dataWrite);
        writer.Write(tempBuffer, dataWrite);

        base.Serialize(writer);
    }

    public override void Deserialize(NetworkReader reader)
    {
        messageIndex = reader.ReadUInt16();
        totalMessageCount = reader.ReadUInt16();

        if (this.messageIndex == 0)
        {
            this.dataSize = reader.ReadInt32();
        }

        // On the receiver, data holds only this slice rather than the full array, and DataRead
        // gives its length.
        dataRead = reader.ReadUInt16();

        data = reader.ReadBytes(dataRead);

        base.Deserialize(reader);
    }
}

public class FarmPlayerDataMsg : MessageBase
{
    private FarmData farmData;

    private List<RemotePlayerSpawnData> spawnData;

    private PlayerPermissions permissions;

    private FarmhandSelection farmhandSelection;

    /// <summary>
    /// Null entries in stage.Players are skipped, so the list can be shorter than its starting
    /// capacity. Permissions are looked up for the target player only.
    /// </summary>
    public FarmPlayerDataMsg(StageScript stage, MilkNetworkPlayerBehaviour targetPlayer)
    {
        this.spawnData = new List<RemotePlayerSpawnData>(stage.Players.Count);
        foreach (PlayerScript p in stage.Players)
        {
            if (p == null)
                continue;

            this.spawnData.Add(new RemotePlayerSpawnData(p));
        }

        this.permissions = stage.FarmData.GetPermissionsForPlayer(targetPlayer.Gamer);
        this.farmhandSelection = stage.FarmData.FarmHeader.FarmhandSelection;
    }

    public FarmPlayerDataMsg()
    {
    }

    public List<RemotePlayerSpawnData> SpawnData
    {
        get { return this.spawnData; }
    }

    public PlayerPermissions Permissions
    {
        get { return this.permissions; }
    }

    public FarmhandSelection FarmhandSelection
    {
        get { return this.farmhandSelection; }
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write((byte) this.permissions);
        // The count goes out as a short with each entry after it, so Deserialize knows how many
        // RemotePlayerSpawnData.Read calls to make.
        writer.Write((short) this.spawnData.Count);
        foreach (var sd in this.spawnData)
        {
            sd.Write(writer);
        }

        this.farmhandSelection.Write(writer);


        base.Serialize(writer);
    }

    public override void Deserialize(NetworkReader reader)
    {
        this.permissions = (PlayerPermissions) reader.ReadByte();
        short count = reader.ReadInt16();
        this.spawnData = new List<RemotePlayerSpawnData>(count);
        for (int i = 0; i < count; i++)
        {
            this.spawnData.Add(RemotePlayerSpawnData.Read(reader));
        }

        this.farmhandSelection = global::FarmhandSelection.Read(reader);

        base.Deserialize(reader);
    }
}
