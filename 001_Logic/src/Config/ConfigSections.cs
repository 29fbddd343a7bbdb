// The game's config sections for general, graphics and sound settings.
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;
using Lorrevia.GameUtils.Config;
using Lorrevia.Utils;

namespace Config
{
    /// <summary>
    /// General settings of the machine; it holds no values yet.
    /// </summary>
    public class GeneralConfigSection : ConfigSection
    {
        /// <summary>
        /// Passed to the base as the section's title; the section holds no items yet.
        /// </summary>
        const string SECTION_TITLE = "General";

        public GeneralConfigSection()
            : base(SECTION_TITLE)
        {
        }
    }

    /// <summary>
    /// Screen and quality settings. The defaults are what the engine starts with; Apply hands the
    /// values to the engine.
    /// </summary>
    public class GraphicsConfigSection : ConfigSection
    {
        const string SECTION_TITLE = "Graphics";

        const string QUALITY = "Quality";
        const string FULLSCREEN = "Fullscreen";
        const string RESOLUTION = "Resolution";
        const string VSYNC = "VSync";

        public GraphicsConfigSection()
            : base(SECTION_TITLE)
        {
            // Defaults are read from the engine when the section is built, so they are the screen
            // and quality in effect at that moment, not fixed values.
            AddItem(ConfigParameter.CreateIntParameter(QUALITY, QualitySettings.GetQualityLevel()));
            AddItem(ConfigParameter.CreateBoolParameter(FULLSCREEN, Screen.fullScreen));
            AddItem(new ConfigParameter<Int2>(RESOLUTION, new Int2(Screen.width, Screen.height), new Int2Parser()));
            // Any nonzero vSyncCount reads as on; e.g. a count of 2 becomes true, and Apply then
            // sets it to 1.
            AddItem(ConfigParameter.CreateBoolParameter(VSYNC, QualitySettings.vSyncCount != 0));
        }

        public int Quality
        {
            get { return GetItem<int>(QUALITY).Value; }
            set { GetItem<int>(QUALITY).Value = value; }
        }

        public bool Fullscreen
        {
            get { return GetItem<bool>(FULLSCREEN).Value; }
            set { GetItem<bool>(FULLSCREEN).Value = value; }
        }

        public Int2 Resolution
        {
            get { return GetItem<Int2>(RESOLUTION).Value; }
            set { GetItem<Int2>(RESOLUTION).Value = value; }
        }

        public bool VSync
        {
            get { return GetItem<bool>(VSYNC).Value; }
            set { GetItem<bool>(VSYNC).Value = value; }
        }

        public override void Apply()
        {
            base.Apply();

            // The quality level is set before vSyncCount because a quality level carries its own
            // vSync setting; setting the level afterwards would overwrite the user's choice.
            QualitySettings.SetQualityLevel(Quality);
            QualitySettings.vSyncCount = VSync ? 1 : 0;
            // Screen.SetResolution takes width, height and fullscreen together, so the three
            // values are always applied as one.
            Screen.SetResolution(Resolution.X, Resolution.Y, Fullscreen);
        }

        /// <summary>
        /// Writes "width x height", e.g. "1920x1080".
        /// </summary>
        sealed class Int2Parser : IValueParser<Int2>
        {
            /// <summary>
            /// Reads "width x height"; e.g. " 1280 x 720 " gives (1280, 720) after trimming. Fewer
            /// or more than two parts, non-numbers, or a zero or negative side (e.g. "0x720" or
            /// "-1x720") give the default.
            /// </summary>
            public Int2 Parse(XElement element, Int2 defaultValue)
            {
                string[] parts = element.Value.Split('x');
                int x, y;
                if (parts.Length == 2
                    && int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out x)
                    && int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out y)
                    && x > 0 && y > 0)
                {
                    return new Int2(x, y);
                }
                return defaultValue;
            }

            public void ToXml(XElement element, Int2 value)
            {
                // Written with the invariant culture so the file reads back the same under any
                // machine locale.
                element.Value = value.X.ToString(CultureInfo.InvariantCulture) + "x" + value.Y.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// Sound and music volumes (0 to 1) and the classic music choice; the callers hand the volumes
    /// to the jukebox.
    /// </summary>
    public class SoundConfigSection : ConfigSection
    {
        const string SECTION_TITLE = "Sound";

        const string SOUND_VOLUME = "SoundVolume";
        const string MUSIC_VOLUME = "MusicVolume";
        const string CLASSIC_MUSIC = "ClassicMusic";

        public SoundConfigSection(float defaultSoundVolume, float defaultMusicVolume)
            : base(SECTION_TITLE)
        {
            AddItem(ConfigParameter.CreateFloatParameter(SOUND_VOLUME, defaultSoundVolume));
            AddItem(ConfigParameter.CreateFloatParameter(MUSIC_VOLUME, defaultMusicVolume));
            AddItem(ConfigParameter.CreateBoolParameter(CLASSIC_MUSIC, false));
        }

        public float SoundVolume
        {
            get { return GetItem<float>(SOUND_VOLUME).Value; }
            // Writes through this property are clamped to 0..1; e.g. 1.5 is stored as 1 and -0.2
            // as 0.
            set { GetItem<float>(SOUND_VOLUME).Value = Mathf.Clamp01(value); }
        }

        public float MusicVolume
        {
            get { return GetItem<float>(MUSIC_VOLUME).Value; }
            set { GetItem<float>(MUSIC_VOLUME).Value = Mathf.Clamp01(value); }
        }

        public bool ClassicMusicEnabled
        {
            get { return GetItem<bool>(CLASSIC_MUSIC).Value; }
            set { GetItem<bool>(CLASSIC_MUSIC).Value = value; }
        }
    }
}
