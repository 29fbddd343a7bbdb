using System;
using System.Collections.Generic;

namespace Lorrevia.GameUtils.Mode
{
    /// <summary>
    /// Lives across rounds; CurrentGame is the data of the round now being played.
    /// </summary>
    public interface IPersistentGameData : IDisposable
    {
        /// <summary>
        /// Represents the current stage played
        /// </summary>
        IGameData CurrentGame { get; }

        /// <summary>
        /// Prepares all clients to start the next round (when playing multiple rounds)
        /// </summary>
        void PrepareNextRound();

        /// <summary>
        /// Triggered at the end of the round
        /// </summary>
        void RoundEnded();

        /// <summary>
        /// Clears round state so a new round can start.
        /// </summary>
        void ClearRound();
    }

    /// <summary>
    /// Basic per round information
    /// </summary>
    public interface IGameData : IDisposable
    {
        /// <summary>
        /// Triggered when winning condition is reached
        /// </summary>
        event Action<IGameData> OnStageFinished;

        /// <summary>
        /// Represents the currently played stage
        /// </summary>
        IStage Stage { get; }

        /// <summary>
        /// Marks the stage finished; OnStageFinished passes the IGameData that finished.
        /// </summary>
        void FinishStage();

        void DisposeStage();
    }
    
    /// <summary>
    /// Covariant out T allows a loader of a derived stage to be used as a loader of a base stage.
    /// </summary>
    public interface IStageLoader<out T> where T : class, IStage
    {
        T LoadStage();
    }

    public interface IGameSetup : IDisposable
    {
        /// <summary>
        /// Stored as an int, not the GameMode enum, which is internal to another namespace.
        /// </summary>
        int GameMode { get; }
        IPersistentGameData SetupPersistentData();
        List<PlayerIndex> PlayerIndices { get; }
    }
}
