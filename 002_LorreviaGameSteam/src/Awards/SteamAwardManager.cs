// Makers' Steam layer: awards kept by Steam as achievements.
using System.Collections.Generic;

using UnityEngine;

using Steamworks;
using Lorrevia.Game.Awards;

namespace Lorrevia.Game.Steam.Awards
{
    /// <summary>
    /// Unlocks the achievements of the local Steam user, by award name. Steam takes them only once
    /// the user's stats have come back from RequestUserStats, so unlocks made before are kept here
    /// and applied, and saved if asked, when they arrive.
    /// </summary>
    public class SteamAwardManager : AwardManager
    {
        private readonly List<string> pending = new List<string>();
        private bool savePending;

        /// <summary>
        /// Sets the singleton; the stats arriving later are taken from the platform interface.
        /// </summary>
        public static void Init()
        {
            SteamAwardManager manager = new SteamAwardManager();
            instance = manager;

            if (SteamPlatformInterface.Instance != null)
            {
                SteamPlatformInterface.Instance.OnUserStatsReceived += manager.UserStatsReceived;
            }
        }

        /// <summary>
        /// Steam keeps one account, so every player index unlocks for the local user.
        /// </summary>
        public override void UnlockAward(PlayerIndex who, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            if (!Apply(name) && !pending.Contains(name))
            {
                pending.Add(name);
            }
        }

        /// <summary>
        /// Stores the achievements on Steam, or as soon as they have arrived.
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
        /// Sets the achievement on Steam; false while Steam can't take it yet.
        /// </summary>
        private static bool Apply(string name)
        {
            bool achieved;
            if (!SteamUserStats.GetAchievement(name, out achieved))
            {
                return false;
            }

            if (!achieved)
            {
                Debug.Log("[Steam] Unlocking achievement " + name);
                SteamUserStats.SetAchievement(name);
            }

            return true;
        }

        private void FlushPending()
        {
            pending.RemoveAll(Apply);
        }

        private void UserStatsReceived(UserStatsReceived_t args)
        {
            if (args.m_eResult != EResult.k_EResultOK || args.m_steamIDUser != SteamUser.GetSteamID())
            {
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
