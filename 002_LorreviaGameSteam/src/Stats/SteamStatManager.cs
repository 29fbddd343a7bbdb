// Makers' Steam layer: player statistics kept by Steam.
using System.Collections.Generic;

using UnityEngine;

using Steamworks;
using Lorrevia.Game.Stats;

namespace Lorrevia.Game.Steam.Stats
{
    /// <summary>
    /// Counts the integer statistics of the local Steam user through SteamUserStats. Steam takes
    /// them only once the user's stats have come back from RequestUserStats, so changes made before
    /// are kept here and applied, and saved if asked, when they arrive.
    /// </summary>
    public class SteamStatManager : StatManager
    {
        private readonly Dictionary<string, int> pending = new Dictionary<string, int>();
        private bool savePending;

        /// <summary>
        /// Sets the singleton; the stats arriving later are taken from the platform interface.
        /// </summary>
        public static void Init()
        {
            SteamStatManager manager = new SteamStatManager();
            instance = manager;

            if (SteamPlatformInterface.Instance != null)
            {
                SteamPlatformInterface.Instance.OnUserStatsReceived += manager.UserStatsReceived;
            }
        }

        /// <summary>
        /// Steam keeps one account, so every player index counts for the local user.
        /// </summary>
        public override void IncStatValue(PlayerIndex who, string name, int value)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            if (!Apply(name, value))
            {
                int current;
                pending.TryGetValue(name, out current);
                pending[name] = current + value;
            }
        }

        /// <summary>
        /// Stores the stats on Steam, or as soon as they have arrived.
        /// </summary>
        public override void Save()
        {
            FlushPending();
            if (pending.Count > 0 || !SteamUserStats.StoreStats())
            {
                savePending = true;
                return;
            }

            savePending = false;
        }

        /// <summary>
        /// Adds to the stat on Steam; false while Steam can't take it yet.
        /// </summary>
        private static bool Apply(string name, int value)
        {
            int current;
            if (!SteamUserStats.GetStat(name, out current))
            {
                return false;
            }

            if (!SteamUserStats.SetStat(name, current + value))
            {
                Debug.LogWarning("[Steam] Could not set stat " + name);
            }

            return true;
        }

        private void FlushPending()
        {
            if (pending.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<string, int> change in new List<KeyValuePair<string, int>>(pending))
            {
                if (Apply(change.Key, change.Value))
                {
                    pending.Remove(change.Key);
                }
            }
        }

        private void UserStatsReceived(UserStatsReceived_t args)
        {
            if (args.m_eResult != EResult.k_EResultOK || args.m_steamIDUser != SteamUser.GetSteamID())
            {
                Debug.LogWarning("[Steam] User stats not received: " + args.m_eResult);
                return;
            }

            FlushPending();
            if (savePending)
            {
                Save();
            }
        }
    }
}
