// Steam SDK stand-in: remote storage as files in a folder (STEAM_STORAGE_DIR, else steam-remote-<appid> under the temp path).
using System;
using System.IO;

namespace Steamworks
{
    public static class SteamRemoteStorage
    {
        private const int MaxFileSize = 100 * 1024 * 1024;

        private static readonly object sync = new object();

        /// <summary>Writes (replaces) a whole file.</summary>
        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            string path = PathOf(pchFile);
            // No Cloud quota is checked, so a write that Steam would refuse for lack of quota
            // still succeeds here.
            if (path == null || pvData == null || cubData < 0 || cubData > pvData.Length || cubData > MaxFileSize)
            {
                return false;
            }
            lock (sync)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        stream.Write(pvData, 0, cubData);
                    }
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        /// <summary>Reads up to cubDataToRead bytes of a file; returns the count read, 0 if it is missing.</summary>
        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            string path = PathOf(pchFile);
            if (path == null || pvData == null || cubDataToRead <= 0)
            {
                return 0;
            }
            lock (sync)
            {
                try
                {
                    if (!File.Exists(path))
                    {
                        return 0;
                    }
                    using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        int wanted = Math.Min(cubDataToRead, pvData.Length);
                        int total = 0;
                        int read;
                        while (total < wanted && (read = stream.Read(pvData, total, wanted - total)) > 0)
                        {
                            total += read;
                        }
                        return total;
                    }
                }
                catch (IOException)
                {
                    return 0;
                }
                catch (UnauthorizedAccessException)
                {
                    return 0;
                }
            }
        }

        public static bool FileExists(string pchFile)
        {
            string path = PathOf(pchFile);
            lock (sync)
            {
                return path != null && File.Exists(path);
            }
        }

        public static bool FileDelete(string pchFile)
        {
            string path = PathOf(pchFile);
            lock (sync)
            {
                if (path == null || !File.Exists(path))
                {
                    return false;
                }
                File.Delete(path);
                return true;
            }
        }

        /// <summary>Size in bytes; 0 if the file is missing.</summary>
        public static int GetFileSize(string pchFile)
        {
            string path = PathOf(pchFile);
            lock (sync)
            {
                if (path == null || !File.Exists(path))
                {
                    return 0;
                }
                return (int)new FileInfo(path).Length;
            }
        }

        /// <summary>The folder of the files: STEAM_STORAGE_DIR if set, else steam-remote-&lt;appid&gt; under the temp path.</summary>
        private static string Folder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("STEAM_STORAGE_DIR");
                if (!string.IsNullOrEmpty(dir))
                {
                    return Path.GetFullPath(dir);
                }
                return Path.Combine(Path.GetTempPath(), "steam-remote-" + SteamState.AppId.m_AppId);
            }
        }

        /// <summary>The file's path in the folder; null for a name that is empty or leaves the folder.</summary>
        private static string PathOf(string pchFile)
        {
            if (string.IsNullOrEmpty(pchFile) || pchFile.Length > 260)
            {
                return null;
            }
            string folder = Folder;
            string relative = pchFile.Replace('\\', '/').TrimStart('/');
            if (relative.Length == 0)
            {
                return null;
            }
            string full;
            try
            {
                full = Path.GetFullPath(Path.Combine(folder, relative));
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (NotSupportedException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }
            string root = folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.Ordinal) ? full : null;
        }
    }
}
