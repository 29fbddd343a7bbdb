/*
 * Sends the bytes of one UNET connection to a single Steam user as peer-to-peer packets, picking
 * reliable or unreliable delivery from the quality of service of the UNET channel. Ping is set
 * from outside, and CloseP2PSession ends the Steam session and clears the stored ID.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using Lorrevia.Game.Network.Transport;
namespace Lorrevia.Game.Steam.Network.Transport
{
	public class SteamNetworkConnection : NetworkConnection, ICustomTransportConnection
	{
		private CSteamID steamId;
		private SteamTransport transport;
		/// <summary>
		/// Starts at 2, the same value SteamTransport assigns when an echo carries a stale sequence
		/// number.
		/// </summary>
		private float ping = 2f;
		public CSteamID SteamId
		{
			get
			{
				return this.steamId;
			}
		}

		public float Ping
		{
			get
			{
				return this.ping;
			}
		}

		public SteamNetworkConnection()
		{
		}

		public SteamNetworkConnection(CSteamID steamId, SteamTransport transport)
		{
			this.steamId = steamId;
			this.transport = transport;
		}

		public void SetPing(float ping)
		{
			this.ping = ping;
		}

		public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
		{
			// Sending to the local user loops the bytes straight back into this connection's
			// receive path, with no Steam traffic.
			if (this.steamId.m_SteamID == SteamUser.GetSteamID().m_SteamID)
			{
				base.TransportReceive(bytes, numBytes, channelId);
				error = 0;
				return true;
			}
			EP2PSend ep2PSend = EP2PSend.k_EP2PSendReliable;
			QosType channel = this.transport.NetworkManager.connectionConfig.GetChannel((byte)channelId);
			// Every other QoS type uses reliable delivery, and the UNET channel id is reused as
			// the Steam channel number.
			if (channel == QosType.Unreliable || channel == QosType.UnreliableFragmented || channel == QosType.UnreliableSequenced)
			{
				ep2PSend = EP2PSend.k_EP2PSendUnreliable;
			}
			if (SteamNetworking.SendP2PPacket(this.steamId, bytes, (uint)numBytes, ep2PSend, channelId))
			{
				error = 0;
				return true;
			}
			Debug.LogError("Error sending packet!");
			// 1 is the only failure code this method sets.
			error = 1;
			return false;
		}

		public void CloseP2PSession()
		{
			SteamNetworking.CloseP2PSessionWithUser(this.steamId);
			this.steamId = CSteamID.Nil;
		}
	}
}
