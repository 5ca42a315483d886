using UnityEngine;

namespace Lorrevia.Game
{
    public enum GamerTextureSize
    {
        Dim32px,
        Small,
        Small64,
        Size64,
        Medium
    }

    /// <summary>
    /// A player of the platform, local or remote.
    /// </summary>
    public interface IGamer
    {
        string UniqueId { get; }
        string Gamertag { get; }

        /// <summary>
        /// The gamer's picture, or null when the platform has none.
        /// </summary>
        Texture GetTexture(GamerTextureSize size);
    }

    /// <summary>
    /// A gamer signed in on this machine at a player index.
    /// </summary>
    public interface ISignedInGamer : IGamer
    {
        PlayerIndex PlayerIndex { get; }
        bool IsSignedInToService { get; }
        bool AllowOnlineSessions { get; }
        bool AllowUGC { get; }

        /// <summary>
        /// Null until a gamepad is chosen; Invalid (keyboard) when the player needs none.
        /// </summary>
        GamepadIndex? MainGamepad { get; }

        void SetMainGamepad(GamepadIndex gamepad);
        bool IsFriend(IGamer gamer);
    }
}
