// Makers' framework: the awards (achievements) kept by the platform.
namespace Lorrevia.Game.Awards
{
    /// <summary>
    /// Unlocks awards by name; the platform subclass keeps and sends them.
    /// </summary>
    public abstract class AwardManager
    {
        protected static AwardManager instance;

        public static AwardManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Unlocks the award; one already unlocked stays so.
        /// </summary>
        public abstract void UnlockAward(PlayerIndex who, string name);

        /// <summary>
        /// Sends the unlocked awards to the platform.
        /// </summary>
        public abstract void Save();
    }
}
