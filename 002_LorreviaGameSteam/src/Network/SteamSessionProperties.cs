/*
 * Mirrors eight optional integer slots into the key/value data of a Steam lobby, using the slot
 * index as text for the key. A non-owner rebuilds its slots from the lobby whenever Steam reports
 * a successful data update for this lobby. The owner writes through the indexer, which sends each
 * changed slot to the lobby or deletes its key. The lobby constructor reads slots from the lobby,
 * while SetLobby pushes the local slots into it. Both subscribe to the shared lobby-data event,
 * and Dispose removes that subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Game.Network;
using Lorrevia.Utils;
using Steamworks;
using UnityEngine;
namespace Lorrevia.Game.Steam.Network
{
	public class SteamSessionProperties : ISessionProperties, IEnumerable<int?>, IEnumerable, IDisposable
	{
		private CSteamID lobby;
		/// <summary>
		/// The parameterless constructor fills this with eight nulls, and nothing adds or removes
		/// entries afterwards; a null entry means the slot has no lobby key.
		/// </summary>
		protected List<int?> values = new List<int?>(8);
		public CSteamID Lobby
		{
			get
			{
				return this.lobby;
			}
		}

		/// <summary>
		/// Chains to the parameterless constructor first so that all eight slots exist before
		/// UpdateData writes to them by index.
		/// </summary>
		public SteamSessionProperties(CSteamID lobby) : this()
		{
			this.lobby = lobby;
			SteamNetworkInterface.Instance.OnLobbyDataUpdated += lobby_LobbyDataUpdated;
			UpdateData();
		}

		public SteamSessionProperties()
		{
			for (int i = 0; i < 8; i++)
			{
				this.values.Add(null);
			}
		}

		/// <summary>
		/// Copies local slots out to the lobby instead of reading from it; each call adds another
		/// handler subscription.
		/// </summary>
		public void SetLobby(CSteamID lobby)
		{
			this.lobby = lobby;
			SteamNetworkInterface.Instance.OnLobbyDataUpdated += lobby_LobbyDataUpdated;
			UpdateLobby();
		}

		private void lobby_LobbyDataUpdated(LobbyDataUpdate_t args)
		{
			if (args.m_ulSteamIDLobby != (ulong)this.lobby)
			{
				return;
			}
			if (args.m_bSuccess == 0)
			{
				return;
			}
			// Only non-owners reload; the owner's slots change through the indexer instead.
			if (SteamMatchmaking.GetLobbyOwner(this.lobby) != SteamUser.GetSteamID())
			{
				this.UpdateData();
			}
		}

		/// <summary>
		/// All slots are cleared first, so a key missing from the lobby reads as null afterwards.
		/// For example, key "3" with value "12" sets slot 3 to 12, and a key whose parsed index
		/// falls outside 0–7 is skipped.
		/// </summary>
		private void UpdateData()
		{
			for (int i = 0; i < 8; i++)
			{
				this.values[i] = null;
			}
			int lobbyDataCount = SteamMatchmaking.GetLobbyDataCount(this.lobby);
			for (int j = 0; j < lobbyDataCount; j++)
			{
				try
				{
					string key = string.Empty;
					string value = string.Empty;
					// Key and value are each read into a 64-character buffer.
					SteamMatchmaking.GetLobbyDataByIndex(this.lobby, j, out key, 64, out value, 64);
					int index = GameMath.ParseInt(key, -1);
					if (index >= 0 && index < 8)
					{
						this.values[index] = new int?(GameMath.ParseInt(value));
					}
				}
				catch (ArgumentOutOfRangeException)
				{
				}
			}
		}

		private void UpdateLobby()
		{
			// Does nothing until a lobby is bound; null slots are not written, so any keys already
			// in the lobby for them stay.
			if (!(this.lobby != CSteamID.Nil))
			{
				return;
			}
			for (int i = 0; i < 8; i++)
			{
				if (this.values[i].HasValue)
				{
					SteamMatchmaking.SetLobbyData(this.lobby, GameMath.IntToString(i), GameMath.IntToString(this.values[i].Value));
				}
			}
		}

		/// <summary>
		/// Raw write of any key, allowed only for the owner. A null value is stored as an empty
		/// string, and each failure is logged and returns false.
		/// </summary>
		public bool SetLobbyData(string id, string value)
		{
			if (this.lobby == CSteamID.Nil)
			{
				Debug.LogError("No lobby available!");
				return false;
			}
			if (SteamMatchmaking.GetLobbyOwner(this.lobby) != SteamUser.GetSteamID())
			{
				Debug.LogError("Not the lobby owner! " + SteamMatchmaking.GetLobbyOwner(this.lobby) + " - " + SteamUser.GetSteamID());
				return false;
			}
			Debug.Log("Setting lobby data: " + id + " - " + value);
			if (value == null)
			{
				value = string.Empty;
			}
			if (!SteamMatchmaking.SetLobbyData(this.lobby, id, value))
			{
				Debug.LogError("Error Setting lobby data!");
				return false;
			}
			return true;
		}

		public string GetLobbyData(string id)
		{
			if (this.lobby == CSteamID.Nil)
			{
				return string.Empty;
			}
			return SteamMatchmaking.GetLobbyData(this.lobby, id);
		}

		/// <summary>
		/// Asks Steam to fetch this lobby's data; the result arrives later as a lobby data update
		/// event.
		/// </summary>
		public void RefreshData()
		{
			if (this.lobby != CSteamID.Nil)
			{
				SteamMatchmaking.RequestLobbyData(this.lobby);
			}
		}

		public int Count
		{
			get
			{
				return this.values.Count;
			}
		}

		/// <summary>
		/// An out-of-range read returns null instead of throwing.
		/// </summary>
		public int? this[int index]
		{
			get
			{
				if (index < 0 || index >= this.values.Count)
				{
					return null;
				}
				return this.values[index];
			}
			set
			{
				// Throws when a non-owner writes; with no lobby bound, the ownership check is
				// skipped.
				if (this.lobby != CSteamID.Nil && SteamMatchmaking.GetLobbyOwner(this.lobby) != SteamUser.GetSteamID())
				{
					throw new Exception("A client can't change the session properties" + this.lobby + " - " + SteamUser.GetSteamID() + " - " + SteamMatchmaking.GetLobbyOwner(this.lobby));
				}
				if (index < 0 || index >= this.values.Count)
				{
					return;
				}
				int? current = this.values[index];
				int? requested = value;
				// Returns early when nothing changed, comparing both HasValue and the value, so
				// null to null or 5 to 5 sends nothing to Steam.
				if (!(current.GetValueOrDefault() != requested.GetValueOrDefault() || !(current.HasValue == requested.HasValue)))
				{
					return;
				}
				this.values[index] = value;
				if (value.HasValue)
				{
					SteamMatchmaking.SetLobbyData(this.lobby, GameMath.IntToString(index), GameMath.IntToString(value.Value));
				}
				else
				{
					// Null deletes the key instead of writing a value, which matches UpdateData
					// reading a missing key as null.
					SteamMatchmaking.DeleteLobbyData(this.lobby, GameMath.IntToString(index));
				}
			}
		}

		public IEnumerator<int?> GetEnumerator()
		{
			return this.values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.values.GetEnumerator();
		}

		public void Dispose()
		{
			if (SteamNetworkInterface.Instance != null)
			{
				SteamNetworkInterface.Instance.OnLobbyDataUpdated -= lobby_LobbyDataUpdated;
			}
		}
	}
}
