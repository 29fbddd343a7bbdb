// Makers' framework: each player's binds, their defaults, load and save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Lorrevia.Game.Storage;
using Lorrevia.Utils;
using UnityEngine;

namespace Lorrevia.Input.Controller
{
    /// <summary>
    /// Keeps each player's GameController. A player's first request gives the default binds and
    /// queues the load of the player's saved binds from storage, which then replace them in the
    /// same object; Save queues the write of the current ones.
    /// </summary>
    public class GameControllerManager
    {
        public const string FileName = "ControllerBinds.xml";

        /// <summary>
        /// Group bits: actions of survivors, of the monster, or both.
        /// </summary>
        const int Survivor = 1, Monster = 2, Both = Survivor | Monster;

        static GameControllerManager instance;

        readonly Dictionary<PlayerIndex, GameController> controllers = new Dictionary<PlayerIndex, GameController>();
        readonly HashSet<PlayerIndex> loadQueued = new HashSet<PlayerIndex>();
        GameController defaultController;

        public static GameControllerManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Repeat calls keep the first instance; Instance is null until this runs.
        /// </summary>
        public static void Init()
        {
            if (instance == null)
            {
                instance = new GameControllerManager();
            }
        }

        /// <summary>
        /// The default binds, for when there is no main player.
        /// </summary>
        public GameController GetDefaultController()
        {
            if (defaultController == null)
            {
                defaultController = new GameController(CreateDefaultBinds());
            }
            return defaultController;
        }

        public GameController GetPlayerController(PlayerIndex player)
        {
            GameController controller;
            if (!controllers.TryGetValue(player, out controller))
            {
                controller = new GameController(CreateDefaultBinds());
                controllers.Add(player, controller);
                // loadQueued is never cleared, so the saved binds are requested at most once per
                // player; a controller made after ClearPlayerController keeps the defaults.
                if (loadQueued.Add(player))
                {
                    // The load runs later through storage and fills this same controller, so
                    // callers holding it see the saved binds once it completes and the defaults
                    // until then.
                    Load(player, controller);
                }
            }
            return controller;
        }

        /// <summary>
        /// Forgets the player's binds: the next request gives the defaults (the saved ones are not
        /// read again).
        /// </summary>
        public void ClearPlayerController(PlayerIndex player)
        {
            controllers.Remove(player);
        }

        void Load(PlayerIndex player, GameController controller)
        {
            // Without storage nothing is loaded, yet the player stays in loadQueued, so a later
            // request does not try again.
            if (StorageManager.Instance == null)
            {
                return;
            }
            StorageManager.Instance.Post(player, (IStorageFile container, object parameters, Future<string> debugInfo) =>
            {
                // A missing container or file leaves the defaults in place.
                if (container == null || !container.FileExists(FileName))
                {
                    return;
                }
                try
                {
                    using (Stream stream = container.OpenFile(FileName, FileMode.Open))
                    {
                        // Read and parse errors are caught below and logged rather than thrown.
                        controller.Load(XDocument.Load(XmlReader.Create(stream)));
                        // Reached only after Load returns without an exception.
                        ControllerBindsText.Reset();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Controller binds could not be read: " + e.Message);
                }
            }, null);
        }

        /// <summary>
        /// Queues the write of the player's current binds.
        /// </summary>
        public void Save(PlayerIndex player)
        {
            GameController controller;
            if (StorageManager.Instance == null || !controllers.TryGetValue(player, out controller))
            {
                return;
            }
            // The document is built here, before posting, not inside the storage callback.
            XDocument doc = controller.ToXml();
            StorageManager.Instance.Post(player, (IStorageFile container, object parameters, Future<string> debugInfo) =>
            {
                if (container == null)
                {
                    return;
                }
                debugInfo.Value = FileName;
                // FileMode.Create replaces any earlier file, so each save writes the whole set of
                // binds.
                using (Stream stream = container.OpenFile(FileName, FileMode.Create))
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    using (XmlWriter writer = XmlWriter.Create(stream, settings))
                    {
                        doc.Save(writer);
                    }
                }
            }, null);
        }

        static GameControllerBinds Action(List<GameControllerBinds> list, int id, string name, InputType type, int group)
        {
            GameControllerBinds binds = new GameControllerBinds(id, name, type, group, id);
            list.Add(binds);
            return binds;
        }

        /// <summary>
        /// All three controllers are allowed even when no bind is given for one, e.g. TextChat has
        /// no pad button yet still allows the pad.
        /// </summary>
        static void Digital(List<GameControllerBinds> list, int id, string name, InputType type, int group, KeyCode? key, int? mouseButton, Buttons? button)
        {
            GameControllerBinds binds = Action(list, id, name, type, group);
            // The keyboard-equivalent code for the input type is shared by the keyboard, mouse and
            // pad binds.
            GameControllerBind.InputCodeTypes code = GameControllerBind.GetKeyboardEquivalent(type);
            binds.AllowController(Controller.Keyboard);
            binds.AllowController(Controller.Mouse);
            binds.AllowController(Controller.XBox360);
            if (key.HasValue)
            {
                binds.SetBind(new GameControllerBind(Controller.Keyboard, code, (long)key.Value));
            }
            if (mouseButton.HasValue)
            {
                binds.SetBind(new GameControllerBind(Controller.Mouse, code, mouseButton.Value));
            }
            if (button.HasValue)
            {
                binds.SetBind(new GameControllerBind(Controller.XBox360, code, (long)button.Value));
            }
        }

        static void TriggerDigital(List<GameControllerBinds> list, int id, string name, InputType type, int group, KeyCode key, int? mouseButton, Trigger trigger)
        {
            // Passes no pad button so the pad bind is the trigger set below, which relies on
            // Digital having just appended this action as the list's last item.
            Digital(list, id, name, type, group, key, mouseButton, null);
            // A one-shot action gets TriggerAction, a held one Trigger.
            GameControllerBind.InputCodeTypes code = type == InputType.DigitalAction ? GameControllerBind.InputCodeTypes.TriggerAction : GameControllerBind.InputCodeTypes.Trigger;
            list[list.Count - 1].SetBind(new GameControllerBind(Controller.XBox360, code, (int)trigger));
        }

        /// <summary>
        /// The game's actions (ids as CharacterInput.InputActions) with their default binds.
        /// </summary>
        static List<GameControllerBinds> CreateDefaultBinds()
        {
            const InputType Held = InputType.Digital, Once = InputType.DigitalAction;
            // A new list on each call, so every controller gets its own bind objects.
            List<GameControllerBinds> list = new List<GameControllerBinds>();

            // Ids run 0 to 22 in list order, so each id equals its index; keep them matching when
            // adding or reordering actions.
            GameControllerBinds move = Action(list, 0, "Move", InputType.StickAxis, Both);
            move.SetBind(new GameControllerBind(Controller.Keyboard, GameControllerBind.InputCodeTypes.ButtonBoth, (long)KeyCode.W, (long)KeyCode.S, (long)KeyCode.A, (long)KeyCode.D));
            move.SetBind(new GameControllerBind(Controller.XBox360, GameControllerBind.InputCodeTypes.Stick, (int)Stick.Left));
            GameControllerBinds aim = Action(list, 1, "Aim", InputType.StickAxis, Both);
            aim.SetBind(new GameControllerBind(Controller.XBox360, GameControllerBind.InputCodeTypes.Stick, (int)Stick.Right));

            TriggerDigital(list, 2, "Sprint", Held, Both, KeyCode.LeftShift, null, Trigger.Left);
            Digital(list, 3, "Interact", Once, Both, KeyCode.E, 0, Buttons.A);
            // Compass and Teleport share Q and Y, as do other survivor and monster pairs; those
            // sit in separate groups, while each Both action has keys of its own.
            Digital(list, 4, "Compass", Once, Survivor, KeyCode.Q, null, Buttons.Y);
            TriggerDigital(list, 5, "Flashlight", Once, Survivor, KeyCode.F, 1, Trigger.Right);
            Digital(list, 6, "Shout", Once, Survivor, KeyCode.R, null, Buttons.B);
            Digital(list, 7, "Flare", Once, Survivor, KeyCode.G, null, Buttons.X);
            Digital(list, 8, "Teleport", Once, Monster, KeyCode.Q, null, Buttons.Y);
            TriggerDigital(list, 9, "MonsterPower1", Once, Monster, KeyCode.F, 1, Trigger.Right);
            Digital(list, 10, "MonsterPower2", Once, Monster, KeyCode.R, null, Buttons.B);
            Digital(list, 11, "MonsterPower3", Once, Monster, KeyCode.G, null, Buttons.X);
            Digital(list, 12, "MonsterPower4", Once, Monster, KeyCode.C, null, Buttons.RightShoulder);
            Digital(list, 13, "QuickChat1", Once, Both, KeyCode.Alpha1, null, Buttons.DPadUp);
            Digital(list, 14, "QuickChat2", Once, Both, KeyCode.Alpha2, null, Buttons.DPadRight);
            Digital(list, 15, "QuickChat3", Once, Both, KeyCode.Alpha3, null, Buttons.DPadDown);
            Digital(list, 16, "QuickChat4", Once, Both, KeyCode.Alpha4, null, Buttons.DPadLeft);
            Digital(list, 17, "TextChat", Once, Both, KeyCode.T, null, null);
            Digital(list, 18, "VoiceChat", Held, Both, KeyCode.V, null, Buttons.LeftShoulder);
            Digital(list, 19, "ShowPlayers", Held, Both, KeyCode.Tab, null, Buttons.Back);
            Digital(list, 20, "ConsumibleItem", Once, Survivor, KeyCode.C, null, Buttons.RightShoulder);
            Digital(list, 21, "ContextualChat", Once, Both, KeyCode.Z, null, Buttons.RightStick);
            Digital(list, 22, "Pause", Once, Both, KeyCode.Escape, null, Buttons.Start);
            return list;
        }
    }
}
