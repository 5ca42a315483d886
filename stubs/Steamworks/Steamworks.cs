// Stand-in for Steamworks (Steam client API): one signed-in local user, no friends, no DLC, stats in memory, lobbies as files in a local folder.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>
        /// Leaves every lobby this process still owns, as quitting Steam does.
        /// </summary>
        public static void Shutdown()
        {
            foreach (SteamLobby lobby in new List<SteamLobby>(SteamMatchmaking.Owned))
            {
                SteamMatchmaking.LeaveLobby(lobby);
            }
        }
    }

    public static class SteamUser
    {
        /// <summary>
        /// The name comes from STEAM_USER_NAME (default "Player"); the id is fixed for a name, so
        /// two processes with different names are two users.
        /// </summary>
        public static string Name
        {
            get
            {
                string name = Environment.GetEnvironmentVariable("STEAM_USER_NAME");
                return string.IsNullOrEmpty(name) ? "Player" : name;
            }
        }

        public static ulong GetSteamID()
        {
            uint hash = 2166136261;
            foreach (char c in Name)
            {
                hash = (hash ^ c) * 16777619;
            }
            return 76561197960265728UL + hash;
        }
    }

    public static class SteamFriends
    {
        public static bool HasFriend(ulong steamId)
        {
            return false;
        }
    }

    public static class SteamApps
    {
        private static readonly HashSet<uint> owned = new HashSet<uint>();

        /// <summary>
        /// Nothing is owned unless a test sets it.
        /// </summary>
        public static bool BIsSubscribedApp(uint appId)
        {
            return owned.Contains(appId);
        }

        public static bool BIsDlcInstalled(uint appId)
        {
            return owned.Contains(appId);
        }

        public static void SetOwned(uint appId, bool isOwned)
        {
            if (isOwned)
            {
                owned.Add(appId);
            }
            else
            {
                owned.Remove(appId);
            }
        }
    }

    /// <summary>
    /// Stats and achievements live in memory for the process; no stat is ever written, so every
    /// stat reads as unset.
    /// </summary>
    public static class SteamUserStats
    {
        private static readonly HashSet<string> achievements = new HashSet<string>();

        public static bool GetStat(string name, out int value)
        {
            value = 0;
            return false;
        }

        /// <summary>The client tells the player of a new achievement; here the log does.</summary>
        public static bool SetAchievement(string name)
        {
            bool added = achievements.Add(name);
            if (added)
            {
                UnityEngine.Debug.Log("Steam: achievement unlocked: " + name);
            }
            return added;
        }
    }

    /// <summary>
    /// A lobby: its owner, the owner's game address and key/value data.
    /// </summary>
    public class SteamLobby
    {
        public ulong Id;
        public ulong OwnerId;
        public string OwnerName;
        public string Address;
        public int Port;
        public Dictionary<string, string> Data = new Dictionary<string, string>();
    }

    /// <summary>
    /// Lobbies are files in STEAM_LOBBY_PATH (default: SteamLobbies in the temp folder), so other
    /// processes on this machine list them.
    /// </summary>
    public static class SteamMatchmaking
    {
        internal static readonly List<SteamLobby> Owned = new List<SteamLobby>();

        private static string Folder
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("STEAM_LOBBY_PATH");
                return string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "SteamLobbies") : path;
            }
        }

        private static string FilePath(ulong id)
        {
            return Path.Combine(Folder, "lobby_" + id + ".json");
        }

        public static SteamLobby CreateLobby(string address, int port)
        {
            SteamLobby lobby = new SteamLobby
            {
                Id = (ulong)DateTime.UtcNow.Ticks,
                OwnerId = SteamUser.GetSteamID(),
                OwnerName = SteamUser.Name,
                Address = address,
                Port = port
            };
            Owned.Add(lobby);
            Write(lobby);
            return lobby;
        }

        /// <summary>
        /// Only the owner of a lobby not yet left sets its data.
        /// </summary>
        public static void SetLobbyData(SteamLobby lobby, Dictionary<string, string> data)
        {
            if (!Owned.Contains(lobby))
            {
                return;
            }
            lobby.Data = data;
            Write(lobby);
        }

        private static void Write(SteamLobby lobby)
        {
            Directory.CreateDirectory(Folder);
            string temp = FilePath(lobby.Id) + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(lobby));
            File.Copy(temp, FilePath(lobby.Id), true);
            File.Delete(temp);
        }

        /// <summary>
        /// The owner leaving closes the lobby; a member leaving changes nothing here.
        /// </summary>
        public static void LeaveLobby(SteamLobby lobby)
        {
            if (Owned.Remove(lobby))
            {
                File.Delete(FilePath(lobby.Id));
            }
        }

        /// <summary>
        /// Null when the lobby is gone.
        /// </summary>
        public static SteamLobby JoinLobby(ulong id)
        {
            return Read(FilePath(id));
        }

        public static List<SteamLobby> RequestLobbyList()
        {
            List<SteamLobby> list = new List<SteamLobby>();
            if (Directory.Exists(Folder))
            {
                foreach (string file in Directory.GetFiles(Folder, "lobby_*.json"))
                {
                    SteamLobby lobby = Read(file);
                    if (lobby != null)
                    {
                        list.Add(lobby);
                    }
                }
            }
            return list;
        }

        private static SteamLobby Read(string file)
        {
            try
            {
                return JsonConvert.DeserializeObject<SteamLobby>(File.ReadAllText(file));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
