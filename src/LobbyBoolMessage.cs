/*
 * Carries one player slot and one boolean flag as a network message, written and read back in the
 * same order: the slot byte first, then the flag.
 */
using UnityEngine.Networking;
using UnityEngine;

class LobbyBoolMessage : MessageBase
{
    public byte slotId;
    public bool boolValue;

    public LobbyBoolMessage()
    {
    }

    override public void Deserialize(NetworkReader reader)
    {
        slotId = reader.ReadByte();
        boolValue = reader.ReadBoolean();
    }

    override public void Serialize(NetworkWriter writer)
    {
        writer.Write(slotId);
        writer.Write(boolValue);
    }
};
