// Makers' framework: the binds of one action.
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Lorrevia.Input.Controller
{
    /// <summary>
    /// The binds of one action (Id) on each Controller it can be bound on. Group is a bit mask of
    /// the situations the action is used in (actions sharing no bit may share an input); Order
    /// sorts the remap screen.
    /// </summary>
    public class GameControllerBinds
    {
        readonly Dictionary<Controller, List<GameControllerBind>> binds = new Dictionary<Controller, List<GameControllerBind>>();

        public GameControllerBinds(int id, string name, InputType type, int group, int order)
        {
            Id = id;
            Name = name;
            Type = type;
            Group = group;
            Order = order;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public InputType Type { get; private set; }
        public int Group { get; private set; }
        public int Order { get; private set; }

        /// <summary>
        /// The binds on a Controller, or null when the action cannot be bound on it.
        /// </summary>
        public List<GameControllerBind> GetBindList(Controller controller)
        {
            List<GameControllerBind> list;
            return binds.TryGetValue(controller, out list) ? list : null;
        }

        /// <summary>
        /// Makes the action bindable on a Controller, with no bind yet.
        /// </summary>
        public void AllowController(Controller controller)
        {
            if (!binds.ContainsKey(controller))
            {
                binds.Add(controller, new List<GameControllerBind>());
            }
        }

        /// <summary>
        /// Replaces the action's binds on the bind's Controller by this one.
        /// </summary>
        public void SetBind(GameControllerBind bind)
        {
            binds[bind.Controller] = new List<GameControllerBind> { bind };
        }

        /// <summary>
        /// Removes the action's binds on a Controller; it stays bindable there.
        /// </summary>
        public void ClearBinds(Controller controller)
        {
            List<GameControllerBind> list = GetBindList(controller);
            if (list != null)
            {
                list.Clear();
            }
        }

        /// <summary>
        /// The inputs that read every bind of the action, on every Controller.
        /// </summary>
        public List<IInput> GetInputs()
        {
            List<IInput> inputs = new List<IInput>();
            foreach (List<GameControllerBind> list in binds.Values)
            {
                foreach (GameControllerBind bind in list)
                {
                    IInput input = bind.CreateInput();
                    if (input != null)
                    {
                        inputs.Add(input);
                    }
                }
            }
            return inputs;
        }

        internal XElement ToXml()
        {
            XElement element = new XElement("Binds", new XAttribute("id", Id.ToString(CultureInfo.InvariantCulture)));
            foreach (KeyValuePair<Controller, List<GameControllerBind>> pair in binds)
            {
                XElement controller = new XElement(pair.Key.ToString());
                foreach (GameControllerBind bind in pair.Value)
                {
                    controller.Add(bind.ToXml());
                }
                element.Add(controller);
            }
            return element;
        }

        /// <summary>
        /// Takes the binds of each Controller the element holds and the action can be bound on.
        /// </summary>
        internal void Load(XElement element)
        {
            foreach (XElement controllerElement in element.Elements())
            {
                Controller controller;
                if (!System.Enum.TryParse(controllerElement.Name.LocalName, out controller) || !binds.ContainsKey(controller))
                {
                    continue;
                }
                List<GameControllerBind> list = new List<GameControllerBind>();
                foreach (XElement bindElement in controllerElement.Elements("Bind"))
                {
                    list.Add(GameControllerBind.FromXml(controller, bindElement));
                }
                binds[controller] = list;
            }
        }
    }
}
