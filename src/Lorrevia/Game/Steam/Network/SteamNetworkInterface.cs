/*
 * Maps online sessions onto Steam lobbies. Create opens a lobby and starts MilkNetworkManager's
 * host, whose SteamSession writes state, join-in-progress flag, player count, size and property
 * slots into the lobby data whenever Update finds them changed. Searches wait a frame, then List
 * wraps each listed lobby in an AvailableSession that reads the same keys back. Join takes only
 * such objects and points the manager's client at the lobby's address and port.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lorrevia.Game.Network;
using Lorrevia.Game.Network.Transport;
using Lorrevia.Utils;
using Lorrevia.WishAPI.Network;
using Lorrevia.WishAPI.Session;
using Steamworks;

namespace Lorrevia.Game.Steam.Network
{
    /// <summary>
    /// Sessions as Steam lobbies. A hosted session is a lobby that carries the host's address, port,
    /// state and property slots; the game's traffic goes over UNET through MilkNetworkManager.
    /// </summary>
    public class SteamNetworkInterface : NetworkInterface
    {
        /// <summary>
        /// SteamSession.Update writes these keys and AvailableSession reads them back, so both
        /// depend on the same names; property slot n goes under the prefix plus n, e.g. slot 3 as
        /// "p3".
        /// </summary>
        private const string StateKey = "state";
        private const string JoinInProgressKey = "jip";
        private const string GamersKey = "gamers";
        private const string MaxGamersKey = "max";
        private const string PropertyKeyPrefix = "p";

        private class SteamSession : ISession
        {
            private readonly SteamLobby lobby;
            private readonly bool isHost;
            private readonly int maxGamers;
            private readonly SessionPropertyValues properties;
            private SessionState state;
            private string published;

            public SteamSession(SteamLobby lobby, bool isHost, int maxGamers, ISessionProperties properties)
            {
                this.lobby = lobby;
                this.isHost = isHost;
                this.maxGamers = maxGamers;
                // Keeps the caller's SessionPropertyValues object, so later writes to it reach the
                // lobby on the host's next Update; any other ISessionProperties implementation is
                // swapped for an empty set.
                this.properties = properties as SessionPropertyValues ?? new SessionPropertyValues();
            }

            public ISessionProperties SessionProperties
            {
                get { return properties; }
            }

            public bool AllowJoinInProgress { get; set; }

            public bool HasCustomTransport
            {
                get { return false; }
            }

            public ICustomTransport Transport
            {
                get { return null; }
            }

            public event Action<byte[], uint> OnVoiceAvailable;
            public event Action<ISession> OnLeave;

            /// <summary>
            /// The host writes the lobby's data again whenever it changed.
            /// </summary>
            public void Update()
            {
                if (!isHost)
                {
                    return;
                }

                Dictionary<string, string> data = new Dictionary<string, string>();
                data[StateKey] = ((int)state).ToString();
                data[JoinInProgressKey] = AllowJoinInProgress ? "1" : "0";
                // At least 1, the host: with no manager or a PlayerCount of 0 it still writes 1.
                data[GamersKey] = (MilkNetworkManager.singleton != null ? Math.Max(1, MilkNetworkManager.singleton.PlayerCount) : 1).ToString();
                data[MaxGamersKey] = maxGamers.ToString();
                foreach (int index in properties.Indices)
                {
                    data[PropertyKeyPrefix + index] = properties[index].ToString();
                }

                // The text, e.g. "state=1;jip=0;gamers=2;max=4;p3=7", serves only to compare with
                // what was last sent; skipping equal text means an every-frame Update calls Steam
                // only after a value changes.
                string text = string.Join(";", data.Select(pair => pair.Key + "=" + pair.Value).ToArray());
                if (text != published)
                {
                    published = text;
                    SteamMatchmaking.SetLobbyData(lobby, data);
                }
            }

            /// <summary>
            /// Only the field changes; searchers see it after the host's next Update.
            /// </summary>
            public void StartGame()
            {
                state = SessionState.InGameplay;
            }

            public void EndGame()
            {
                state = SessionState.Lobby;
            }

            /// <summary>
            /// Leaves the lobby before raising OnLeave; Dispose alone leaves without raising it.
            /// </summary>
            public void Leave()
            {
                Dispose();
                if (OnLeave != null)
                {
                    OnLeave(this);
                }
            }

            public void Dispose()
            {
                SteamMatchmaking.LeaveLobby(lobby);
            }

            public void InitVoice()
            {
            }

            public bool IsGamerTalking(IGamer gamer)
            {
                return false;
            }

            public void MuteGamer(IGamer gamer, bool mute)
            {
            }
        }

        /// <summary>
        /// A listed lobby, parsed when built; keys the host never wrote or that hold no integer
        /// fall back to Read's defaults.
        /// </summary>
        private class AvailableSession : IAvailableSession
        {
            private readonly SteamLobby lobby;
            private readonly SessionPropertyValues properties = new SessionPropertyValues();

            public AvailableSession(SteamLobby lobby)
            {
                this.lobby = lobby;
                // Takes keys made of the prefix plus an integer that have an integer value, e.g.
                // "p3"="7" sets slot 3 to 7, while "px" or "p3"="a" is skipped; none of the other
                // keys starts with "p".
                foreach (KeyValuePair<string, string> pair in lobby.Data)
                {
                    int index;
                    int value;
                    if (pair.Key.StartsWith(PropertyKeyPrefix) && int.TryParse(pair.Key.Substring(PropertyKeyPrefix.Length), out index) && int.TryParse(pair.Value, out value))
                    {
                        properties[index] = value;
                    }
                }
            }

            public ulong LobbyId
            {
                get { return lobby.Id; }
            }

            public IGamer HostGamer
            {
                get { return new SteamGamer(lobby.OwnerId, lobby.OwnerName); }
            }

            public string HostGamertag
            {
                get { return lobby.OwnerName; }
            }

            public int CurrentGamerCount
            {
                get { return Read(GamersKey, 1); }
            }

            public bool IsOpen
            {
                // 4 of 4 is closed and 3 of 4 open; with no readable size the limit is
                // int.MaxValue, so it stays open.
                get { return CurrentGamerCount < Read(MaxGamersKey, int.MaxValue); }
            }

            public bool AllowJoinInProgress
            {
                get { return Read(JoinInProgressKey, 0) == 1; }
            }

            public SessionState SessionState
            {
                // The number is cast as is: 0 gives Lobby and 1 InGameplay, as the host writes; a
                // missing or unreadable entry gives Lobby.
                get { return (SessionState)Read(StateKey, (int)SessionState.Lobby); }
            }

            public ISessionProperties SessionProperties
            {
                get { return properties; }
            }

            public bool IsAverageRoundtripTimeAvailable
            {
                get { return false; }
            }

            public float AverageRoundtripTime
            {
                get { return 0f; }
            }

            private int Read(string key, int fallback)
            {
                string text;
                int value;
                return lobby.Data.TryGetValue(key, out text) && int.TryParse(text, out value) ? value : fallback;
            }
        }

        private class AvailableSessionCollection : IAvailableSessionCollection
        {
            public List<IAvailableSession> Sessions { get; set; }
        }

        /// <summary>
        /// Null when no instance is set or it is another NetworkInterface type.
        /// </summary>
        public static new SteamNetworkInterface Instance
        {
            get { return NetworkInterface.Instance as SteamNetworkInterface; }
        }

        public static void Init()
        {
            NetworkInterface.Instance = new SteamNetworkInterface();
        }

        /// <summary>
        /// Hosts on this machine's loopback address at MilkNetworkManager's port.
        /// </summary>
        public override IEnumerator Create(SessionType type, List<ISignedInGamer> gamers, int maxGamers, ISessionProperties properties, Future<ISession> result)
        {
            result.Value = null;
            MilkNetworkManager manager = MilkNetworkManager.singleton;
            if (manager == null)
            {
                yield break;
            }

            // The lobby carries the manager's current networkPort, which joiners copy into theirs.
            SteamSession session = new SteamSession(SteamMatchmaking.CreateLobby("127.0.0.1", manager.networkPort), true, maxGamers, properties);
            // Set before StartHost and cleared when StartHost returns null, so a failed host
            // leaves no session on the manager and the result stays null.
            manager.SetSession(session);
            if (manager.StartHost() == null)
            {
                manager.ClearSession();
                yield break;
            }

            // Publishes the lobby data before handing the session back instead of waiting for the
            // caller's first Update.
            session.Update();
            result.Value = session;
        }

        /// <summary>
        /// Starts the client; MilkNetworkManager's events tell when it connects or fails.
        /// </summary>
        public override IEnumerator Join(IAvailableSession available, List<ISignedInGamer> gamers, Future<ISession, SessionJoinError> result)
        {
            // Failure is the default: a session from another source, a lobby Steam will not join
            // or no manager all end with null and OtherError.
            result.Value = null;
            result.Value2 = SessionJoinError.OtherError;
            AvailableSession found = available as AvailableSession;
            SteamLobby lobby = found != null ? SteamMatchmaking.JoinLobby(found.LobbyId) : null;
            MilkNetworkManager manager = MilkNetworkManager.singleton;
            if (lobby == null || manager == null)
            {
                yield break;
            }

            // maxGamers is 0 because only the host publishes lobby data.
            SteamSession session = new SteamSession(lobby, false, 0, available.SessionProperties);
            manager.SetSession(session);
            manager.networkAddress = lobby.Address;
            manager.networkPort = lobby.Port;
            manager.StartClient();
            // Success is reported as soon as StartClient is called, before the client has
            // connected.
            result.Value = session;
            result.Value2 = SessionJoinError.None;
        }

        public override IEnumerator Find(SessionType type, SearchRange range, List<ISignedInGamer> gamers, SessionFindProperties properties, Future<IAvailableSessionCollection> result)
        {
            // One frame passes before Steam is asked; type, range and gamers do not narrow the
            // list.
            yield return null;
            result.Value = List(properties, lobby => true);
        }

        public override IEnumerator FindFriends(List<ISignedInGamer> gamers, SessionFindProperties properties, Future<IAvailableSessionCollection> result)
        {
            yield return null;
            result.Value = List(properties, lobby => SteamFriends.HasFriend(lobby.OwnerId));
        }

        public override IEnumerator FindUsers(List<ISignedInGamer> gamers, SessionFindProperties properties, IEnumerable<string> uniqueIds, Future<IAvailableSessionCollection> result)
        {
            // Copied on the coroutine's first step, before its wait; ids are compared with the
            // owner's Steam id in decimal, the form SteamGamer.UniqueId gives.
            HashSet<string> ids = new HashSet<string>(uniqueIds);
            yield return null;
            result.Value = List(properties, lobby => ids.Contains(lobby.OwnerId.ToString()));
        }

        /// <summary>
        /// Sessions whose host's name holds the text, in any case.
        /// </summary>
        public IEnumerator FindByName(SessionType type, SearchRange range, List<ISignedInGamer> gamers, SessionFindProperties properties, string name, Future<IAvailableSessionCollection> result)
        {
            yield return null;
            // An empty name matches every lobby, since IndexOf finds it at 0.
            result.Value = List(properties, lobby => lobby.OwnerName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// What Steam answers a lobby list request with; the answer comes on a later frame, so the
        /// searches wait one first.
        /// </summary>
        private static IAvailableSessionCollection List(SessionFindProperties properties, Predicate<SteamLobby> filter)
        {
            // Each lobby is wrapped before filtering so its parsed slots can be checked against
            // the find properties; the result is never null, only empty when nothing matches.
            List<IAvailableSession> sessions = new List<IAvailableSession>();
            foreach (SteamLobby lobby in SteamMatchmaking.RequestLobbyList())
            {
                AvailableSession session = new AvailableSession(lobby);
                if (filter(lobby) && properties.Matches(session.SessionProperties))
                {
                    sessions.Add(session);
                }
            }
            return new AvailableSessionCollection { Sessions = sessions };
        }
    }
}
