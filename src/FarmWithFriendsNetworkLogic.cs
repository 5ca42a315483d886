/*
 * Runs the online side of a shared farm session: chat with rate limiting and mute filtering, the
 * join handshake, and spawning of networked transforms. A joining client is sent the host's farm
 * in chunks plus its player data; once both are in, the client installs the farm and replies with
 * its own player data, which the host checks, spawns and forwards to the other clients. Chat goes
 * from a client to the host, which checks that the sender owns the claimed slot and broadcasts it
 * to all clients, who add it to the shared entry list. Actions that arrive before the stage exists
 * are queued and run when GameLoaded is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Message ids for this mode, continuing after the ids of the base type; FWF_Highest is one above
/// the largest id here.
/// </summary>
internal class FWFMsgType : MilkMsgType
{
    public const short FWF_ChatMsg = 56;
    public const short FWF_QuickChatMsg = 57;
    public const short FWF_FarmData = 58;
    public const short FWF_FarmPlayerData = 59;
    public const short FWF_NewPlayerData = 60;
    public const short FWF_GameLoaded = 61;

    public const short FWF_Highest = 62;
}

public class FWFNetworkLogic
{
    public enum ChatMsgTypes
    {
        // These get serialized, do not change indices, only add new items at the end if needed
        Text,
        QuickText,
        Connected,
        Disconnected,
        ChatLimitWarning,
    };
    /// <summary>
    /// One line of the chat log; for ChatLimitWarning entries Gamertag holds the seconds left
    /// rather than a name.
    /// </summary>
    public struct ChatEntry
    {
        public ChatMsgTypes msgType;
        public string Gamertag;
        public bool isLocal;
        public string Text;

        public ChatEntry(ChatMsgTypes msgType, string gamertag, bool isLocal, string text = "")
        {
            this.msgType = msgType;
            Gamertag = gamertag;
            Text = text;
            this.isLocal = isLocal;
        }
    }

    private MilkNetworkManager networkManager;

    public static readonly string NETWORK_PLAYER_TRANSFORM_PREFAB = "Network/NetworkPlayerTransform";
    public static readonly string NETWORK_PET_TRANSFORM_PREFAB = "Network/NetworkPetTransform";
    public static readonly string NETWORK_FARM_TRANSFORM_PREFAB = "Network/FarmNetworkTransform";
    public static readonly string NETWORK_FARMHAND_TRANSFORM_PREFAB = "Network/NetworkFarmhandTransform";
    public const int ChatEntryCount = 10;

    /// <summary>
    /// At most ChatLimitCount sends are allowed within any ChatLimitPeriodLength seconds of real
    /// time, tracked as timestamps in recentChats.
    /// </summary>
    private const int ChatLimitCount = 4;
    private const float ChatLimitPeriodLength = 8f;

    /// <summary>
    /// Holds the newest ChatEntryCount entries, oldest first.
    /// </summary>
    private List<ChatEntry> chatEntries = new List<ChatEntry>(ChatEntryCount);
    List<float> recentChats = new List<float>();
    /// <summary>
    /// Actions deferred until GameLoaded, then run once in order and cleared.
    /// </summary>
    private List<System.Action> pendingRpcCalls = new List<System.Action>();

    private FWFNetworkLogicBehaviour serverNetworkLogicBehaviour;

    /// <summary>
    /// Reassembly buffer for the chunked farm data; sized by the first chunk and parsed after the
    /// last.
    /// </summary>
    private byte[] farmDataBuffer;
    private Logic.Mode.RemoteFarmHeader remoteFarmHeader = new Logic.Mode.RemoteFarmHeader();

    /// <summary>
    /// Subscribes to the manager's events, which Dispose undoes with the same handlers, and
    /// registers the spawnable prefabs with ClientScene so clients can instantiate objects the host
    /// spawns from them.
    /// </summary>
    public FWFNetworkLogic(MilkNetworkManager manager)
    {
        networkManager = manager;
        networkManager.OnPlayerConnected += OnPlayerConnected;
        networkManager.OnPlayerDisconnected += OnPlayerDisconnected;
        networkManager.OnPlayerGamerInfoReceived += OnPlayerGamerInfoReceived;
        networkManager.Client_OnStartClient += Client_OnStartClient;
        networkManager.Server_OnServerReady += Server_OnServerReady;
        networkManager.OnEndGame += networkManager_OnEndGame;
        ClientScene.RegisterPrefab(Resources.Load<GameObject>(NETWORK_PLAYER_TRANSFORM_PREFAB));
        ClientScene.RegisterPrefab(Resources.Load<GameObject>(NETWORK_FARM_TRANSFORM_PREFAB));
        ClientScene.RegisterPrefab(Resources.Load<GameObject>(NETWORK_PET_TRANSFORM_PREFAB));
        ClientScene.RegisterPrefab(Resources.Load<GameObject>(NETWORK_FARMHAND_TRANSFORM_PREFAB));
    }

    /// <summary>
    /// The manager is kept from one online session to the next; the session's logic leaves its events as the game goes offline.
    /// </summary>
    public void Dispose()
    {
        networkManager.OnPlayerConnected -= OnPlayerConnected;
        networkManager.OnPlayerDisconnected -= OnPlayerDisconnected;
        networkManager.OnPlayerGamerInfoReceived -= OnPlayerGamerInfoReceived;
        networkManager.Client_OnStartClient -= Client_OnStartClient;
        networkManager.Server_OnServerReady -= Server_OnServerReady;
        networkManager.OnEndGame -= networkManager_OnEndGame;
    }

    public bool IsHost { get { return networkManager.IsHost; } }

    /// <summary>
    /// Everyone logs a Connected entry, and the host starts the join handshake by sending its farm
    /// to that remote player.
    /// </summary>
    private void OnPlayerGamerInfoReceived(MilkNetworkPlayerBehaviour player, Lorrevia.Game.IGamer arg2)
    {
        AddChatEntry(ChatMsgTypes.Connected, player, string.Empty);

        // If we are the host, send the farm state to the client
        if (MilkNetworkManager.singleton.IsHost && !player.isLocalPlayer)
        {
            SendFarmData(player);
        }
    }

    /// <summary>
    /// The server handles only chat relaying and new-player data; farm data flows from host to
    /// client, so those ids get client handlers only.
    /// </summary>
    private void Server_OnServerReady(NetworkConnection obj)
    {
        NetworkServer.RegisterHandler(FWFMsgType.FWF_ChatMsg, ServerChatReceived);
        NetworkServer.RegisterHandler(FWFMsgType.FWF_QuickChatMsg, ServerQuickChatReceived);
        NetworkServer.RegisterHandler(FWFMsgType.FWF_NewPlayerData, ServerNewPlayerDataReceived);
    }

    private void Client_OnStartClient(NetworkClient client)
    {
        client.RegisterHandler(FWFMsgType.FWF_ChatMsg, ClientChatReceived);
        client.RegisterHandler(FWFMsgType.FWF_QuickChatMsg, ClientQuickChatReceived);
        client.RegisterHandler(FWFMsgType.FWF_FarmData, FarmDataReceived);
        client.RegisterHandler(FWFMsgType.FWF_FarmPlayerData, FarmPlayerDataReceived);
        client.RegisterHandler(FWFMsgType.FWF_NewPlayerData, ClientNewPlayerDataReceived);
    }

    public List<ChatEntry> ChatEntries { get { return chatEntries; } }
    public event System.Action<ChatEntry> OnChatEntryAdded;

    /// <summary>
    /// Appends and then trims from the front, so with 10 entries, adding an eleventh drops the
    /// oldest and keeps the count at 10; listeners are told after trimming.
    /// </summary>
    public void AddChatEntry(ChatMsgTypes msgType, string gamertag, bool isLocalPlayer, string text = "")
    {
        ChatEntry entry = new ChatEntry(msgType, gamertag, isLocalPlayer, text);
        chatEntries.Add(entry);
        if (chatEntries.Count > ChatEntryCount)
        {
            chatEntries.RemoveRange(0, chatEntries.Count - ChatEntryCount);
        }

        if (OnChatEntryAdded != null)
            OnChatEntryAdded(entry);
    }

    /// <summary>
    /// Entries for a null player or one with no gamer are dropped; Text and QuickText are also
    /// dropped when the player's mute level reaches NoText or NoChat respectively, which relies on
    /// the ordering of MutedModes. Connected and Disconnected entries ignore mutes.
    /// </summary>
    public void AddChatEntry(ChatMsgTypes msgType, MilkNetworkPlayerBehaviour player, string text = "")
    {
        if (player != null && player.Gamer != null)
        {
            if (msgType == ChatMsgTypes.QuickText && player.Muted >= Lorrevia.Models.MutedModes.NoChat) return;
            if (msgType == ChatMsgTypes.Text && player.Muted >= Lorrevia.Models.MutedModes.NoText) return;

            AddChatEntry(msgType, player.Gamer.Gamertag, player.isLocalPlayer, text);
        }
    }

    /// <summary>
    /// Sliding-window limit: drops timestamps older than ChatLimitPeriodLength, then allows and
    /// records the send if fewer than ChatLimitCount remain. Otherwise secondsLeft is rounded up
    /// from when the oldest kept send leaves the window, e.g. sends at 10, 12, 13 and 14 with now
    /// 15 give ceil(8 - 5) = 3. The starting value of oldest is only used when the list holds
    /// ChatLimitCount entries.
    /// </summary>
    private bool UpdateRecentChats(out int secondsLeft)
    {
        float now = Time.realtimeSinceStartup;
        float oldest = 100000;
        for (int a = 0; a < recentChats.Count; a++)
        {
            if (now - recentChats[a] > ChatLimitPeriodLength)
            {
                // The post-decrement keeps the index on the element that slides into the removed
                // position.
                recentChats.RemoveAt(a--);
                continue;
            }

            oldest = Math.Min(oldest, recentChats[a]);
        }

        if (recentChats.Count < ChatLimitCount)
        {
            recentChats.Add(now);
            secondsLeft = 0;
            return true;
        }
        else
        {
            secondsLeft = Mathf.CeilToInt(ChatLimitPeriodLength - (now - oldest));
            return false;
        }
    }

    /// <summary>
    /// A refused send is reported only locally, as a warning entry, and nothing goes to the host.
    /// </summary>
    public void SendQuickChat(int category, int index)
    {
        int secondsLeft;
        if (UpdateRecentChats(out secondsLeft))
        {
            QuickChatNetworkMessage msg = new QuickChatNetworkMessage(category, index);
            MilkNetworkManager.singleton.client.Send(FWFMsgType.FWF_QuickChatMsg, msg);
        }
        else
        {
            AddChatEntry(ChatMsgTypes.ChatLimitWarning, GameMath.IntToString(secondsLeft), true, string.Empty);
        }
    }

    /// <summary>
    /// No local entry is added on success; the message comes back through the host's broadcast and
    /// is logged by ClientChatReceived.
    /// </summary>
    public void SendChat(string message)
    {
        int secondsLeft;
        if (UpdateRecentChats(out secondsLeft))
        {
            ChatNetworkMsg msg = new ChatNetworkMsg(message);
            MilkNetworkManager.singleton.client.Send(FWFMsgType.FWF_ChatMsg, msg);
        }
        else
        {
            AddChatEntry(ChatMsgTypes.ChatLimitWarning, GameMath.IntToString(secondsLeft), true, string.Empty);
        }
    }

    /// <summary>
    /// Adds the host-relayed chat for the slot it names, ignoring slots outside the Slots array.
    /// </summary>
    private void ClientChatReceived(NetworkMessage msg)
    {
        ChatNetworkMsg newMsg = msg.ReadMessage<ChatNetworkMsg>();
        if (GameMath.Between(0, networkManager.Slots.Length - 1, newMsg.slot))
            AddChatEntry(ChatMsgTypes.Text, networkManager.Slots[newMsg.slot], newMsg.text);
    }

    /// <summary>
    /// The stage is told about the quick chat whenever it exists, whether or not a log entry was
    /// added.
    /// </summary>
    private void ClientQuickChatReceived(NetworkMessage msg)
    {
        QuickChatNetworkMessage val = msg.ReadMessage<QuickChatNetworkMessage>();
        if (networkManager != null && GameMath.Between(0, networkManager.Slots.Length - 1, val.slot))
        {
            AddChatEntry(ChatMsgTypes.QuickText, networkManager.Slots[val.slot], GetQuickChatText(val.category, (int)val.chat));
        }

        if (BaseStageScript.HasInstance)
        {
            StageScript.Instance.QuickChatReceived(val.slot, val.category, val.chat);
        }
    }

    /// <summary>
    /// Builds a localization key from both numbers, e.g. category 2 and index 5 look up Emote_2_5.
    /// </summary>
    public static string GetQuickChatText(int category, int index)
    {
        return Localization.Get("Emote_" + category + "_" + index, true);
    }

    /// <summary>
    /// Linear search of the player list for the behaviour whose server-side connection is conn;
    /// null when conn is null or no player matches.
    /// </summary>
    private MilkNetworkPlayerBehaviour GetPlayerFromConnection(NetworkConnection conn)
    {
        if (conn == null)
            return null;

        foreach (MilkNetworkPlayerBehaviour p in MilkNetworkManager.singleton.PlayerList)
        {
            if (p != null && p.connectionToClient == conn)
                return p;
        }
        return null;
    }

    /// <summary>
    /// Relays chat only when the sending connection belongs to the player in the slot the message
    /// claims; SendToAll reaches every client, the sender included.
    /// </summary>
    private void ServerChatReceived(NetworkMessage msg)
    {
        ChatNetworkMsg val = msg.ReadMessage<ChatNetworkMsg>();
        var sender = GetPlayerFromConnection(msg.conn);
        if (sender == null || sender.slot != val.slot)
            return;
        NetworkServer.SendToAll(FWFMsgType.FWF_ChatMsg, val);
    }

    private void ServerQuickChatReceived(NetworkMessage msg)
    {
        QuickChatNetworkMessage val = msg.ReadMessage<QuickChatNetworkMessage>();
        var sender = GetPlayerFromConnection(msg.conn);
        if (sender == null || sender.slot != val.slot)
            return;
        NetworkServer.SendToAll(FWFMsgType.FWF_QuickChatMsg, val);
    }

    /// <summary>
    /// Queued actions run at the next GameLoaded; nothing else in this class runs them.
    /// </summary>
    public void AddPendingRPCCall(System.Action a)
    {
        pendingRpcCalls.Add(a);
    }

    private void PerformPendingRpcCalls()
    {
        if (pendingRpcCalls.Count > 0)
            Debug.Log("Performing " + pendingRpcCalls.Count + " pending RPC calls");

        foreach (System.Action a in pendingRpcCalls)
            a();
        pendingRpcCalls.Clear();
    }

    public FWFNetworkLogicBehaviour ServerNetworkLogicBehaviour { get { return serverNetworkLogicBehaviour; } }

    /// <summary>
    /// A host that is not a dedicated server spawns its own player transform, and a pet transform
    /// if a pet is selected, then flushes the queued actions, so queued player additions happen
    /// after the stage has loaded.
    /// </summary>
    public void GameLoaded()
    {
        if (IsHost && !GameInit.Instance.DedicatedServer)
        {
            networkManager.ServerSpawnWithClientAuthority(Resources.Load<GameObject>(NETWORK_PLAYER_TRANSFORM_PREFAB), MilkNetworkManager.singleton.LocalSlot, true);
            if (StageScript.Instance.LocalPlayer.Avatar.PetSelection.IsValid)
                networkManager.ServerSpawnWithClientAuthority(Resources.Load<GameObject>(NETWORK_PET_TRANSFORM_PREFAB), MilkNetworkManager.singleton.LocalSlot, true);
        }

        PerformPendingRpcCalls();
    }

    public void InGameplay(bool value)
    {
        if (!GameInit.Instance.DedicatedServer) MilkNetworkManager.singleton.LocalPlayer.SendInGameplayMessage(value);
    }

    /// <summary>
    /// Host side of the handshake's last step. The message must name an existing player with a
    /// gamer, and that player must own the sending connection; then the permissions the client sent
    /// are replaced by the host's own for that gamer, transforms are spawned with authority for the
    /// slot, the player is added to the stage, and the message is forwarded to the other players.
    /// </summary>
    private void ServerNewPlayerDataReceived(NetworkMessage msg)
    {
        NewPlayerDataMsg newPlayer = msg.ReadMessage<NewPlayerDataMsg>();
        var player = MilkNetworkManager.singleton.GetPlayerFromSlot(newPlayer.SpawnData.Slot);
        if (player == null || player.Gamer == null)
        {
            Debug.LogError("Player is null!");
            return;
        }

        if (GetPlayerFromConnection(msg.conn) != player)
        {
            Debug.LogError("New player data slot does not match the sending connection");
            return;
        }

        newPlayer.SpawnData.Permissions = StageScript.Instance.FarmData.GetPermissionsForPlayer(player.Gamer);

        networkManager.ServerSpawnWithClientAuthority(Resources.Load<GameObject>(NETWORK_PLAYER_TRANSFORM_PREFAB), newPlayer.SpawnData.Slot, true);
        if (newPlayer.SpawnData.Avatar.PetSelection.IsValid)
            networkManager.ServerSpawnWithClientAuthority(Resources.Load<GameObject>(NETWORK_PET_TRANSFORM_PREFAB), newPlayer.SpawnData.Slot, true);
        StageScript.Instance.AddPlayer(newPlayer.SpawnData.CreateSelection());

        foreach (MilkNetworkPlayerBehaviour p in MilkNetworkManager.singleton.PlayerList)
        {
            if (p == null)
                continue;

            // The sender is skipped, since it already has this data.
            if (p.slot == newPlayer.SpawnData.Slot)
                continue;

            NetworkServer.SendToClient(p.connectionToClient.connectionId, FWFMsgType.FWF_NewPlayerData, newPlayer);
        }
    }

    /// <summary>
    /// The host already added the player in ServerNewPlayerDataReceived, so it ignores the
    /// forwarded copy.
    /// </summary>
    private void ClientNewPlayerDataReceived(NetworkMessage msg)
    {
        if (IsHost)
            return;

        NewPlayerDataMsg playerData = msg.ReadMessage<NewPlayerDataMsg>();

        // Before the stage exists the addition is queued; the lambda captures playerData, so the
        // message read here is the one applied later.
        if (!BaseStageScript.HasInstance) {
            AddPendingRPCCall(() => StageScript.Instance.AddPlayer(playerData.SpawnData.CreateSelection()));
            Debug.Log("StageScript has no instance, ClientNewPlayerDataReceived enqueued!");
            return;
        }

        StageScript.Instance.AddPlayer(playerData.SpawnData.CreateSelection());
    }

    /// <summary>
    /// Splits the serialized farm into 32768-byte chunks by ceiling division, e.g. 70000 bytes
    /// gives (70000 + 32767) / 32768 = 3 messages, sends them in order, then sends the player data;
    /// the client needs both before it replies.
    /// </summary>
    public void SendFarmData(MilkNetworkPlayerBehaviour player)
    {
        byte[] data = StageScript.Instance.FarmData.ToBinary();
        ushort messages = (ushort)((data.Length + 32768 - 1) / 32768);
        for (ushort i=0; i < messages; i++) {
            NetworkServer.SendToClient(player.connectionToClient.connectionId, FWFMsgType.FWF_FarmData, new FarmDataMsg(
                StageScript.Instance, data, i, messages));
        }

        NetworkServer.SendToClient(player.connectionToClient.connectionId, FWFMsgType.FWF_FarmPlayerData, new FarmPlayerDataMsg(StageScript.Instance, player));
    }

    /// <summary>
    /// Same sequence as SendFarmData, but as a coroutine that waits one real-time second between
    /// chunks, so it has to be started as a coroutine to run.
    /// </summary>
    private IEnumerator SendFarmDataDelayed(MilkNetworkPlayerBehaviour player)
    {
        byte[] data = StageScript.Instance.FarmData.ToBinary();
        ushort messages = (ushort)((data.Length + 32768 - 1) / 32768);
        for (ushort i = 0; i < messages; i++)
        {
            if (i > 0)
                yield return new WaitForSecondsRealtime(1);
            NetworkServer.SendToClient(player.connectionToClient.connectionId, FWFMsgType.FWF_FarmData, new FarmDataMsg(
                             StageScript.Instance, data, i, messages));
        }
        NetworkServer.SendToClient(player.connectionToClient.connectionId, FWFMsgType.FWF_FarmPlayerData, new FarmPlayerDataMsg(
                StageScript.Instance, player));
    }

    public Logic.Mode.RemoteFarmHeader RemoteFarmHeader { get { return remoteFarmHeader; } }

    /// <summary>
    /// Requires the first chunk to arrive before the rest, since only it allocates the buffer; each
    /// chunk copies DataRead bytes at its offset. After the last chunk the buffer is parsed, and
    /// the header records either the farm or an error.
    /// </summary>
    private void FarmDataReceived(NetworkMessage msg)
    {
        FarmDataMsg dataMsg = msg.ReadMessage<FarmDataMsg>();

        if (dataMsg.IsFirstMessage) {
            farmDataBuffer = new byte[dataMsg.FarmDataSize];
        }
        Debug.Log("Farm Data received (" + (dataMsg.MessageIndex+1) + "/" + dataMsg.MessageCount + " - " + (dataMsg.DataBufferOffset + dataMsg.DataRead) + "/" + farmDataBuffer.Length + ")");
        Array.Copy(dataMsg.DataBuffer, 0, farmDataBuffer, dataMsg.DataBufferOffset, dataMsg.DataRead);

        if (dataMsg.IsLastMessage) {
            Debug.Log("Farm Data download complete");
            Logic.Farm.FarmData farm = Logic.Farm.FarmData.FromBinary(new MemoryStream(farmDataBuffer));
            if (farm != null) {
                remoteFarmHeader.SetFarm(farm);
                CheckDataReceived();
            }
            else {
                Debug.LogError("Error processing remote farm data");
                remoteFarmHeader.SetError();
            }

        }
    }

    /// <summary>
    /// Player data may arrive before or after the farm finishes; both handlers call
    /// CheckDataReceived, which acts only once the header reports Success.
    /// </summary>
    private void FarmPlayerDataReceived(NetworkMessage msg)
    {
        FarmPlayerDataMsg playerMsg = msg.ReadMessage<FarmPlayerDataMsg>();
        Debug.Log("Farm Player Data received");
        remoteFarmHeader.SetPlayers(playerMsg.Permissions, playerMsg.SpawnData, playerMsg.FarmhandSelection);
        CheckDataReceived();
    }

    /// <summary>
    /// On success, installs the remote farm into the game data with the local avatar and sends the
    /// local player's data to the host, which handles it in ServerNewPlayerDataReceived.
    /// </summary>
    private void CheckDataReceived()
    {
        if (remoteFarmHeader.Success) {
            var data = Lorrevia.GameUtils.Mode.GameManager.GetGameData<Logic.Mode.FarmWithFriendsGameData>();
            data.SetFarm(remoteFarmHeader, Logic.Mode.FarmManager.Instance.MainPreset.Avatar);
            networkManager.client.Send(FWFMsgType.FWF_NewPlayerData, new NewPlayerDataMsg(
                Logic.Mode.FarmManager.Instance.MainPreset.Avatar,
                MilkNetworkManager.singleton.LocalSlot,
                Logic.Mode.FarmManager.Instance.PlayerExperience,
                Logic.Mode.FarmManager.Instance.PlayerEffort,
                new Logic.Mode.PlayerSpawnInfo(0)));
        }
    }

    void OnPlayerConnected(MilkNetworkPlayerBehaviour player)
    {

    }

    /// <summary>
    /// Logs the departure; with a stage loaded, losing the local player exits the game, while a
    /// remote player's slot is removed from the stage.
    /// </summary>
    void OnPlayerDisconnected(MilkNetworkPlayerBehaviour player)
    {
        AddChatEntry(ChatMsgTypes.Disconnected, player, string.Empty);
        if (BaseStageScript.HasInstance)
        {
            if (player.isLocalPlayer)
            {
                StageScript.Instance.ExitGame(true);
            }
            else
            {
                StageScript.Instance.RemovePlayer(player.slot);
            }
        }
    }

    /// <summary>
    /// Host only: instantiates the farm transform prefab, gives it the building id, and spawns it
    /// with authority for the host's slot; returns null on clients. The returned object is what
    /// DestroyNetworkView takes later.
    /// </summary>
    public GameObject SpawnNetworkView(FarmNetworkView networkView)
    {
        if (networkManager.IsHost)
        {
            GameObject prefab = Resources.Load<GameObject>(NETWORK_FARM_TRANSFORM_PREFAB);
            var spawnObject = UnityEngine.Object.Instantiate(prefab);
            spawnObject.GetComponent<FarmNetworkedTransform>().OnSetBuildingId(networkView.BuildingId);

            networkManager.ServerSpawnWithClientAuthority(spawnObject, MilkNetworkManager.singleton.LocalSlot, false);

            return spawnObject;
        }
        return null;
    }

    public void DestroyNetworkView(GameObject networkViewGameObject)
    {
        if (networkManager.IsHost)
        {
            networkManager.DestroySpawned(networkViewGameObject);
        }
    }

    /// <summary>
    /// Same as SpawnNetworkView, keyed by the farmhand's building id and using the farmhand
    /// transform prefab.
    /// </summary>
    public GameObject SpawnFarmhandNetworkView(FarmhandScript farmhand)
    {
        if (networkManager.IsHost) {
            GameObject prefab = Resources.Load<GameObject>(NETWORK_FARMHAND_TRANSFORM_PREFAB);
            var spawnObject = UnityEngine.Object.Instantiate(prefab);
            spawnObject.GetComponent<NetworkFarmhandTransform>().OnSetBuildingId(farmhand.Building.Id);

            networkManager.ServerSpawnWithClientAuthority(spawnObject, MilkNetworkManager.singleton.LocalSlot, false);

            return spawnObject;
        }
        return null;
    }

    private void networkManager_OnEndGame(NetworkMessage nm)
    {
    }

}
