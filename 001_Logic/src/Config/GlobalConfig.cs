/*
 * Holds the game-wide settings as a single instance built by the static constructor. The instance
 * constructor registers the general, graphics and sound sections, plus four graphics parameters
 * with their defaults, in the base config file. Static accessors hand out the sections, and the
 * instance properties read and write the four parameters by key. LoadConfig and SaveConfig pass
 * through to the base Load and Save on that instance.
 */
using System;
using Lorrevia.GameUtils.Config;

namespace Config {
    class GlobalConfig : ConfigFile {

        const float DefaultSoundVolume = 0.8f;
        const float DefaultMusicVolume = 0.5f;
        static GlobalConfig instance;
        private GraphicsConfigSection graphicsConfig;
        private GeneralConfigSection generalConfig;
        private SoundConfigSection soundConfig;
        
        public GlobalConfig() : base("global_config.xml", "Config")
        {
            generalConfig = new GeneralConfigSection();
            AddItem(generalConfig);

            graphicsConfig = new GraphicsConfigSection();
            AddItem(graphicsConfig);

            // The sound section starts at 0.8 sound volume and 0.5 music volume, the same defaults
            // the static volume getters fall back to.
            soundConfig = new SoundConfigSection(DefaultSoundVolume, DefaultMusicVolume);
            AddItem(soundConfig);
            
            // Enum levels are stored as int parameters and cast back in the properties, so
            // reordering those enums changes what saved values mean.
            AddItem(ConfigParameter.CreateIntParameter(AMBIENT_OCCLUSION, (int)AmbientOcclusionLevel.Low));
            AddItem(ConfigParameter.CreateBoolParameter(ANTIALIASING, true));
            AddItem(ConfigParameter.CreateIntParameter(DEPTH_OF_FIELD, (int)DepthOfFieldLevel.Low));
            AddItem(ConfigParameter.CreateBoolParameter(FILM_GRAIN, true));
        }

        /// <summary>
        /// Runs on first use of any static member, so the instance exists before Instance or any
        /// section getter returns.
        /// </summary>
        static GlobalConfig(){
            instance = new GlobalConfig();
        }

        //Constants:
        private const string ANTIALIASING = "Antialiasing";

        private const string AMBIENT_OCCLUSION = "AmbientOcclusion";

        private const string DEPTH_OF_FIELD = "DepthOfField";
        
        private const string FILM_GRAIN = "FilmGrain";

        /// <summary>
        /// Instance of GlobalConfig.
        /// </summary>
        public static GlobalConfig Instance { get { return instance; } }

        /// <summary>
        /// The graphics config section.
        /// </summary>
        public static GraphicsConfigSection GraphicsConfig { get { return instance.graphicsConfig; } }


        /// <summary>
        /// The general config section.
        /// </summary>
        public static GeneralConfigSection GeneralConfig { get { return instance.generalConfig; } }

        /// <summary>
        /// The sound config section.
        /// </summary>
        public static SoundConfigSection SoundConfig { get { return instance.soundConfig; } }
        
        /// <summary>
        /// Getter for the sound volume.
        /// </summary>
        public static float SoundVolume { get { if (instance == null) return DefaultSoundVolume; return instance.soundConfig.SoundVolume; } }

        /// <summary>
        /// Getter for the music volume.
        /// </summary>
        public static float MusicVolume { get { if (instance == null) return DefaultMusicVolume; return instance.soundConfig.MusicVolume; } }

        public bool Antialiasing
        {
            // Each key is read with the type it was registered under: bool here and in FilmGrain,
            // int for the two enum levels.
            get { return GetItem<bool>(ANTIALIASING).Value; }
            set { GetItem<bool>(ANTIALIASING).Value = value; }
        }

        public AmbientOcclusionLevel AmbientOcclusion
        {
            get { return (AmbientOcclusionLevel)GetItem<int>(AMBIENT_OCCLUSION).Value; }
            set { GetItem<int>(AMBIENT_OCCLUSION).Value = (int)value; }
        }

        public DepthOfFieldLevel DepthOfField
        {
            get { return (DepthOfFieldLevel)GetItem<int>(DEPTH_OF_FIELD).Value; }
            set { GetItem<int>(DEPTH_OF_FIELD).Value = (int)value; }
        }

        public bool FilmGrain
        {
            get { return GetItem<bool>(FILM_GRAIN).Value; }
            set { GetItem<bool>(FILM_GRAIN).Value = value; }
        }

        /// <summary>
        /// Save all values.
        /// </summary>
        public static void SaveConfig()
        {
            instance.Save();
        }

        /// <summary>
        /// Load all values.
        /// </summary>
        public static void LoadConfig(Action configLoaded)
        {
            // The callback is handed to the base Load along with the request.
            instance.Load(configLoaded);
        }
    }
}
