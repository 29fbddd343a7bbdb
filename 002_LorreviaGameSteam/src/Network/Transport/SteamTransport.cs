/*
 * Carries UNET's NetworkManager traffic over Steam peer-to-peer sessions among the members of a
 * Steam lobby. The constructor either starts a UNET host that opens no sockets, or, on a client,
 * builds a SteamNetworkConnection to the lobby owner and gives it to UNET as an external client.
 * Update must be called regularly. Each call refreshes the host's member list, flushes UNET
 * channels, drops connections whose users left or whose session died, routes incoming packets to
 * the matching connection, and exchanges ping probes on two reserved Steam channels. Incoming
 * session requests are accepted only on the host and only from lobby members.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using Lorrevia.Game.Network.Transport;
namespace Lorrevia.Game.Steam.Network.Transport
{
	public static class SteamTransportHelper
	{
		private static int nextConnectionId;

		/// <summary>
		/// Initializes a connection built outside UNET's sockets, using an id taken from a static
		/// counter shared by every transport in the process; ids start at 1.
		/// </summary>
		public static void ForceInitialize(this NetworkConnection conn, HostTopology topology)
		{
			int connectionId = (nextConnectionId += 1);
			conn.Initialize("steam", connectionId, connectionId, topology);
		}
	}
	public class SteamTransport : IDisposable, ITransport
	{
		private const float PING_INTERVAL = 5f;
		public const float MAX_PING = 2f;
		/// <summary>
		/// Steam channels for ping probes (1024) and their echoes (1025). ReceiveData only polls
		/// channels 0 to ChannelCount - 1.
		/// </summary>
		private const int PING_CHANNEL_PING = 1024;
		private const int PING_CHANNEL_PONG = 1025;
		private NetworkManager networkManager;
		private SteamSession session;
		private List<CSteamID> lobbyIds = new List<CSteamID>();
		private HostTopology hostTopology;
		private Callback<P2PSessionRequest_t> p2pSessionRequested;
		private float lastPingCheck;
		/// <summary>
		/// pingPacketData holds the one-byte sequence number of the current probe; pingPacketData2
		/// is the receive buffer for both probes and echoes.
		/// </summary>
		private byte[] pingPacketData = new byte[1];
		private byte[] pingPacketData2 = new byte[1];
		public NetworkManager NetworkManager
		{
			get
			{
				return this.networkManager;
			}
		}

		public SteamTransport(NetworkManager nm, SteamSession session)
		{
			this.networkManager = nm;
			this.session = session;
			this.p2pSessionRequested = Callback<P2PSessionRequest_t>.Create(OnP2PSessionRequested);
			// With dontListen set, UNET opens no sockets, so every remote peer must join through
			// AddExternalConnection. The topology is taken from the started server so that later
			// peer connections share it.
			if (session.IsHost)
			{
				NetworkServer.dontListen = true;
				nm.StartHost();
				this.hostTopology = NetworkServer.hostTopology;
				return;
			}
			this.hostTopology = new HostTopology(nm.connectionConfig, nm.maxConnections);
			// Any earlier session with the owner is closed first, so the new connection does not
			// reuse a leftover session.
			SteamNetworking.CloseP2PSessionWithUser(session.LobbyOwner);
			NetworkConnection networkConnection = this.CreateP2PConnectionWithPeer(session.LobbyOwner);
			NetworkClient networkClient = new NetworkClient(networkConnection);
			networkClient.SetNetworkConnectionClass<SteamNetworkConnection>();
			nm.UseExternalClient(networkClient);
		}

		/// <summary>
		/// Closes the session with every current lobby member, then releases the callback so no
		/// further session requests reach this object.
		/// </summary>
		public void Dispose()
		{
			if (this.session != null)
			{
				int numLobbyMembers = SteamMatchmaking.GetNumLobbyMembers(this.session.Lobby);
				for (int i = 0; i < numLobbyMembers; i++)
				{
					CSteamID lobbyMemberByIndex = SteamMatchmaking.GetLobbyMemberByIndex(this.session.Lobby, i);
					SteamNetworking.CloseP2PSessionWithUser(lobbyMemberByIndex);
				}
				this.session = null;
			}
			if (this.p2pSessionRequested != null)
			{
				this.p2pSessionRequested.Dispose();
				this.p2pSessionRequested = null;
			}
		}

		private void OnP2PSessionRequested(P2PSessionRequest_t pCallback)
		{
			Debug.Log("P2P session request received");
			CSteamID steamIDRemote = pCallback.m_steamIDRemote;
			// Clients ignore session requests, and the host leaves requests from non-members
			// unanswered.
			if (NetworkServer.active && this.IsMemberInSteamLobby(steamIDRemote))
			{
				Debug.Log("P2P connection accepted");
				SteamNetworking.AcceptP2PSessionWithUser(steamIDRemote);
				NetworkConnection networkConnection = this.CreateP2PConnectionWithPeer(steamIDRemote);
				NetworkServer.AddExternalConnection(networkConnection);
			}
		}

		public void RemoveConnection(NetworkConnection nc)
		{
			if (nc is SteamNetworkConnection)
			{
				SteamNetworkConnection steamNetworkConnection = nc as SteamNetworkConnection;
				SteamNetworking.CloseP2PSessionWithUser(steamNetworkConnection.SteamId);
			}
		}

		/// <summary>
		/// Linear scan over the current members, comparing raw 64-bit IDs.
		/// </summary>
		public bool IsMemberInSteamLobby(CSteamID steamUser)
		{
			int numLobbyMembers = SteamMatchmaking.GetNumLobbyMembers(this.session.Lobby);
			for (int i = 0; i < numLobbyMembers; i++)
			{
				CSteamID lobbyMemberByIndex = SteamMatchmaking.GetLobbyMemberByIndex(this.session.Lobby, i);
				if (lobbyMemberByIndex.m_SteamID == steamUser.m_SteamID)
				{
					return true;
				}
			}
			return false;
		}

		public bool IsConnectedToUNETServer()
		{
			// On the host, the client connection only needs to exist; on a client, it must also
			// report isConnected.
			return this.networkManager != null && this.networkManager.client != null && this.networkManager.client.connection != null && (NetworkServer.active || this.networkManager.client.connection.isConnected);
		}

		/// <summary>
		/// Sends out messages that UNET has buffered; null entries in the server's connection list
		/// are skipped.
		/// </summary>
		private void FlushChannels()
		{
			if (NetworkServer.active)
			{
				ReadOnlyCollection<NetworkConnection> connections = NetworkServer.connections;
				for (int i = 0; i < connections.Count; i++)
				{
					NetworkConnection networkConnection = connections[i];
					if (networkConnection != null)
					{
						networkConnection.FlushChannels();
					}
				}
				return;
			}
			this.networkManager.client.connection.FlushChannels();
		}

		/// <summary>
		/// Rebuilt on each host tick before CheckDisconnections and ReceiveData read it; on a
		/// client this list is never filled.
		/// </summary>
		private void UpdateLobbyIds()
		{
			this.lobbyIds.Clear();
			int numLobbyMembers = SteamMatchmaking.GetNumLobbyMembers(this.session.Lobby);
			for (int i = 0; i < numLobbyMembers; i++)
			{
				CSteamID lobbyMemberByIndex = SteamMatchmaking.GetLobbyMemberByIndex(this.session.Lobby, i);
				this.lobbyIds.Add(lobbyMemberByIndex);
			}
		}

		/// <summary>
		/// On the host, a peer is dropped when its ID is gone from lobbyIds, or when Steam reports
		/// its session as neither active nor connecting. The Disconnect handler runs before the
		/// connection is removed. On a client, only the session with the lobby owner is checked,
		/// and only Disconnect is raised.
		/// </summary>
		private void CheckDisconnections()
		{
			if (NetworkServer.active)
			{
				ReadOnlyCollection<NetworkConnection> connections = NetworkServer.connections;
				for (int i = 0; i < connections.Count; i++)
				{
					SteamNetworkConnection steamNetworkConnection = connections[i] as SteamNetworkConnection;
					if (!object.Equals(steamNetworkConnection, null))
					{
						if (!this.lobbyIds.Contains(steamNetworkConnection.SteamId))
						{
							Debug.LogWarning("User " + SteamFriends.GetFriendPersonaName(steamNetworkConnection.SteamId) + " no longer in the lobby, removing");
							steamNetworkConnection.InvokeHandlerNoData(MsgType.Disconnect);
							SteamNetworking.CloseP2PSessionWithUser(steamNetworkConnection.SteamId);
							NetworkServer.RemoveExternalConnection(steamNetworkConnection.connectionId);
						}
						else
						{
							P2PSessionState_t p2PSessionState_t;
							if (SteamNetworking.GetP2PSessionState(steamNetworkConnection.SteamId, out p2PSessionState_t) && p2PSessionState_t.m_bConnectionActive == 0 && p2PSessionState_t.m_bConnecting == 0)
							{
								Debug.LogWarning(string.Concat(new object[]
								{
									"Connection no longer active, removing ",
									steamNetworkConnection.connectionId,
									" ",
									SteamFriends.GetFriendPersonaName(steamNetworkConnection.SteamId)
								}));
								steamNetworkConnection.InvokeHandlerNoData(MsgType.Disconnect);
								NetworkServer.RemoveExternalConnection(steamNetworkConnection.connectionId);
							}
						}
					}
				}
			}
			else
			{
				P2PSessionState_t p2PSessionState_t2;
				if (SteamNetworking.GetP2PSessionState(this.session.LobbyOwner, out p2PSessionState_t2) && p2PSessionState_t2.m_bConnectionActive == 0 && p2PSessionState_t2.m_bConnecting == 0)
				{
					Debug.LogWarning("Connection no longer active, disconnecting");
					this.networkManager.client.connection.InvokeHandlerNoData(MsgType.Disconnect);
				}
			}
		}

		/// <summary>
		/// The order matters: lobbyIds must be fresh before CheckDisconnections and ReceiveData
		/// consult it.
		/// </summary>
		public void Update()
		{
			if (!this.IsConnectedToUNETServer())
			{
				return;
			}
			if (NetworkServer.active)
			{
				this.UpdateLobbyIds();
			}
			this.FlushChannels();
			this.CheckDisconnections();
			this.ReceiveData();
			this.UpdatePing();
		}

		private void ReceiveData()
		{
			// Drains each Steam channel whose number matches a UNET channel index. Every packet
			// gets a new buffer because that array is handed on to TransportReceive.
			int channelCount = this.networkManager.connectionConfig.ChannelCount;
			for (int i = 0; i < channelCount; i++)
			{
				uint packetSize;
				while (SteamNetworking.IsP2PPacketAvailable(out packetSize, i))
				{
					byte[] data = new byte[packetSize];
					CSteamID csteamID;
					if (SteamNetworking.ReadP2PPacket(data, packetSize, out packetSize, out csteamID, i))
					{
						NetworkConnection networkConnection;
						if (NetworkServer.active)
						{
							networkConnection = this.GetClient(csteamID);
							// Unknown sender on the host: a non-member has its session closed and
							// the packet dropped. A member whose session is still active gets a
							// new connection, which receives the packet. Any other packet is
							// dropped.
							if (networkConnection == null)
							{
								if (!this.lobbyIds.Contains(csteamID))
								{
									Debug.Log("P2P connection from an user outside the lobby. Closing.");
									SteamNetworking.CloseP2PSessionWithUser(csteamID);
									continue;
								}
								P2PSessionState_t p2PSessionState_t;
								if (SteamNetworking.GetP2PSessionState(csteamID, out p2PSessionState_t) && Convert.ToBoolean(p2PSessionState_t.m_bConnectionActive))
								{
									Debug.Log("P2P connection is still established. Resetting.");
									networkConnection = this.CreateP2PConnectionWithPeer(csteamID);
									SteamNetworking.AcceptP2PSessionWithUser(csteamID);
									NetworkServer.AddExternalConnection(networkConnection);
								}
							}
						}
						else
						{
							// Returns instead of continuing, so the remaining packets stay queued
							// for a later tick.
							if (this.networkManager.client == null)
							{
								return;
							}
							networkConnection = this.networkManager.client.connection;
							// While the client connection is not ready, Connect is raised before
							// the packet is delivered.
							if (!networkConnection.isReady)
							{
								networkConnection.InvokeHandlerNoData(MsgType.Connect);
							}
						}
						if (networkConnection != null)
						{
							networkConnection.TransportReceive(data, Convert.ToInt32(packetSize), i);
						}
					}
				}
			}
		}

		/// <summary>
		/// Every 5 seconds the host probes each Steam connection, or the client probes its
		/// connection to the owner, with a one-byte sequence number that wraps from 255 to 0. Peers
		/// echo the byte back on 1025. A matching echo sets ping to the time since the probe; for
		/// example, probe 7 sent at 100.0 and read at 100.08 gives 0.08. A stale echo sets ping to
		/// 2.
		/// </summary>
		private void UpdatePing()
		{
			// Read once per call, so the measured ping has the granularity of the Update tick.
			float realtimeSinceStartup = Time.realtimeSinceStartup;
			if (realtimeSinceStartup - this.lastPingCheck > 5f)
			{
				this.lastPingCheck = realtimeSinceStartup;
				this.pingPacketData[0]++;
				if (NetworkServer.active)
				{
					ReadOnlyCollection<NetworkConnection> connections = NetworkServer.connections;
					for (int i = 0; i < connections.Count; i++)
					{
						NetworkConnection networkConnection = connections[i];
						if (networkConnection is SteamNetworkConnection)
						{
							SteamNetworkConnection steamNetworkConnection = networkConnection as SteamNetworkConnection;
							SteamNetworking.SendP2PPacket(steamNetworkConnection.SteamId, this.pingPacketData, 1u, EP2PSend.k_EP2PSendUnreliableNoDelay, 1024);
						}
					}
				}
				else
				{
					SteamNetworkConnection steamNetworkConnection2 = this.networkManager.client.connection as SteamNetworkConnection;
					SteamNetworking.SendP2PPacket(steamNetworkConnection2.SteamId, this.pingPacketData, 1u, EP2PSend.k_EP2PSendUnreliableNoDelay, 1024);
				}
			}
			uint packetSize;
			while (SteamNetworking.IsP2PPacketAvailable(out packetSize, 1025))
			{
				CSteamID steamID;
				if (SteamNetworking.ReadP2PPacket(this.pingPacketData2, 1u, out packetSize, out steamID, 1025))
				{
					SteamNetworkConnection steamNetworkConnection3;
					if (NetworkServer.active)
					{
						steamNetworkConnection3 = (this.GetClient(steamID) as SteamNetworkConnection);
					}
					else
					{
						steamNetworkConnection3 = (this.networkManager.client.connection as SteamNetworkConnection);
					}
					if (!object.Equals(steamNetworkConnection3, null))
					{
						if (this.pingPacketData2[0] == this.pingPacketData[0])
						{
							steamNetworkConnection3.SetPing(realtimeSinceStartup - this.lastPingCheck);
						}
						else
						{
							steamNetworkConnection3.SetPing(2f);
						}
					}
				}
			}
			// Answers other peers' probes by echoing the byte unchanged on the echo channel.
			while (SteamNetworking.IsP2PPacketAvailable(out packetSize, 1024))
			{
				CSteamID steamID2;
				if (SteamNetworking.ReadP2PPacket(this.pingPacketData2, 1u, out packetSize, out steamID2, 1024))
				{
					SteamNetworking.SendP2PPacket(steamID2, this.pingPacketData2, 1u, EP2PSend.k_EP2PSendUnreliableNoDelay, 1025);
				}
			}
		}

		public NetworkConnection CreateP2PConnectionWithPeer(CSteamID peer)
		{
			Debug.Log("Sending P2P acceptance message and creating remote client reference for UNET server");
			// An empty reliable packet on channel 0 opens the session from this side; a client's
			// packet to the owner raises the host's session request.
			SteamNetworking.SendP2PPacket(peer, null, 0u, EP2PSend.k_EP2PSendReliable, 0);
			SteamNetworkConnection steamNetworkConnection = new SteamNetworkConnection(peer, this);
			// Initialized with the shared topology before UNET receives the connection.
			steamNetworkConnection.ForceInitialize(this.hostTopology);
			return steamNetworkConnection;
		}

		public NetworkConnection GetClient(CSteamID steamId)
		{
			// The host's own ID maps to the first server connection, which is the host's local
			// client connection.
			if (steamId.m_SteamID == SteamUser.GetSteamID().m_SteamID && NetworkServer.active && NetworkServer.connections.Count > 0)
			{
				return NetworkServer.connections[0];
			}
			for (int i = 0; i < NetworkServer.connections.Count; i++)
			{
				SteamNetworkConnection steamNetworkConnection = NetworkServer.connections[i] as SteamNetworkConnection;
				if (!object.Equals(steamNetworkConnection, null) && steamNetworkConnection.SteamId.m_SteamID == steamId.m_SteamID)
				{
					return steamNetworkConnection;
				}
			}
			return null;
		}
	}
}
