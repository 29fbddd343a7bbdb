/*
 * Keeps a player's game and sound settings in one config file and exposes them through a static
 * singleton. InitInstance builds the GameConfig, whose constructor registers a Game section and a
 * Sound section, and then loads it. ClearInstance saves the instance and drops it, while
 * SaveConfig saves it and keeps it. GameConfigSection registers each setting as a typed parameter
 * under a string key with a default, and its properties read and write those parameters, storing
 * enums as ints. Gather copies the gamepad's live vibration flag into the section, and Apply
 * pushes the stored values out to the gamepad and to the network voice settings.
 */
using Lorrevia;
using Lorrevia.GameUtils.Config;

namespace Config
{
    class GameConfig : ConfigFile
    {
        /// <summary>
        /// The sound section also receives this value, and SoundVolume returns it while no instance
        /// exists, so both defaults stay identical.
        /// </summary>
        const float DefaultSoundVolume = 0.8F;
        const float DefaultMusicVolume = 0.5F;
        /// <summary>
        /// Internal rather than private because GameConfigSection uses it as the default voice chat
        /// volume.
        /// </summary>
        internal const float DefaultChatVolume = 0.8F;

        /// <summary>
        /// The single shared instance, which is null until InitInstance and null again after
        /// ClearInstance.
        /// </summary>
        static GameConfig instance;
        GameConfigSection gameConfig;
        SoundConfigSection soundConfig;

        public GameConfig(PlayerIndex playerIndex)
            : base("config.xml", "Config", playerIndex)
        {
            // Both sections are registered here, before InitInstance calls Load on the new object.
            gameConfig = new GameConfigSection();
            AddItem(gameConfig);
            soundConfig = new SoundConfigSection(DefaultSoundVolume, DefaultMusicVolume);
            AddItem(soundConfig);
        }

        /// <summary>
        /// Returns null before InitInstance and after ClearInstance.
        /// </summary>
        public static GameConfig Instance
        {
            get
            {
                return instance;
            }
        }

        public static void InitInstance(PlayerIndex playerIndex)
        {
            // A second call is ignored while an instance exists, even if it passes a different
            // player index, so ClearInstance has to run first to switch players.
            if (instance == null)
            {
                instance = new GameConfig(playerIndex);
                instance.Load();
            }
        }

        public static void ClearInstance()
        {
            // Save runs on the old instance before the reference is cleared, and a second call
            // finds null and only clears again.
            if (instance != null)
            {
                instance.Save();
            }
            instance = null;
        }

        public static bool Initialized
        {
            get
            {
                // An instance that exists but reports ConfigLoaded as false still counts as not
                // initialized.
                return instance != null && instance.ConfigLoaded;
            }
        }

        public static GameConfigSection GameConfigSection
        {
            get
            {
                // Unlike the volume properties below, this dereferences instance without a null
                // check, so InitInstance must have run first.
                return instance.gameConfig;
            }
        }

        public static SoundConfigSection SoundConfig
        {
            get
            {
                // Has the same precondition as GameConfigSection: instance must not be null.
                return instance.soundConfig;
            }
        }

        public static float SoundVolume
        {
            get
            {
                // Falls back to the constant default when no instance exists, so audio code can
                // read volumes before InitInstance or after ClearInstance.
                if (instance == null)
                    return DefaultSoundVolume;
                return instance.soundConfig.SoundVolume;
            }
        }

        public static float MusicVolume
        {
            get
            {
                if (instance == null)
                    return DefaultMusicVolume;
                return instance.soundConfig.MusicVolume;
            }
        }

        public static bool ClassicMusicEnabled
        {
            get
            {
                // Reports classic music as off while no instance exists.
                if (instance == null)
                    return false;
                return instance.soundConfig.ClassicMusicEnabled;
            }
        }

        public static void SaveConfig()
        {
            // Does nothing when no instance exists, and unlike ClearInstance it leaves the
            // instance in place.
            if (instance != null)
            {
                instance.Save();
            }
        }
    }

    /// <summary>
    /// Each setting is a parameter looked up by its string key through GetItem, and each property
    /// uses the same key and value type that its parameter was created with in the constructor.
    /// </summary>
    public class GameConfigSection : ConfigSection
    {
        /// <summary>
        /// This title is handed to the base section, and the constants below are the parameter keys
        /// within it.
        /// </summary>
        const string SECTION_TITLE = "Game";

        const string VIBRATION_ENABLED = "Vibration";
        const string MOUSE_SENSITIVITY = "MouseSensitivity";
        const string GAMEPAD_SENSITIVITY = "GamepadSensitivity";
        const string INVERT_X = "InvertX";
        const string INVERT_Y = "InvertY";
        const string INGAME_HELP = "IngameHelp";
        const string HIDE_LEVEL = "HideLevel";
        const string SHOW_TOMBS = "ShowTombs";
        const string TUTORIAL_MESSAGE = "TutorialMessage";
        const string VOICE_CHAT_VOLUME = "VoiceChatVolume";
        const string VOICE_CHAT_SETTINGS = "VoiceChatSettings";
        const string SELECTED_TEAM = "SelectedTeam";
        const string SELECTED_LEVEL = "SelectedLevel";
        const string LIGHTSTICK_COLOR = "LightstickColor";
        const string VIEW_BOB = "ViewBob";

        #region Values

        /// <summary>
        /// These values are stored as an int parameter, so reordering the members would change what
        /// an already stored number means.
        /// </summary>
        public enum VoiceChatSettingsValues
        {
            OpenMic = 0,
            PushToTalk,
            ReceiveOnly,
            Disabled,

            /// <summary>
            /// Count is 4, one past Disabled, and is not a setting in itself.
            /// </summary>
            Count
        }

        #endregion Values

        public GameConfigSection()
            : base(SECTION_TITLE)
        {
            // Every key that a property below reads is registered here, with the value type that
            // the property uses.
            AddItem(ConfigParameter.CreateBoolParameter(VIBRATION_ENABLED, true));
            AddItem(ConfigParameter.CreateStringParameter(SELECTED_LEVEL, string.Empty));
            AddItem(ConfigParameter.CreateBoolParameter(INVERT_X, false));
            AddItem(ConfigParameter.CreateBoolParameter(INVERT_Y, false));
            // Enum settings are registered as int parameters holding the cast enum value, and the
            // properties cast them back on read.
            AddItem(ConfigParameter.CreateIntParameter(LIGHTSTICK_COLOR, (int)LightstickColors.Red));
            AddItem(ConfigParameter.CreateIntParameter(INGAME_HELP, (int)ContextualHelpHud.TipsLevel.All));
            AddItem(ConfigParameter.CreateBoolParameter(HIDE_LEVEL, false));
            AddItem(ConfigParameter.CreateBoolParameter(SHOW_TOMBS, true));

            AddItem(ConfigParameter.CreateFloatParameter(MOUSE_SENSITIVITY, 0.5F));
            AddItem(ConfigParameter.CreateFloatParameter(GAMEPAD_SENSITIVITY, 0.5F));

            AddItem(ConfigParameter.CreateFloatParameter(VOICE_CHAT_VOLUME, GameConfig.DefaultChatVolume));
            // Voice chat defaults to PushToTalk, which Apply turns into voice enabled but not
            // sending.
            AddItem(ConfigParameter.CreateIntParameter(VOICE_CHAT_SETTINGS, (int)VoiceChatSettingsValues.PushToTalk));

            AddItem(ConfigParameter.CreateBoolParameter(TUTORIAL_MESSAGE, true));

            AddItem(ConfigParameter.CreateBoolParameter(VIEW_BOB, true));
            // The selected team defaults to -1.
            AddItem(ConfigParameter.CreateIntParameter(SELECTED_TEAM, -1));
        }

        #region Collection Properties

        public bool VibrationEnabled
        {
            get
            {
                return GetItem<bool>(VIBRATION_ENABLED).Value;
            }
            set
            {
                GetItem<bool>(VIBRATION_ENABLED).Value = value;
            }
        }

        public int SelectedTeam
        {
            get
            {
                return GetItem<int>(SELECTED_TEAM).Value;
            }
            set
            {
                GetItem<int>(SELECTED_TEAM).Value = value;
            }
        }

        public string SelectedLevelId
        {
            get
            {
                return GetItem<string>(SELECTED_LEVEL).Value;
            }
            set
            {
                GetItem<string>(SELECTED_LEVEL).Value = value;
            }
        }

        public bool ViewBob
        {
            get
            {
                return GetItem<bool>(VIEW_BOB).Value;
            }
            set
            {
                GetItem<bool>(VIEW_BOB).Value = value;
            }
        }

        public float GamepadSensitivity
        {
            get
            {
                return GetItem<float>(GAMEPAD_SENSITIVITY).Value;
            }
            set
            {
                GetItem<float>(GAMEPAD_SENSITIVITY).Value = value;
            }
        }

        public float MouseSensitivity
        {
            get
            {
                return GetItem<float>(MOUSE_SENSITIVITY).Value;
            }
            set
            {
                GetItem<float>(MOUSE_SENSITIVITY).Value = value;
            }
        }

        public bool InvertX
        {
            get
            {
                return GetItem<bool>(INVERT_X).Value;
            }
            set
            {
                GetItem<bool>(INVERT_X).Value = value;
            }
        }

        public bool InvertY
        {
            get
            {
                return GetItem<bool>(INVERT_Y).Value;
            }
            set
            {
                GetItem<bool>(INVERT_Y).Value = value;
            }
        }

        public ContextualHelpHud.TipsLevel InGameHelp
        {
            get
            {
                // The stored int is cast back without checking that a TipsLevel member has that
                // value.
                return (ContextualHelpHud.TipsLevel)GetItem<int>(INGAME_HELP).Value;
            }
            set
            {
                GetItem<int>(INGAME_HELP).Value = (int)value;
            }
        }

        public bool HideLevel
        {
            get
            {
                return GetItem<bool>(HIDE_LEVEL).Value;
            }
            set
            {
                GetItem<bool>(HIDE_LEVEL).Value = value;
            }
        }

        public bool ShowTombs
        {
            get
            {
                return GetItem<bool>(SHOW_TOMBS).Value;
            }
            set
            {
                GetItem<bool>(SHOW_TOMBS).Value = value;
            }
        }

        public float VoiceChatVolume
        {
            get
            {
                return GetItem<float>(VOICE_CHAT_VOLUME).Value;
            }
            set
            {
                GetItem<float>(VOICE_CHAT_VOLUME).Value = value;
            }
        }

        public VoiceChatSettingsValues VoiceChatSettings
        {
            get
            {
                return (VoiceChatSettingsValues)GetItem<int>(VOICE_CHAT_SETTINGS).Value;
            }
            set
            {
                GetItem<int>(VOICE_CHAT_SETTINGS).Value = (int)value;
            }
        }

        public bool ShowTutorialMessage
        {
            get
            {
                return GetItem<bool>(TUTORIAL_MESSAGE).Value;
            }
            set
            {
                GetItem<bool>(TUTORIAL_MESSAGE).Value = value;
            }
        }

        public LightstickColors LightstickColor
        {
            get
            {
                return (LightstickColors)GetItem<int>(LIGHTSTICK_COLOR).Value;
            }
            set
            {
                GetItem<int>(LIGHTSTICK_COLOR).Value = (int)value;
            }
        }
        #endregion

        #region Config Management Methods

        protected override void Gather()
        {
            // The base gathering runs first, and then the vibration parameter is overwritten from
            // the gamepad, so the gamepad's current state wins for that setting.
            base.Gather();

            GetItem<bool>(VIBRATION_ENABLED).Value = Lorrevia.Input.Gamepad.VibrationEnabled;
        }

        public override void Apply()
        {
            base.Apply();

            // The vibration flag is pushed to the gamepad before the voice setting is mapped onto
            // the network flags.
            Lorrevia.Input.Gamepad.VibrationEnabled = GetItem<bool>(VIBRATION_ENABLED).Value;

            // When the network supports only open mic, OpenMic and PushToTalk enable voice,
            // ReceiveOnly and Disabled switch it off, and the volume and SendVoice are left as
            // they were.
            if (Lorrevia.Game.Network.NetworkInterface.Instance.VoiceSupport == Lorrevia.Game.Network.VoiceSupportMode.OpenMicOnly)
            {
                Lorrevia.Game.Network.NetworkInterface.Instance.VoiceEnabled = VoiceChatSettings == VoiceChatSettingsValues.PushToTalk ||
                                                                                VoiceChatSettings == VoiceChatSettingsValues.OpenMic;
            }
            else
            {
                // In this branch ReceiveOnly also enables voice, so only Disabled switches it off.
                Lorrevia.Game.Network.NetworkInterface.Instance.VoiceEnabled = VoiceChatSettings == VoiceChatSettingsValues.PushToTalk ||
                                                                                VoiceChatSettings == VoiceChatSettingsValues.OpenMic ||
                                                                                VoiceChatSettings == VoiceChatSettingsValues.ReceiveOnly;
                Lorrevia.Game.Network.NetworkInterface.Instance.VoiceVolume = VoiceChatVolume;
                // Only OpenMic sends, so PushToTalk here gives VoiceEnabled true and SendVoice
                // false.
                Lorrevia.Game.Network.NetworkInterface.Instance.SendVoice = VoiceChatSettings == VoiceChatSettingsValues.OpenMic;
            }
        }

        #endregion
    }
}
