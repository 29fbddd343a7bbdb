// Makers' Steam layer: a Steam account seen as a gamer.
using System.Collections.Generic;

using UnityEngine;

using Steamworks;

namespace Lorrevia.Game.Steam
{
    /// <summary>
    /// A Steam account: its persona name, its id and its avatar.
    /// </summary>
    public class SteamGamer : IGamer
    {
        private readonly string gamertag;
        private readonly CSteamID steamID;
        private readonly Dictionary<GamerTextureSize, Texture> textures = new Dictionary<GamerTextureSize, Texture>();

        /// <param name="gamertag">Persona name, as Steam knew it when the gamer was made.</param>
        /// <param name="steamID">Id of the account.</param>
        public SteamGamer(string gamertag, CSteamID steamID)
        {
            this.gamertag = gamertag;
            this.steamID = steamID;
        }

        public CSteamID SteamID
        {
            get { return steamID; }
        }

        public string Gamertag
        {
            get { return gamertag; }
        }

        /// <summary>
        /// The 64-bit Steam id in decimal, as WriteGamer stores it.
        /// </summary>
        public string UniqueId
        {
            get { return steamID.ToString(); }
        }

        /// <summary>
        /// The avatar at the size (Small 32x32, Size64 the medium 64x64), kept once read; null
        /// while Steam has no image for the account.
        /// </summary>
        public Texture GetTexture(GamerTextureSize size)
        {
            Texture texture;
            if (textures.TryGetValue(size, out texture))
            {
                return texture;
            }

            int image = size == GamerTextureSize.Small
                ? SteamFriends.GetSmallFriendAvatar(steamID)
                : SteamFriends.GetMediumFriendAvatar(steamID);

            // 0: no avatar set; -1: still loading, asked again on the next call.
            if (image <= 0)
            {
                return null;
            }

            texture = SteamPlatformInterface.GetSteamImageAsTexture2D(image);
            if (texture != null)
            {
                textures[size] = texture;
            }

            return texture;
        }
    }
}
