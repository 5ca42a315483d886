/*
 * Holds the host's player slot as one synced byte on a persistent object that registers itself
 * with MilkNetworkManager, and players compare their slot against it in IsHost.
 */
using UnityEngine;
using UnityEngine.Networking;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.GameUtils;

public class MilkNetworkServerBehaviour : NetworkBehaviour
{
	[SyncVar]
	private byte hostSlot;

	public byte HostSlot
	{
		get
		{
			return hostSlot;
		}
	}

	private void Start()
	{
		DontDestroyOnLoad( gameObject );
		MilkNetworkManager.singleton.SetServerBehaviour( this );
	}

	/// <summary>
	/// Ignored unless this process is the host; the weaver-style setter then marks bit 1 dirty.
	/// </summary>
	public void SetHostSlot( byte slot )
	{
		if ( MilkNetworkManager.singleton.IsHost )
		{
			NetworkhostSlot = slot;
		}
	}

	// What UNET's weaver generates for the SyncVar: the setter that marks it dirty and its serialization.
	public byte NetworkhostSlot
	{
		get
		{
			return hostSlot;
		}
		set
		{
			SetSyncVar(value, ref hostSlot, 1u);
		}
	}

	/// <summary>
	/// A full write sends the slot with no mask, while an update sends the mask and then the slot
	/// only if bit 1 is set.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		if (forceAll)
		{
			writer.WritePackedUInt32(hostSlot);
			return true;
		}
		writer.WritePackedUInt32(syncVarDirtyBits);
		if ((syncVarDirtyBits & 1u) == 0u)
		{
			return false;
		}
		writer.WritePackedUInt32(hostSlot);
		return true;
	}

	/// <summary>
	/// Reads the mask only when initialState is false, matching the two write forms.
	/// </summary>
	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		if (initialState || (reader.ReadPackedUInt32() & 1u) != 0u)
		{
			hostSlot = (byte)reader.ReadPackedUInt32();
		}
	}
}
