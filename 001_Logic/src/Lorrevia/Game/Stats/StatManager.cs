// Makers' framework: the player statistics kept by the platform.
namespace Lorrevia.Game.Stats
{
    /// <summary>
    /// Counts player statistics by name; the platform subclass keeps and sends them.
    /// </summary>
    public abstract class StatManager
    {
        protected static StatManager instance;

        public static StatManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Adds one to the statistic.
        /// </summary>
        public void IncStatValue(PlayerIndex who, string name)
        {
            IncStatValue(who, name, 1);
        }

        /// <summary>
        /// Adds the value to the statistic.
        /// </summary>
        public abstract void IncStatValue(PlayerIndex who, string name, int value);

        /// <summary>
        /// Sends the changed statistics to the platform.
        /// </summary>
        public abstract void Save();
    }
}
