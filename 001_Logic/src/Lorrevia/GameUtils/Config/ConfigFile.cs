// Makers' framework: a settings file of sections and parameters kept in storage as XML.
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;
using Lorrevia.Game.Storage;
using Lorrevia.Utils;

namespace Lorrevia.GameUtils.Config
{
    /// <summary>
    /// An XML file with one root element holding an element per item. Built with a player index it
    /// lives in that player's storage, else in the machine's. Load reads it through the storage
    /// queue, falls back to the defaults when it is missing or unreadable, then applies it.
    /// </summary>
    public class ConfigFile
    {
        private readonly string fileName;
        private readonly PlayerIndex? playerIndex;
        private readonly ConfigSection root;
        private bool configLoaded;

        public ConfigFile(string fileName, string rootName, PlayerIndex playerIndex)
            : this(fileName, rootName, (PlayerIndex?)playerIndex)
        {
        }

        public ConfigFile(string fileName, string rootName)
            : this(fileName, rootName, null)
        {
        }

        private ConfigFile(string fileName, string rootName, PlayerIndex? playerIndex)
        {
            this.fileName = fileName;
            this.playerIndex = playerIndex;
            root = new ConfigSection(rootName);
        }

        /// <summary>
        /// True once the first Load has finished, whether the file was found or not.
        /// </summary>
        public bool ConfigLoaded
        {
            get { return configLoaded; }
        }

        public void AddItem(IConfigItem item)
        {
            root.AddItem(item);
        }

        public ConfigParameter<T> GetItem<T>(string name)
        {
            return root.GetItem<T>(name);
        }

        /// <summary>
        /// Puts every section's values to use.
        /// </summary>
        public virtual void Apply()
        {
            root.Apply();
        }

        /// <summary>
        /// Queues the read; configLoaded runs after the values are applied. Without a storage
        /// manager the defaults are taken at once.
        /// </summary>
        public void Load(Action configLoaded = null)
        {
            if (StorageManager.Instance == null)
            {
                Debug.LogWarning("[Config] No storage, using the defaults of " + fileName);
                root.SetDefaults();
                Loaded(configLoaded);
                return;
            }

            StorageManager.Instance.Post(playerIndex, Read, null, delegate (object parameters, Exception e)
            {
                if (e != null)
                {
                    root.SetDefaults();
                }
                Loaded(configLoaded);
            });
        }

        /// <summary>
        /// Queues the write of the current values.
        /// </summary>
        public void Save()
        {
            if (StorageManager.Instance == null)
            {
                Debug.LogWarning("[Config] No storage, " + fileName + " not saved");
                return;
            }

            XDocument doc = new XDocument(new XElement(root.Name));
            root.ToXml(doc.Root);
            StorageManager.Instance.Post(playerIndex, Write, doc);
        }

        private void Read(IStorageFile container, object parameters, Future<string> debugInfo)
        {
            debugInfo.Value = "reading " + fileName;

            if (container == null || !container.FileExists(fileName))
            {
                root.SetDefaults();
                return;
            }

            XDocument doc;
            using (Stream stream = container.OpenFile(fileName, FileMode.Open))
            {
                doc = XDocument.Load(XmlReader.Create(stream));
            }
            root.FromXml(doc.Root);
        }

        private void Write(IStorageFile container, object parameters, Future<string> debugInfo)
        {
            debugInfo.Value = "writing " + fileName;

            if (container == null)
            {
                Debug.LogWarning("[Config] No storage device, " + fileName + " not saved");
                return;
            }

            using (Stream stream = container.OpenFile(fileName, FileMode.Create))
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    ((XDocument)parameters).Save(writer);
                }
            }
        }

        private void Loaded(Action callback)
        {
            configLoaded = true;

            try
            {
                Apply();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if (callback != null)
            {
                callback();
            }
        }
    }
}
