/*
 * Relays farm actions between players over Unity's UNET layer and replays them on each peer's
 * stage. Most actions follow one path. A public Send method turns objects into a slot byte, tile
 * ids and item hashes, then calls a Cmd on the server. The Cmd checks the sender's slot, applies
 * the action on the host through the single-underscore method, and broadcasts a ClientRpc that
 * non-host peers forward to that same method. If the stage, farm or player is not ready, several
 * single-underscore methods enqueue a lambda in the game data's pending-call list; the
 * double-underscore method it later runs logs and drops the call rather than enqueuing again.
 * Tick, sanity-check and permission messages skip the Cmd step and go straight to the ClientRpc.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Logic.Farm;

public partial class FWFNetworkLogicBehaviour : NetworkBehaviour
{
	#region FarmWithFriends

	/// <summary>
	/// Buffer shared by _RpcStartWork, _RpcPerformWork and __RpcPerformWork. Each call clears and
	/// refills this same list object before handing it to the player, so the list a player method
	/// receives holds that call's tiles only until the next synced action.
	/// </summary>
	List<FarmTile> tempTileList = new List<FarmTile>();
	/// <summary>
	/// House-tile counterpart of tempTileList, cleared and refilled by _RpcStartWorkHouse and
	/// __RpcPerformWorkHouse with the same reuse rule.
	/// </summary>
	List<Logic.Farm.House.HouseTile> tempHouseTileList = new List<Logic.Farm.House.HouseTile>();

	// Use this for initialization
	void Start()
	{
	}

	#region Farm sync messages

	#region Tick

	/// <summary>
	/// The local _RpcTick call does nothing on a host whose stage and farm script exist, because
	/// _RpcTick returns when StageScript reports host; clients apply the tick through RpcTick.
	/// </summary>
	public void SendTick(uint ticks)
	{
		_RpcTick(ticks);
		CallRpcTick(ticks);
	}

	[ClientRpc]
	void RpcTick(uint ticks)
	{
		// SendTick already ran _RpcTick on the host, so the broadcast copy is skipped there.
		if (MilkNetworkManager.singleton.IsHost)
			return;

		_RpcTick(ticks);
	}

	void _RpcTick(uint ticks)
	{
		// Tick needs FarmScript, so the tick is deferred when either the stage or its farm script
		// is missing. Without game data or its NetworkLogic the tick is dropped with no log.
		if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
		{
			var gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<Logic.Mode.FarmWithFriendsGameData>();
			if (gameData != null && gameData.NetworkLogic != null)
			{
				// The queued call runs __RpcTick, which has no host check, so a tick queued on a
				// host is applied there once the stage exists.
				gameData.NetworkLogic.AddPendingRPCCall(() => { __RpcTick(ticks); });
				Debug.Log("StageScript has no instance, Tick enqueued!");
			}
			return;
		}

		if (StageScript.Instance.IsHost)
			return;

		StageScript.Instance.FarmScript.Tick(ticks);
	}

	/// <summary>
	/// Replays a queued tick. If the stage or farm is still missing at replay time the tick is
	/// lost, not queued again.
	/// </summary>
	void __RpcTick(uint ticks)
	{
		if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
		{
			Debug.LogError("StageScript has no instance, _RpcTick ignored!");
			return;
		}

		StageScript.Instance.FarmScript.Tick(ticks);
	}

	#endregion

	#region SanityCheck

	/// <summary>
	/// Only the ClientRpc is sent; the host never runs the sanity check on itself.
	/// </summary>
	public void SendSanityCheck(long randSeed)
	{
		CallRpcSanityCheck(randSeed);
	}

	[ClientRpc]
	void RpcSanityCheck(long randSeed)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;

		_RpcSanityCheck(randSeed);
	}

	void _RpcSanityCheck(long randSeed)
	{
		// Unlike a tick, a sanity check arriving before the stage or farm script exists is dropped
		// rather than queued.
		if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
			return;

		if (StageScript.Instance.IsHost)
			return;

		StageScript.Instance.FarmScript.SanityCheck(randSeed);
	}

	#endregion

	#region Pin Quest

	/// <summary>
	/// Only the slot byte and quest length cross the network; receivers look the player back up by
	/// slot.
	/// </summary>
	public void SendAbandonQuest(PlayerScript player, QuestLengths questLength)
	{
		CallCmdAbandonQuest(player.PlayerSlot, questLength);
	}

	/// <summary>
	/// Runs on the server. The slot in the message must match the MilkNetworkPlayerBehaviour on
	/// this object, which rejects a peer naming another player's slot. If that component is absent
	/// the check is skipped and the command goes through. Every Cmd method below opens with the
	/// same guard.
	/// </summary>
	[Command]
	void CmdAbandonQuest(byte playerSlot, QuestLengths questLength)
	{
		MilkNetworkPlayerBehaviour component = gameObject.GetComponent<MilkNetworkPlayerBehaviour>();
		if (component != null)
		{
			if (component.slot != playerSlot)
			{
				Debug.LogError("A different player tried to send CmdAbandonQuest, ignoring!");
				return;
			}
		}

		// The host applies the change directly, then broadcasts; RpcAbandonQuest returns on the
		// host, so each peer applies it once.
		_RpcAbandonQuest(playerSlot, questLength);
		CallRpcAbandonQuest(playerSlot, questLength);
	}

	[ClientRpc]
	void RpcAbandonQuest(byte playerSlot, QuestLengths questLength)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;

		_RpcAbandonQuest(playerSlot, questLength);
	}

	/// <summary>
	/// The live path accepts any PlayerScript in the slot, while the queued replay accepts only a
	/// RemotePlayerScript. A stage that exists but has no player in this slot ignores the call
	/// without queuing.
	/// </summary>
	void _RpcAbandonQuest(byte playerSlot, QuestLengths questLength)
	{
		if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
		{
			Lorrevia.GameUtils.Mode.GameManager.GetGameData<Logic.Mode.FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => { __RpcAbandonQuest(playerSlot, questLength); });
			Debug.Log("StageScript has no instance, RpcAbandonQuest enqueued!");
			return;
		}

		PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
		if (player == null)
			return;

		player.AbandonQuest(questLength);
	}

	/// <summary>
	/// Replay of a queued abandon. If the stage or farm is still missing the call is dropped, and
	/// it acts only when the slot holds a RemotePlayerScript.
	/// </summary>
	void __RpcAbandonQuest(byte playerSlot, QuestLengths questLength)
	{
		if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
		{
			Debug.LogError("StageScript has no instance, _RpcAbandonQuest ignored!");
			return;
		}

		RemotePlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot) as RemotePlayerScript;
		if (player == null)
			return;

		player.AbandonQuest(questLength);
	}

	/// <summary>
	/// Same Cmd and Rpc path as abandoning a quest, carrying the quest length to pin.
	/// </summary>
	public void SendPinQuest(PlayerScript player, QuestLengths questLength)
	{
		CallCmdPinQuest(player.PlayerSlot, questLength);
	}

	[Command]
	void CmdPinQuest(byte playerSlot, QuestLengths questLength)
	{
		MilkNetworkPlayerBehaviour component = gameObject.GetComponent<MilkNetworkPlayerBehaviour>();
		if (component != null)
		{
			if (component.slot != playerSlot)
			{
				Debug.LogError("A different player tried to send CmdPinQuest, ignoring!");
				return;
			}
		}

		_RpcPinQuest(playerSlot, questLength);
		CallRpcPinQuest(playerSlot, questLength);
	}

	[ClientRpc]
	void RpcPinQuest(byte playerSlot, QuestLengths questLength)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;

		_RpcPinQuest(playerSlot, questLength);
	}

	void _RpcPinQuest(byte playerSlot, QuestLengths questLength)
	{
		// Queues only on a missing stage or farm script; a missing player is ignored.
		if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
		{
			Lorrevia.GameUtils.Mode.GameManager.GetGameData<Logic.Mode.FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => { __RpcPinQuest(playerSlot, questLength); });
			Debug.Log("StageScript has no instance, RpcPinQuest enqueued!");
			return;
		}

		PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
		if (player == null)
			return;

		player.PinQuest(questLength);
	}

	/// <summary>
	/// As in __RpcAbandonQuest, only a RemotePlayerScript in the slot is pinned on replay.
	/// </summary>
	void __RpcPinQuest(byte playerSlot, QuestLengths questLength)
	{
		if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
		{
			Debug.LogError("StageScript has no instance, _RpcPinQuest ignored!");
			return;
		}

		RemotePlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot) as RemotePlayerScript;
		if (player == null)
			return;

		player.PinQuest(questLength);
	}

	/// <summary>
	/// Unpinning needs no quest length, so only the slot travels.
	/// </summary>
	public void SendUnpinQuest(PlayerScript player)
	{
		CallCmdUnpinQuest(player.PlayerSlot);
	}

	[Command]
	void CmdUnpinQuest(byte playerSlot)
	{
		MilkNetworkPlayerBehaviour component = gameObject.GetComponent<MilkNetworkPlayerBehaviour>();
		if (component != null)
		{
			if (component.slot != playerSlot)
			{
				Debug.LogError("A different player tried to send CmdUnpinQuest, ignoring!");
				return;
			}
		}

		_RpcUnpinQuest(playerSlot);
		CallRpcUnpinQuest(playerSlot);
	}

	[ClientRpc]
	void RpcUnpinQuest(byte playerSlot)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;

		_RpcUnpinQuest(playerSlot);
	}

	void _RpcUnpinQuest(byte playerSlot)
	{
		if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
		{
			Lorrevia.GameUtils.Mode.GameManager.GetGameData<Logic.Mode.FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => { __RpcUnpinQuest(playerSlot); });
			Debug.Log("StageScript has no instance, RpcUnpinQuest enqueued!");
			return;
		}

		PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
		if (player == null)
			return;

		player.UnpinQuest();
	}

	void __RpcUnpinQuest(byte playerSlot)
	{
		if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
		{
			Debug.LogError("StageScript has no instance, _RpcUnpinQuest ignored!");
			return;
		}

		// The replay leaves a slot holding a non-remote player unchanged.
		RemotePlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot) as RemotePlayerScript;
		if (player == null)
			return;

		player.UnpinQuest();
	}

	#endregion

	#region Permissions

	/// <summary>
	/// Host only: on any other peer the call does nothing. The host applies the permissions itself
	/// before broadcasting, so PlayerPermissionsChanged also runs on the host.
	/// </summary>
	public void SetPermissions(byte slot, PlayerPermissions permissions)
	{
		if (MilkNetworkManager.singleton.IsHost)
		{
			_RpcSetPermissions(slot, permissions);
			CallRpcSetPermissions(slot, permissions);
		}
	}

	[ClientRpc]
	void RpcSetPermissions(byte slot, PlayerPermissions permissions)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;

		_RpcSetPermissions(slot, permissions);
	}

	/// <summary>
	/// Runs only if a stage exists; a player not yet on the stage gets it queued. The old
	/// permissions are read before SetPermissions so the change event receives both values.
	/// </summary>
	void _RpcSetPermissions(byte slot, PlayerPermissions permissions)
	{
		// With no stage nothing happens and nothing is queued; queuing covers only a stage that
		// exists but has no player in this slot.
		if (BaseStageScript.HasInstance)
		{
			PlayerScript player = StageScript.Instance.GetPlayerFromSlot(slot);
			if (player == null)
			{
				var gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<Logic.Mode.FarmWithFriendsGameData>();
				if (gameData != null && gameData.NetworkLogic != null)
				{
					gameData.NetworkLogic.AddPendingRPCCall(() => { __RpcSetPermissions(slot, permissions); });
					Debug.Log("No player found, RpcSetPermissions enqueued!");
				}
				return;
			}
			PlayerPermissions oldPermissions = player.Permissions;
			player.SetPermissions(permissions);
			StageScript.Instance.PlayerPermissionsChanged(player, oldPermissions, permissions);
		}
	}

	/// <summary>
	/// Replay of queued permissions. It never re-queues.
	/// </summary>
	private void __RpcSetPermissions(byte slot, PlayerPermissions permissions)
	{
		// Replays a queued permission change. If the stage is gone the call is silently dropped; a
		// still-missing player is logged and dropped.
		if (!BaseStageScript.HasInstance)
			return;

		PlayerScript player = StageScript.Instance.GetPlayerFromSlot(slot);
		if (player == null)
		{
			Debug.LogError("No player found, _RpcSetPermissions ignored!");
			return;
		}

		PlayerPermissions oldPermissions = player.Permissions;
		player.SetPermissions(permissions);
		StageScript.Instance.PlayerPermissionsChanged(player, oldPermissions, permissions);
	}

	/// <summary>
	/// The host broadcasts without calling _RpcSetCustomPermissions, and RpcSetCustomPermissions
	/// returns on the host, so only non-host peers store custom permissions through this path.
	/// </summary>
	public void SetCustomPermissions(SpecificPermissionActions customPermissions)
	{
		if (MilkNetworkManager.singleton.IsHost)
		{
			CallRpcSetCustomPermissions(customPermissions);
		}
	}

	[ClientRpc]
	void RpcSetCustomPermissions(SpecificPermissionActions customPermissions)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;

		_RpcSetCustomPermissions(customPermissions);
	}

	void _RpcSetCustomPermissions(SpecificPermissionActions customPermissions)
	{
		// Custom permissions that arrive before the stage or its FarmData exists are dropped, not
		// queued.
		if (BaseStageScript.HasInstance && StageScript.Instance.FarmData != null)
		{
			StageScript.Instance.FarmData.SetCustomPermissions(customPermissions);
		}
	}

	#endregion

	/// <summary>
	/// Tiles become ids in list order. The definition becomes its FullIdHash, with 0 standing for
	/// no definition. Rotation is narrowed to short: 270 passes through unchanged, while values
	/// above 32767 wrap.
	/// </summary>
	public void SendStartWork(PlayerScript player, WorkType workType, int rotation, FarmItemDefinition definition, List<FarmTile> workTiles)
	{
		FarmTileId[] tiles = new FarmTileId[workTiles.Count];
		for (int i = 0; i < workTiles.Count; i++)
			tiles[i] = workTiles[i].TileId;

		CallCmdStartWork(player.PlayerSlot, workType, (definition != null ? definition.FullIdHash : 0), (short)rotation, tiles);
	}

	[Command]
	void CmdStartWork(byte playerSlot, WorkType workType, int itemHash, short rotation, FarmTileId[] tiles)
	{
		MilkNetworkPlayerBehaviour component = gameObject.GetComponent<MilkNetworkPlayerBehaviour>();
		if (component != null)
		{
			if (component.slot != playerSlot)
			{
				Debug.LogError("A different player tried to send CmdStartWork, ignoring!");
				return;
			}
		}

		// Host applies first, then broadcasts to the other peers.
		_RpcStartWork(playerSlot, workType, itemHash, rotation, tiles);
		CallRpcStartWork(playerSlot, workType, itemHash, rotation, tiles);
	}

	[ClientRpc]
	void RpcStartWork(byte playerSlot, WorkType workType, int itemHash, short rotation, FarmTileId[] tiles)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;

		_RpcStartWork(playerSlot, workType, itemHash, rotation, tiles);
	}

	void _RpcStartWork(byte playerSlot, WorkType workType, int itemHash, short rotation, FarmTileId[] tiles)
	{
		// Start-work that arrives before the stage exists is dropped, not queued.
		if (!BaseStageScript.HasInstance)
			return;

		RemotePlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot) as RemotePlayerScript;
		if (player == null)
			return;

		// Only a RemotePlayerScript whose IsRemote is true starts work here; any other player in
		// the slot is left alone.
		if (!player.IsRemote)
			return;

		// Ids are resolved through FarmData.GetTile in the order they were sent, so tile order
		// matches the sender's list.
		tempTileList.Clear();
		for (int i = 0; i < tiles.Length; i++)
			tempTileList.Add(StageScript.Instance.FarmData.GetTile(tiles[i]));

		FarmItemDefinition definition = null;
		// Hash 0 means the sender had no definition; any other value is looked up through
		// ShopManager.
		if (itemHash != 0)
			definition = ShopManager.GetFarmItemByHash(itemHash);

		player.StartWork(workType, definition, (int)rotation, tempTileList);
	}

	/// <summary>
	/// Each house tile is packed into a HouseTileData. Its BuildingId and Value are used on receipt
	/// to find the house, then the tile inside it.
	/// </summary>
	public void SendStartWorkHouse(PlayerScript player, WorkType workType, int rotation, HouseItemDefinition definition, List<Logic.Farm.House.HouseTile> workTiles)
	{
		HouseTileData[] tiles = new HouseTileData[workTiles.Count];
		for (int i = 0; i < workTiles.Count; i++)
			tiles[i] = new HouseTileData(workTiles[i]);

		CallCmdStartWorkHouse(player.PlayerSlot, workType, (definition != null ? definition.FullIdHash : 0), (short)rotation, tiles);
	}

	[Command]
	void CmdStartWorkHouse(byte playerSlot, WorkType workType, int itemHash, short rotation, HouseTileData[] tiles)
	{
		MilkNetworkPlayerBehaviour component = gameObject.GetComponent<MilkNetworkPlayerBehaviour>();
		if (component != null)
		{
			if (component.slot != playerSlot)
			{
				Debug.LogError("A different player tried to send CmdStartWorkHouse, ignoring!");
				return;
			}
		}

		_RpcStartWorkHouse(playerSlot, workType, itemHash, rotation, tiles);
		CallRpcStartWorkHouse(playerSlot, workType, itemHash, rotation, tiles);
	}

	[ClientRpc]
	void RpcStartWorkHouse(byte playerSlot, WorkType workType, int itemHash, short rotation, HouseTileData[] tiles)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;

		_RpcStartWorkHouse(playerSlot, workType, itemHash, rotation, tiles);
	}

	void _RpcStartWorkHouse(byte playerSlot, WorkType workType, int itemHash, short rotation, HouseTileData[] tiles)
	{
		// Follows the rules of _RpcStartWork: no queuing, and only a remote RemotePlayerScript
		// acts.
		if (!BaseStageScript.HasInstance)
			return;

		RemotePlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot) as RemotePlayerScript;
		if (player == null)
			return;

		if (!player.IsRemote)
			return;

		tempHouseTileList.Clear();
		for (int i = 0; i < tiles.Length; i++)
		{
			// Each tile must belong to a HouseBuilding. The first tile that does not aborts the
			// whole start, leaving tempHouseTileList partly filled and the player untouched.
			var house = StageScript.Instance.FarmData.GetBuilding(tiles[i].BuildingId) as Logic.Farm.Buildings.HouseBuilding;
			if (house == null)
			{
				Debug.LogError("House not found!");
				return;
			}

			tempHouseTileList.Add(house.HouseData.GetTile(tiles[i].Value));
		}

		HouseItemDefinition definition = null;
		if (itemHash != 0)
			definition = ShopManager.GetHouseItemByHash(itemHash);

		player.StartWorkHouse(workType, definition, (int)rotation, tempHouseTileList);
	}

	/// <summary>
	/// Unlike start-work, the rotation is sent as a full int, and the usingVehicle flag travels
	/// with it.
	/// </summary>
	public void SendPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition definition, List<FarmTile> workTiles, int rotation, bool usingVehicle)
	{
		FarmTileId[] tiles = new FarmTileId[workTiles.Count];
		for (int i = 0; i < workTiles.Count; i++)
			tiles[i] = workTiles[i].TileId;

		CallCmdPerformWork(player.PlayerSlot, workType, (definition != null ? definition.FullIdHash : 0), tiles, rotation, usingVehicle);
	}

	[Command]
	void CmdPerformWork(byte playerSlot, WorkType workType, int itemHash, FarmTileId[] tiles, int rotation, bool usingVehicle)
	{
		MilkNetworkPlayerBehaviour component = gameObject.GetComponent<MilkNetworkPlayerBehaviour>();
		if (component != null)
		{
			if (component.slot != playerSlot)
			{
				Debug.LogError("A different player tried to send CmdPerformWork, ignoring!");
				return;
			}
		}

		_RpcPerformWork(playerSlot, workType, itemHash, tiles, rotation, usingVehicle);
		CallRpcPerformWork(playerSlot, workType, itemHash, tiles, rotation, usingVehicle);
	}

	[ClientRpc]
	void RpcPerformWork(byte playerSlot, WorkType workType, int itemHash, FarmTileId[] tiles, int rotation, bool usingVehicle)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;

		_RpcPerformWork(playerSlot, workType, itemHash, tiles, rotation, usingVehicle);
	}

	void _RpcPerformWork(byte playerSlot, WorkType workType, int itemHash, FarmTileId[] tiles, int rotation, bool usingVehicle)
	{
		// Perform-work is queued when the stage or the player is missing, where start-work drops
		// it instead.
		if (!BaseStageScript.HasInstance)
		{
			var gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<Logic.Mode.FarmWithFriendsGameData>();
			if (gameData != null && gameData.NetworkLogic != null)
			{
				// The lambda captures the tile-id array, so ids are resolved against the farm as
				// it stands when the replay runs.
				gameData.NetworkLogic.AddPendingRPCCall(() => { __RpcPerformWork(playerSlot, workType, itemHash, tiles, rotation, usingVehicle); });
				Debug.Log("StageScript has no instance, RpcPerformWork enqueued!");
			}
			return;
		}

		// Any PlayerScript is accepted with no IsRemote check, so every peer, including the one
		// that sent the command, runs DidPerformWork once.
		PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
		if (player == null)
		{
			Lorrevia.GameUtils.Mode.GameManager.GetGameData<Logic.Mode.FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => { __RpcPerformWork(playerSlot, workType, itemHash, tiles, rotation, usingVehicle); });
			Debug.Log("No player found, RpcPerformWork enqueued!");
			return;
		}

		tempTileList.Clear();
		for (int i = 0; i < tiles.Length; i++)
			tempTileList.Add(StageScript.Instance.FarmData.GetTile(tiles[i]));

		FarmItemDefinition definition = null;
		if (itemHash != 0)
			definition = ShopManager.GetFarmItemByHash(itemHash);

		player.DidPerformWork(workType, definition, tempTileList, rotation, usingVehicle);
	}

	/// <summary>
	/// Replay of a queued perform-work. It resolves tiles and the definition the same way as
	/// _RpcPerformWork, but a still-missing stage or player is logged and dropped.
	/// </summary>
	void __RpcPerformWork(byte playerSlot, WorkType workType, int itemHash, FarmTileId[] tiles, int rotation, bool usingVehicle)
	{
		if (!BaseStageScript.HasInstance)
		{
			Debug.LogError("StageScript has no instance, _RpcPerformWork ignored!");
			return;
		}

		PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
		if (player == null)
		{
			Debug.LogError("No player found, _RpcPerformWork ignored!");
			return;
		}

		tempTileList.Clear();
		for (int i = 0; i < tiles.Length; i++)
			tempTileList.Add(StageScript.Instance.FarmData.GetTile(tiles[i]));

		FarmItemDefinition definition = null;
		if (itemHash != 0)
			definition = ShopManager.GetFarmItemByHash(itemHash);

		player.DidPerformWork(workType, definition, tempTileList, rotation, usingVehicle);
	}

	/// <summary>
	/// House variant of SendPerformWork; it carries no vehicle flag.
	/// </summary>
	public void SendPerformWorkHouse(PlayerScript player, WorkType workType, HouseItemDefinition definition, List<Logic.Farm.House.HouseTile> workTiles, int rotation)
	{
		HouseTileData[] tiles = new HouseTileData[workTiles.Count];
		for (int i = 0; i < workTiles.Count; i++)
			tiles[i] = new HouseTileData(workTiles[i]);

		CallCmdPerformWorkHouse(player.PlayerSlot, workType, (definition != null ? definition.FullIdHash : 0), tiles, rotation);
	}

	[Command]
	void CmdPerformWorkHouse(byte playerSlot, WorkType workType, int itemHash, HouseTileData[] tiles, int rotation)
	{
		MilkNetworkPlayerBehaviour component = gameObject.GetComponent<MilkNetworkPlayerBehaviour>();
		if (component != null)
		{
			if (component.slot != playerSlot)
			{
				Debug.LogError("A different player tried to send CmdPerformWorkHouse, ignoring!");
				return;
			}
		}

		_RpcPerformWorkHouse(playerSlot, workType, itemHash, tiles, rotation);
		CallRpcPerformWorkHouse(playerSlot, workType, itemHash, tiles, rotation);
	}

	[ClientRpc]
	void RpcPerformWorkHouse(byte playerSlot, WorkType workType, int itemHash, HouseTileData[] tiles, int rotation)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;

		_RpcPerformWorkHouse(playerSlot, workType, itemHash, tiles, rotation);
	}

	void _RpcPerformWorkHouse(byte playerSlot, WorkType workType, int itemHash, HouseTileData[] tiles, int rotation)
	{
		// Queues under the same conditions as _RpcPerformWork. Once the stage and player exist it
		// hands the work to __RpcPerformWorkHouse, which repeats those checks.
		if (!BaseStageScript.HasInstance)
		{
			var gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<Logic.Mode.FarmWithFriendsGameData>();
			if (gameData != null && gameData.NetworkLogic != null)
			{
				gameData.NetworkLogic.AddPendingRPCCall(() => { __RpcPerformWorkHouse(playerSlot, workType, itemHash, tiles, rotation); });
				Debug.Log("StageScript has no instance, RpcPerformWorkHouse enqueued!");
			}
			return;
		}

		PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
		if (player == null)
		{
			Lorrevia.GameUtils.Mode.GameManager.GetGameData<Logic.Mode.FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => { __RpcPerformWorkHouse(playerSlot, workType, itemHash, tiles, rotation); });
			Debug.Log("No player found, RpcPerformWorkHouse enqueued!");
			return;
		}

		__RpcPerformWorkHouse(playerSlot, workType, itemHash, tiles, rotation);
	}

	void __RpcPerformWorkHouse(byte playerSlot, WorkType workType, int itemHash, HouseTileData[] tiles, int rotation)
	{
		if (!BaseStageScript.HasInstance)
		{
			Debug.LogError("StageScript has no instance, _RpcPerformWork ignored!");
			return;
		}

		PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
		if (player == null)
		{
			Debug.LogError("No player found, _RpcPerformWork ignored!");
			return;
		}

		// A tile whose building is not a HouseBuilding aborts the whole action before
		// DidPerformWorkHouse is called.
		tempHouseTileList.Clear();
		for (int i = 0; i < tiles.Length; i++)
		{
			var house = StageScript.Instance.FarmData.GetBuilding(tiles[i].BuildingId) as Logic.Farm.Buildings.HouseBuilding;
			if (house == null)
			{
				Debug.LogError("House not found!");
				return;
			}

			tempHouseTileList.Add(house.HouseData.GetTile(tiles[i].Value));
		}

		HouseItemDefinition definition = null;
		if (itemHash != 0)
			definition = ShopManager.GetHouseItemByHash(itemHash);

		player.DidPerformWorkHouse(workType, definition, tempHouseTileList, rotation);
	}

	/// <summary>
	/// Only the slot is sent; no tiles or definition are needed to end work.
	/// </summary>
	public void SendEndWork(PlayerScript player)
	{
		CallCmdEndWork(player.PlayerSlot);
	}

	[Command]
	void CmdEndWork(byte playerSlot)
	{
		MilkNetworkPlayerBehaviour component = gameObject.GetComponent<MilkNetworkPlayerBehaviour>();
		if (component != null)
		{
			if (component.slot != playerSlot)
			{
				Debug.LogError("A different player tried to send CmdEndWork, ignoring!");
				return;
			}
		}

		_RpcEndWork(playerSlot);
		CallRpcEndWork(playerSlot);
	}

	[ClientRpc]
	void RpcEndWork(byte playerSlot)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;

		_RpcEndWork(playerSlot);
	}

	/// <summary>
	/// Dropped before the stage exists, for an empty slot, or for a player whose IsRemote is false,
	/// so only remote copies of the player end their work here.
	/// </summary>
	void _RpcEndWork(byte playerSlot)
	{
		if (!BaseStageScript.HasInstance)
			return;

		PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
		if (player == null)
			return;

		if (!player.IsRemote)
			return;

		player.DidEndWork();
	}

	/// <summary>
	/// The fence travels as its tile id and orientation, plus the border being crossed.
	/// </summary>
	public void SendJumpFence(PlayerScript player, FarmFence fence, StructureBase.Border direction)
	{
		CallCmdJumpFence(player.PlayerSlot, fence.TileId, fence.Orientation, direction);
	}

	[Command]
	void CmdJumpFence(byte playerSlot, FarmTileId tileId, FenceOrientation orientation, StructureBase.Border direction)
	{
		MilkNetworkPlayerBehaviour component = gameObject.GetComponent<MilkNetworkPlayerBehaviour>();
		if (component != null)
		{
			if (component.slot != playerSlot)
			{
				Debug.LogError("A different player tried to send CmdJumpFence, ignoring!");
				return;
			}
		}

		// The broadcast goes out before the host applies the jump, the reverse of the other Cmd
		// methods. RpcJumpFence still returns on the host, so the host does not apply it twice.
		CallRpcJumpFence(playerSlot, tileId, orientation, direction);
		_RpcJumpFence(playerSlot, tileId, orientation, direction);
	}

	[ClientRpc]
	void RpcJumpFence(byte playerSlot, FarmTileId tileId, FenceOrientation orientation, StructureBase.Border direction)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;

		_RpcJumpFence(playerSlot, tileId, orientation, direction);
	}

	#endregion

	#endregion
}
