/*
 * Makes Steam the platform with a single local player. Init installs this interface and a
 * StorageManager. The Steam user's id and name are read once into the gamer that GetGamer hands
 * out for player one. Stats and achievements go straight to SteamUserStats through managers that
 * install themselves as the shared instances, and gamers travel as "id:name" text between
 * WriteGamer and ReadGamer.
 */
using System;
using Lorrevia.Game.Awards;
using Lorrevia.Game.Stats;
using Lorrevia.Game.Storage;
using Steamworks;
using UnityEngine;

namespace Lorrevia.Game.Steam
{
    /// <summary>
    /// Steam as the platform: its signed-in user is player one.
    /// </summary>
    public class SteamPlatformInterface : PlatformInterface
    {
        public enum InitResult
        {
            Ok,
            Error,
            CloseSteam
        }

        /// <summary>
        /// Its constructor sets StatManager.Instance, which is what keeps the object
        /// InitStatManager creates.
        /// </summary>
        private class SteamStatManager : StatManager
        {
            public SteamStatManager()
            {
                Instance = this;
            }

            public override int GetStatValue(PlayerIndex player, string statId)
            {
                int value;
                SteamUserStats.GetStat(statId, out value);
                return value;
            }
        }

        private class SteamAwardManager : AwardManager
        {
            public SteamAwardManager()
            {
                Instance = this;
            }

            public override void UnlockAward(PlayerIndex player, string awardId)
            {
                // Unlocks for the Steam user whichever player index is passed.
                SteamUserStats.SetAchievement(awardId);
            }
        }

        private readonly uint appId;
        private readonly SteamSignedInGamer localGamer;

        private SteamPlatformInterface(uint appId)
        {
            this.appId = appId;
            // The id and name are read once here, so the local gamer keeps them for this
            // interface's lifetime.
            localGamer = new SteamSignedInGamer(SteamUser.GetSteamID(), SteamUser.Name);
        }

        public static new SteamPlatformInterface Instance
        {
            get { return PlatformInterface.Instance as SteamPlatformInterface; }
        }

        /// <summary>
        /// Sets up the platform and the storage of its players.
        /// </summary>
        public static InitResult Init(MonoBehaviour owner, uint appId)
        {
            // Replaces any earlier platform and storage instances; as written it always returns
            // Ok.
            PlatformInterface.Instance = new SteamPlatformInterface(appId);
            StorageManager.Instance = new StorageManager();
            return InitResult.Ok;
        }

        /// <summary>
        /// True when Steam does not count the game as the user's.
        /// </summary>
        public bool IsPatata
        {
            get { return !SteamApps.BIsSubscribedApp(appId); }
        }

        public override ISignedInGamer GetGamer(PlayerIndex player)
        {
            // Only player one has a gamer; any other index gives null, which storage and the
            // online restriction check read as not signed in.
            return player == PlayerIndex.One ? localGamer : null;
        }

        public override IGamer ReadGamer(PlayerIndex player, string data, Action<IGamer> detailsRead = null)
        {
            // Splits at the first colon, so a name with colons survives: "76:a:b" gives id 76 and
            // name "a:b". Null, empty or colon-free text gives null; an id that is not a ulong
            // makes Parse throw.
            int split = string.IsNullOrEmpty(data) ? -1 : data.IndexOf(':');
            return split < 0 ? null : new SteamGamer(ulong.Parse(data.Substring(0, split)), data.Substring(split + 1));
        }

        /// <summary>
        /// The gamer's Steam id and name, as "id:name".
        /// </summary>
        public override string WriteGamer(IGamer gamer)
        {
            // UniqueId is the Steam id in decimal, so ReadGamer can parse it back.
            return gamer.UniqueId + ":" + gamer.Gamertag;
        }

        public override void InitStatManager()
        {
            new SteamStatManager();
        }

        public override void InitAwardManager()
        {
            new SteamAwardManager();
        }

        public override void Dispose()
        {
            // Shuts down the whole Steam API, which every Steam call in these classes goes
            // through.
            SteamAPI.Shutdown();
        }
    }

    public class SteamGamer : IGamer
    {
        public SteamGamer(ulong steamId, string name)
        {
            SteamId = steamId;
            Gamertag = name;
        }

        public ulong SteamId { get; private set; }

        public string UniqueId
        {
            get { return SteamId.ToString(); }
        }

        public string Gamertag { get; private set; }

        /// <summary>
        /// Steam avatars are not downloaded.
        /// </summary>
        public Texture GetTexture(GamerTextureSize size)
        {
            return null;
        }
    }

    public class SteamSignedInGamer : SteamGamer, ISignedInGamer
    {
        public SteamSignedInGamer(ulong steamId, string name) : base(steamId, name)
        {
        }

        /// <summary>
        /// Fixed answers: the local Steam user is always player one, signed in and never restricted
        /// online or from user content.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return PlayerIndex.One; }
        }

        public bool IsSignedInToService
        {
            get { return true; }
        }

        public bool AllowOnlineSessions
        {
            get { return true; }
        }

        public bool AllowUGC
        {
            get { return true; }
        }

        /// <summary>
        /// Null until SetMainGamepad is called.
        /// </summary>
        public GamepadIndex? MainGamepad { get; private set; }

        public void SetMainGamepad(GamepadIndex gamepad)
        {
            MainGamepad = gamepad;
        }

        public bool IsFriend(IGamer gamer)
        {
            SteamGamer steamGamer = gamer as SteamGamer;
            // Only SteamGamer instances can be friends; any other IGamer, or null, gives false.
            return steamGamer != null && SteamFriends.HasFriend(steamGamer.SteamId);
        }
    }
}
