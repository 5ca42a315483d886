using System;
using Lorrevia.Game.Network.Transport;

namespace Lorrevia.Game.Network
{
    public enum SessionState
    {
        Lobby,
        InGameplay,
        InProgress = InGameplay
    }

    public enum SessionJoinError
    {
        None,
        OtherError
    }

    public enum VoiceSupportMode
    {
        None,
        Default,
        Enabled,
        Manual,
        NativePlatform
    }

    /// <summary>
    /// Slots of int values that a session publishes to searchers; an unset slot reads null.
    /// </summary>
    public interface ISessionProperties
    {
        int? this[int index] { get; set; }
    }

    /// <summary>
    /// A session this machine hosts or has joined, as the platform lists it.
    /// </summary>
    public interface ISession : IDisposable
    {
        ISessionProperties SessionProperties { get; }
        bool AllowJoinInProgress { get; set; }

        /// <summary>
        /// True when game traffic goes through the platform's Transport instead of UNET's own.
        /// </summary>
        bool HasCustomTransport { get; }
        ICustomTransport Transport { get; }

        event Action<byte[], uint> OnVoiceAvailable;
        event Action<ISession> OnLeave;

        void Update();
        void StartGame();
        void EndGame();
        void Leave();
        void InitVoice();
        bool IsGamerTalking(IGamer gamer);
        void MuteGamer(IGamer gamer, bool mute);
    }
}
