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

	public void SetHostSlot( byte slot )
	{
		// Only the hosting peer may set the host slot; the SyncVar then carries it to clients.
		if ( MilkNetworkManager.singleton.IsHost )
		{
			hostSlot = slot;
		}
	}
}
