/*
 * Defines custom message type ids placed directly above the networking library's highest built-in
 * id, so each custom id is larger than that built-in id.
 */
using UnityEngine;

using UnityEngine.Networking;

class MilkMsgType : UnityEngine.Networking.MsgType
{    
    public const short MilkStartGame = MsgType.Highest + 1;
    public const short MilkEndGame = MsgType.Highest + 2;
    public const short MilkPlayerSnapshot = MsgType.Highest + 3;
    public const short MilkVoice = MsgType.Highest + 4;
    public const short MilkKeepAlive = MsgType.Highest + 5;
    public const short MilkSessionInfo = MsgType.Highest + 6;
    public const short MilkPlayerInGameplay = MsgType.Highest + 7;

    /// <summary>
    /// Equals one more than the last custom id, MilkPlayerInGameplay.
    /// </summary>
    public const short MilkHighest = MsgType.Highest + 8;
}
