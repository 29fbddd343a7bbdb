// Makers' framework: sessions, the sessions a search finds, and parties.
using System;
using System.Collections.Generic;

using UnityEngine.Networking;

using Lorrevia.Game.Network.Transport;

namespace Lorrevia.Game.Network
{
    /// <summary>
    /// The integer slots a session publishes for searches; an unset slot reads null. Only the host
    /// writes them.
    /// </summary>
    public interface ISessionProperties
    {
        int? this[int index] { get; set; }
    }

    /// <summary>
    /// A session this machine created or joined.
    /// </summary>
    public interface ISession
    {
        ISessionProperties SessionProperties { get; }

        bool IsHost { get; }

        int CurrentGamerCount { get; }

        SessionVisibility Visibility { get; }

        bool AllowJoinInProgress { get; set; }

        /// <summary>The transport made by InitializeTransport, or null before.</summary>
        ITransport Transport { get; }

        /// <summary>Raised once the session is left, by this machine or the platform.</summary>
        event Action<ISession> OnLeave;

        /// <summary>Raised with recorded voice data and its length, ready to send.</summary>
        event Action<byte[], uint> OnVoiceAvailable;

        /// <summary>Starts the network manager over the session: the host hosts, the others connect.</summary>
        void InitializeTransport(NetworkManager networkManager);

        /// <summary>Pumps the transport and voice; called every frame.</summary>
        void Update();

        void Leave();

        void SetJoinable(bool joinable);

        void ChangeVisibility(SessionVisibility visibility);

        /// <summary>Publishes the local gamer's team, or none with null.</summary>
        void SetTeam(int? team);

        void StartGame();

        void EndGame();

        void InitVoice();

        /// <summary>Plays voice data a gamer of the session sent.</summary>
        void PlayVoice(IGamer sender, byte[] data, int length);

        void ShowInviteDialog();
    }

    /// <summary>
    /// A session found by a search.
    /// </summary>
    public interface IAvailableSession
    {
        /// <summary>Tells the session from others across searches.</summary>
        string UniqueId { get; }

        string HostGamertag { get; }

        ISessionProperties SessionProperties { get; }

        SessionState SessionState { get; }

        bool IsOpen { get; }

        bool AllowJoinInProgress { get; }

        int CurrentGamerCount { get; }

        int OpenPublicGamerSlots { get; }

        bool IsAverageRoundtripTimeAvailable { get; }

        /// <summary>Round trip to the host in seconds.</summary>
        float AverageRoundtripTime { get; }
    }

    /// <summary>
    /// The sessions one search found.
    /// </summary>
    public interface IAvailableSessionCollection
    {
        int Count { get; }

        IAvailableSession this[int index] { get; }

        IEnumerable<IAvailableSession> Sessions { get; }
    }

    /// <summary>
    /// A party of gamers that find and join games together.
    /// </summary>
    public interface IParty
    {
        bool IsHost { get; }

        string HostGamertag { get; }

        /// <summary>The member at the index, or null past the last.</summary>
        IGamer GetMember(int index);

        /// <summary>Raised when the party is left or closed.</summary>
        event Action<IParty> OnLeave;

        /// <summary>Raised on the members when the party host goes into a game.</summary>
        event Action<PartyJoinGameArgs> OnJoinGame;

        /// <summary>Pumps the party; called every frame.</summary>
        void Update();

        void Leave();

        void Kick(IGamer gamer);

        void ShowInviteDialog();
    }
}
