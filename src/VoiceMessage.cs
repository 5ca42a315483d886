using UnityEngine.Networking;

/// <summary>
/// A packet of compressed voice from the player in Slot; only the first Length bytes of VoiceData
/// are sent.
/// </summary>
public class VoiceMessage : MessageBase
{
    public byte Slot;
    public byte[] VoiceData;
    public int Length;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(Slot);
        writer.WriteBytesAndSize(VoiceData, Length);
    }

    public override void Deserialize(NetworkReader reader)
    {
        Slot = reader.ReadByte();
        VoiceData = reader.ReadBytesAndSize();
        Length = VoiceData != null ? VoiceData.Length : 0;
    }
}
