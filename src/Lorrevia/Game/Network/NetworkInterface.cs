using System;
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;
using Lorrevia.WishAPI.Network;
using Lorrevia.WishAPI.Session;

namespace Lorrevia.Game.Network
{
    /// <summary>
    /// The platform's online sessions: hosting, searching and joining, parties and voice. The
    /// platform's Init sets Instance. The coroutines put their answer in the Future they get; a
    /// failed search leaves it null.
    /// </summary>
    public abstract class NetworkInterface
    {
        public static NetworkInterface Instance { get; protected set; }

        public virtual VoiceSupportMode VoiceSupport
        {
            get { return VoiceSupportMode.None; }
        }

        public bool VoiceEnabled { get; set; }
        public float VoiceVolume { get; set; }
        public bool SendVoice { get; set; }

        public virtual bool SupportsParties
        {
            get { return false; }
        }

        public ISessionProperties CreateSessionProperties()
        {
            return new SessionPropertyValues();
        }

        /// <summary>
        /// Hosts a session for the gamers and starts the game's network host; the result is the
        /// session, already set on MilkNetworkManager, or null.
        /// </summary>
        public abstract IEnumerator Create(SessionType type, List<ISignedInGamer> gamers, int maxGamers, ISessionProperties properties, Future<ISession> result);

        /// <summary>
        /// Joins a found session and connects the game's network client to its host.
        /// </summary>
        public abstract IEnumerator Join(IAvailableSession session, List<ISignedInGamer> gamers, Future<ISession, SessionJoinError> result);

        public abstract IEnumerator Find(SessionType type, SearchRange range, List<ISignedInGamer> gamers, SessionFindProperties properties, Future<IAvailableSessionCollection> result);

        public abstract IEnumerator FindFriends(List<ISignedInGamer> gamers, SessionFindProperties properties, Future<IAvailableSessionCollection> result);

        /// <summary>
        /// Sessions hosted by the gamers with these unique ids.
        /// </summary>
        public abstract IEnumerator FindUsers(List<ISignedInGamer> gamers, SessionFindProperties properties, IEnumerable<string> uniqueIds, Future<IAvailableSessionCollection> result);

        public virtual IEnumerator FindAsParty(SessionType type, SearchRange range, IParty party, SessionFindProperties properties, Future<IAvailableSessionCollection> result)
        {
            return Find(type, range, null, properties, result);
        }

        public virtual IEnumerator CreateParty(List<ISignedInGamer> gamers, int maxGamers, ISessionProperties properties, Future<IParty> result)
        {
            result.Value = null;
            yield break;
        }

        public virtual IEnumerator JoinInvitedParty(List<ISignedInGamer> gamers, object parameters, Future<IParty, SessionJoinError, long> result)
        {
            result.Value = null;
            result.Value2 = SessionJoinError.OtherError;
            yield break;
        }

        /// <summary>
        /// Invites come from friends through the platform's overlay.
        /// </summary>
        public virtual void RegisterInviteAccepted(EventHandler<InviteAcceptedArgs> handler)
        {
        }

        public virtual void RegisterPartyInviteAccepted(EventHandler<InviteAcceptedArgs> handler)
        {
        }

        /// <summary>
        /// Turns a voice packet into 16-bit samples; false when the platform has no voice codec.
        /// </summary>
        public virtual bool DecompressVoice(byte[] compressed, uint length, byte[] samples, out uint samplesLength)
        {
            samplesLength = 0;
            return false;
        }
    }
}
