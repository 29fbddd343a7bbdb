namespace Lorrevia.Game.Steam.Storage
{
    using Steamworks;

    using Lorrevia.Game.Storage;

    /// <summary>
    /// Steam SDK implementation of IStorageDevice. Provides access to
    /// Handling of a storage device of a player. Directly handles
    /// within the steam remote storage as it is the only way to store
    /// data externally.
    /// </summary>
    internal class SteamStorageDevice : IStorageDevice
    {
        /// <summary>
        /// Remote reference to the storage manager.
        /// </summary>
        private SteamStorageManager manager;

        /// <summary>
        /// Set once in the constructor; may be null if no gamer was signed in.
        /// </summary>
        private ISignedInGamer gamer;

        public SteamStorageManager Manager
        {
            get { return manager; }
        }

        /// <summary>
        /// Constructor of the storage device. Keeps a local reference
        /// to the storage manager to be able to handle the storage
        /// threads.
        /// </summary>
        /// <param name="gamer">Reference to the owner gamer from where the storage device is being requested.</param>
        /// <param name="manager">The storage manager. Keeps a local reference to it.</param>
        public SteamStorageDevice(ISignedInGamer gamer, SteamStorageManager manager)
        {
            this.manager = manager;
            this.gamer = gamer;
        }

        /// <summary>
        /// Indicates if the storage device is connected.
        /// </summary>
        public bool IsConnected
        {
            get 
            { 
                // The storage device is internal in the steam cloud
                // so it is always connected.
                return true;
            }
        }

        /// <summary>
        /// Opens a specific container of the account within the storage device.
        /// In the steam sdk has a very different way of simulating this so this
        /// method defines a specific implementation for it.
        /// </summary>
        /// <returns>
        /// <para>An IPlayerStorageFile implementation.</para>
        /// </returns>
        public IPlayerStorageFile OpenContainer()
        {
            // Each call returns a new file object over the same remote storage.
            return new SteamPlayerStorageFile(this);
        }

        /// <summary>
        /// Gamer the storage device reference went through
        /// </summary>
        public ISignedInGamer Gamer
        {
            get { return gamer; }
        }
    }
}
