// Makers' framework: a player's binds.
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Lorrevia.Input.Controller
{
    /// <summary>
    /// A player's binds: one GameControllerBinds per action.
    /// </summary>
    public class GameController
    {
        readonly List<GameControllerBinds> binds;

        public GameController(List<GameControllerBinds> binds)
        {
            this.binds = binds;
        }

        /// <summary>
        /// The controller's own list of actions.
        /// </summary>
        public List<GameControllerBinds> GetBindList()
        {
            return binds;
        }

        /// <summary>
        /// The action with this id, or null.
        /// </summary>
        public GameControllerBinds GetBinds(int id)
        {
            return binds.Find(b => b.Id == id);
        }

        internal XDocument ToXml()
        {
            XElement root = new XElement("Controller");
            foreach (GameControllerBinds action in binds)
            {
                root.Add(action.ToXml());
            }
            return new XDocument(root);
        }

        /// <summary>
        /// Takes the saved binds of the actions it knows; others are left as they are.
        /// </summary>
        internal void Load(XDocument doc)
        {
            foreach (XElement element in doc.Root.Elements("Binds"))
            {
                GameControllerBinds action = GetBinds(int.Parse((string)element.Attribute("id"), CultureInfo.InvariantCulture));
                if (action != null)
                {
                    action.Load(element);
                }
            }
        }
    }
}
