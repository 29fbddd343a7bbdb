// Makers' framework: the game being played, from its setup to its rounds.
using System;

namespace Lorrevia.GameUtils.Mode
{
    /// <summary>
    /// Holds the main local player, the setup of the game, the game's persistent data (from
    /// StartGame until Clear) and through it the round being played. Clear does not forget the
    /// main player; ClearMainPlayer does.
    /// </summary>
    public static class GameManager
    {
        private static PlayerIndex? mainPlayerIndex;
        private static IGameSetup currentSetup;
        private static IPersistentGameData persistentData;

        /// <summary>
        /// The player who signed in first and drives the menus; null when nobody is.
        /// </summary>
        public static PlayerIndex? MainPlayerIndex
        {
            get { return mainPlayerIndex; }
        }

        public static void SetMainPlayer(PlayerIndex playerIndex)
        {
            mainPlayerIndex = playerIndex;
        }

        public static void ClearMainPlayer()
        {
            mainPlayerIndex = null;
        }

        public static IGameSetup CurrentSetup
        {
            get { return currentSetup; }
        }

        /// <summary>
        /// The round being played, or null.
        /// </summary>
        public static IGameData CurrentGame
        {
            get { return persistentData != null ? persistentData.CurrentGame : null; }
        }

        /// <summary>
        /// Ends any game still held (see Clear) and keeps the setup for StartGame.
        /// </summary>
        public static void SetSetup(IGameSetup setup)
        {
            if (setup == null)
            {
                throw new ArgumentNullException("setup");
            }

            Clear();
            currentSetup = setup;
        }

        /// <summary>
        /// Creates the persistent data of the game from the setup; the first round comes with
        /// PrepareNextRound.
        /// </summary>
        public static void StartGame()
        {
            if (currentSetup == null)
            {
                throw new InvalidOperationException("No game setup; call SetSetup first.");
            }

            if (persistentData != null)
            {
                persistentData.Dispose();
            }

            persistentData = currentSetup.SetupPersistentData();
        }

        public static void PrepareNextRound()
        {
            if (persistentData == null)
            {
                throw new InvalidOperationException("No game started.");
            }

            persistentData.PrepareNextRound();
        }

        /// <summary>
        /// Disposes the persistent data (and with it the current round) and the setup.
        /// </summary>
        public static void Clear()
        {
            IPersistentGameData data = persistentData;
            IGameSetup setup = currentSetup;
            persistentData = null;
            currentSetup = null;

            if (data != null)
            {
                data.Dispose();
            }
            if (setup != null)
            {
                setup.Dispose();
            }
        }

        public static bool TryGetPersistentData<T>(out T data) where T : class, IPersistentGameData
        {
            data = persistentData as T;
            return data != null;
        }

        /// <summary>
        /// Null when no game of type T is started.
        /// </summary>
        public static T GetPersistentData<T>() where T : class, IPersistentGameData
        {
            return persistentData as T;
        }

        public static bool TryGetCurrentGame<T>(out T game) where T : class, IGameData
        {
            game = CurrentGame as T;
            return game != null;
        }

        /// <summary>
        /// Throws when no round of type T is being played.
        /// </summary>
        public static T GetCurrentGame<T>() where T : class, IGameData
        {
            T game;
            if (!TryGetCurrentGame(out game))
            {
                throw new InvalidOperationException("No current game of type " + typeof(T).Name + ".");
            }
            return game;
        }
    }
}
