using Steamworks;

namespace Lorrevia.Game.Steam
{
    /// <summary>
    /// Provides access to external friend gamers (players different to local).
    /// </summary>
    public class SteamFriendGamer : SteamGamer, IFriendGamer
    {
        /// <summary>
        /// Takes the persona name the friends list knows for this id.
        /// </summary>
        public SteamFriendGamer(CSteamID steamID)
            : base(SteamFriends.GetFriendPersonaName(steamID), steamID)
        {
        }
    }
}
