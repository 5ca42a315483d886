/*
 * Relays player actions (fence jumps, gestures, entering and leaving houses, room materials,
 * teleports, sign, flag and planter settings, recipes) from the acting client to the other
 * machines in the session. Most actions follow one chain. A public Send method reduces its objects
 * to a player slot byte plus ids or hashes. The [Command] method checks that the sender owns that
 * slot, applies the action locally and broadcasts a [ClientRpc], which then applies it on every
 * client except the host. The shared apply step turns the slot and ids back into objects through
 * StageScript.Instance and changes only players marked IsRemote. Some apply steps queue the call
 * with the game data's NetworkLogic when the stage or player is not there yet, and most queued
 * double-underscore replays only log and drop if they are still missing.
 */
using UnityEngine;
using UnityEngine.Networking;
using Lorrevia.GameUtils.Mode;
using Lorrevia.GameUtils;
using UnityEngine.Events;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Mode;
using Logic.Farm.House.Furniture;

public partial class FWFNetworkLogicBehaviour : NetworkBehaviour
{
    /// <summary>
    /// Applies a fence jump for a remote player. A missing stage, player or fence drops the message
    /// silently without queueing, so a jump that arrives before the stage exists is lost.
    /// </summary>
    void _RpcJumpFence(byte playerSlot, FarmTileId tileId, FenceOrientation orientation, Border direction)
    {
        if (!StageScript.HasInstance)
            return;

        // The slot byte is the only player identity carried on the wire, and it is mapped back to
        // a PlayerScript here.
        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
            return;

        // Messages about a player who is not remote on this machine are ignored. This covers the
        // broadcast echo of one's own action, which must not be replayed on the avatar that
        // already performed it.
        if (!player.IsRemote)
            return;

        var fence = StageScript.Instance.FarmData.GetFence(tileId, orientation);
        if (fence == null)
            return;

        player.StartJumpFence(fence, direction);
    }

    /******************* ANIMATIONS ***********************/

    public void SendStartGesture(PlayerScript player, GestureIndex index)
    {
        // Only the player's slot and the gesture index are sent, so player must be non-null. The
        // receivers look the player up again by slot.
        CallCmdStartGesture(player.PlayerSlot, index);
    }

    [Command]
    void CmdStartGesture(byte playerSlot, GestureIndex index)
    {
        // The sender check reads the network player component on this same object. If that
        // component is absent, networkPlayer is null and the command is accepted without the
        // check.
        var networkPlayer = this.GetComponent<MilkNetworkPlayerBehaviour>();
        // A slot mismatch is logged and the command is dropped. For example, a connection whose
        // component holds slot 1 but sends slot 2 applies nothing and broadcasts nothing.
        if (networkPlayer != null && networkPlayer.slot != playerSlot)
        {
            Debug.LogError("A different player tried to send CmdStartGesture, ignoring!");
            return;
        }

        // The server applies the action first and then broadcasts it. Trace for a host player in
        // slot 0: this call finds that player is not remote and does nothing. The broadcast
        // reaches each client, and there slot 0 is a remote player who starts the gesture.
        _RpcStartGesture(playerSlot, index);
        CallRpcStartGesture(playerSlot, index);
    }

    [ClientRpc]
    void RpcStartGesture(byte playerSlot, GestureIndex index)
    {
        // The host already applied this action inside the Command, so handling the broadcast here
        // would apply it a second time.
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcStartGesture(playerSlot, index);
    }

    void _RpcStartGesture(byte playerSlot, GestureIndex index)
    {
        if (!StageScript.HasInstance)
            return;

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
            return;

        if (!player.IsRemote)
            return;

        // Unlike the decoration and house messages, a plain gesture that arrives before the stage
        // or player exists is dropped rather than queued.
        player.StartGesture(index);
    }

    public void SendStartLocationGesture(PlayerScript player, IGestureLocation decoration, int gestureSlot, bool isWork)
    {
        // Any IGestureLocation travels only as its Id. The gesture slot and the isWork flag pass
        // through unchanged to StartLocationGesture on the receiving side.
        CallCmdStartDecorationGesture(player.PlayerSlot, decoration.Id, gestureSlot, isWork);
    }

    [Command]
    void CmdStartDecorationGesture(byte playerSlot, uint decorationId, int gestureSlot, bool isWork)
    {
        // Same ownership check as the other commands: a mismatched slot is logged and ignored, and
        // a missing component skips the check.
        var networkPlayer = this.GetComponent<MilkNetworkPlayerBehaviour>();
        if (networkPlayer != null && networkPlayer.slot != playerSlot)
        {
            Debug.LogError("A different player tried to send CmdStartDecorationGesture, ignoring!");
            return;
        }

        _RpcStartDecorationGesture(playerSlot, decorationId, gestureSlot, isWork);
        CallRpcStartDecorationGesture(playerSlot, decorationId, gestureSlot, isWork);
    }

    [ClientRpc]
    void RpcStartDecorationGesture(byte playerSlot, uint decorationId, int gestureSlot, bool isWork)
    {
        // Skipped on the host, because CmdStartDecorationGesture has already applied it there.
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcStartDecorationGesture(playerSlot, decorationId, gestureSlot, isWork);
    }

    void _RpcStartDecorationGesture(byte playerSlot, uint decorationId, int gestureSlot, bool isWork)
    {
        if(!StageScript.HasInstance)
        {
            // The stage is not loaded yet, so the four arguments are captured in a closure and the
            // double-underscore replay is queued instead of losing the gesture.
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcStartDecorationGesture(playerSlot, decorationId, gestureSlot, isWork));
            Debug.Log("StageScript not found, RpcStartDecorationGesture enqueued!");
            return;
        }        

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            // The player for this slot does not exist yet, for example before it has spawned, so
            // the call is queued the same way.
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcStartDecorationGesture(playerSlot, decorationId, gestureSlot, isWork));
            Debug.Log("Player not found, RpcStartDecorationGesture enqueued!");
            return;
        }           

        if (!player.IsRemote)
            return;

        // The live path resolves the id through GetGestureLocation. An unknown id returns null and
        // the message is dropped.
        var item = StageScript.Instance.FarmData.GetGestureLocation(decorationId);

        if (item == null)
            return;

        player.StartLocationGesture(item, gestureSlot, isWork);
    }
    /// <summary>
    /// Replay of a queued decoration gesture. It logs an error instead of queueing again, so a
    /// replay that still runs too early is dropped rather than queued without end. It resolves the
    /// id with GetBuilding cast to Decoration, so on replay only a Decoration building with that id
    /// can receive the gesture.
    /// </summary>
    void __RpcStartDecorationGesture(byte playerSlot, uint decorationId, int decorationSlot, bool isWork)
    {
        if (!StageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcStartDecorationGesture ignored!");
            return;
        }

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            Debug.LogError("Player not found, _RpcStartDecorationGesture ignored!");
            return;
        }

        if (!player.IsRemote)
            return;

        var decoBuilding = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;
        if (decoBuilding == null)
            return;

        player.StartLocationGesture(decoBuilding, decorationSlot, isWork);
    }

    public void SendEndGesture(PlayerScript player)
    {
        // Only the slot is needed; the receiving side ends whatever gesture that player is
        // running.
        CallCmdEndGesture(player.PlayerSlot);
    }

    [Command]
    void CmdEndGesture(byte playerSlot)
    {
        // A mismatched slot is logged and ignored, and a missing component skips the check.
        var networkPlayer = this.GetComponent<MilkNetworkPlayerBehaviour>();
        if (networkPlayer != null && networkPlayer.slot != playerSlot)
        {
            Debug.LogError("A different player tried to send CmdEndGesture, ignoring!");
            return;
        }

        // The server applies the end first, then broadcasts it to the clients.
        _RpcEndGesture(playerSlot);
        CallRpcEndGesture(playerSlot);
    }

    [ClientRpc]
    void RpcEndGesture(byte playerSlot)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcEndGesture(playerSlot);
    }

    void _RpcEndGesture(byte playerSlot)
    {
        if (!StageScript.HasInstance)
        {
            // Ending a gesture is queued when the stage is missing, so a late end still reaches an
            // avatar whose gesture start was queued earlier.
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcEndGesture(playerSlot));
            Debug.Log("StageScript not found, RpcEndGesture enqueued!");
            return;
        }

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcEndGesture(playerSlot));
            Debug.Log("Player not found, RpcEndGesture enqueued!");
            return;
        }

        if (!player.IsRemote)
            return;

        player.EndGesture();
    }

    /// <summary>
    /// Replay of a queued gesture end. If the stage or player is still missing it logs an error and
    /// gives up.
    /// </summary>
    void __RpcEndGesture(byte playerSlot)
    {
        if (!StageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcEndGesture ignored!");
            return;
        }

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            Debug.LogError("Player not found, _RpcEndGesture ignored!");
            return;
        }

        if (!player.IsRemote)
            return;

        player.EndGesture();
    }

    /******************* HOUSE ***********************/

    public void SendEnterHouse(PlayerScript player, HouseBuilding house)
    {
        // The house's Id is sent in the parameter named decorationId. It is a building id that the
        // receiver resolves with GetBuilding.
        CallCmdSendEnterHouse(player.PlayerSlot, house.Id);
    }    

    [Command]
    void CmdSendEnterHouse(byte playerSlot, uint decorationId)
    {
        var networkPlayer = this.GetComponent<MilkNetworkPlayerBehaviour>();
        if (networkPlayer != null && networkPlayer.slot != playerSlot)
        {
            Debug.LogError("A different player tried to send CmdSendEnterHouse, ignoring!");
            return;
        }

        // The server applies the entry first, then broadcasts it.
        _RpcSendEnterHouse(playerSlot, decorationId);
        CallRpcSendEnterHouse(playerSlot, decorationId);
    }

    [ClientRpc]
    void RpcSendEnterHouse(byte playerSlot, uint decorationId)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSendEnterHouse(playerSlot, decorationId);
    }

    void _RpcSendEnterHouse(byte playerSlot, uint decorationId)
    {
        if (!StageScript.HasInstance)
        {
            // Entering a house is queued while the stage is missing, and replayed later through
            // __RpcSendEnterHouse.
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcSendEnterHouse(playerSlot, decorationId));
            Debug.Log("StageScript not found, RpcSendEnterHouse enqueued!");
            return;
        }

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcSendEnterHouse(playerSlot, decorationId));
            Debug.Log("Player not found, RpcSendEnterHouse enqueued!");
            return;
        }

        if (!player.IsRemote)
            return;

        // The as-cast yields null when the id belongs to a building that is not a HouseBuilding,
        // and the message is then dropped without an error.
        var decoBuilding = StageScript.Instance.FarmData.GetBuilding(decorationId) as HouseBuilding;
        if (decoBuilding == null)
            return;

        player.EnterHouse(decoBuilding);
    }

    /// <summary>
    /// Replay of a queued house entry. It resolves the building the same way as the live path, but
    /// logs an error when the stage or player is still absent.
    /// </summary>
    void __RpcSendEnterHouse(byte playerSlot, uint decorationId)
    {
        if (!StageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcSendEnterHouse ignored!");
            return;
        }

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            Debug.LogError("Player not found, _RpcSendEnterHouse ignored!");
            return;
        }

        if (!player.IsRemote)
            return;

        var decoBuilding = StageScript.Instance.FarmData.GetBuilding(decorationId) as HouseBuilding;
        if (decoBuilding == null)
            return;

        player.EnterHouse(decoBuilding);
    }

    public void SendExitHouse(PlayerScript player)
    {
        // Exit carries only the slot; the player leaves whatever house it is in.
        CallCmdSendExitHouse(player.PlayerSlot);
    }

    [Command]
    void CmdSendExitHouse(byte playerSlot)
    {
        var networkPlayer = this.GetComponent<MilkNetworkPlayerBehaviour>();
        if (networkPlayer != null && networkPlayer.slot != playerSlot)
        {
            Debug.LogError("A different player tried to send CmdSendExitHouse, ignoring!");
            return;
        }

        // The server applies the exit first, then broadcasts it.
        _RpcSendExitHouse(playerSlot);
        CallRpcSendExitHouse(playerSlot);
    }

    [ClientRpc]
    void RpcSendExitHouse(byte playerSlot)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSendExitHouse(playerSlot);
    }

    void _RpcSendExitHouse(byte playerSlot)
    {
        if (!StageScript.HasInstance)
        {
            // Exit is queued under the same conditions as entry, so the queue keeps a late enter
            // followed by its exit.
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcSendExitHouse(playerSlot));
            Debug.Log("StageScript not found, RpcSendExitHouse enqueued!");
            return;
        }

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(()=> __RpcSendExitHouse(playerSlot));
            Debug.Log("Player not found, RpcSendExitHouse enqueued!");
            return;
        }

        if (!player.IsRemote)
            return;

        player.ExitHouse();
    }

    /// <summary>
    /// Replay of a queued house exit. If the stage or player is still missing it logs an error
    /// instead of queueing again.
    /// </summary>
    void __RpcSendExitHouse(byte playerSlot)
    {
        if (!StageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcSendExitHouse ignored!");
            return;
        }

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            Debug.LogError("Player not found, _RpcSendExitHouse ignored!");
            return;
        }

        if (!player.IsRemote)
            return;

        player.ExitHouse();
    }

    public void SendSetRoomMaterial(PlayerScript player, HouseBuilding house, int roomIndex, HouseRoomMaterialDefinition definition)
    {
        // The material travels as its FullIdHash, and receivers map it back with
        // ShopManager.GetHouseMaterialByHash. The hash therefore resolves only if both sides know
        // the same material definitions.
        CallCmdSetRoomMaterial(player.PlayerSlot, house.Id, roomIndex, definition.FullIdHash);
    }

    [Command]
    void CmdSetRoomMaterial(byte playerSlot, uint houseId, int roomIndex, int definitionHash)
    {
        var networkPlayer = this.GetComponent<MilkNetworkPlayerBehaviour>();
        if (networkPlayer != null && networkPlayer.slot != playerSlot)
        {
            Debug.LogError("A different player tried to send CmdSetRoomMaterial, ignoring!");
            return;
        }

        // The server applies the material first, then broadcasts it.
        _RpcSetRoomMaterial(playerSlot, houseId, roomIndex, definitionHash);
        CallRpcSetRoomMaterial(playerSlot, houseId, roomIndex, definitionHash);
    }

    [ClientRpc]
    void RpcSetRoomMaterial(byte playerSlot, uint houseId, int roomIndex, int definitionHash)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSetRoomMaterial(playerSlot, houseId, roomIndex, definitionHash);
    }

    void _RpcSetRoomMaterial(byte playerSlot, uint houseId, int roomIndex, int definitionHash)
    {
        if (!StageScript.HasInstance)
        {
            // This closure re-enters _RpcSetRoomMaterial itself rather than a double-underscore
            // replay. If the stage or player is still missing when the queue runs, the call is
            // queued once more instead of being dropped.
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => _RpcSetRoomMaterial(playerSlot, houseId, roomIndex, definitionHash));
            Debug.Log("StageScript not found, RpcSetRoomMaterial enqueued!");
            return;
        }

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => _RpcSetRoomMaterial(playerSlot, houseId, roomIndex, definitionHash));
            Debug.Log("Player not found, RpcSetRoomMaterial enqueued!");
            return;
        }

        if (!player.IsRemote)
            return;

        var building = StageScript.Instance.FarmData.GetBuilding(houseId) as HouseBuilding;

        // The hash is mapped back to a definition through the shop data, the reverse of what
        // SendSetRoomMaterial did.
        var definition = ShopManager.GetHouseMaterialByHash(definitionHash);

        // The failure reason from SetHouseRoomMaterial is discarded, so a set that fails on this
        // machine goes unreported.
        FailedActionReason notUsed;
        player.SetHouseRoomMaterial(building, roomIndex, definition, out notUsed);
    }

    void __RpcSetRoomMaterial(byte playerSlot, uint houseId, int roomIndex, int definitionHash)
    {
        if (!StageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcSetRoomMaterial ignored!");
            return;
        }

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            Debug.LogError("Player not found, _RpcSetRoomMaterial ignored!");
            return;
        }

        if (!player.IsRemote)
            return;

        var building = StageScript.Instance.FarmData.GetBuilding(houseId) as HouseBuilding;

        var definition = ShopManager.GetHouseMaterialByHash(definitionHash);

        FailedActionReason notUsed;
        player.SetHouseRoomMaterial(building, roomIndex, definition, out notUsed);
    }


    ////////////
    //Commands//
    ////////////
    public void SendTeleport(PlayerScript player, BaseBuilding building)
    {
        // Any BaseBuilding can be a target, and only its Id is sent.
        CallCmdTeleport(player.PlayerSlot, building.Id);
    }

    [Command]
    void CmdTeleport(byte playerSlot, uint buildingId)
    {
        var networkPlayer = this.GetComponent<MilkNetworkPlayerBehaviour>();
        if (networkPlayer != null && networkPlayer.slot != playerSlot)
        {
            Debug.LogError("A different player tried to send CmdTeleport, ignoring!");
            return;
        }

        // The server applies the teleport first, then broadcasts it.
        _RpcTeleport(playerSlot, buildingId);
        CallRpcTeleport(playerSlot, buildingId);
    }

    [ClientRpc]
    void RpcTeleport(byte playerSlot, uint buildingId)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcTeleport(playerSlot, buildingId);
    }

    /// <summary>
    /// Applies a teleport without a queue. A missing stage, player or building drops it silently.
    /// </summary>
    void _RpcTeleport(byte playerSlot, uint buildingId)
    {
        if (!StageScript.HasInstance)
            return;

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
            return;

        if (!player.IsRemote)
            return;

        var building = StageScript.Instance.FarmData.GetBuilding(buildingId);
        if (building == null)
            return;

        // The building comes from a plain GetBuilding with no cast, so any building kind with a
        // matching id is a valid target.
        player.TeleportTo(building);
    }

    ///// End Teleport /////

    ////////////
    //Commands//
    ////////////
    public void SendSetSignData(PlayerScript player, Decoration decoration, FarmItemDefinition shopItem)
    {
        // Sends shopItem.FullIdHash, so shopItem must be non-null here. Receivers treat a hash of
        // 0 as no item.
        CallCmdSetSignData(player.PlayerSlot, decoration.Id, shopItem.FullIdHash);
    }

    [Command]
    void CmdSetSignData(byte playerSlot, uint decorationId, int itemHash)
    {
        var networkPlayer = this.GetComponent<MilkNetworkPlayerBehaviour>();
        if(networkPlayer != null && networkPlayer.slot != playerSlot)
        {
            Debug.LogError("A different player tried to send CmdSetSignData, ignoring!");
            return;
        }

        // The server applies the sign data first, then broadcasts it.
        _RpcSetSignData(playerSlot, decorationId, itemHash);
        CallRpcSetSignData(playerSlot, decorationId, itemHash);
    }

    [ClientRpc]
    void RpcSetSignData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSetSignData(playerSlot, decorationId, itemHash);
    }

    void _RpcSetSignData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (!StageScript.HasInstance)
        {
            // Sign changes are queued while the stage or player is missing, and replayed through
            // __RpcSetSignData.
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcSetSignData(playerSlot, decorationId, itemHash));
            Debug.Log("StageScript not found, RpcSetSignData enqueued!");
            return;
        }

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if(player == null)
        {
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcSetSignData(playerSlot, decorationId, itemHash));
            Debug.Log("Player not found, RpcSetSignData enqueued!");
            return;
        }

        if (!player.IsRemote)
            return;

        var decoBuilding = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;
        if (decoBuilding == null)
            return;

        FarmItemDefinition shopItem = null;
        // A hash of 0 is not looked up, and null is passed on to SetSignData.
        if(itemHash != 0)
        {
            shopItem = ShopManager.GetFarmItemByHash(itemHash);
        }

        // The change is applied on the Decoration itself, with the player passed in, rather than
        // through a PlayerScript method as the gesture and house messages do.
        decoBuilding.SetSignData(player, shopItem);
    }
    /// <summary>
    /// Replay of a queued sign change. It logs an error and gives up if the stage or player is
    /// still absent, and otherwise follows the same 0-hash rule.
    /// </summary>
    void __RpcSetSignData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (!StageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcSetSignData ignored!");
            return;
        }

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            Debug.LogError("Player not found, _RpcSetSignData ignored!");
            return;
        }

        if (!player.IsRemote)
            return;

        var decoBuilding = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;
        if (decoBuilding == null)
            return;

        FarmItemDefinition shopItem = null;
        if (itemHash != 0)
        {
            shopItem = ShopManager.GetFarmItemByHash(itemHash);
        }

        decoBuilding.SetSignData(player, shopItem);
    }

    ////////////
    //Commands//
    ////////////
    public void SendSetFlagData(PlayerScript player, Decoration decoration, FlagDefinition flag)
    {
        // The flag travels as its FullIdHash, so flag must be non-null here.
        CallCmdSetFlagData(player.PlayerSlot, decoration.Id, flag.FullIdHash);
    }

    [Command]
    void CmdSetFlagData(byte playerSlot, uint decorationId, int itemHash)
    {
        var networkPlayer = this.GetComponent<MilkNetworkPlayerBehaviour>();
        if (networkPlayer != null && networkPlayer.slot != playerSlot)
        {
            Debug.LogError("A different player tried to send CmdSetFlagData, ignoring!");
            return;
        }
        // The broadcast goes out before the server's own apply, the reverse of the gesture and
        // house commands. The host still applies it only once, because RpcSetFlagData returns
        // early on the host.
        CallRpcSetFlagData(playerSlot, decorationId, itemHash);
        _RpcSetFlagData(playerSlot, decorationId, itemHash);
    }

    [ClientRpc]
    void RpcSetFlagData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSetFlagData(playerSlot, decorationId, itemHash);
    }

    void _RpcSetFlagData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (!StageScript.HasInstance)
        {
            // Flag changes are queued while the stage or player is missing, and replayed through
            // __RpcSetFlagData.
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcSetFlagData(playerSlot, decorationId, itemHash));
            Debug.Log("StageScript not found, RpcSetFlagData enqueued!");
            return;
        }

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcSetFlagData(playerSlot, decorationId, itemHash));
            Debug.Log("Player not found, RpcSetFlagData enqueued!");
            return;
        }

        if (!player.IsRemote)
            return;

        var decoBuilding = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;
        if (decoBuilding == null)
            return;

        // A hash of 0 skips the lookup and passes null to SetFlagData. Any other hash is resolved
        // by ShopManager.GetFlagByHash.
        FlagDefinition shopItem = null;
        if (itemHash != 0)
        {
            shopItem = ShopManager.GetFlagByHash(itemHash);
        }

        decoBuilding.SetFlagData(player, shopItem);
    }
    /// <summary>
    /// Replay of a queued flag change. It mirrors the live path but logs an error and stops if the
    /// stage or player is still missing.
    /// </summary>
    void __RpcSetFlagData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (!StageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcSetFlagData ignored!");
            return;
        }

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            Debug.LogError("Player not found, _RpcSetFlagData ignored!");
            return;
        }

        if (!player.IsRemote)
            return;

        var decoBuilding = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;
        if (decoBuilding == null)
            return;

        FlagDefinition shopItem = null;
        if (itemHash != 0)
        {
            shopItem = ShopManager.GetFlagByHash(itemHash);
        }

        decoBuilding.SetFlagData(player, shopItem);
    }

    ////////////
    //Commands//
    ////////////
    public void SendStartRecipe(PlayerScript player, HouseTool tool, RecipeDefinition recipe)
    {
        // A tool is identified by two ids: its house's building id and its own furniture id. The
        // receiver finds the HouseBuilding first and then looks the tool up inside that house's
        // data.
        CallCmdStartRecipe(player.PlayerSlot, tool.HouseData.Building.Id, tool.Id, recipe.FullIdHash);
    }

    [Command]
    void CmdStartRecipe(byte playerSlot, uint houseId, uint toolId, int itemHash)
    {
        var networkPlayer = this.GetComponent<MilkNetworkPlayerBehaviour>();
        if (networkPlayer != null && networkPlayer.slot != playerSlot)
        {
            Debug.LogError("A different player tried to send CmdStartRecipe, ignoring!");
            return;
        }
        // As with flags, the broadcast goes out before the server's own apply, and the host guard
        // in RpcStartRecipe keeps it to a single apply there.
        CallRpcStartRecipe(playerSlot, houseId, toolId, itemHash);
        _RpcStartRecipe(playerSlot, houseId, toolId, itemHash);
    }

    [ClientRpc]
    void RpcStartRecipe(byte playerSlot, uint houseId, uint toolId, int itemHash)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcStartRecipe(playerSlot, houseId, toolId, itemHash);
    }

    void _RpcStartRecipe(byte playerSlot, uint houseId, uint toolId, int itemHash)
    {
        if (!StageScript.HasInstance)
        {
            // Recipe starts are queued while the stage or player is missing, and replayed through
            // __RpcStartRecipe.
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcStartRecipe(playerSlot, houseId, toolId, itemHash));
            Debug.Log("StageScript not found, RpcSetFlagData enqueued!");
            return;
        }

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.AddPendingRPCCall(() => __RpcStartRecipe(playerSlot, houseId, toolId, itemHash));
            Debug.Log("Player not found, RpcSetFlagData enqueued!");
            return;
        }

        if (!player.IsRemote)
            return;

        // The id must name a HouseBuilding, otherwise the cast gives null and the message is
        // dropped.
        var building = StageScript.Instance.FarmData.GetBuilding(houseId) as HouseBuilding;
        if (building == null)
            return;

        // The furniture found must be a HouseTool, otherwise the message is dropped.
        var tool = building.HouseData.GetFurniture(toolId) as HouseTool;
        if (tool == null)
            return;

        // A hash of 0 starts the tool with a null recipe; any other hash is resolved by
        // ShopManager.GetRecipeByHash.
        RecipeDefinition recipe = null;
        if (itemHash != 0)
        {
            recipe = ShopManager.GetRecipeByHash(itemHash);
        }

        player.StartRecipe(tool, recipe);
    }
    /// <summary>
    /// Replay of a queued recipe start. It resolves house, tool and recipe the same way as the live
    /// path, and logs an error instead of queueing again.
    /// </summary>
    void __RpcStartRecipe(byte playerSlot, uint houseId, uint toolId, int itemHash)
    {
        if (!StageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcSetFlagData ignored!");
            return;
        }

        var player = StageScript.Instance.GetPlayerFromSlot(playerSlot);

        if (player == null)
        {
            Debug.LogError("Player not found, _RpcSetFlagData ignored!");
            return;
        }

        if (!player.IsRemote)
            return;

        var building = StageScript.Instance.FarmData.GetBuilding(houseId) as HouseBuilding;
        if (building == null)
            return;

        var tool = building.HouseData.GetFurniture(toolId) as HouseTool;
        if (tool == null)
            return;

        RecipeDefinition recipe = null;
        if (itemHash != 0)
        {
            recipe = ShopManager.GetRecipeByHash(itemHash);
        }

        player.StartRecipe(tool, recipe);
    }

    ////////////
    //Commands//
    ////////////
    public void SendSetPlanterData(PlayerScript player, Decoration decoration, FarmItemDefinition shopItem)
    {
        // Sends shopItem.FullIdHash, so shopItem must be non-null here.
        CallCmdSetPlanterData(player.PlayerSlot, decoration.Id, shopItem.FullIdHash);
    }

    [Command]
    void CmdSetPlanterData(byte playerSlot, uint decorationId, int itemHash)
    {
        // Same ownership check as the other commands: a mismatched slot is logged and ignored, and
        // a missing component skips the check.
        var networkPlayer = this.GetComponent<MilkNetworkPlayerBehaviour>();
        if (networkPlayer != null && networkPlayer.slot != playerSlot)
        {
            Debug.LogError("A different player tried to send CmdSetPlanterData, ignoring!");
            return;
        }

        // The server applies the planter data first, then broadcasts it.
        _RpcSetPlanterData(playerSlot, decorationId, itemHash);
        CallRpcSetPlanterData(playerSlot, decorationId, itemHash);
    }

}
