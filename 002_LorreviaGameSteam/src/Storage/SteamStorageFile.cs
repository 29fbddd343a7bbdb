namespace Lorrevia.Game.Steam.Storage
{
    using System.IO;

    using Steamworks;
    using UnityEngine;

    using Lorrevia.Game.Storage;

    /// <summary>
    /// <para>Implements a storage object of the steam sdk that directly access
    /// the remote steam storage to store the information. In this case this
    /// object class represents a global information storage file that belongs
    /// to the provided storage manager.</para>
    /// </summary>
    internal class SteamStorageFile : IStorageFile
    {
        /// <summary>
        /// <para>Reference to the storage manager that controls this object.</para>
        /// </summary>
        private SteamStorageManager storage;

        /// <summary>
        /// <para>Flag that indicates if it is the machine storage.</para>
        /// </summary>
        private bool isMachine;

        /// <summary>
        /// <para>Gets the storage manager reference that controls
        /// the current storage file.</para>
        /// </summary>
        public SteamStorageManager Storage
        {
            get { return storage; }
        }

        /// <summary>
        /// <para>Constructor of the file for steam storage. Does not
        /// require any specifica parameter as all storage files will
        /// have access to global access shared over the manager.</para>
        /// </summary>
        /// <param name="storage">
        /// <para>The storage manager managing this file.</para>
        /// </param>
        /// <param name="isMachine">
        /// <para>Flag that indicates that it is the machine storage.</para>
        /// </param>
        public SteamStorageFile(SteamStorageManager storage, bool isMachine)
        {
            this.isMachine = isMachine;
            this.storage = storage;
        }

        /// <summary>
        /// <para>Determines if the file exists in the remote storage directly
        /// accessing the storage of the account.</para>
        /// </summary>
        /// <param name="filename">
        /// <para>The file name to check in the remote storage for existence.</para>
        /// </param>
        /// <returns>
        /// <para>True if the file already exists, false if not.</para>
        /// </returns>
        public bool FileExists(string filename)
        {
            bool result;

            // The manager object serves as the one lock for every remote storage call made by
            // these files.
            lock (this.storage)
            {
                result = SteamRemoteStorage.FileExists(filename);
            }

            if (result)
            {
                return result;
            }

            // Fallback when FileExists says no: a read of up to 1048576 bytes counts as existing
            // if it returns any data, so an empty file still reports false.
            byte[] readBuffer = new byte[1048576];

            lock (this.storage)
            {
                int fileSize = SteamRemoteStorage.FileRead(filename, readBuffer, readBuffer.Length);
                readBuffer = null;

                if (fileSize > 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// <para>Determines if the directory exists within the remote storage
        /// accessing the storage of the account.</para>
        /// </summary>
        /// <param name="path">
        /// <para>The directory path to check in the remote storage.</para>
        /// </param>
        /// <returns>
        /// <para>True if the directory exists, false if not.</para>
        /// </returns>
        public bool DirectoryExists(string path)
        {
            // Remote storage is a flat directory representatino automatically,
            // so in this case it will always exist.
            return true;
        }

        /// <summary>
        /// <para>Creates a new directory in the remote storage account for
        /// the provided structure path. It will always be created as the
        /// directory does not exist in the remote storage actually.</para>
        /// </summary>
        /// <param name="path">
        /// <para>The path of the directory to create.</para>
        /// </param>
        public void CreateDirectory(string path)
        {
            // Remote storage is a flat directory representatino automatically,
            // so it is not needed to be created.
        }

        /// <summary>
        /// <para>Opens a stream of the file. If the stream opened with code
        /// manual build of the internal method should be used manually.</para>
        /// </summary>
        /// <param name="filename">
        /// <para>The path of the file to open from the steam remote storage.
        /// Keep in mind that the real filename will be this plus the extension.</para>
        /// </param>
        /// <param name="fileMode">
        /// <para>The file mode to open the file with.</para>
        /// </param>
        /// <returns>
        /// <para>An opened stream that can be ready only or write only preferably,
        /// as steam has some limitations.</para>
        /// </returns>
        public Stream OpenFile(string filename, FileMode fileMode)
        {
            // The machine flag is handed to the stream, which alone tells player files from the
            // machine file.
            return new SteamStream(this, filename, fileMode, isMachine);
        }

        /// <summary>
        /// <para>Deletes a file directly within the remote storage calling
        /// the custom method of it.</para>
        /// </summary>
        /// <param name="filename">
        /// <para>The filename of the file to delete.</para>
        /// </param>
        public void DeleteFile(string filename)
        {
            Debug.Log("Deleting file " + filename);

            lock (this.storage)
            {
                // The result of the delete is not checked, so a missing file is silent.
                SteamRemoteStorage.FileDelete(filename);
            }
        }

        /// <summary>
        /// <para>The file keeps no resources, so there is nothing to release.</para>
        /// </summary>
        public void Dispose()
        {
        }
    }
}
