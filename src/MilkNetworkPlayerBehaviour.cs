/*
 * Represents one networked player in the lobby and in play. It keeps a slot, ready and in-gameplay
 * flags and a serialized gamer string, and syncs them from server to clients with a hand-written
 * OnSerialize and OnDeserialize. It reports connection, leaving, kicks and parsed gamers to
 * MilkNetworkManager.singleton. Under manual voice support it decodes 16-bit voice packets into a
 * looping ten-second clip, and Update starts or stops playback by comparing seconds received with
 * seconds played. On the server, Update measures each client's round trip time and pushes it to
 * clients, and the bottom section holds the weaver-style ids, registration and send helpers.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.GameUtils;
using Lorrevia.Utils;
using Config;

public class MilkNetworkPlayerBehaviour : NetworkBehaviour
{
    /// <summary>
    /// SetMute treats every level other than NotMuted the same way when stopping or muting voice;
    /// the exact level is only stored and returned by Muted.
    /// </summary>
    public enum MuteLevels
    {
        NotMuted,
        MuteVoice,
        MuteTextAndVoice,
        MuteEverything
    }

    /// <summary>
    /// Serialized gamer produced by PlatformInterface.WriteGamer on the owning client; the server
    /// stores it through NetworkGamerData, and OnSerialize sends it on every update.
    /// </summary>
    [SyncVar(hook="OnSetGamerData")]
    public string GamerData;

	/// <summary>
	/// Reused float buffer that PlayVoice fills with decoded samples before handing them to
	/// OnNewSample.
	/// </summary>
	private float[] audioData = new float[ 3 * 1024 ];

	/// <summary>
	/// Seconds of real time between round trip measurements made by the server in Update.
	/// </summary>
	private const float PING_INTERVAL = 3.5f;
	
	private byte m_Slot;
	private bool m_ReadyToBegin;
    private bool m_InGameplay;
    /// <summary>
    /// Starts far in the past so that IsTalking reports false for the local player until SetTalking
    /// is first called.
    /// </summary>
    private float lastLocalVoiceTime = -1000.0f;
    /// <summary>
    /// Last round trip time pushed by the server through RpcUpdatePing; it stays 0 until the first
    /// one arrives.
    /// </summary>
    private float serverRTT = 0;

    /// <summary>
    /// Gets the slot.
    /// </summary>
    /// <value>The slot.</value>
    public byte slot
    {
        get
        {
            return m_Slot;
        }
        set
        {
            m_Slot = value;
        }
    }

    /// <summary>
    /// Gets the ready to begin.
    /// </summary>
    /// <value>The ready to begin.</value>
    public bool readyToBegin
    {
        get
        {
            return m_ReadyToBegin;
        }
        set
        {
            m_ReadyToBegin = value;
        }
    }

    /// <summary>
    /// Gets the in gameplay.
    /// </summary>
    /// <value>The in gameplay.</value>
    public bool isInGameplay
    {
        get
        {
            return m_InGameplay;
        }
        set
        {
            m_InGameplay = value;
        }
    }

    public float ServerRTT
    {
        get { return serverRTT; }
    }

    /// <summary>
    /// Called when the gamer data sync variable changes.
    /// For remote players, reads the gamer and notifies the network manager.
    /// </summary>
    /// <param name="newValue"></param>
    private void OnSetGamerData(string newValue)
    {
        // The local player already holds its gamer from OnStartLocalPlayer, so only remote copies
        // parse the string.
        if (!isLocalPlayer)
        {
            // An unchanged string skips parsing and the manager notification.
            if (newValue != this.GamerData)
            {
                // Stored through the sync setter; on a host that setter's guard flag keeps it from
                // calling back into this method a second time.
                this.NetworkGamerData = newValue;
                // Parses the string into an IGamer in the context of the main local player's
                // index.
                gamer = PlatformInterface.Instance.ReadGamer(GameManager.MainPlayerIndex.Value, newValue);
                MilkNetworkManager.singleton.PlayerGamerInfoReceived(this, gamer);
            }
        }
    }

    /// <summary>
    /// False until a remote copy has parsed its gamer string or the local player has run
    /// OnStartLocalPlayer.
    /// </summary>
    public bool HasGamer
    {
        get { return this.gamer != null; }
    }

    public IGamer Gamer
    {
        get
        {
            return gamer;
        }
    }

    /// <summary>
    /// Compares this slot with the host slot synced by the server behaviour; false while the
    /// manager or its server behaviour is not yet set.
    /// </summary>
    public bool IsHost
    {
        get
        {
            if (MilkNetworkManager.singleton == null || MilkNetworkManager.singleton.ServerBehaviour == null)
            {
                return false;
            }
            return slot == MilkNetworkManager.singleton.ServerBehaviour.HostSlot;
        }
    }

    /// <summary>
    /// Set only on the local player's instance; remote instances leave it null.
    /// </summary>
    private ISignedInGamer localGamer;
    private IGamer gamer;

    /// <summary>
    /// Starts unmuted; changed only through SetMute.
    /// </summary>
    private MuteLevels muted = MuteLevels.NotMuted;

	private void Start()
	{
		// The voice source is created only under manual voice support, so under other modes
		// voiceSource stays null and PlayVoice returns early.
		if ( NetworkInterface.Instance.VoiceSupport == VoiceSupportMode.Manual )
		{
			StartVoice();
		}

		DontDestroyOnLoad( gameObject );
		// A remote player may already hold synced GamerData at start, so the hook runs here to
		// parse it even though no change callback fired.
		if ( isLocalPlayer == false )
		{
            OnSetGamerData(GamerData);
		}

        // Reported after the gamer has been parsed, so the manager can read it.
        MilkNetworkManager.singleton.PlayerConnected( this );
	}

	#region Player Update

	/// <summary>
	/// Fetches the local signed-in gamer, sends its serialized form to the server through the
	/// command, registers as the local player and, on a host, records this slot as the host slot.
	/// </summary>
	public override void OnStartLocalPlayer()
	{
		gamer = localGamer = PlatformInterface.Instance.GetGamer( GameManager.MainPlayerIndex.Value );
		CallCmdUpdateGamerData( PlatformInterface.Instance.WriteGamer( localGamer as IGamer ) );

        MilkNetworkManager.singleton.SetLocalPlayer(this);

        // The host slot is recorded only if the server behaviour has already registered with the
        // manager.
        if (MilkNetworkManager.singleton.IsHost && MilkNetworkManager.singleton.ServerBehaviour != null)
        {
            MilkNetworkManager.singleton.ServerBehaviour.SetHostSlot(slot);
        }
        base.OnStartLocalPlayer();
	}
		
	/// <summary>
	/// Runs on the server. On a dedicated server the hook is called directly to parse the gamer,
	/// then the value is stored and synced to clients.
	/// </summary>
	[Command]
	private void CmdUpdateGamerData( string data )
	{
		if ( MilkNetworkManager.singleton.IsDedicated == true )
		{
			OnSetGamerData( data );
		}
		NetworkGamerData = data;
	}

	/// <summary>
	/// Registers with the manager when the object starts on the server; OnStartClient does the same
	/// on clients, so on a host both run.
	/// </summary>
	public override void OnStartServer()
	{
		var lobby = MilkNetworkManager.singleton;
		if ( lobby != null )
		{
			lobby.AddPlayer( this );
		}
		else
		{
			Debug.LogError( "LobbyPlayer could not find a NetworkLobbyManager. The LobbyPlayer requires a NetworkLobbyManager object to function. Make sure that there is one in the scene." );
		}
	}

	public override void OnStartClient()
	{
		var lobby = MilkNetworkManager.singleton;
		if ( lobby != null )
		{
			lobby.AddPlayer( this );
		}
		else
		{
			Debug.LogError( "LobbyPlayer could not find a NetworkLobbyManager. The LobbyPlayer requires a NetworkLobbyManager object to function. Make sure that there is one in the scene." );
		}
	}

	/// <summary>
	/// Sends this slot's ready flag to the server through the lobby client under the library's
	/// lobby ready id; does nothing if the active NetworkManager is not a MilkNetworkManager.
	/// </summary>
	public void SendReadyToBeginMessage( bool ready )
	{
		MilkNetworkManager lobby = (UnityEngine.Networking.NetworkManager.singleton as MilkNetworkManager);
		if ( lobby != null )
		{
			LobbyBoolMessage message = new LobbyBoolMessage();
			message.slotId = slot;
			message.boolValue = ready;

			lobby.client.Send( MsgType.LobbyReadyToBegin, message );
		}
	}

	/// <summary>
	/// Same as SendReadyToBeginMessage, but under the custom in-gameplay message id.
	/// </summary>
	public void SendInGameplayMessage( bool inGameplay )
	{
		MilkNetworkManager lobby = (UnityEngine.Networking.NetworkManager.singleton as MilkNetworkManager);
		if ( lobby != null )
		{
			LobbyBoolMessage message = new LobbyBoolMessage();
			message.slotId = slot;
			message.boolValue = inGameplay;

			lobby.client.Send( MilkMsgType.MilkPlayerInGameplay, message );
		}
	}
	#endregion

	#region Lobby Updates

	/// <summary>
	/// Writes a mask of 1 and every field on every call, whatever initialState is; the field order
	/// must match OnDeserialize exactly.
	/// </summary>
	public override bool OnSerialize( NetworkWriter writer, bool initialState )
	{
		writer.WritePackedUInt32( 1 ); // DIRTY BITS. Tells OnDeserialize which properties have changed.
		writer.Write( m_Slot );
		writer.Write( m_ReadyToBegin );
		writer.Write( m_InGameplay );
        writer.Write( GamerData );

		return true;
	}

	/// <summary>
	/// Reads the fields in the order OnSerialize writes them; a mask of 0 means no fields follow.
	/// </summary>
	override public void OnDeserialize( NetworkReader reader, bool initialState )
	{
		uint dirty = reader.ReadPackedUInt32();
		if ( dirty == 0 ) // DIRTY BITS. Corresponds to the 1 in OnSerialize. Check dirty bits to see what properties have changed.
		{
			return;
		}

		m_Slot = reader.ReadByte();
		m_ReadyToBegin = reader.ReadBoolean();
		m_InGameplay = reader.ReadBoolean();
        string data = reader.ReadString();
        // Routes the string through the hook so a remote player's gamer is parsed again when it
        // differs.
        OnSetGamerData(data);

		Debug.Log( "MilkNetworkPlayerBehaviour::OnDeserialize " + m_Slot + " " + m_ReadyToBegin + " " + this.GamerData );
	}

	#endregion

	#region Voice

    /// <summary>
    /// Under manual voice, the local player counts as talking for one second after SetTalking: a
    /// call at time 10.0 reports true until 11.0. Remote players count as talking while their voice
    /// source plays, and native mode asks the session.
    /// </summary>
    public bool IsTalking
    {
        get
        {
            switch (NetworkInterface.Instance.VoiceSupport)
            {
                case VoiceSupportMode.Manual:
                    if (isLocalPlayer)
                    {
                        return (Time.time - lastLocalVoiceTime < 1.0f);
                    }
                    else
                    {
                        return voiceSource != null && voiceSource.isPlaying;
                    }
                case VoiceSupportMode.NativePlatform:
                    if (MilkNetworkManager.singleton != null && MilkNetworkManager.singleton.Session != null)
                    {
                        return MilkNetworkManager.singleton.Session.IsGamerTalking(gamer);
                    }
                    break;
            }
            return false;
        }
    }

    /// <summary>
    /// Ignored for the local player. Under manual voice, going from unmuted to muted stops
    /// playback, and unmuting just lets PlayVoice accept packets again. Under native voice the
    /// session mutes the gamer.
    /// </summary>
    public void SetMute(MuteLevels mute)
    {
        if (isLocalPlayer)
        {
            return;
        }
		bool newMute = (mute != MuteLevels.NotMuted);
		bool oldMute = (muted != MuteLevels.NotMuted);

        switch (NetworkInterface.Instance.VoiceSupport)
        {
            case VoiceSupportMode.Manual:
                {
					if (oldMute != newMute)
					{
						if (newMute)
						{
							StopVoice();
						}
					}
				}
				break;
            case VoiceSupportMode.NativePlatform:
                {
                    MilkNetworkManager.singleton.Session.MuteGamer(gamer, newMute);
                }
                break;
        }
        muted = mute;
    }

    public MuteLevels Muted
    {
        get
        {
            return muted;
        }
    }

    public void SetTalking()
    {
        lastLocalVoiceTime = Time.time;
    }

    /// <summary>
    /// Shared by all instances: decompressed bytes land in the first buffer and are read back as
    /// 16-bit samples from the second.
    /// </summary>
    static byte[] tempVoiceData = new byte[5 * 1024];
    static short[] tempShortVoiceData = new short[3 * 1024];

    public void PlayVoice(byte[] voiceData, int length)
    {
        if (muted != MuteLevels.NotMuted)
        {
            return;
        }

        if (voiceSource == null)
        {
            return;
        }

		// Packets are dropped while voice chat is disabled in settings, as well as when muted or
		// when no voice source exists.
		if (MilkNetworkManager.singleton.VoiceSettings == GameConfigSection.VoiceChatSettingsValues.Disabled)
		{
			return;
		}

		uint decompressedLength;
		if (NetworkInterface.Instance.DecompressVoice(voiceData, (uint)length, tempVoiceData, out decompressedLength))
		{
			if (decompressedLength > 0)
			{
				// Uses two bytes per 16-bit sample: for example, 2048 decompressed bytes give 1024
				// samples.
				var sampleLength = (int)decompressedLength / 2;
				// Reinterprets the raw bytes as shorts without converting them.
				Buffer.BlockCopy(tempVoiceData, 0, tempShortVoiceData, 0, (int)decompressedLength);
				for (int i = 0; i < sampleLength; i++)
				{
					// Scales each sample into the range -1 to just under 1: 16384 becomes 0.5, and
					// -32768 becomes -1.
					audioData[i] = (float)(tempShortVoiceData[i]) / 32768.0f;
				}
				OnNewSample(audioData, sampleLength);
			}
		}
	}

    int audioIndex = 0;
    int voiceDataLength = 0;

    AudioSource voiceSource;
    AudioClip voiceClip;

	/// <summary>
	/// played holds the seconds from completed clip loops and received the seconds of audio
	/// written; playback ends once played plus the current position reaches received.
	/// </summary>
	float lastTime;
	double played;
	double received;

    /// <summary>
    /// Write position inside the voiceData ring buffer, which mirrors the clip sample for sample.
    /// </summary>
    int voiceIndex;
    float[] voiceData;

    /// <summary>
    /// Set by OnNewSample while the source is stopped, so the next Update starts playback.
    /// </summary>
    bool shouldPlay = false;

	/// <summary>
	/// Sample rate for voice chat.
	/// </summary>
    const int Frequency = 11025;

	/// <summary>
	/// Creates a non-spatial, looping source on the Chat mixer group with a mono ten-second clip at
	/// 11025 Hz, which is 110250 samples.
	/// </summary>
	private void StartVoice()
	{
        voiceSource = gameObject.AddComponent<AudioSource>();
        voiceSource.spatialBlend = 0.0f;
        voiceSource.outputAudioMixerGroup = JukeboxScript.GetMixerGroup("Chat");
        // voiceData below is the same size as this clip, so writes into it map one to one onto
        // clip positions.
        voiceClip = AudioClip.Create("Voice", 10 * Frequency, 1, Frequency, false, false);
        voiceSource.loop = true;
        voiceSource.clip = voiceClip;
        voiceSource.volume = Config.GameConfig.GameConfigSection.VoiceChatVolume;
        
        int bufferSizeSeconds = Frequency * 10;
        voiceData = new float[bufferSizeSeconds];
	}
	
	void Update()
	{
		if ( voiceSource != null )
		{
			if ( voiceSource.isPlaying == true )
			{
				// A position that moved backwards means the looping clip wrapped, so one clip
				// length is added: going from 9.9 to 0.1 gives 10 plus 0.1.
				if ( lastTime > voiceSource.time )
				{
					played += voiceClip.length;
				}

				lastTime = voiceSource.time;

				// Stops once playback reaches the end of the audio received, so the looping clip
				// does not replay older samples.
				if ( played + voiceSource.time >= received )
				{
					StopVoice();
					this.shouldPlay = false;
				}
			}
			else if (this.shouldPlay)
			{
				voiceSource.Play();
			}
		}

        if (isServer)
		{
			// The first check runs while lastPingCheck is still 0, and later checks run every 3.5
			// seconds of real time.
			if ( lastPingCheck == 0 || Time.realtimeSinceStartup - lastPingCheck > PING_INTERVAL )
			{
				UpdatePing();
			}
		}
	}

    float lastPingCheck = 0;

	private void UpdatePing()
	{
		lastPingCheck = Time.realtimeSinceStartup;

		// Prefers the connection that holds client authority and falls back to the connection that
		// owns this player.
		var conn = GetComponent<NetworkIdentity>().clientAuthorityOwner ?? connectionToClient;

		// Objects without a client connection have nothing to measure.
		if (conn == null)
		{
			return;
		}

		// The manager's round trip time for that connection is sent to clients over the unreliable
		// channel.
		var ping = MilkNetworkManager.singleton.GetRTT(conn);

		CallRpcUpdatePing(ping);
	}

	/// <summary>
	/// Runs on clients and stores the value that ServerRTT exposes.
	/// </summary>
	[ClientRpc(channel=Channels.DefaultUnreliable)]
	private void RpcUpdatePing(float ping)
	{
		serverRTT = ping;
	}

	/// <summary>
	/// Runs on the server and tells the manager that this player is leaving.
	/// </summary>
	[Command]
	public void CmdLeave()
	{
		if ( MilkNetworkManager.singleton != null )
		{
			MilkNetworkManager.singleton.PlayerLeaving(this);
		}
	}

	/// <summary>
	/// Runs only on the client whose connection was passed to CallTargetKicked.
	/// </summary>
	[TargetRpc]
	public void TargetKicked(NetworkConnection nc)
	{
		if ( MilkNetworkManager.singleton != null )
		{
			MilkNetworkManager.singleton.Kicked( this );
		}
	}

	// What UNET's weaver generates for the Cmds, Rpcs and the SyncVar: ids, registration, sending and receiving.
	private static int kCmdCmdLeave = -1222709548;
	/// <summary>
	/// Each id ties a send helper to its registered handler, so the same value must be used on both
	/// sides.
	/// </summary>
	private static int kTargetRpcTargetKicked = 1225778189;
	private static int kCmdCmdUpdateGamerData = 1392380436;
	private static int kRpcRpcUpdatePing = -1787413718;

	/// <summary>
	/// The setter runs the hook before SetSyncVar stores the value, so the hook still sees the old
	/// GamerData; bit 1 marks the field dirty.
	/// </summary>
	public string NetworkGamerData
	{
		get
		{
			return GamerData;
		}
		set
		{
			// The guard stays set while the hook runs, so a nested assignment from the hook skips
			// calling the hook again.
			if (NetworkServer.localClientActive && !syncVarHookGuard)
			{
				syncVarHookGuard = true;
				OnSetGamerData(value);
				syncVarHookGuard = false;
			}
			SetSyncVar(value, ref GamerData, 1u);
		}
	}

	/// <summary>
	/// Registers one invoker per id for this type, so incoming commands and RPCs are routed to the
	/// matching method.
	/// </summary>
	static MilkNetworkPlayerBehaviour()
	{
		NetworkBehaviour.RegisterCommandDelegate(typeof(MilkNetworkPlayerBehaviour), kCmdCmdLeave, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdLeave));
		NetworkBehaviour.RegisterRpcDelegate(typeof(MilkNetworkPlayerBehaviour), kTargetRpcTargetKicked, new NetworkBehaviour.CmdDelegate(InvokeRpcTargetKicked));
		NetworkBehaviour.RegisterCommandDelegate(typeof(MilkNetworkPlayerBehaviour), kCmdCmdUpdateGamerData, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdUpdateGamerData));
		NetworkBehaviour.RegisterRpcDelegate(typeof(MilkNetworkPlayerBehaviour), kRpcRpcUpdatePing, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcUpdatePing));
	}

	protected static void InvokeCmdCmdLeave(NetworkBehaviour obj, NetworkReader reader)
	{
		((MilkNetworkPlayerBehaviour)obj).CmdLeave();
	}

	/// <summary>
	/// Passes the client's ready connection as the target connection argument.
	/// </summary>
	protected static void InvokeRpcTargetKicked(NetworkBehaviour obj, NetworkReader reader)
	{
		((MilkNetworkPlayerBehaviour)obj).TargetKicked(ClientScene.readyConnection);
	}

	protected static void InvokeCmdCmdUpdateGamerData(NetworkBehaviour obj, NetworkReader reader)
	{
		((MilkNetworkPlayerBehaviour)obj).CmdUpdateGamerData(reader.ReadString());
	}

	protected static void InvokeRpcRpcUpdatePing(NetworkBehaviour obj, NetworkReader reader)
	{
		((MilkNetworkPlayerBehaviour)obj).RpcUpdatePing(reader.ReadSingle());
	}

	/// <summary>
	/// On the server the command runs directly; otherwise it builds the message and sends it on
	/// channel 0.
	/// </summary>
	public void CallCmdLeave()
	{
		if (isServer)
		{
			CmdLeave();
			return;
		}
		NetworkWriter writer = new NetworkWriter();
		// The message layout is a leading short 0, the message type, the id, this object's netId,
		// and then any arguments.
		writer.Write((short)0);
		writer.Write(MsgType.Command);
		writer.WritePackedUInt32((uint)kCmdCmdLeave);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		SendCommandInternal(writer, 0, "CmdLeave");
	}

	/// <summary>
	/// Has no server shortcut; the message goes only to the connection nc.
	/// </summary>
	public void CallTargetKicked(NetworkConnection nc)
	{
		NetworkWriter writer = new NetworkWriter();
		writer.Write((short)0);
		writer.Write(MsgType.Rpc);
		writer.WritePackedUInt32((uint)kTargetRpcTargetKicked);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		SendTargetRPCInternal(nc, writer, 0, "TargetKicked");
	}

	public void CallCmdUpdateGamerData(string data)
	{
		if (isServer)
		{
			CmdUpdateGamerData(data);
			return;
		}
		NetworkWriter writer = new NetworkWriter();
		writer.Write((short)0);
		writer.Write(MsgType.Command);
		writer.WritePackedUInt32((uint)kCmdCmdUpdateGamerData);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		writer.Write(data);
		SendCommandInternal(writer, 0, "CmdUpdateGamerData");
	}

	/// <summary>
	/// Sent on the unreliable channel, as declared on RpcUpdatePing.
	/// </summary>
	public void CallRpcUpdatePing(float ping)
	{
		NetworkWriter writer = new NetworkWriter();
		writer.Write((short)0);
		writer.Write(MsgType.Rpc);
		writer.WritePackedUInt32((uint)kRpcRpcUpdatePing);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		writer.Write(ping);
		SendRPCInternal(writer, Channels.DefaultUnreliable, "RpcUpdatePing");
	}

	#endregion

	/// <summary>
	/// Rewinds the clip and clears all counters, so the next packet is written from sample 0 and
	/// timing starts again.
	/// </summary>
	private void StopVoice()
	{
		voiceSource.Stop();
		voiceSource.time = 0;
		voiceIndex = 0;

		played = 0;
		received = 0;
        lastTime = 0;
	}

	public void OnNewSample( float[] newPacket, int length )
	{
		if ( length == 0 )
		{
			return;
		}

		float[] inData = newPacket;

		// Counts seconds received: 1024 samples add about 0.093 seconds at 11025 Hz.
		received += (float)length / (float)Frequency;

        // More than 2.5 seconds queued ahead of playback drops the backlog; received is reset,
        // then this packet is counted again so it matches what is written next.
        if ( received - (played + voiceSource.time) >= 2.5f )
		{
			StopVoice();
            received += (float)length / (float)Frequency;
		}

		int tLength = length;

		int readPos = 0;
		// Copies into the ring buffer and wraps at its end: with voiceIndex at 110000 and 1000
		// samples, 250 go at the end and 750 go from index 0.
		while ( tLength > 0 )
		{
			int tCopyLength = Math.Min( voiceData.Length - voiceIndex, tLength );
			Array.Copy( inData, readPos, voiceData, voiceIndex, tCopyLength );
			readPos += tCopyLength;
			voiceIndex += tCopyLength;
			tLength -= tCopyLength;
			if ( voiceIndex >= voiceData.Length )
			{
				voiceIndex = 0;
			}
		}

		// Uploads the whole buffer into the clip after each packet.
		voiceClip.SetData( voiceData, 0 );

		// Playback is started by Update rather than here.
		if (voiceSource.isPlaying == false)
		{
			this.shouldPlay = true;
		}
    }

    /// <summary>
    /// Applies the configured chat volume to an existing voice source.
    /// </summary>
    private void OnSettingsChanged()
    {
        if (voiceSource != null)
        {
           voiceSource.volume = Config.GameConfig.GameConfigSection.VoiceChatVolume;
        }
    }

    /// <summary>
    /// Player destroyed
    /// </summary>
    private void OnDestroy()
    {
        Debug.Log("MilkNetworkPlayerBehaviour::OnDestroy");
        // Skipped when the manager is already gone, for example during shutdown.
        if (MilkNetworkManager.singleton != null)
        {
        	MilkNetworkManager.singleton.PlayerDisconnected( this );
        }
    }
}
