// Makers' framework: storage devices and the files in them.
using System;
using System.IO;

namespace Lorrevia.Game.Storage
{
    /// <summary>
    /// An opened storage container; disposed once the worker using it is done.
    /// </summary>
    public interface IStorageFile : IDisposable
    {
        bool FileExists(string filename);

        Stream OpenFile(string filename, FileMode fileMode);

        void DeleteFile(string filename);
    }

    /// <summary>
    /// The container of one player on that player's storage device.
    /// </summary>
    public interface IPlayerStorageFile : IStorageFile
    {
    }

    /// <summary>
    /// Where a signed-in gamer keeps saves.
    /// </summary>
    public interface IStorageDevice
    {
        ISignedInGamer Gamer { get; }

        bool IsConnected { get; }

        /// <summary>
        /// Opens the gamer's container on the device.
        /// </summary>
        IPlayerStorageFile OpenContainer();
    }
}
