/*
 * Relays player and farmhand actions between peers over Unity's UNet networking. A public Send
 * method on the acting machine issues a Command, and the server checks who sent it. For player
 * actions on decorations, guestbooks, farm emptying and house furniture, the server applies the
 * action itself and broadcasts a ClientRpc; the Rpc wrapper returns on the host so the host
 * applies each action once. Farmhand commands are accepted only from the host's network player,
 * and the server just broadcasts them to drive RemoteFarmhandScript instances on the other
 * clients. Several handlers park a call in the network logic's pending queue when the stage or
 * player is not ready yet, and the static InvokeCmd methods unpack serialized arguments for quest,
 * work, fence and gesture commands.
 */
using Logic;
using Logic.Farm.Buildings;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using Unity;
using UnityEngine;
using UnityEngine.Networking;

// This class only executes server-side calls when d ealing with requests because the server will resend the responses to all clients.
public partial class FWFNetworkLogicBehaviour : NetworkBehaviour
{
    /// <summary>
    /// Runs on every client. The host returns at once, so only non-host clients apply planter data
    /// through this wrapper.
    /// </summary>
    [ClientRpc]
    private void RpcSetPlanterData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (MilkNetworkManager.singleton.IsHost) return;
        _RpcSetPlanterData(playerSlot, decorationId, itemHash);
    }

    /// <summary>
    /// Applies planter data on one machine. If the stage does not exist yet, or the slot has no
    /// player, the call is queued as a closure that targets the double-underscore variant instead
    /// of being dropped. Otherwise it is applied only when the player is remote and the id resolves
    /// to a Decoration; any other id is ignored without a log.
    /// </summary>
    private void _RpcSetPlanterData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (!BaseStageScript.HasInstance)
        {
            // The parameters are never reassigned, so the queued closure later replays the same
            // slot, decoration id and item hash that arrived in this message.
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcSetPlanterData(playerSlot, decorationId, itemHash));
            Debug.Log("StageScript not found, RpcSetPlanterData enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcSetPlanterData(playerSlot, decorationId, itemHash));
            Debug.Log("Player not found, RpcSetPlanterData enqueued!");
            return;
        }

        // Actions by this machine's own player are skipped, and only players flagged as remote are
        // updated. A player's own machine therefore does not apply the change a second time when
        // the broadcast comes back.
        if (!player.IsRemote) return;

        Decoration decoration = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;

        if (decoration == null) return;

        // An itemHash of 0 means no item. Example: with hash 0 the shop lookup is skipped,
        // itemDefinition stays null, and SetPlanterData receives (player, null).
        FarmItemDefinition itemDefinition = null;
        if (itemHash != 0) itemDefinition = ShopManager.GetFarmItemByHash(itemHash);

        decoration.SetPlanterData(player, itemDefinition);
    }


    /// <summary>
    /// Replay target for the queued closure. It repeats the same checks, but when the stage or
    /// player is still missing it logs an error and drops the message instead of queuing it again.
    /// A message is therefore deferred at most once and cannot cycle through the pending queue.
    /// </summary>
    private void __RpcSetPlanterData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (!BaseStageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcSetPlanterData ignored!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            Debug.LogError("Player not found, _RpcSetPlanterData ignored!");
            return;
        }

        if (!player.IsRemote) return;

        Decoration decoration = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;

        if (decoration == null) return;

        FarmItemDefinition itemDefinition = null;
        if (itemHash != 0) itemDefinition = ShopManager.GetFarmItemByHash(itemHash);

        decoration.SetPlanterData(player, itemDefinition);
    }


    /// <summary>
    /// Called on the signing machine. It reduces the player and decoration to a slot and an id,
    /// because those are what the command carries; both arguments are dereferenced, so neither may
    /// be null.
    /// </summary>
    public void SendSignGuestBook(PlayerScript player, Decoration decoration, int textId)
    {
        CallCmdSendSignGuestBook(player.PlayerSlot, decoration.Id, textId);
    }

    /// <summary>
    /// Server side. The MilkNetworkPlayerBehaviour on this object must carry the same slot as the
    /// message, so one connection cannot sign for another player; if the component is absent, the
    /// check is skipped. The server applies the signature before broadcasting, and because the Rpc
    /// wrapper returns on the host, the host applies it exactly once.
    /// </summary>
    [Command]
    private void CmdSendSignGuestBook(byte playerSlot, uint decorationId, int textId)
    {
        MilkNetworkPlayerBehaviour networkPlayer = GetComponent<MilkNetworkPlayerBehaviour>();

        // Example: a command that carries slot 2 from an object whose slot is 1 is logged and
        // rejected. The same command carrying slot 1 goes through.
        if (networkPlayer != null && networkPlayer.slot != playerSlot)
        {
            Debug.LogError("A different player tried to send CmdSendSignGuestBook, ignoring!");
            return;
        }

        _RpcSendSignGuestBook(playerSlot, decorationId, textId);
        CallRpcSendSignGuestBook(playerSlot, decorationId, textId);
    }

    [ClientRpc]
    private void RpcSendSignGuestBook(byte playerSlot, uint decorationId, int textId)
    {
        if (MilkNetworkManager.singleton.IsHost) return;
        _RpcSendSignGuestBook(playerSlot, decorationId, textId);
    }

    /// <summary>
    /// Follows the same flow as the planter handler, with the decoration's SignGuestbook as the
    /// final step. The call is deferred once when the stage or player is missing, and it is then
    /// applied only for a remote player and an id that resolves to a Decoration.
    /// </summary>
    private void _RpcSendSignGuestBook(byte playerSlot, uint decorationId, int textId)
    {
        if (!BaseStageScript.HasInstance)
        {
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcSendSignGuestBook(playerSlot, decorationId, textId));
            Debug.Log("StageScript not found, RpcSetPlanterData enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcSendSignGuestBook(playerSlot, decorationId, textId));
            Debug.Log("Player not found, RpcSetPlanterData enqueued!");
            return;
        }

        if (!player.IsRemote) return;

        Decoration decoration = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;

        if (decoration == null) return;

        // textId is passed through unchanged; this handler does not check its range.
        decoration.SignGuestbook(player, textId);
    }


    /// <summary>
    /// Queued replay of a guestbook signature. It logs an error and drops the message rather than
    /// queuing it again.
    /// </summary>
    private void __RpcSendSignGuestBook(byte playerSlot, uint decorationId, int textId)
    {
        if (!BaseStageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcSetPlanterData ignored!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            Debug.LogError("Player not found, _RpcSetPlanterData ignored!");
            return;
        }

        if (!player.IsRemote) return;

        Decoration decoration = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;

        if (decoration == null) return;

        decoration.SignGuestbook(player, textId);
    }

    /// <summary>
    /// Only the slot is sent, and every receiving machine resolves the player from it locally. The
    /// player argument must not be null.
    /// </summary>
    public void SendEmptyFarm(PlayerScript player)
    {
        CallCmdEmptyFarm(player.PlayerSlot);
    }

    /// <summary>
    /// Uses the same slot check as the guestbook command: a mismatching slot is rejected and a
    /// missing component skips the check. The server empties the farm locally and then broadcasts.
    /// </summary>
    [Command]
    private void CmdEmptyFarm(byte playerSlot)
    {
        MilkNetworkPlayerBehaviour networkPlayer = GetComponent<MilkNetworkPlayerBehaviour>();

        if (networkPlayer != null && networkPlayer.slot != playerSlot)
        {
            Debug.LogError("A different player tried to send CmdEmptyFarm, ignoring!");
            return;
        }

        _RpcEmptyFarm(playerSlot);
        CallRpcEmptyFarm(playerSlot);
    }

    [ClientRpc]
    private void RpcEmptyFarm(byte playerSlot)
    {
        if (MilkNetworkManager.singleton.IsHost) return;
        _RpcEmptyFarm(playerSlot);
    }

    /// <summary>
    /// Empties the farm on behalf of a remote player. The money and failure reason returned by
    /// EmptyFarm are not used here, so a failed attempt on this machine leaves no trace beyond what
    /// EmptyFarm does itself.
    /// </summary>
    private void _RpcEmptyFarm(byte playerSlot)
    {
        if (!BaseStageScript.HasInstance)
        {
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcEmptyFarm(playerSlot));
            Debug.Log("StageScript not found, RpcEmptyFarm enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcEmptyFarm(playerSlot));
            Debug.Log("Player not found, RpcEmptyFarm enqueued!");
            return;
        }

        if (!player.IsRemote) return;

        FarmMoney money;
        FailedActionReason failReason;
        StageScript.Instance.FarmData.EmptyFarm(player, true, out money, out failReason);
    }


    /// <summary>
    /// Queued replay of EmptyFarm. A still-missing stage or player is logged as an error and the
    /// message is dropped.
    /// </summary>
    private void __RpcEmptyFarm(byte playerSlot)
    {
        if (!BaseStageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcEmptyFarm ignored!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            Debug.LogError("Player not found, _RpcEmptyFarm ignored!");
            return;
        }

        if (!player.IsRemote) return;

        FarmMoney money;
        FailedActionReason failReason;
        StageScript.Instance.FarmData.EmptyFarm(player, true, out money, out failReason);
    }

    public void SendInteractionTrigger(PlayerScript player, Decoration decoration)
    {
        CallCmdInteractionTrigger(player.PlayerSlot, decoration.Id);
    }

    /// <summary>
    /// Here the broadcast is sent before the server applies the trigger locally. The host's own Rpc
    /// wrapper returns immediately, so this order does not change what the host ends up doing.
    /// </summary>
    [Command]
    private void CmdInteractionTrigger(byte playerSlot, uint decorationId)
    {
        MilkNetworkPlayerBehaviour networkPlayer = GetComponent<MilkNetworkPlayerBehaviour>();

        if (networkPlayer != null && networkPlayer.slot != playerSlot)
        {
            Debug.LogError("A different player tried to send CmdInteractionTrigger, ignoring!");
            return;
        }

        CallRpcInteractionTrigger(playerSlot, decorationId);
        _RpcInteractionTrigger(playerSlot, decorationId);
    }

    [ClientRpc]
    private void RpcInteractionTrigger(byte playerSlot, uint decorationId)
    {
        if (MilkNetworkManager.singleton.IsHost) return;
        _RpcInteractionTrigger(playerSlot, decorationId);
    }

    /// <summary>
    /// Unlike the planter, guestbook and farm-emptying handlers, nothing is queued here. If the
    /// stage, player or decoration is missing, or the player is local, the trigger is dropped
    /// without a log.
    /// </summary>
    private void _RpcInteractionTrigger(byte playerSlot, uint decorationId)
    {
        if (!BaseStageScript.HasInstance) return;

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null) return;
        if (!player.IsRemote) return;

        Decoration decoration = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;

        if (decoration == null) return;

        decoration.InteractionTrigger(player);
    }

    public void SendResetBall(PlayerScript player, Decoration decoration)
    {
        CallCmdResetBall(player.PlayerSlot, decoration.Id);
    }

    /// <summary>
    /// Slot-checked like the other player commands, and it also broadcasts before applying locally.
    /// </summary>
    [Command]
    private void CmdResetBall(byte playerSlot, uint decorationId)
    {
        MilkNetworkPlayerBehaviour networkPlayer = GetComponent<MilkNetworkPlayerBehaviour>();

        if (networkPlayer != null && networkPlayer.slot != playerSlot)
        {
            Debug.LogError("A different player tried to send CmdResetBall, ignoring!");
            return;
        }

        CallRpcResetBall(playerSlot, decorationId);
        _RpcResetBall(playerSlot, decorationId);
    }

    [ClientRpc]
    private void RpcResetBall(byte playerSlot, uint decorationId)
    {
        if (MilkNetworkManager.singleton.IsHost) return;
        _RpcResetBall(playerSlot, decorationId);
    }

    /// <summary>
    /// Same silent-drop rules as the interaction trigger. A ball reset that arrives before the
    /// stage or player exists is lost.
    /// </summary>
    private void _RpcResetBall(byte playerSlot, uint decorationId)
    {
        if (!BaseStageScript.HasInstance) return;

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null) return;
        if (!player.IsRemote) return;

        Decoration decoration = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;

        if (decoration == null) return;

        decoration.ResetBall(player);
    }

    /// <summary>
    /// Farmhand messages identify the farmhand by the id of the Building that owns it, not by a
    /// player slot. farmhand.Building must not be null.
    /// </summary>
    public void SendFarmhandStartWork(FarmhandScript farmhand, FarmTileId tile)
    {
        CallCmdFarmhandStartWork(farmhand.Building.Id, tile);
    }

    /// <summary>
    /// Only the host's network player may issue farmhand commands; any other sender is logged and
    /// rejected, and a missing component skips the check. The server only broadcasts and does not
    /// apply the change itself, since the host's Rpc wrapper ignores the message too.
    /// </summary>
    [Command]
    private void CmdFarmhandStartWork(uint buildingId, FarmTileId tile)
    {
        MilkNetworkPlayerBehaviour networkPlayer = GetComponent<MilkNetworkPlayerBehaviour>();

        if (networkPlayer != null && !networkPlayer.IsHost)
        {
            Debug.LogError("A different player tried to send CmdFarmhandStartWork, ignoring!");
            return;
        }

        CallRpcFarmhandStartWork(buildingId, tile);
    }

    /// <summary>
    /// Non-host clients only. The message is dropped when the stage or its FarmData is missing,
    /// when the id does not resolve to a Building, or when that building's farmhand is not a
    /// RemoteFarmhandScript.
    /// </summary>
    [ClientRpc]
    private void RpcFarmhandStartWork(uint buildingId, FarmTileId tile)
    {
        if (MilkNetworkManager.singleton.IsHost) return;
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmData == null) return;

        Building building = StageScript.Instance.FarmData.GetBuilding(buildingId) as Building;
        if (building == null) return;

        // The as-cast lets only remotely driven farmhands react. A null or differently typed
        // farmhand leaves the message unused.
        RemoteFarmhandScript remoteFarmhand = building.Farmhand as RemoteFarmhandScript;

        if (remoteFarmhand == null) return;

        remoteFarmhand.StartWorking(tile);
    }

    public void SendFarmhandIdle(FarmhandScript farmhand)
    {
        CallCmdFarmhandIdle(farmhand.Building.Id);
    }

    /// <summary>
    /// Host-only like every farmhand command. It carries just the building id, because idling needs
    /// no tile.
    /// </summary>
    [Command]
    private void CmdFarmhandIdle(uint buildingId)
    {
        MilkNetworkPlayerBehaviour networkPlayer = GetComponent<MilkNetworkPlayerBehaviour>();

        if (networkPlayer != null && !networkPlayer.IsHost)
        {
            Debug.LogError("A different player tried to send CmdFarmhandIdle, ignoring!");
            return;
        }

        CallRpcFarmhandIdle(buildingId);
    }

    /// <summary>
    /// Same drop rules as the start-work handler, ending in SetIdle.
    /// </summary>
    [ClientRpc]
    private void RpcFarmhandIdle(uint buildingId)
    {
        if (MilkNetworkManager.singleton.IsHost) return;
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmData == null) return;

        Building building = StageScript.Instance.FarmData.GetBuilding(buildingId) as Building;
        if (building == null) return;

        RemoteFarmhandScript remoteFarmhand = building.Farmhand as RemoteFarmhandScript;

        if (remoteFarmhand == null) return;

        remoteFarmhand.SetIdle();
    }

    public void SendFarmhandPerformWork(FarmhandScript farmhand, FarmTileId farmTile)
    {
        CallCmdFarmhandPerformWork(farmhand.Building.Id, farmTile);
    }

    /// <summary>
    /// Host-only farmhand command that carries the tile being worked on.
    /// </summary>
    [Command]
    private void CmdFarmhandPerformWork(uint buildingId, FarmTileId farmTile)
    {
        MilkNetworkPlayerBehaviour networkPlayer = GetComponent<MilkNetworkPlayerBehaviour>();

        if (networkPlayer != null && !networkPlayer.IsHost)
        {
            Debug.LogError("A different player tried to send CmdFarmhandPerformWork, ignoring!");
            return;
        }

        CallRpcFarmhandPerformWork(buildingId, farmTile);
    }

    /// <summary>
    /// The only farmhand message that is deferred instead of dropped when the stage or its FarmData
    /// is not ready. The queued closure calls _RpcFarmhandPerformWork directly with the captured
    /// building id and tile.
    /// </summary>
    [ClientRpc]
    private void RpcFarmhandPerformWork(uint buildingId, FarmTileId farmTile)
    {
        if (MilkNetworkManager.singleton.IsHost) return;

        if (!BaseStageScript.HasInstance)
        {
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => _RpcFarmhandPerformWork(buildingId, farmTile));
            Debug.Log("StageScript not found, RpcFarmhandPerformWork enqueued!");
            return;
        }

        if (StageScript.Instance.FarmData == null)
        {
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => _RpcFarmhandPerformWork(buildingId, farmTile));
            Debug.Log("FarmData not found, RpcFarmhandPerformWork enqueued!");
            return;
        }

        _RpcFarmhandPerformWork(buildingId, farmTile);
    }

    /// <summary>
    /// Precondition: StageScript.Instance and its FarmData exist, because this method reads them
    /// without checking. RpcFarmhandPerformWork checks both before calling it directly.
    /// </summary>
    private void _RpcFarmhandPerformWork(uint buildingId, FarmTileId farmTile)
    {
        Building building = StageScript.Instance.FarmData.GetBuilding(buildingId) as Building;
        if (building == null) return;

        RemoteFarmhandScript remoteFarmhand = building.Farmhand as RemoteFarmhandScript;

        if (remoteFarmhand == null) return;

        remoteFarmhand.PerformWork(farmTile);
    }
    
    /// <summary>
    /// Sends the tile the farmhand should walk to. The same building-id addressing applies as for
    /// the other farmhand messages.
    /// </summary>
    public void SendFarmhandGoToTile(FarmhandScript farmhand, FarmTileId farmTile)
    {
        CallCmdFarmhandGoToTile(farmhand.Building.Id, farmTile);
    }
    
    [Command]
    private void CmdFarmhandGoToTile(uint buildingId, FarmTileId farmTile)
    {
        MilkNetworkPlayerBehaviour networkPlayer = GetComponent<MilkNetworkPlayerBehaviour>();

        if (networkPlayer != null && !networkPlayer.IsHost)
        {
            Debug.LogError("A different player tried to send CmdFarmhandGoToTile, ignoring!");
            return;
        }

        CallRpcFarmhandGoToTile(buildingId, farmTile);
    }

    /// <summary>
    /// Drops the message when the stage, FarmData, building or remote farmhand is missing, then
    /// hands the tile to GoToTile.
    /// </summary>
    [ClientRpc]
    private void RpcFarmhandGoToTile(uint buildingId, FarmTileId farmTile)
    {
        if (MilkNetworkManager.singleton.IsHost) return;
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmData == null) return;

        Building building = StageScript.Instance.FarmData.GetBuilding(buildingId) as Building;
        if (building == null) return;

        RemoteFarmhandScript remoteFarmhand = building.Farmhand as RemoteFarmhandScript;

        if (remoteFarmhand == null) return;

        remoteFarmhand.GoToTile(farmTile);
    }

    /// <summary>
    /// Carries a destination tile, whereas the start-teleport message carries only the building id.
    /// </summary>
    public void SendFarmhandTeleport(FarmhandScript farmhand, FarmTileId farmTile)
    {
        CallCmdFarmhandTeleport(farmhand.Building.Id, farmTile);
    }

    [Command]
    private void CmdFarmhandTeleport(uint buildingId, FarmTileId farmTile)
    {
        MilkNetworkPlayerBehaviour networkPlayer = GetComponent<MilkNetworkPlayerBehaviour>();

        if (networkPlayer != null && !networkPlayer.IsHost)
        {
            Debug.LogError("A different player tried to send CmdFarmhandTeleport, ignoring!");
            return;
        }

        CallRpcFarmhandTeleport(buildingId, farmTile);
    }

    /// <summary>
    /// Applies the teleport destination on a remote farmhand. Like the other farmhand handlers
    /// apart from PerformWork, it drops the message rather than queuing it when something is
    /// missing.
    /// </summary>
    [ClientRpc]
    private void RpcFarmhandTeleport(uint buildingId, FarmTileId farmTile)
    {
        if (MilkNetworkManager.singleton.IsHost) return;
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmData == null) return;

        Building building = StageScript.Instance.FarmData.GetBuilding(buildingId) as Building;
        if (building == null) return;

        RemoteFarmhandScript remoteFarmhand = building.Farmhand as RemoteFarmhandScript;

        if (remoteFarmhand == null) return;

        remoteFarmhand.Teleport(farmTile);
    }

    /// <summary>
    /// Sends only the building id; no tile is part of this message.
    /// </summary>
    public void SendFarmhandStartTeleport(FarmhandScript farmhand)
    {
        CallCmdFarmhandStartTeleport(farmhand.Building.Id);
    }

    [Command]
    private void CmdFarmhandStartTeleport(uint buildingId)
    {
        MilkNetworkPlayerBehaviour networkPlayer = GetComponent<MilkNetworkPlayerBehaviour>();

        if (networkPlayer != null && !networkPlayer.IsHost)
        {
            Debug.LogError("A different player tried to send CmdFarmhandStartTeleport, ignoring!");
            return;
        }

        CallRpcFarmhandStartTeleport(buildingId);
    }

    /// <summary>
    /// Calls StartTeleport on the remote farmhand; the message carries no tile.
    /// </summary>
    [ClientRpc]
    private void RpcFarmhandStartTeleport(uint buildingId)
    {
        if (MilkNetworkManager.singleton.IsHost) return;
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmData == null) return;

        Building building = StageScript.Instance.FarmData.GetBuilding(buildingId) as Building;
        if (building == null) return;

        RemoteFarmhandScript remoteFarmhand = building.Farmhand as RemoteFarmhandScript;

        if (remoteFarmhand == null) return;

        remoteFarmhand.StartTeleport();
    }

    /// <summary>
    /// Sends only the building id; the fence jump carries no tile or direction.
    /// </summary>
    public void SendFarmhandJumpFence(FarmhandScript farmhand)
    {
        CallCmdFarmhandJumpFence(farmhand.Building.Id);
    }

    [Command]
    private void CmdFarmhandJumpFence(uint buildingId)
    {
        MilkNetworkPlayerBehaviour networkPlayer = GetComponent<MilkNetworkPlayerBehaviour>();

        if (networkPlayer != null && !networkPlayer.IsHost)
        {
            Debug.LogError("A different player tried to send CmdFarmhandJumpFence, ignoring!");
            return;
        }

        CallRpcFarmhandJumpFence(buildingId);
    }

    /// <summary>
    /// Calls StartJumpFence on the remote farmhand. Dropped silently under the same conditions as
    /// the other farmhand handlers.
    /// </summary>
    [ClientRpc]
    private void RpcFarmhandJumpFence(uint buildingId)
    {
        if (MilkNetworkManager.singleton.IsHost) return;
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmData == null) return;

        Building building = StageScript.Instance.FarmData.GetBuilding(buildingId) as Building;
        if (building == null) return;

        RemoteFarmhandScript remoteFarmhand = building.Farmhand as RemoteFarmhandScript;

        if (remoteFarmhand == null) return;

        remoteFarmhand.StartJumpFence();
    }
    
    /// <summary>
    /// House furniture is addressed in two steps, the id of the house building and the id of the
    /// furniture inside that house's data, so both ids travel with the message.
    /// decoration.HouseData.Building must not be null.
    /// </summary>
    public void SendHouseInteractionTrigger(PlayerScript player, Logic.Farm.House.Furniture.HouseDecoration decoration)
    {
        CallCmdHouseInteractionTrigger(player.PlayerSlot, decoration.HouseData.Building.Id, decoration.Id);
    }

    /// <summary>
    /// Slot-checked like the other player commands. It broadcasts first and then applies on the
    /// server, and the host's Rpc wrapper returns without acting.
    /// </summary>
    [Command]
    private void CmdHouseInteractionTrigger(byte playerSlot, uint houseId, uint decorationId)
    {
        MilkNetworkPlayerBehaviour networkPlayer = GetComponent<MilkNetworkPlayerBehaviour>();

        if (networkPlayer != null && networkPlayer.slot != playerSlot)
        {
            Debug.LogError("A different player tried to send CmdHouseInteractionTrigger, ignoring!");
            return;
        }

        CallRpcHouseInteractionTrigger(playerSlot, houseId, decorationId);
        _RpcHouseInteractionTrigger(playerSlot, houseId, decorationId);
    }

    [ClientRpc]
    private void RpcHouseInteractionTrigger(byte playerSlot, uint houseId, uint decorationId)
    {
        if (MilkNetworkManager.singleton.IsHost) return;
        _RpcHouseInteractionTrigger(playerSlot, houseId, decorationId);
    }

    /// <summary>
    /// Resolves the house through the farm's buildings, then the furniture through house.HouseData.
    /// It drops the message silently at any missing step: stage, player, a local player, an id that
    /// is not a HouseBuilding, or furniture that is not a HouseDecoration.
    /// </summary>
    private void _RpcHouseInteractionTrigger(byte playerSlot, uint houseId, uint decorationId)
    {
        if (!BaseStageScript.HasInstance) return;

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null) return;
        if (!player.IsRemote) return;

        Logic.Farm.Buildings.HouseBuilding house = StageScript.Instance.FarmData.GetBuilding(houseId) as Logic.Farm.Buildings.HouseBuilding;

        if (house == null) return;

        Logic.Farm.House.Furniture.HouseDecoration decoration = house.HouseData.GetFurniture(decorationId) as Logic.Farm.House.Furniture.HouseDecoration;

        if (decoration == null) return;

        decoration.InteractionTrigger(player);

    }


    private void UNetVersion()
    {
    }

    /// <summary>
    /// Static dispatcher for CmdAbandonQuest. When NetworkServer is not active it logs and returns
    /// without invoking. Otherwise it reads the slot as a packed uint32 cast to byte, then the
    /// quest length as an Int32 enum. Example: a packed value of 300 becomes byte 44 under the
    /// default unchecked cast.
    /// </summary>
    protected static void InvokeCmdCmdAbandonQuest(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdAbandonQuest called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdAbandonQuest((byte)reader.ReadPackedUInt32(), (QuestLengths)reader.ReadInt32());
    }

    /// <summary>
    /// Reads the same two fields in the same order as the abandon-quest dispatcher. The reads must
    /// match the order in which the sender wrote them.
    /// </summary>
    protected static void InvokeCmdCmdPinQuest(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdPinQuest called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdPinQuest((byte)reader.ReadPackedUInt32(), (QuestLengths)reader.ReadInt32());
    }

    /// <summary>
    /// Reads only the slot before invoking CmdUnpinQuest.
    /// </summary>
    protected static void InvokeCmdCmdUnpinQuest(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdUnpinQuest called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdUnpinQuest((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads, in order: the slot, a WorkType from an Int32, an int and a short (each from a packed
    /// uint32), and a FarmTileId array. Swapping any two reads would misassign every later field.
    /// </summary>
    protected static void InvokeCmdCmdStartWork(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdStartWork called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdStartWork((byte)reader.ReadPackedUInt32(), (WorkType)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), (short)reader.ReadPackedUInt32(), GeneratedNetworkCode._ReadArrayFarmTileId_None(reader));
    }

    /// <summary>
    /// Same layout as the start-work dispatcher, except that the final array holds HouseTileData
    /// instead of FarmTileId.
    /// </summary>
    protected static void InvokeCmdCmdStartWorkHouse(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdStartWorkHouse called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdStartWorkHouse((byte)reader.ReadPackedUInt32(), (WorkType)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), (short)reader.ReadPackedUInt32(), GeneratedNetworkCode._ReadArrayHouseTileData_None(reader));
    }

    /// <summary>
    /// Reads, in order: the slot, a WorkType, an int, a FarmTileId array, a second int, and a
    /// trailing bool.
    /// </summary>
    protected static void InvokeCmdCmdPerformWork(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdPerformWork called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdPerformWork((byte)reader.ReadPackedUInt32(), (WorkType)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), GeneratedNetworkCode._ReadArrayFarmTileId_None(reader), (int)reader.ReadPackedUInt32(), reader.ReadBoolean());
    }

    /// <summary>
    /// Reads the house layout of the perform-work dispatcher: slot, WorkType, an int, a
    /// HouseTileData array and an int, with no trailing bool.
    /// </summary>
    protected static void InvokeCmdCmdPerformWorkHouse(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdPerformWorkHouse called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdPerformWorkHouse((byte)reader.ReadPackedUInt32(), (WorkType)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), GeneratedNetworkCode._ReadArrayHouseTileData_None(reader), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads only the slot before invoking CmdEndWork.
    /// </summary>
    protected static void InvokeCmdCmdEndWork(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdEndWork called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdEndWork((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads the slot, then a single FarmTileId, then FenceOrientation and Border, each as an
    /// Int32.
    /// </summary>
    protected static void InvokeCmdCmdJumpFence(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdJumpFence called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdJumpFence((byte)reader.ReadPackedUInt32(), GeneratedNetworkCode._ReadFarmTileId_None(reader), (FenceOrientation)reader.ReadInt32(), (Border)reader.ReadInt32());
    }

    /// <summary>
    /// Reads the slot and a GestureIndex read as an Int32.
    /// </summary>
    protected static void InvokeCmdCmdStartGesture(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdStartGesture called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdStartGesture((byte)reader.ReadPackedUInt32(), (GestureIndex)reader.ReadInt32());
    }

    /// <summary>
    /// Reads the slot, a packed uint32 passed on without a cast, an int from a packed uint32, and a
    /// bool, in that order.
    /// </summary>
    protected static void InvokeCmdCmdStartDecorationGesture(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdStartDecorationGesture called on client.");
            return;
        }
        ((FWFNetworkLogicBehaviour)obj).CmdStartDecorationGesture((byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBoolean());
    }
}
