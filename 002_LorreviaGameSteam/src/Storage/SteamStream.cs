// Makers' Steam layer: a file of the Steam remote storage opened as a stream.
namespace Lorrevia.Game.Steam.Storage
{
    using System.IO;

    using Steamworks;
    using UnityEngine;

    /// <summary>
    /// <para>A remote storage file held in memory: the whole file is read when opened and the whole
    /// buffer written back when closed, if it was written to, since Steam reads and writes files
    /// only whole.</para>
    /// </summary>
    internal class SteamStream : MemoryStream
    {
        private readonly SteamStorageFile file;
        private readonly string filename;
        private readonly bool isMachine;
        private bool changed;
        private bool closed;

        /// <param name="file">The storage file the stream was opened through; its manager is the
        /// lock of the remote storage calls.</param>
        /// <param name="filename">Name of the file in the remote storage.</param>
        /// <param name="fileMode">As for a FileStream: Open needs the file, CreateNew needs it
        /// missing, Create and Truncate start empty, Append starts at the end.</param>
        /// <param name="isMachine">Whether the file belongs to the machine storage.</param>
        public SteamStream(SteamStorageFile file, string filename, FileMode fileMode, bool isMachine)
        {
            this.file = file;
            this.filename = filename;
            this.isMachine = isMachine;

            byte[] data = null;
            if (fileMode != FileMode.Create && fileMode != FileMode.Truncate)
            {
                data = Read();
            }

            if (data == null && (fileMode == FileMode.Open || fileMode == FileMode.Truncate))
            {
                throw new FileNotFoundException("Remote storage file not found", filename);
            }

            if (data != null && fileMode == FileMode.CreateNew)
            {
                throw new IOException("Remote storage file already exists: " + filename);
            }

            if (data != null)
            {
                Write(data, 0, data.Length);
                Position = fileMode == FileMode.Append ? data.Length : 0;
            }

            // A new or emptied file is written on close even if nothing is written to it.
            changed = data == null || fileMode == FileMode.Create || fileMode == FileMode.Truncate;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            base.Write(buffer, offset, count);
            changed = true;
        }

        public override void WriteByte(byte value)
        {
            base.WriteByte(value);
            changed = true;
        }

        public override void SetLength(long value)
        {
            base.SetLength(value);
            changed = true;
        }

        /// <summary>
        /// <para>Writes a changed buffer to the remote storage once, then closes.</para>
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !closed)
            {
                closed = true;
                if (changed)
                {
                    Save();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The whole file, or null if the remote storage has no such file.
        /// </summary>
        private byte[] Read()
        {
            lock (file.Storage)
            {
                if (!SteamRemoteStorage.FileExists(filename))
                {
                    return null;
                }

                byte[] data = new byte[SteamRemoteStorage.GetFileSize(filename)];
                int read = data.Length > 0 ? SteamRemoteStorage.FileRead(filename, data, data.Length) : 0;
                if (read != data.Length)
                {
                    throw new IOException("Could not read remote storage file " + filename);
                }

                return data;
            }
        }

        private void Save()
        {
            byte[] data = ToArray();
            Debug.Log("Writing " + (isMachine ? "machine" : "player") + " file " + filename + " (" + data.Length + " bytes)");

            bool written;
            lock (file.Storage)
            {
                written = SteamRemoteStorage.FileWrite(filename, data, data.Length);
            }

            if (!written)
            {
                throw new IOException("Could not write remote storage file " + filename);
            }
        }
    }
}
