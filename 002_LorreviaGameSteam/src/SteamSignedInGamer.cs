/*
 * Represents the one local Steam user. The constructor takes the current account's persona name
 * and Steam ID, and the instance keeps a player slot and an optional main gamepad chosen by the
 * game. Online permission is read live from Steam's logon state, and friend queries walk Steam's
 * immediate friends list.
 */
using System.Collections.Generic;

using Steamworks;
using Lorrevia.Game.Steam;

namespace Lorrevia.Game.Steam
{
    // Because in Steam there is only one account for each player id, and there is
    // no users on the same console, we only manage one local user.
    /// <summary>
    /// Provides an object representing a signed in SteamGamer.
    /// </summary>
    public class SteamSignedInGamer : SteamGamer, ISignedInGamer
    {
        /// <summary>
        /// Player slot this account occupies, fixed at construction.
        /// </summary>
        private PlayerIndex playerIndex;

        /// <summary>
        /// Null until SetMainGamepad is called, and null again after ClearMainGamepad.
        /// </summary>
        private GamepadIndex? mainGamepad;

        public SteamSignedInGamer(PlayerIndex playerIndex)
            : base(SteamFriends.GetPersonaName(), SteamUser.GetSteamID())
        {
            this.playerIndex = playerIndex;
        }

        public GamepadIndex? MainGamepad
        {
            get
            {
                return mainGamepad;
            }
        }

        public void ClearMainGamepad()
        {
            mainGamepad = null;
        }

        public void SetMainGamepad(GamepadIndex gamepadIndex)
        {
            mainGamepad = gamepadIndex;
        }

        public PlayerIndex PlayerIndex
        {
            get
            {
                return playerIndex;
            }
        }

        /// <summary>
        /// Every gamepad counts as paired with this account.
        /// </summary>
        public bool IsGamepadPaired(GamepadIndex gamepadIndex)
        {
            return true;
        }

        public bool IsGuest
        {
            get
            {
                return false;
            }
        }

        public bool AllowOnlineSessions
        {
            get
            {
                return SteamUser.BLoggedOn();
            }
        }

        /// <summary>
        /// The local account counts as its own friend, and non-Steam gamers never do. Otherwise the
        /// immediate friends list is scanned one entry at a time until the ID matches.
        /// </summary>
        public bool IsFriend(IGamer gamer)
        {
            SteamGamer sGamer = gamer as SteamGamer;
            if (sGamer == null)
                return false;

            if (sGamer.SteamID == SteamID)
                return true;

            int count = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
            for (int i = 0; i < count; i++)
            {
                CSteamID setamID = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);

                if (sGamer.SteamID == setamID)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Lazy iterator: Steam is queried only when the result is enumerated, and each enumeration
        /// builds new SteamFriendGamer objects.
        /// </summary>
        public IEnumerable<IFriendGamer> GetFriends()
        {
            if (IsSignedInToService)
            {
                int count = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
                for (int i = 0; i < count; i++)
                {
                    yield return new SteamFriendGamer(SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate));
                }
            }
        }

        /// <summary>
        /// Always true, so GetFriends never skips the friends list.
        /// </summary>
        public bool IsSignedInToService
        {
            get
            {
                return true;
            }
        }
    }
}
