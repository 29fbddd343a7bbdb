// Engine stand-in: assets: text files under Resources/ folders, and objects the host registers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>A text or binary file loaded as an asset.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_Bytes = bytes;
        }

        /// <summary>The content as UTF-8 text (without a byte order mark).</summary>
        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public override string ToString() => text;
    }

    /// <summary>Loads assets by path inside a Resources folder, without extension ("Config/Global").
    /// The host's registered objects come first; then the files under each folder named Resources in
    /// the resource roots (the UNITY_RESOURCES environment variable, a list of folders, else the
    /// program's folder) load as TextAssets.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, TextAsset> files = new Dictionary<string, TextAsset>(StringComparer.OrdinalIgnoreCase);

        public static Object Load(string path) => Load<Object>(path);

        public static T Load<T>(string path) where T : Object
        {
            string key = EngineLoop.ResourceKey(path);
            if (EngineLoop.Registered.TryGetValue(key, out Object asset) && asset is T found && !Object.IsNull(asset)) return found;
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            return LoadFile(key) as T;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest(Load<T>(path));

        public static Object[] LoadAll(string path) => LoadAll<Object>(path);

        /// <summary>Every asset of type T in the folder at path and its subfolders.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = EngineLoop.ResourceKey(path);
            string prefix = folder.Length == 0 ? string.Empty : folder + "/";
            var found = new List<T>();
            foreach (KeyValuePair<string, Object> pair in EngineLoop.Registered.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                if ((pair.Key == folder || pair.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) && pair.Value is T t && !Object.IsNull(pair.Value)) found.Add(t);
            }
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                var keys = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (string dir in ResourceFolders())
                {
                    string root = Path.Combine(dir, folder);
                    if (!Directory.Exists(root)) continue;
                    foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                    {
                        if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                        string relative = file.Substring(dir.Length).TrimStart(Path.DirectorySeparatorChar, '/');
                        keys.Add(EngineLoop.ResourceKey(Path.ChangeExtension(relative, null)));
                    }
                }
                foreach (string key in keys)
                    if (!EngineLoop.Registered.ContainsKey(key) && LoadFile(key) is T t) found.Add(t);
            }
            return found.ToArray();
        }

        /// <summary>Plain: nothing is unloaded.</summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(true);

        private static TextAsset LoadFile(string key)
        {
            lock (files)
            {
                if (files.TryGetValue(key, out TextAsset cached)) return cached;
                foreach (string dir in ResourceFolders())
                {
                    string full = Path.Combine(dir, key.Replace('/', Path.DirectorySeparatorChar));
                    string folder = Path.GetDirectoryName(full);
                    if (!Directory.Exists(folder)) continue;
                    string file = Directory.GetFiles(folder, Path.GetFileName(full) + ".*")
                        .Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                        .OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
                    if (file == null) continue;
                    var asset = new TextAsset(Path.GetFileName(full), File.ReadAllBytes(file));
                    files[key] = asset;
                    return asset;
                }
                return null;
            }
        }

        /// <summary>Forgets the loaded files and the folders found (the roots changed).</summary>
        internal static void Reset()
        {
            lock (files)
            {
                files.Clear();
                folders = null;
            }
        }

        private static List<string> folders;

        /// <summary>The folders named Resources under the resource roots, found once.</summary>
        private static List<string> ResourceFolders()
        {
            lock (files)
            {
                if (folders != null) return folders;
                folders = new List<string>();
                foreach (string root in EngineLoop.ResourceRoots())
                {
                    if (!Directory.Exists(root)) continue;
                    string full = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
                    if (Path.GetFileName(full) == "Resources") folders.Add(full);
                    folders.AddRange(Directory.GetDirectories(full, "Resources", SearchOption.AllDirectories));
                }
                return folders;
            }
        }
    }
}
