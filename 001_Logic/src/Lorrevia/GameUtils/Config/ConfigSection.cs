// Makers' framework: a named group of config items.
using System.Collections.Generic;
using System.Xml.Linq;

namespace Lorrevia.GameUtils.Config
{
    /// <summary>
    /// A group of items written as child elements of the section's element, each named after its
    /// item. Before writing, Gather lets the section read live values back into its items.
    /// </summary>
    public class ConfigSection : IConfigItem
    {
        private readonly string name;
        private readonly List<IConfigItem> items = new List<IConfigItem>();
        private readonly Dictionary<string, IConfigItem> itemsByName = new Dictionary<string, IConfigItem>();

        public ConfigSection(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// A second item of the same name replaces the first.
        /// </summary>
        public void AddItem(IConfigItem item)
        {
            IConfigItem old;
            if (itemsByName.TryGetValue(item.Name, out old))
            {
                items.Remove(old);
            }
            items.Add(item);
            itemsByName[item.Name] = item;
        }

        /// <summary>
        /// The parameter added under name; throws when there is none of that name and type.
        /// </summary>
        public ConfigParameter<T> GetItem<T>(string itemName)
        {
            IConfigItem item;
            if (!itemsByName.TryGetValue(itemName, out item))
            {
                throw new KeyNotFoundException("No config item '" + itemName + "' in section '" + name + "'.");
            }
            return (ConfigParameter<T>)item;
        }

        /// <summary>
        /// Items without an element in xe get their defaults.
        /// </summary>
        public void FromXml(XElement xe)
        {
            foreach (IConfigItem item in items)
            {
                XElement element = xe != null ? xe.Element(item.Name) : null;
                if (element != null)
                {
                    item.FromXml(element);
                }
                else
                {
                    item.SetDefaults();
                }
            }
        }

        public void ToXml(XElement xe)
        {
            Gather();

            foreach (IConfigItem item in items)
            {
                XElement element = new XElement(item.Name);
                item.ToXml(element);
                xe.Add(element);
            }
        }

        public void SetDefaults()
        {
            foreach (IConfigItem item in items)
            {
                item.SetDefaults();
            }
        }

        /// <summary>
        /// Applies every item; sections override it to put their values to use.
        /// </summary>
        public virtual void Apply()
        {
            foreach (IConfigItem item in items)
            {
                item.Apply();
            }
        }

        /// <summary>
        /// Reads live values back into the items before they are written.
        /// </summary>
        protected virtual void Gather()
        {
        }
    }
}
