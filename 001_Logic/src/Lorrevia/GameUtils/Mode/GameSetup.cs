// Makers' framework: how a game is set up before it starts.
using System;
using System.Collections.Generic;

namespace Lorrevia.GameUtils.Mode
{
    /// <summary>
    /// A setup of a game mode T (an enum) for some local players; GameManager.StartGame turns it
    /// into the persistent data of the game.
    /// </summary>
    public abstract class GameSetup<T> : IGameSetup where T : struct, IConvertible
    {
        private readonly T mode;
        private readonly List<PlayerIndex> playerIndices;

        protected GameSetup(T mode, IEnumerable<PlayerIndex> playerIndices)
        {
            this.mode = mode;
            this.playerIndices = new List<PlayerIndex>(playerIndices);
        }

        public int GameMode
        {
            get { return mode.ToInt32(null); }
        }

        public List<PlayerIndex> PlayerIndices
        {
            get { return playerIndices; }
        }

        public abstract IPersistentGameData SetupPersistentData();

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// A setup with one local player.
    /// </summary>
    public abstract class SinglePlayerSetup<T> : GameSetup<T> where T : struct, IConvertible
    {
        protected SinglePlayerSetup(T mode, PlayerIndex playerIndex)
            : base(mode, new[] { playerIndex })
        {
        }

        public PlayerIndex PlayerIndex
        {
            get { return PlayerIndices[0]; }
        }
    }
}
