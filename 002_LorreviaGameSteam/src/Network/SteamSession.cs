// Makers' Steam layer: a session this machine created or joined, as a Steam lobby.
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

using Steamworks;
using Lorrevia.Game.Network;
using Lorrevia.Game.Network.Transport;
using Lorrevia.Game.Steam.Network.Transport;
using Lorrevia.Utils;

namespace Lorrevia.Game.Steam.Network
{
    /// <summary>
    /// One session lobby. The lobby owner is the host: it alone writes the session's lobby data
    /// and keeps its member count published; the game's traffic goes through a SteamTransport.
    /// </summary>
    public class SteamSession : ISession
    {
        private readonly CSteamID lobby;
        private readonly SteamSessionProperties properties;
        private readonly SteamParty party;
        private SteamTransport transport;
        private bool left;
        private bool recordingVoice;
        private byte[] voiceBuffer = new byte[22050];
        private readonly Dictionary<string, AudioSource> voiceSources = new Dictionary<string, AudioSource>();

        /// <param name="lobby">The lobby, already entered.</param>
        /// <param name="properties">The session properties, bound to the lobby.</param>
        /// <param name="party">The party that follows the host once the session opens, or null.</param>
        public SteamSession(CSteamID lobby, SteamSessionProperties properties, SteamParty party)
        {
            this.lobby = lobby;
            this.properties = properties;
            this.party = party;
        }

        public event Action<ISession> OnLeave;

        /// <summary>
        /// Raised with the voice Steam recorded, while recording.
        /// </summary>
        public event Action<byte[], uint> OnVoiceAvailable;

        public CSteamID Lobby
        {
            get { return lobby; }
        }

        public CSteamID LobbyOwner
        {
            get { return SteamMatchmaking.GetLobbyOwner(lobby); }
        }

        public bool IsHost
        {
            get { return !left && LobbyOwner == SteamUser.GetSteamID(); }
        }

        public ISessionProperties SessionProperties
        {
            get { return properties; }
        }

        public int CurrentGamerCount
        {
            get { return SteamMatchmaking.GetNumLobbyMembers(lobby); }
        }

        public SessionVisibility Visibility
        {
            get { return (SessionVisibility)GameMath.ParseInt(GetData(SteamNetworkInterface.KeyVisibility)); }
        }

        public bool AllowJoinInProgress
        {
            get { return GetData(SteamNetworkInterface.KeyJoinInProgress) == "1"; }
            set { SetData(SteamNetworkInterface.KeyJoinInProgress, value ? "1" : "0"); }
        }

        public ITransport Transport
        {
            get { return transport; }
        }

        /// <summary>
        /// Starts the network manager over Steam P2P: the host hosts, the others connect to it.
        /// </summary>
        public void InitializeTransport(NetworkManager networkManager)
        {
            if (transport != null)
            {
                transport.Dispose();
            }

            transport = new SteamTransport(networkManager, this);
        }

        /// <summary>
        /// Notices a lobby that is gone, keeps the host's member count published, pumps the
        /// transport and hands on recorded voice.
        /// </summary>
        public void Update()
        {
            if (left)
            {
                return;
            }

            int members = CurrentGamerCount;
            if (members == 0)
            {
                Debug.LogWarning("[Steam] No longer in lobby " + lobby);
                Left();
                return;
            }

            if (IsHost)
            {
                SetData(SteamNetworkInterface.KeyMembers, members.IntToString());
            }

            if (transport != null)
            {
                transport.Update();
            }

            if (recordingVoice)
            {
                UpdateVoice();
            }
        }

        /// <summary>
        /// Closes the transport and leaves the lobby; OnLeave is raised once.
        /// </summary>
        public void Leave()
        {
            if (left)
            {
                return;
            }

            if (transport != null)
            {
                transport.Dispose();
            }

            SteamMatchmaking.LeaveLobby(lobby);
            Left();
        }

        /// <summary>
        /// Opens or closes the session to joins; once open, a party the host leads follows it.
        /// </summary>
        public void SetJoinable(bool joinable)
        {
            if (!IsHost)
            {
                return;
            }

            SetData(SteamNetworkInterface.KeyJoinable, joinable ? "1" : "0");
            if (joinable && party != null && party.IsHost)
            {
                party.SetGame(lobby);
            }
        }

        /// <summary>
        /// Searches list Public sessions; FriendsOnly and Private ones are reached by invite.
        /// </summary>
        public void ChangeVisibility(SessionVisibility visibility)
        {
            SetData(SteamNetworkInterface.KeyVisibility, ((int)visibility).IntToString());
        }

        public void SetTeam(int? team)
        {
        }

        public void StartGame()
        {
            SetData(SteamNetworkInterface.KeyState, ((int)Lorrevia.Game.Network.SessionState.InProgress).IntToString());
        }

        public void EndGame()
        {
            SetData(SteamNetworkInterface.KeyState, ((int)Lorrevia.Game.Network.SessionState.Waiting).IntToString());
        }

        /// <summary>
        /// Starts recording the local voice until the session is left.
        /// </summary>
        public void InitVoice()
        {
            if (left)
            {
                return;
            }

            SteamUser.StartVoiceRecording();
            recordingVoice = true;
        }

        /// <summary>
        /// Decompresses the sender's voice and plays it on the sender's own audio source.
        /// </summary>
        public void PlayVoice(IGamer sender, byte[] data, int length)
        {
            uint sampleRate = SteamUser.GetVoiceOptimalSampleRate();
            uint written;
            EVoiceResult result = SteamUser.DecompressVoice(data, (uint)length, voiceBuffer, (uint)voiceBuffer.Length, out written, sampleRate);
            if (result == EVoiceResult.k_EVoiceResultBufferTooSmall)
            {
                voiceBuffer = new byte[written];
                result = SteamUser.DecompressVoice(data, (uint)length, voiceBuffer, (uint)voiceBuffer.Length, out written, sampleRate);
            }
            if (result != EVoiceResult.k_EVoiceResultOK)
            {
                Debug.LogWarning("[Steam] Voice of " + sender.Gamertag + " not decompressed: " + result);
                return;
            }

            // 16-bit little-endian mono PCM
            float[] samples = new float[written / 2];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = (short)(voiceBuffer[2 * i] | voiceBuffer[2 * i + 1] << 8) / 32768f;
            }
            AudioClip clip = AudioClip.Create("Voice", samples.Length, 1, (int)sampleRate, false);
            clip.SetData(samples, 0);

            AudioSource source;
            if (!voiceSources.TryGetValue(sender.UniqueId, out source) || source == null)
            {
                GameObject voice = new GameObject("Voice " + sender.Gamertag);
                UnityEngine.Object.DontDestroyOnLoad(voice);
                source = voice.AddComponent<AudioSource>();
                voiceSources[sender.UniqueId] = source;
            }
            source.volume = NetworkInterface.Instance.VoiceVolume;
            source.clip = clip;
            source.Play();
        }

        public void ShowInviteDialog()
        {
            if (SteamPlatformInterface.Instance != null)
            {
                SteamPlatformInterface.Instance.ShowGameInvite(this);
            }
        }

        private string GetData(string key)
        {
            return SteamMatchmaking.GetLobbyData(lobby, key);
        }

        /// <summary>
        /// Writes the lobby data if this machine hosts and the value changed.
        /// </summary>
        private void SetData(string key, string value)
        {
            if (IsHost && GetData(key) != value)
            {
                SteamMatchmaking.SetLobbyData(lobby, key, value);
            }
        }

        /// <summary>
        /// Raises OnVoiceAvailable with the voice recorded since the last frame, if any.
        /// </summary>
        private void UpdateVoice()
        {
            uint available;
            if (SteamUser.GetAvailableVoice(out available) != EVoiceResult.k_EVoiceResultOK || available == 0)
            {
                return;
            }

            byte[] data = new byte[available];
            uint written;
            Action<byte[], uint> handler = OnVoiceAvailable;
            if (SteamUser.GetVoice(true, data, available, out written) == EVoiceResult.k_EVoiceResultOK && handler != null)
            {
                handler(data, written);
            }
        }

        private void Left()
        {
            left = true;
            transport = null;
            properties.Dispose();

            if (recordingVoice)
            {
                SteamUser.StopVoiceRecording();
                recordingVoice = false;
            }
            foreach (AudioSource source in voiceSources.Values)
            {
                if (source != null)
                {
                    UnityEngine.Object.Destroy(source.gameObject);
                }
            }
            voiceSources.Clear();

            Action<ISession> handler = OnLeave;
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
