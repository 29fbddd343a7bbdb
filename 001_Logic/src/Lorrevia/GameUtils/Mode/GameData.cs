// Makers' framework: the data of one round.
using System;

namespace Lorrevia.GameUtils.Mode
{
    /// <summary>
    /// One round of a game: knows the persistent data of the game and the stage being played.
    /// Disposing it disposes the stage and takes it out of the persistent data.
    /// </summary>
    public abstract class GameData<TPersistent, TStage> : IGameData
        where TPersistent : class, IPersistentGameData
        where TStage : class, IStage
    {
        private readonly TPersistent persistentData;
        protected TStage currentStage;
        private bool disposed;

        public event Action<IGameData> OnStageFinished;

        protected GameData(TPersistent persistentData)
        {
            this.persistentData = persistentData;
        }

        public TPersistent PersistentData
        {
            get { return persistentData; }
        }

        public IStage Stage
        {
            get { return currentStage; }
        }

        /// <summary>
        /// Builds what the next stage is loaded with.
        /// </summary>
        public abstract void PrepareNextStage();

        /// <summary>
        /// Tells the listeners the stage is over.
        /// </summary>
        public virtual void FinishStage()
        {
            if (OnStageFinished != null)
            {
                OnStageFinished(this);
            }
        }

        /// <summary>
        /// Disposes the stage (when it is disposable and not already destroyed with its scene) and
        /// forgets it.
        /// </summary>
        public virtual void DisposeStage()
        {
            IDisposable disposable = currentStage as IDisposable;
            UnityEngine.Object unityObject = currentStage as UnityEngine.Object;
            bool destroyed = !ReferenceEquals(unityObject, null) && unityObject == null;
            currentStage = null;
            if (disposable != null && !destroyed)
            {
                disposable.Dispose();
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            DisposeStage();
            if (persistentData != null && persistentData.CurrentGame == this)
            {
                persistentData.ClearRound();
            }
        }
    }
}
