// Makers' Steam layer: sessions, searches, parties and invites as Steam lobbies.
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Steamworks;
using Lorrevia.Game.Network;
using Lorrevia.Utils;

namespace Lorrevia.Game.Steam.Network
{
    /// <summary>
    /// The Steam network service: a session or a party is a Steam lobby. The lobby owner publishes
    /// in the lobby data the session properties (keys "0" to "7", see SteamSessionProperties) and
    /// the session's state under the keys below, which searches filter on.
    /// </summary>
    public class SteamNetworkInterface : NetworkInterface
    {
        /// <summary>"1" for title sessions, "0" for game sessions; parties have none.</summary>
        internal const string KeyTitle = "title";
        /// <summary>"1" for party lobbies.</summary>
        internal const string KeyParty = "party";
        /// <summary>
        /// The creator's Steam persona name, written by both sessions and parties.
        /// </summary>
        internal const string KeyHost = "host";
        /// <summary>The SessionState as a number.</summary>
        internal const string KeyState = "state";
        /// <summary>
        /// "1" while the session takes players; a new session writes "0", and the onlyJoinable
        /// search asks Steam for "1".
        /// </summary>
        internal const string KeyJoinable = "joinable";
        /// <summary>
        /// Written "0" when a session is created.
        /// </summary>
        internal const string KeyJoinInProgress = "jip";
        /// <summary>The SessionVisibility as a number.</summary>
        internal const string KeyVisibility = "vis";
        /// <summary>
        /// Member count and capacity as decimal text, so numeric lobby filters can compare them; a
        /// new session writes "1" and its maxGamers.
        /// </summary>
        internal const string KeyMembers = "members";
        internal const string KeyMaxMembers = "max";

        /// <summary>A party holds the players of one match: four survivors and the monster.</summary>
        private const int MaxPartyMembers = 5;

        /// <summary>
        /// Held in fields so the registrations live as long as this object; nothing here disposes
        /// them.
        /// </summary>
        private Callback<LobbyDataUpdate_t> lobbyDataUpdateCallback;
        private Callback<GameLobbyJoinRequested_t> lobbyJoinRequestedCallback;

        /// <summary>
        /// Raised for every lobby data update Steam reports, of any lobby.
        /// </summary>
        public event Action<LobbyDataUpdate_t> OnLobbyDataUpdated;

        /// <summary>
        /// Null both before Init and when the base singleton is some other NetworkInterface.
        /// </summary>
        public static new SteamNetworkInterface Instance
        {
            get { return instance as SteamNetworkInterface; }
        }

        /// <summary>
        /// Sets the singleton; call once Steam is initialized. Later calls keep the first.
        /// </summary>
        public static void Init()
        {
            // A singleton already set, even of another NetworkInterface type, is kept as it is.
            if (instance == null)
            {
                instance = new SteamNetworkInterface();
            }
        }

        /// <summary>
        /// Callbacks are registered here, so lobby updates and overlay invites are received from
        /// Init on.
        /// </summary>
        private SteamNetworkInterface()
        {
            lobbyDataUpdateCallback = Callback<LobbyDataUpdate_t>.Create(LobbyDataUpdated);
            lobbyJoinRequestedCallback = Callback<GameLobbyJoinRequested_t>.Create(LobbyJoinRequested);
        }

        public override VoiceSupportMode VoiceSupport
        {
            get { return VoiceSupportMode.Supported; }
        }

        /// <summary>
        /// Lobby searches are not limited by distance here, so one search finds everything.
        /// </summary>
        public override bool SupportsSearchRanges
        {
            get { return false; }
        }

        public override ISessionProperties CreateSessionProperties()
        {
            return new SteamSessionProperties();
        }

        #region Callbacks

        private void LobbyDataUpdated(LobbyDataUpdate_t args)
        {
            // Copied first so that an unsubscribe between the check and the call cannot leave a
            // null handler.
            Action<LobbyDataUpdate_t> handler = OnLobbyDataUpdated;
            if (handler != null)
            {
                handler(args);
            }
        }

        /// <summary>
        /// The user accepted an invite in the overlay: a party or a game invite, by the lobby's data.
        /// </summary>
        private void LobbyJoinRequested(GameLobbyJoinRequested_t args)
        {
            // Only player one receives invites; with nobody signed in, the invite is dropped
            // rather than kept.
            ISignedInGamer gamer = PlatformInterface.Instance != null ? PlatformInterface.Instance.GetGamer(PlayerIndex.One) : null;
            if (gamer == null)
            {
                Debug.LogWarning("[Steam] Invite accepted with nobody signed in");
                return;
            }

            InviteAcceptedArgs invite = new InviteAcceptedArgs(gamer, args.m_steamIDLobby);
            // Steam gives an empty string for a key the lobby lacks, so any lobby not marked "1"
            // is taken as a game invite.
            if (SteamMatchmaking.GetLobbyData(args.m_steamIDLobby, KeyParty) == "1")
            {
                InvokePartyInviteAccepted(invite);
            }
            else
            {
                InvokeInviteAccepted(invite);
            }
        }

        #endregion

        #region Sessions

        public override IEnumerator Create(SessionType type, SessionVisibility visibility, IEnumerable<ISignedInGamer> gamers, int maxGamers, ISessionProperties properties, bool titleSession, Future<ISession, SessionJoinError, long> result)
        {
            // The type and gamers are not used; the session is created without a party.
            return CreateSession(visibility, maxGamers, properties, titleSession, null, result);
        }

        public override IEnumerator CreateAsParty(SessionType type, SessionVisibility visibility, IParty party, int maxGamers, ISessionProperties properties, bool titleSession, Future<ISession, SessionJoinError, long> result)
        {
            // A party that is not a SteamParty becomes null, so the session is created as if by
            // one player.
            return CreateSession(visibility, maxGamers, properties, titleSession, party as SteamParty, result);
        }

        public override IEnumerator Find(SessionType type, SearchRange range, IEnumerable<ISignedInGamer> gamers, SessionFindProperties findProperties, Future<IAvailableSessionCollection> result, bool onlyJoinable = false)
        {
            return FindSessions(type, range, findProperties, onlyJoinable, 1, result);
        }

        public override IEnumerator FindAsParty(SessionType type, SearchRange range, IParty party, SessionFindProperties findProperties, Future<IAvailableSessionCollection> result, bool onlyJoinable = false)
        {
            SteamParty steamParty = party as SteamParty;
            // At least one slot is needed even for an empty party; a party of 3 needs 3 free
            // places.
            int room = steamParty != null ? Math.Max(1, steamParty.MemberCount) : 1;
            return FindSessions(type, range, findProperties, onlyJoinable, room, result);
        }

        public override IEnumerator Join(IEnumerable<ISignedInGamer> gamers, IAvailableSession session, Future<ISession, SessionJoinError, long> result)
        {
            // LobbyOf gives Nil for an unknown object, and entering Nil then fails as a missing
            // lobby.
            return JoinSession(LobbyOf(session), null, result);
        }

        public override IEnumerator JoinAsParty(IParty party, IAvailableSession session, Future<ISession, SessionJoinError, long> result)
        {
            return JoinSession(LobbyOf(session), party as SteamParty, result);
        }

        /// <param name="parameters">The invite's lobby (InviteAcceptedArgs.Parameters).</param>
        public override IEnumerator JoinInvited(IEnumerable<ISignedInGamer> gamers, object parameters, Future<ISession, SessionJoinError, long> result)
        {
            return JoinSession(LobbyOf(parameters), null, result);
        }

        /// <param name="parameters">The game lobby the party host published (PartyJoinGameArgs.Parameters).</param>
        public override IEnumerator JoinPartyGame(IParty party, object parameters, Future<ISession, SessionJoinError, long> result)
        {
            // The party is not passed on, so members join as single players; only the host
            // publishes the game lobby.
            return JoinSession(LobbyOf(parameters), null, result);
        }

        private IEnumerator CreateSession(SessionVisibility visibility, int maxGamers, ISessionProperties properties, bool titleSession, SteamParty party, Future<ISession, SessionJoinError, long> result)
        {
            // Cleared first: on every failure path Value stays null and Value2 holds the reason.
            result.Value = null;

            SteamCall<LobbyCreated_t> created = new SteamCall<LobbyCreated_t>();
            // maxGamers becomes the Steam lobby's member limit.
            yield return created.Wait(SteamMatchmaking.CreateLobby(LobbyType(visibility), maxGamers), LobbyCreated_t.k_iCallback);
            if (created.Failed || created.Result.m_eResult != EResult.k_EResultOK)
            {
                Debug.LogError("[Steam] Could not create lobby: " + created.Result.m_eResult);
                result.Value2 = SessionJoinError.Error;
                // 0 when the call timed out or failed in transport; otherwise Steam's EResult.
                result.Value3 = created.Failed ? 0 : (long)created.Result.m_eResult;
                yield break;
            }

            CSteamID lobby = new CSteamID(created.Result.m_ulSteamIDLobby);
            // Searches filter on these keys, so they are written before the session is handed out.
            SteamMatchmaking.SetLobbyData(lobby, KeyTitle, titleSession ? "1" : "0");
            SteamMatchmaking.SetLobbyData(lobby, KeyHost, SteamFriends.GetPersonaName());
            // Numbers are written as decimal text, which the numeric filters in FindSessions
            // compare.
            SteamMatchmaking.SetLobbyData(lobby, KeyVisibility, ((int)visibility).IntToString());
            SteamMatchmaking.SetLobbyData(lobby, KeyState, ((int)Lorrevia.Game.Network.SessionState.Waiting).IntToString());
            // Closed until the host's server runs and it calls SetJoinable.
            SteamMatchmaking.SetLobbyData(lobby, KeyJoinable, "0");
            SteamMatchmaking.SetLobbyData(lobby, KeyJoinInProgress, "0");
            SteamMatchmaking.SetLobbyData(lobby, KeyMaxMembers, maxGamers.IntToString());
            // The creator is the one member so far.
            SteamMatchmaking.SetLobbyData(lobby, KeyMembers, "1");

            // Properties of another implementation are copied into Steam ones, slot by slot, and
            // only the slots that hold a value.
            SteamSessionProperties steamProperties = properties as SteamSessionProperties;
            if (steamProperties == null)
            {
                steamProperties = new SteamSessionProperties();
                // With null properties the loop does not run and the session has empty properties.
                for (int i = 0; properties != null && i < SessionFindProperties.SlotCount; i++)
                {
                    if (properties[i].HasValue)
                    {
                        steamProperties[i] = properties[i];
                    }
                }
            }

            // Can only happen after creation, since it needs the lobby id.
            steamProperties.SetLobby(lobby);

            // The party follows once the session is opened (SetJoinable).
            result.Value = new SteamSession(lobby, steamProperties, party);
        }

        private IEnumerator FindSessions(SessionType type, SearchRange range, SessionFindProperties findProperties, bool onlyJoinable, int room, Future<IAvailableSessionCollection> result)
        {
            result.Value = null;

            // A title-wide search sees every session of the title, title sessions included.
            bool title = range == SearchRange.TitleSessions || type == SessionType.TitleSession;
            if (!title)
            {
                // Parties write no title key, so requiring "0" leaves out both parties and title
                // sessions.
                SteamMatchmaking.AddRequestLobbyListStringFilter(KeyTitle, "0", ELobbyComparison.k_ELobbyComparisonEqual);
                // Steam combines all filters with AND, so these two together leave out private and
                // friends-only sessions.
                SteamMatchmaking.AddRequestLobbyListNumericalFilter(KeyVisibility, (int)SessionVisibility.Private, ELobbyComparison.k_ELobbyComparisonNotEqual);
                SteamMatchmaking.AddRequestLobbyListNumericalFilter(KeyVisibility, (int)SessionVisibility.FriendsOnly, ELobbyComparison.k_ELobbyComparisonNotEqual);
                // Invisible sessions are left to matchmaking: the browsing search doesn't list them.
                if (range == SearchRange.OnlineOfflineAdHoc)
                {
                    // Only this range drops invisible sessions.
                    SteamMatchmaking.AddRequestLobbyListNumericalFilter(KeyVisibility, (int)SessionVisibility.Invisible, ELobbyComparison.k_ELobbyComparisonNotEqual);
                }
            }

            if (onlyJoinable)
            {
                // The lobby data only says the session is open; CanJoin below also checks that
                // there is room for the party.
                SteamMatchmaking.AddRequestLobbyListStringFilter(KeyJoinable, "1", ELobbyComparison.k_ELobbyComparisonEqual);
            }

            for (int i = 0; findProperties != null && i < SessionFindProperties.SlotCount; i++)
            {
                FindCondition condition = findProperties[i];
                if (condition != null && condition.Condition == FindCondition.Conditions.Equals)
                {
                    // Only Equals conditions go to Steam, as numeric filters on keys "0" to "7";
                    // all other conditions are checked by Matches after the list arrives.
                    SteamMatchmaking.AddRequestLobbyListNumericalFilter(i.IntToString(), condition.Value, ELobbyComparison.k_ELobbyComparisonEqual);
                }
            }

            SteamCall<LobbyMatchList_t> list = new SteamCall<LobbyMatchList_t>();
            // Steam applies the filters added above to this request only and then clears them.
            yield return list.Wait(SteamMatchmaking.RequestLobbyList(), LobbyMatchList_t.k_iCallback);
            if (list.Failed)
            {
                Debug.LogError("[Steam] Lobby search failed");
                // On failure Value stays null; this result has no error field.
                yield break;
            }

            List<IAvailableSession> sessions = new List<IAvailableSession>();
            for (int i = 0; i < list.Result.m_nLobbiesMatching; i++)
            {
                CSteamID lobby = SteamMatchmaking.GetLobbyByIndex(i);
                // A lobby that cannot be read at this index is skipped.
                if (lobby == CSteamID.Nil)
                {
                    continue;
                }

                SteamAvailableSession session = new SteamAvailableSession(lobby);
                if (findProperties != null && !findProperties.Matches(session.SessionProperties))
                {
                    continue;
                }

                if (onlyJoinable && !session.CanJoin(room))
                {
                    continue;
                }

                sessions.Add(session);
            }

            result.Value = new SteamAvailableSessionCollection(sessions);
        }

        private IEnumerator JoinSession(CSteamID lobby, SteamParty party, Future<ISession, SessionJoinError, long> result)
        {
            result.Value = null;

            // A session known to be closed is refused before entering its lobby.
            if (lobby != CSteamID.Nil && SteamMatchmaking.GetLobbyData(lobby, KeyTitle) == "0" && !new SteamAvailableSession(lobby).CanJoin(1))
            {
                result.Value2 = SessionJoinError.SessionNotJoinable;
                yield break;
            }

            SteamCall<LobbyEnter_t> entered = new SteamCall<LobbyEnter_t>();
            yield return EnterLobby(lobby, entered);
            if (!Entered(entered, result))
            {
                yield break;
            }

            // Only the party host publishes the game lobby to the party.
            if (party != null && party.IsHost)
            {
                party.SetGame(lobby);
            }

            // The properties are read back from the lobby data; a joined session holds no party.
            result.Value = new SteamSession(lobby, new SteamSessionProperties(lobby), null);
        }

        #endregion

        #region Parties

        public override bool SupportsParties
        {
            get { return true; }
        }

        /// <summary>
        /// Creates a party lobby, open to the host's friends, with the gamer as its host.
        /// </summary>
        public override IEnumerator CreateParty(ISignedInGamer gamer, Future<IParty, SessionJoinError, long> result)
        {
            result.Value = null;

            SteamCall<LobbyCreated_t> created = new SteamCall<LobbyCreated_t>();
            // Friends-only, so friends can see and join it; its five slots are the match size.
            yield return created.Wait(SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, MaxPartyMembers), LobbyCreated_t.k_iCallback);
            if (created.Failed || created.Result.m_eResult != EResult.k_EResultOK)
            {
                result.Value2 = SessionJoinError.Error;
                result.Value3 = created.Failed ? 0 : (long)created.Result.m_eResult;
                yield break;
            }

            CSteamID lobby = new CSteamID(created.Result.m_ulSteamIDLobby);
            // This mark tells LobbyJoinRequested that the invite is a party invite. Parties also
            // write no title key, which keeps them out of game searches.
            SteamMatchmaking.SetLobbyData(lobby, KeyParty, "1");
            SteamMatchmaking.SetLobbyData(lobby, KeyHost, SteamFriends.GetPersonaName());
            result.Value = new SteamParty(lobby);
        }

        /// <param name="parameters">The party lobby of the invite (InviteAcceptedArgs.Parameters).</param>
        public override IEnumerator JoinInvitedParty(ISignedInGamer gamer, object parameters, Future<IParty, SessionJoinError, long> result)
        {
            result.Value = null;

            CSteamID lobby = LobbyOf(parameters);
            SteamCall<LobbyEnter_t> entered = new SteamCall<LobbyEnter_t>();
            yield return EnterLobby(lobby, entered);
            // On failure Value stays null, and Entered has set the error.
            if (Entered(entered, result))
            {
                result.Value = new SteamParty(lobby);
            }
        }

        #endregion

        #region Helpers

        /// <summary>Enters the lobby; Nil counts as a lobby that doesn't exist.</summary>
        private static IEnumerator EnterLobby(CSteamID lobby, SteamCall<LobbyEnter_t> entered)
        {
            return entered.Wait(SteamMatchmaking.JoinLobby(lobby), LobbyEnter_t.k_iCallback);
        }

        /// <summary>
        /// Whether the lobby was entered; if not, the result gets the error and Steam's response.
        /// </summary>
        private static bool Entered<T>(SteamCall<LobbyEnter_t> entered, Future<T, SessionJoinError, long> result)
        {
            // On timeout or transport failure there is no Steam response, so Value3 is left as it
            // was.
            if (entered.Failed)
            {
                result.Value2 = SessionJoinError.SessionNotFound;
                return false;
            }

            EChatRoomEnterResponse response = (EChatRoomEnterResponse)entered.Result.m_EChatRoomEnterResponse;
            // Set even on success, to Steam's response code.
            result.Value3 = (long)response;
            switch (response)
            {
                case EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess:
                    return true;
                case EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist:
                    result.Value2 = SessionJoinError.SessionNotFound;
                    return false;
                case EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed:
                    result.Value2 = SessionJoinError.NotAllowed;
                    return false;
                case EChatRoomEnterResponse.k_EChatRoomEnterResponseFull:
                    result.Value2 = SessionJoinError.SessionFull;
                    return false;
                default:
                    result.Value2 = SessionJoinError.Error;
                    return false;
            }
        }

        private static ELobbyType LobbyType(SessionVisibility visibility)
        {
            switch (visibility)
            {
                case SessionVisibility.FriendsOnly:
                    return ELobbyType.k_ELobbyTypeFriendsOnly;
                case SessionVisibility.Private:
                    return ELobbyType.k_ELobbyTypePrivate;
                case SessionVisibility.Invisible:
                    return ELobbyType.k_ELobbyTypeInvisible;
                // Public covers SessionVisibility.Public and any value not listed above.
                default:
                    return ELobbyType.k_ELobbyTypePublic;
            }
        }

        /// <summary>
        /// The lobby a found session, a lobby id or its text names; Nil for anything else.
        /// </summary>
        private static CSteamID LobbyOf(object parameters)
        {
            if (parameters is SteamAvailableSession)
            {
                return ((SteamAvailableSession)parameters).Lobby;
            }

            if (parameters is CSteamID)
            {
                return (CSteamID)parameters;
            }

            if (parameters is ulong)
            {
                return new CSteamID((ulong)parameters);
            }

            string text = parameters as string;
            // Text is read as a decimal lobby id; any other object gives Nil.
            return text != null ? new CSteamID(text.ParseULong()) : CSteamID.Nil;
        }

        #endregion
    }

    /// <summary>
    /// Waits in a coroutine for the result of one Steam call.
    /// </summary>
    internal sealed class SteamCall<T>
    {
        /// <summary>Seconds after which a call that never answers counts as failed.</summary>
        private const float Timeout = 30f;

        private bool done;
        private bool failed;
        private T result;

        public bool Failed
        {
            get { return failed; }
        }

        public T Result
        {
            get { return result; }
        }

        /// <summary>
        /// An instance serves one wait only: done is never reset, so a second Wait ends at once
        /// with the old result.
        /// </summary>
        public IEnumerator Wait(SteamAPICall_t call, int callbackId)
        {
            CallResult<T> callResult = CallResult<T>.Create();
            SteamPlatformInterface.SetCallResult(call, callResult, callbackId, (value, ioFailure) =>
            {
                // Runs from SteamAPI.RunCallbacks, on the thread that pumps callbacks.
                result = value;
                failed = ioFailure;
                done = true;
            });

            // Real time, so a paused game (timeScale 0) does not stretch the timeout.
            float start = Time.realtimeSinceStartup;
            while (!done)
            {
                if (Time.realtimeSinceStartup - start > Timeout)
                {
                    // After a timeout, Result stays default(T), so callers must check Failed
                    // before reading it.
                    failed = true;
                    break;
                }

                yield return null;
            }

            // Cancels the call result, so an answer that arrives after a timeout is dropped.
            callResult.Dispose();
        }
    }
}
