// Steam SDK stand-in: P2P packets within the process; only the local user receives, others never answer.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamNetworking
    {
        private const uint MaxUnreliableSize = 1200;
        private const uint MaxReliableSize = 1024 * 1024;

        private sealed class Packet
        {
            public CSteamID From;
            public byte[] Data;
        }

        private static readonly object sync = new object();
        private static readonly Dictionary<int, Queue<Packet>> inbox = new Dictionary<int, Queue<Packet>>();
        private static readonly Dictionary<ulong, P2PSessionState_t> sessions = new Dictionary<ulong, P2PSessionState_t>();

        /// <summary>
        /// Sends a packet (null data with size 0 only opens the session). To the local user it arrives
        /// at once; no other user is in the process, so such a session stays connecting until the next
        /// RunCallbacks and then ends with a timeout.
        /// </summary>
        public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
        {
            bool unreliable = eP2PSendType == EP2PSend.k_EP2PSendUnreliable || eP2PSendType == EP2PSend.k_EP2PSendUnreliableNoDelay;
            if (!SteamState.Initialized || steamIDRemote == CSteamID.Nil || (pubData == null ? cubData != 0 : cubData > pubData.Length)
                || cubData > (unreliable ? MaxUnreliableSize : MaxReliableSize))
            {
                return false;
            }
            lock (sync)
            {
                if (steamIDRemote == SteamState.LocalUser)
                {
                    sessions[steamIDRemote.m_SteamID] = new P2PSessionState_t { m_bConnectionActive = 1 };
                    byte[] data = new byte[cubData];
                    if (cubData > 0)
                    {
                        Array.Copy(pubData, data, (int)cubData);
                    }
                    Queue<Packet> queue;
                    if (!inbox.TryGetValue(nChannel, out queue))
                    {
                        queue = new Queue<Packet>();
                        inbox[nChannel] = queue;
                    }
                    queue.Enqueue(new Packet { From = steamIDRemote, Data = data });
                    return true;
                }
                P2PSessionState_t state;
                if (!sessions.TryGetValue(steamIDRemote.m_SteamID, out state) || (state.m_bConnectionActive == 0 && state.m_bConnecting == 0))
                {
                    sessions[steamIDRemote.m_SteamID] = new P2PSessionState_t { m_bConnecting = 1 };
                    Dispatcher.Enqueue(() => TimeOut(steamIDRemote));
                }
            }
            return true;
        }

        private static void TimeOut(CSteamID steamIDRemote)
        {
            lock (sync)
            {
                P2PSessionState_t state;
                if (sessions.TryGetValue(steamIDRemote.m_SteamID, out state) && state.m_bConnecting != 0)
                {
                    // Only the state is cleared. No P2PSessionConnectFail_t is posted, whereas
                    // Steam sends one when a session with the user cannot be made.
                    sessions[steamIDRemote.m_SteamID] = new P2PSessionState_t();
                }
            }
        }

        public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0)
        {
            lock (sync)
            {
                Queue<Packet> queue;
                if (inbox.TryGetValue(nChannel, out queue) && queue.Count > 0)
                {
                    pcubMsgSize = (uint)queue.Peek().Data.Length;
                    return true;
                }
            }
            pcubMsgSize = 0;
            return false;
        }

        /// <summary>Takes the next packet of the channel; a buffer too small gets the start of it.</summary>
        public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
        {
            pcubMsgSize = 0;
            psteamIDRemote = CSteamID.Nil;
            lock (sync)
            {
                Queue<Packet> queue;
                if (!inbox.TryGetValue(nChannel, out queue) || queue.Count == 0)
                {
                    return false;
                }
                Packet packet = queue.Dequeue();
                int size = (int)Math.Min(Math.Min(cubDest, (uint)packet.Data.Length), pubDest != null ? (uint)pubDest.Length : 0u);
                Array.Copy(packet.Data, pubDest ?? new byte[0], size);
                pcubMsgSize = (uint)size;
                psteamIDRemote = packet.From;
                return true;
            }
        }

        /// <summary>Accepts a user's session; false when there is none with that user.</summary>
        public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
        {
            lock (sync)
            {
                return sessions.ContainsKey(steamIDRemote.m_SteamID);
            }
        }

        /// <summary>Ends the session and drops the user's unread packets.</summary>
        public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
        {
            lock (sync)
            {
                foreach (int channel in new List<int>(inbox.Keys))
                {
                    Queue<Packet> kept = new Queue<Packet>();
                    foreach (Packet packet in inbox[channel])
                    {
                        if (packet.From != steamIDRemote)
                        {
                            kept.Enqueue(packet);
                        }
                    }
                    inbox[channel] = kept;
                }
                return sessions.Remove(steamIDRemote.m_SteamID);
            }
        }

        public static bool GetP2PSessionState(CSteamID steamIDRemote, out P2PSessionState_t pConnectionState)
        {
            lock (sync)
            {
                return sessions.TryGetValue(steamIDRemote.m_SteamID, out pConnectionState);
            }
        }

        internal static void Reset()
        {
            lock (sync)
            {
                inbox.Clear();
                sessions.Clear();
            }
        }
    }
}
