namespace Lorrevia.Game.Steam.Storage
{
    using Steamworks;

    using UnityEngine;

    using Lorrevia.Game.Storage;

    /// <summary>
    /// <para>Steam SDK implementation of IPlayerStorageFile. This is actually
    /// not officially supported by the framework because it has been always
    /// stuck at this method, so this class is a simulation of the player
    /// container storage support that accesses only the remote storage.</para>
    /// </summary>
    internal class SteamPlayerStorageFile : SteamStorageFile, IPlayerStorageFile
    {
        /// <summary>
        /// <para>Local reference of the storage device of the player the file
        /// internally belongs.</para>
        /// </summary>
        private SteamStorageDevice storageDevice;

        /// <summary>
        /// <para>Constructor of the internal class of storage that references the
        /// remote storage cloud. Actually can be accessed from anywhere *with a
        /// steam player logged in at that time* but it is internally accessed
        /// as a player container.</para>
        /// </summary>
        /// <param name="storageDevice">
        /// <para>The storage device of the player the file that is created
        /// refers to.</para>
        /// </param>
        public SteamPlayerStorageFile(SteamStorageDevice storageDevice)
            : base(storageDevice.Manager, false)
        {
            this.storageDevice = storageDevice;
        }

        /// <summary>
        /// <para>Storage device of the player this file belongs.</para>
        /// </summary>
        public IStorageDevice StorageDevice
        {
            get { return storageDevice; }
        }
    }
}
