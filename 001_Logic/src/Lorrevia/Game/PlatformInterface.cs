// Makers' framework: the platform singleton, its signed-in gamers and services.
using System;
using System.Collections.Generic;

using UnityEngine;

using Lorrevia.Game.Scores;

namespace Lorrevia.Game
{
    /// <summary>
    /// The platform the game runs on (one subclass a storefront). Keeps the singleton, the
    /// signed-in gamers by player slot and the leaderboard manager, and raises SignedIn and
    /// SignedOut when the subclass reports them.
    /// </summary>
    public abstract class PlatformInterface : IDisposable
    {
        /// <summary>
        /// Handler of a text input: whether it was submitted, who typed it and the text.
        /// </summary>
        public delegate void TextInputResult(bool submitted, PlayerIndex who, string text);

        protected static PlatformInterface instance;

        /// <summary>
        /// Set by the subclass once it has a leaderboard service.
        /// </summary>
        protected LeaderboardManager leaderboardManager;

        private readonly Dictionary<PlayerIndex, ISignedInGamer> gamers = new Dictionary<PlayerIndex, ISignedInGamer>();

        /// <param name="monoBehaviour">Any MonoBehaviour from within the game.</param>
        protected PlatformInterface(MonoBehaviour monoBehaviour)
        {
        }

        public static PlatformInterface Instance
        {
            get { return instance; }
        }

        public LeaderboardManager LeaderboardManager
        {
            get { return leaderboardManager; }
        }

        public event Action<PlayerIndex, ISignedInGamer> SignedIn;

        public event Action<PlayerIndex, ISignedInGamer> SignedOut;

        #region Gamers

        /// <summary>
        /// The signed-in gamers in player slot order; a copy, so handlers may sign gamers in or out.
        /// </summary>
        public IList<ISignedInGamer> Gamers
        {
            get
            {
                List<ISignedInGamer> list = new List<ISignedInGamer>();
                foreach (PlayerIndex who in Enum.GetValues(typeof(PlayerIndex)))
                {
                    ISignedInGamer gamer;
                    if (gamers.TryGetValue(who, out gamer))
                    {
                        list.Add(gamer);
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// The gamer signed in at the slot, or null.
        /// </summary>
        public ISignedInGamer GetGamer(PlayerIndex who)
        {
            ISignedInGamer gamer;
            gamers.TryGetValue(who, out gamer);
            return gamer;
        }

        /// <summary>
        /// The gamer that plays with the gamepad: first one whose main gamepad it is, else the first
        /// that has it paired; null if none.
        /// </summary>
        public ISignedInGamer GetGamer(GamepadIndex gamepadIndex)
        {
            IList<ISignedInGamer> list = Gamers;
            foreach (ISignedInGamer gamer in list)
            {
                if (gamer.MainGamepad.HasValue && gamer.MainGamepad.Value == gamepadIndex)
                {
                    return gamer;
                }
            }

            foreach (ISignedInGamer gamer in list)
            {
                if (gamer.IsGamepadPaired(gamepadIndex))
                {
                    return gamer;
                }
            }

            return null;
        }

        /// <summary>
        /// Puts the gamer in its player slot, replacing whoever was there.
        /// </summary>
        protected void AddGamer(ISignedInGamer gamer)
        {
            if (gamer == null)
            {
                throw new ArgumentNullException("gamer");
            }

            gamers[gamer.PlayerIndex] = gamer;
        }

        /// <summary>
        /// Empties the gamer's slot if the gamer still holds it.
        /// </summary>
        protected void RemoveGamer(ISignedInGamer gamer)
        {
            ISignedInGamer current;
            if (gamer != null && gamers.TryGetValue(gamer.PlayerIndex, out current) && current == gamer)
            {
                gamers.Remove(gamer.PlayerIndex);
            }
        }

        protected void InvokeSignedIn(PlayerIndex who, ISignedInGamer gamer)
        {
            Action<PlayerIndex, ISignedInGamer> handler = SignedIn;
            if (handler != null)
            {
                handler(who, gamer);
            }
        }

        protected void InvokeSignedOut(PlayerIndex who, ISignedInGamer gamer)
        {
            Action<PlayerIndex, ISignedInGamer> handler = SignedOut;
            if (handler != null)
            {
                handler(who, gamer);
            }
        }

        /// <summary>Shows the platform sign-in with the given number of panes.</summary>
        public abstract void ShowSignIn(int paneCount, bool onlineOnly);

        /// <summary>
        /// Signs a gamer in for the gamepad; the callback gets the gamer, or null if cancelled.
        /// </summary>
        public abstract void ShowSignIn(GamepadIndex gamepadIndex, bool onlineOnly, Action<ISignedInGamer, GamepadIndex> callback);

        /// <summary>Rebuilds a gamer from the text WriteGamer made.</summary>
        public abstract IGamer ReadGamer(PlayerIndex playerIndex, string data);

        /// <summary>Text that ReadGamer turns back into the gamer.</summary>
        public abstract string WriteGamer(IGamer gamer);

        #endregion

        #region Services

        public abstract void InitStatManager();

        public abstract void InitAwardManager();

        public abstract void InitDLCManager();

        /// <summary>
        /// Pumps the platform; called every frame.
        /// </summary>
        public virtual void Update()
        {
        }

        /// <summary>
        /// Time as the platform tells it; the machine's clock in UTC by default.
        /// </summary>
        public virtual DateTime CurrentTime
        {
            get { return DateTime.UtcNow; }
        }

        /// <summary>
        /// Whether a platform overlay covers the game.
        /// </summary>
        public virtual bool IsGuideVisible
        {
            get { return false; }
        }

        public virtual bool HasMessaging
        {
            get { return false; }
        }

        public virtual bool SupportsFriends
        {
            get { return false; }
        }

        public virtual bool CanSendMessages(PlayerIndex who)
        {
            return HasMessaging;
        }

        public virtual bool SendToFriends(PlayerIndex who, string message)
        {
            return false;
        }

        public abstract void ShowGamerCard(PlayerIndex who, IGamer gamer);

        public abstract void ShowAchievements(PlayerIndex who);

        /// <summary>
        /// Opens the URL; false if it could not be opened.
        /// </summary>
        public virtual bool OpenURL(string url)
        {
            return false;
        }

        /// <summary>
        /// Tells a gamer who may not play online. By default nothing is shown, so a barred gamer
        /// gets Error and the game shows its own notice.
        /// </summary>
        public virtual OnlineRestrictionNotifyResult ShowOnlineRestrictionMessage(PlayerIndex who)
        {
            ISignedInGamer gamer = GetGamer(who);
            if (gamer != null && !gamer.AllowOnlineSessions)
            {
                return OnlineRestrictionNotifyResult.Error;
            }

            return OnlineRestrictionNotifyResult.None;
        }

        /// <summary>
        /// Asks the gamer for a text; the handler gets it later. No keyboard by default.
        /// </summary>
        public virtual InputResult ShowTextInput(PlayerIndex who, string title, string message, string defaultText, TextInputResult handler, uint maxTextLength = 25)
        {
            return InputResult.UnableOpenKeyboard;
        }

        #endregion

        #region Presence

        /// <summary>Sets the gamer's presence, formatted with the values.</summary>
        public abstract void SetPresence(PlayerIndex player, string presenceKey, string presenceStat, params string[] values);

        /// <summary>Sets the gamer's presence, formatted with the values.</summary>
        public abstract void SetPresence(PlayerIndex player, string presenceKey, string presenceStat, params int[] values);

        /// <summary>Sets the gamer's presence with no values to format.</summary>
        public void SetPresence(PlayerIndex player, string presenceKey, string presenceStat)
        {
            SetPresence(player, presenceKey, presenceStat, new string[0]);
        }

        /// <summary>Clears the gamer's presence.</summary>
        public virtual void ClearPresence(PlayerIndex player)
        {
            SetPresence(player, string.Empty, string.Empty);
        }

        #endregion

        /// <summary>
        /// Forgets the gamers and the singleton; the subclass shuts its platform down first.
        /// </summary>
        public virtual void Dispose()
        {
            gamers.Clear();
            leaderboardManager = null;
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
