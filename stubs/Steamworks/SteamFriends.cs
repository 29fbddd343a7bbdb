// Steam SDK stand-in: the local user's name, an empty friend list, rich presence, no overlay.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamFriends
    {
        private const int MaxRichPresenceKeys = 20;
        private const int MaxRichPresenceKeyLength = 64;
        private const int MaxRichPresenceValueLength = 256;

        private static readonly Dictionary<string, string> richPresence = new Dictionary<string, string>();

        /// <summary>The local user's name: the USER environment variable, or "Player".</summary>
        public static string GetPersonaName()
        {
            return SteamState.PersonaName;
        }

        /// <summary>The local user's name; other users are unknown.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return steamIDFriend == SteamState.LocalUser ? SteamState.PersonaName : "[unknown]";
        }

        /// <summary>The local user has no friends in the stand-in.</summary>
        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return 0;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return CSteamID.Nil;
        }

        /// <summary>Avatar image handles; 0 means the user has no avatar, as for everyone here.</summary>
        public static int GetSmallFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }

        public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }

        /// <summary>Sets (or with an empty value removes) a rich presence key of the local user.</summary>
        public static bool SetRichPresence(string pchKey, string pchValue)
        {
            if (string.IsNullOrEmpty(pchKey) || pchKey.Length > MaxRichPresenceKeyLength
                || (pchValue != null && pchValue.Length > MaxRichPresenceValueLength))
            {
                return false;
            }
            lock (richPresence)
            {
                if (string.IsNullOrEmpty(pchValue))
                {
                    richPresence.Remove(pchKey);
                    return true;
                }
                if (!richPresence.ContainsKey(pchKey) && richPresence.Count >= MaxRichPresenceKeys)
                {
                    return false;
                }
                richPresence[pchKey] = pchValue;
                return true;
            }
        }

        public static void ClearRichPresence()
        {
            lock (richPresence)
            {
                richPresence.Clear();
            }
        }

        /// <summary>A rich presence value of the local user, as set; empty for other users and unset keys.</summary>
        public static string GetFriendRichPresence(CSteamID steamIDFriend, string pchKey)
        {
            string value;
            lock (richPresence)
            {
                return steamIDFriend == SteamState.LocalUser && pchKey != null && richPresence.TryGetValue(pchKey, out value) ? value : string.Empty;
            }
        }

        /// <summary>There is no overlay, so the overlay calls do nothing.</summary>
        public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID)
        {
        }

        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
        }

        public static void ActivateGameOverlayToWebPage(string pchURL)
        {
        }
    }
}
