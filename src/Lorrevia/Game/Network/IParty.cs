using System;

namespace Lorrevia.Game.Network
{
    /// <summary>
    /// A group of friends that search and join sessions together.
    /// </summary>
    public interface IParty
    {
        ISessionProperties PartyProperties { get; }

        event Action<IParty> OnLeave;
        event Action<IParty, PartyJoinGameArgs> OnJoinSession;

        void Update();
        void Leave();
        void KickMember(IGamer gamer);
        void ShowInviteDialog();
    }

    public class InviteAcceptedArgs : EventArgs
    {
        public InviteAcceptedArgs(ISignedInGamer gamer)
        {
            Gamer = gamer;
        }

        /// <summary>
        /// The local gamer who accepted.
        /// </summary>
        public ISignedInGamer Gamer { get; private set; }
    }

    /// <summary>
    /// Sent when the party leader takes the party into a session.
    /// </summary>
    public class PartyJoinGameArgs : EventArgs
    {
    }
}
