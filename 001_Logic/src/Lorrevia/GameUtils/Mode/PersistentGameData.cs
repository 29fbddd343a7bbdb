// Makers' framework: the data of a game that lives across its rounds.
using System;

namespace Lorrevia.GameUtils.Mode
{
    /// <summary>
    /// Kept from GameManager.StartGame to GameManager.Clear. Each PrepareNextRound replaces the
    /// current round with a fresh one from DoPrepareNextRound.
    /// </summary>
    public abstract class PersistentGameData<TSetup> : IPersistentGameData where TSetup : class, IGameSetup
    {
        private readonly TSetup setup;
        private IGameData currentGame;

        protected PersistentGameData(TSetup setup)
        {
            this.setup = setup;
        }

        public TSetup Setup
        {
            get { return setup; }
        }

        public IGameData CurrentGame
        {
            get { return currentGame; }
        }

        /// <summary>
        /// Disposes the round still current, then starts the next one.
        /// </summary>
        public void PrepareNextRound()
        {
            if (currentGame != null)
            {
                currentGame.Dispose();
            }

            currentGame = DoPrepareNextRound();
            if (currentGame != null)
            {
                currentGame.OnStageFinished += CurrentGame_OnStageFinished;
            }
        }

        /// <summary>
        /// Creates the data of the next round.
        /// </summary>
        protected abstract IGameData DoPrepareNextRound();

        private void CurrentGame_OnStageFinished(IGameData game)
        {
            if (game == currentGame)
            {
                RoundEnded();
            }
        }

        public virtual void RoundEnded()
        {
        }

        /// <summary>
        /// Forgets the current round without disposing it (the round calls this when disposed).
        /// </summary>
        public void ClearRound()
        {
            if (currentGame != null)
            {
                currentGame.OnStageFinished -= CurrentGame_OnStageFinished;
                currentGame = null;
            }
        }

        /// <summary>
        /// Disposes the current round.
        /// </summary>
        public virtual void Dispose()
        {
            if (currentGame != null)
            {
                currentGame.Dispose();
                ClearRound();
            }
        }
    }
}
