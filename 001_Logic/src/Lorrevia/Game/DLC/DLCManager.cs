// Makers' framework: downloadable content owned through the platform.
namespace Lorrevia.Game.DLC
{
    /// <summary>
    /// Answers which downloadable content a player owns and opens its store page; the platform
    /// subclass asks the store.
    /// </summary>
    public abstract class DLCManager
    {
        protected static DLCManager instance;

        public static DLCManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Whether the player owns the content named by the id.
        /// </summary>
        public abstract bool OwnsDLC(PlayerIndex who, string id);

        /// <summary>
        /// Opens the store page where the player can buy the content.
        /// </summary>
        public abstract void OpenPurchaseDLC(PlayerIndex who, string id);
    }
}
