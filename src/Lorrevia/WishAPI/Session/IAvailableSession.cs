using System.Collections.Generic;
using Lorrevia.Game;
using Lorrevia.Game.Network;

namespace Lorrevia.WishAPI.Session
{
    /// <summary>
    /// A hosted session found by a search.
    /// </summary>
    public interface IAvailableSession
    {
        IGamer HostGamer { get; }
        string HostGamertag { get; }
        int CurrentGamerCount { get; }

        /// <summary>
        /// False when the session takes no more gamers.
        /// </summary>
        bool IsOpen { get; }
        bool AllowJoinInProgress { get; }
        SessionState SessionState { get; }
        ISessionProperties SessionProperties { get; }
        bool IsAverageRoundtripTimeAvailable { get; }

        /// <summary>
        /// In seconds.
        /// </summary>
        float AverageRoundtripTime { get; }
    }

    public interface IAvailableSessionCollection
    {
        List<IAvailableSession> Sessions { get; }
    }

    public enum SessionType
    {
        Remotely
    }

    /// <summary>
    /// The slots of a session's properties, as the game's SessionProperties numbers them.
    /// </summary>
    public enum SessionProperty
    {
        WISH_KEY = global::SessionProperties.Version,
        Experience = global::SessionProperties.Level,
        Permissions = global::SessionProperties.PublicPermissions,
        Quota = global::SessionProperties.Money1,
        ProfitCurrent = global::SessionProperties.Money2,
        Profit = global::SessionProperties.Money3,
        Seasons = global::SessionProperties.Season
    }
}
