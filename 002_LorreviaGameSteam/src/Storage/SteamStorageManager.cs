namespace Lorrevia.Game.Steam.Storage
{
    using System;

    using Steamworks;

    using Lorrevia.Game.Storage;

    /// <summary>
    /// <para>SteamWorks Remote Storage based implementation of SteamStorageManager. Implements
    /// the common storage manager of the framework with steams remote storage.</para>
    /// </summary>
    internal class SteamStorageManager : StorageManager
    {
        /// <summary>
        /// Instance of the steam platform interface object.
        /// </summary>
        private SteamPlatformInterface platform;

        /// <summary>
        /// <para>Initializes the singleton instance of the StorageManager object
        /// being an object of this type if needed.</para>
        /// </summary>
        /// <param name="platform">
        /// <para>The platform interface for internal information about signed
        /// in accounts.</para>
        /// </param>
        public static void Init(SteamPlatformInterface platform)
        {
            // Replaces any earlier instance on every call.
            instance = new SteamStorageManager(platform);
        }

        /// <summary>
        /// <para>Constructor to initialize the storage manager keeping a reference
        /// of the steam platform interface and references to the steam account
        /// so it can know of the device status and size.</para>
        /// </summary>
        /// <param name="spi">
        /// <para>The platform interface for internal information about signed
        /// in accounts.</para>
        /// </param>
        public SteamStorageManager(SteamPlatformInterface spi)
        {
            this.platform = spi;
        }

        /// <summary>
        /// <para>Opens the machine specific storage file. A new storage file
        /// is created just for it and then passed to it to be opened.</para>
        /// </summary>
        /// <returns>
        /// <para>An opened stream of the internal storage file created.</para>
        /// </returns>
        protected override IStorageFile OpenMachineStorage()
        {
            return new SteamStorageFile(this, true);
        }

        /// <summary>
        /// <para>Loads the storage device of an especific player or calls the
        /// handler directly if no storage device can be created.</para>
        /// </summary>
        /// <param name="who">
        /// <para>Index indicating the player the storage device should be
        /// requested from.</para>
        /// </param>
        /// <param name="handler">
        /// <para>Callback method to call once the storage device has been
        /// obtained. May be null.</para>
        /// </param>
        /// <returns>
        /// <para>True if the device was requested, false if an immediate
        /// error was found while gathering it.</para>
        /// </returns>
        public override bool AskForStorageDevice(PlayerIndex who, Action<IStorageDevice, PlayerIndex> handler)
        {
            // Only player One gets a device; other players get a null device, and the method still
            // returns true.
            if (who == PlayerIndex.One)
            {
                // The device keeps whichever gamer is in slot One now, which may be null.
                ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(who);
                IStorageDevice storageDevice = new SteamStorageDevice(gamer, this);

                // Stored before the handler runs so the handler already finds it through the
                // manager.
                this.setStorageDevice(who, storageDevice);

                if (handler != null)
                {
                    handler(storageDevice, who);
                }
            }
            else
            {
                if (handler != null)
                {
                    handler(null, who);
                }
            }

            return true;
        }
    }
}
