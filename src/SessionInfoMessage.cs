using Lorrevia.Game.Network;
using UnityEngine.Networking;

/// <summary>
/// The host's session state, sent to a client that joins so it knows whether a game is under way.
/// </summary>
public class SessionInfoMessage : MessageBase
{
    public SessionState sessionState;

    public SessionInfoMessage()
    {
    }

    public SessionInfoMessage(SessionState sessionState)
    {
        this.sessionState = sessionState;
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write((int)sessionState);
    }

    public override void Deserialize(NetworkReader reader)
    {
        sessionState = (SessionState)reader.ReadInt32();
    }
}
