// Makers' Steam layer: downloadable content owned through Steam.
using UnityEngine;

using Steamworks;
using Lorrevia.Game.DLC;

namespace Lorrevia.Game.Steam.DLC
{
    /// <summary>
    /// Downloadable content named by its Steam app id: owned when Steam says it is installed for
    /// the user, bought on its store page.
    /// </summary>
    public class SteamDLCManager : DLCManager
    {
        private const string StoreUrl = "https://store.steampowered.com/app/";

        public static void Init()
        {
            instance = new SteamDLCManager();
        }

        /// <summary>
        /// Whether Steam reports the content installed; an id that is no app id is not owned.
        /// </summary>
        public override bool OwnsDLC(PlayerIndex who, string id)
        {
            AppId_t appId;
            return TryParse(id, out appId) && SteamApps.BIsDlcInstalled(appId);
        }

        /// <summary>
        /// Opens the content's store page in the Steam overlay.
        /// </summary>
        public override void OpenPurchaseDLC(PlayerIndex who, string id)
        {
            AppId_t appId;
            if (!TryParse(id, out appId))
            {
                Debug.LogWarning("[Steam] Unknown DLC " + id);
                return;
            }

            SteamFriends.ActivateGameOverlayToWebPage(StoreUrl + appId.m_AppId);
        }

        private static bool TryParse(string id, out AppId_t appId)
        {
            uint value;
            if (!string.IsNullOrEmpty(id) && uint.TryParse(id.Trim(), out value) && value != 0)
            {
                appId = new AppId_t(value);
                return true;
            }

            appId = AppId_t.Invalid;
            return false;
        }
    }
}
