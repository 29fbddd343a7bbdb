// Makers' framework: the platform's network service: sessions, searches, invites and voice.
using System;
using System.Collections;
using System.Collections.Generic;

using Lorrevia.Utils;

namespace Lorrevia.Game.Network
{
    /// <summary>
    /// The platform's network service (one subclass a platform). Creating, finding and joining are
    /// coroutines that fill the future they get: a session, or null with the error and its code.
    /// Invites accepted before anyone registers for them are kept and handed to the first handler.
    /// </summary>
    public abstract class NetworkInterface
    {
        protected static NetworkInterface instance;

        private EventHandler<InviteAcceptedArgs> inviteAccepted;
        private EventHandler<InviteAcceptedArgs> partyInviteAccepted;
        private InviteAcceptedArgs pendingInvite;
        private InviteAcceptedArgs pendingPartyInvite;

        private bool voiceEnabled;
        private bool sendVoice;
        private float voiceVolume = 1f;

        public static NetworkInterface Instance
        {
            get { return instance; }
        }

        #region Invites

        public void RegisterInviteAccepted(EventHandler<InviteAcceptedArgs> handler)
        {
            inviteAccepted += handler;
            if (handler != null && pendingInvite != null)
            {
                InviteAcceptedArgs args = pendingInvite;
                pendingInvite = null;
                handler(this, args);
            }
        }

        public void RegisterPartyInviteAccepted(EventHandler<InviteAcceptedArgs> handler)
        {
            partyInviteAccepted += handler;
            if (handler != null && pendingPartyInvite != null)
            {
                InviteAcceptedArgs args = pendingPartyInvite;
                pendingPartyInvite = null;
                handler(this, args);
            }
        }

        /// <summary>
        /// Hands an accepted game invite to the handlers, or keeps it until one registers.
        /// </summary>
        protected void InvokeInviteAccepted(InviteAcceptedArgs args)
        {
            EventHandler<InviteAcceptedArgs> handler = inviteAccepted;
            if (handler == null)
            {
                pendingInvite = args;
                return;
            }

            handler(this, args);
        }

        /// <summary>
        /// Hands an accepted party invite to the handlers, or keeps it until one registers.
        /// </summary>
        protected void InvokePartyInviteAccepted(InviteAcceptedArgs args)
        {
            EventHandler<InviteAcceptedArgs> handler = partyInviteAccepted;
            if (handler == null)
            {
                pendingPartyInvite = args;
                return;
            }

            handler(this, args);
        }

        #endregion

        #region Voice

        public abstract VoiceSupportMode VoiceSupport { get; }

        /// <summary>Whether voice chat plays and may be sent.</summary>
        public virtual bool VoiceEnabled
        {
            get { return voiceEnabled; }
            set { voiceEnabled = value; }
        }

        /// <summary>Whether the local voice is recorded and sent now.</summary>
        public virtual bool SendVoice
        {
            get { return sendVoice; }
            set { sendVoice = value; }
        }

        /// <summary>Volume of received voice, 0 to 1.</summary>
        public virtual float VoiceVolume
        {
            get { return voiceVolume; }
            set { voiceVolume = Math.Max(0f, Math.Min(1f, value)); }
        }

        #endregion

        #region Sessions

        /// <summary>Whether searches can be limited by distance (Close to Worldwide).</summary>
        public abstract bool SupportsSearchRanges { get; }

        /// <summary>Empty properties for a session to create.</summary>
        public abstract ISessionProperties CreateSessionProperties();

        /// <summary>
        /// Creates a session for the gamers with up to maxGamers members.
        /// </summary>
        /// <param name="titleSession">True for a session nobody joins to play: it only publishes
        /// its properties to title-wide searches (SearchRange.TitleSessions).</param>
        public abstract IEnumerator Create(SessionType type, SessionVisibility visibility, IEnumerable<ISignedInGamer> gamers, int maxGamers, ISessionProperties properties, bool titleSession, Future<ISession, SessionJoinError, long> result);

        /// <summary>Creates a session for the whole party; see Create.</summary>
        public abstract IEnumerator CreateAsParty(SessionType type, SessionVisibility visibility, IParty party, int maxGamers, ISessionProperties properties, bool titleSession, Future<ISession, SessionJoinError, long> result);

        /// <summary>
        /// Finds the sessions whose properties meet the find properties; the result is null if the
        /// search failed.
        /// </summary>
        /// <param name="onlyJoinable">Leaves out sessions that are closed, full, or started without
        /// join in progress.</param>
        public abstract IEnumerator Find(SessionType type, SearchRange range, IEnumerable<ISignedInGamer> gamers, SessionFindProperties findProperties, Future<IAvailableSessionCollection> result, bool onlyJoinable = false);

        /// <summary>Finds sessions with room for the whole party; see Find.</summary>
        public abstract IEnumerator FindAsParty(SessionType type, SearchRange range, IParty party, SessionFindProperties findProperties, Future<IAvailableSessionCollection> result, bool onlyJoinable = false);

        public abstract IEnumerator Join(IEnumerable<ISignedInGamer> gamers, IAvailableSession session, Future<ISession, SessionJoinError, long> result);

        public abstract IEnumerator JoinAsParty(IParty party, IAvailableSession session, Future<ISession, SessionJoinError, long> result);

        /// <summary>Joins the session of an accepted invite (InviteAcceptedArgs.Parameters).</summary>
        public abstract IEnumerator JoinInvited(IEnumerable<ISignedInGamer> gamers, object parameters, Future<ISession, SessionJoinError, long> result);

        /// <summary>Joins the game the party host went into (PartyJoinGameArgs.Parameters).</summary>
        public abstract IEnumerator JoinPartyGame(IParty party, object parameters, Future<ISession, SessionJoinError, long> result);

        public abstract bool SupportsParties { get; }

        public abstract IEnumerator CreateParty(ISignedInGamer gamer, Future<IParty, SessionJoinError, long> result);

        /// <summary>Joins the party of an accepted party invite (InviteAcceptedArgs.Parameters).</summary>
        public abstract IEnumerator JoinInvitedParty(ISignedInGamer gamer, object parameters, Future<IParty, SessionJoinError, long> result);

        #endregion
    }
}
