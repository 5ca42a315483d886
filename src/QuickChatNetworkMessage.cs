/*
 * Network message holding the sender's slot plus a quick chat category and index; each byte is
 * written as a packed unsigned integer and read back in the same order.
 */
using UnityEngine;
using UnityEngine.Networking;

public class QuickChatNetworkMessage : MessageBase
{
	// serialize these
	public byte slot;

	public byte category;
	public byte chat;

	public QuickChatNetworkMessage()
	{
		// default constructor for network messaging
		slot = 0;

		category = 0;
		chat = 0;
	}

	public QuickChatNetworkMessage(int category, int chat)
	{
		this.slot = MilkNetworkManager.singleton.LocalSlot;

		// Values above 255 wrap around, so 300 becomes 44.
		this.category = (byte)category;
		this.chat = (byte)chat;
	}

	public override void Serialize(NetworkWriter writer)
	{
		writer.WritePackedUInt32(slot);

		writer.WritePackedUInt32(category);
		writer.WritePackedUInt32(chat);
	}

	public override void Deserialize(NetworkReader reader)
	{
		slot = (byte)reader.ReadPackedUInt32();

		category = (byte)reader.ReadPackedUInt32();
		chat = (byte)reader.ReadPackedUInt32();
	}
}
