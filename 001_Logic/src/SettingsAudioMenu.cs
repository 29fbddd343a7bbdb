/*
 * Connects the audio settings panel to the config. Awake finds the sound, music and voice sliders,
 * the classic-music toggle and the voice-chat selector by name suffix, and hooks the sliders'
 * change events. Slider moves take effect immediately, sound and music in both GameConfig and
 * GlobalConfig and voice in GameConfig only. The toggle and selector are written only in Back.
 * Start loads saved values into the controls, and Back writes every control, applies and saves
 * both configs, broadcasts OnSettingsChanged and closes the panel.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Script for the UI to handle changes to the Audio settings
/// </summary>
public class SettingsAudioMenu : MonoBehaviour
{
    private UISlider soundSlider;
    private UISlider musicSlider;
    private UISlider chatSlider;
    /// <summary>
    /// Its option index is cast to and from VoiceChatSettingsValues.
    /// </summary>
    private MilkUISelector chatSettingsSelector;
	/// <summary>
	/// Optional: the code checks for null wherever this toggle is used.
	/// </summary>
	private UIToggle classicMusicToggle;

	/// <summary>
	/// Name suffixes used in Awake to find each control among the children.
	/// </summary>
	public string SoundSliderTag = "Sound";
    public string MusicSliderTag = "Music";
	public string ClassicMusicToggleTag = "ClassicMusic";
    public string ChatSliderTag = "Chat";
    public string ChatSelectorTag = "ChatSettings";

    void Awake()
    {
        soundSlider = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<UISlider>(gameObject, SoundSliderTag, false);
        // Each slider's onChange calls its handler, which applies the new value right away.
        EventDelegate.Add(soundSlider.onChange, new EventDelegate.Callback(SoundChange));
        musicSlider = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<UISlider>(gameObject, MusicSliderTag, false);
        EventDelegate.Add(musicSlider.onChange, new EventDelegate.Callback(MusicChange));
		classicMusicToggle = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<UIToggle>(gameObject, ClassicMusicToggleTag, false);
        chatSlider = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<UISlider>(gameObject, ChatSliderTag, false);
        EventDelegate.Add(chatSlider.onChange, new EventDelegate.Callback(VoiceChatChange));
        chatSettingsSelector = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<MilkUISelector>(gameObject, ChatSelectorTag, false);
        List<string> options = new List<string>();
        // Start and Back convert between this list's index and VoiceChatSettingsValues by casting,
        // so the order of these four options must match the enum's order.
        options.Add(Localization.Get("Voice_OpenMic").ToUpper());
        options.Add(Localization.Get("Voice_PushToTalk").ToUpper());
        options.Add(Localization.Get("Voice_ReceiveOnly").ToUpper());
        options.Add(Localization.Get("Voice_Disabled").ToUpper());
        chatSettingsSelector.Options = options;
    }

    void OnDestroy()
    {
        // Removes the callbacks added in Awake so the sliders stop calling into this destroyed
        // component.
        EventDelegate.Remove(soundSlider.onChange, new EventDelegate.Callback(SoundChange));
        EventDelegate.Remove(musicSlider.onChange, new EventDelegate.Callback(MusicChange));
        EventDelegate.Remove(chatSlider.onChange, new EventDelegate.Callback(VoiceChatChange));
    }

    void VoiceChatChange()
    {
        // Updates the config, the network voice volume and the jukebox ChatVolume parameter.
        // Nothing is saved to disk until Back.
        Config.GameConfig.GameConfigSection.VoiceChatVolume = chatSlider.value;
        Lorrevia.Game.Network.NetworkInterface.Instance.VoiceVolume = chatSlider.value;
        JukeboxScript.SetParamVolume("ChatVolume", Config.GameConfig.GameConfigSection.VoiceChatVolume);
    }

    void SoundChange()
    {
        // Writes the sound volume to both configs, NGUI's UI sound volume and the jukebox.
        float val2 = soundSlider.value;
        Config.GameConfig.SoundConfig.SoundVolume = val2;
        Config.GlobalConfig.SoundConfig.SoundVolume = val2;
        NGUITools.soundVolume = soundSlider.value;
        JukeboxScript.SetSoundVolume(Config.GameConfig.SoundConfig.SoundVolume);
    }

    void MusicChange()
    {
        // Writes the music volume to both configs and the jukebox; like SoundChange, it does not
        // save.
        float val2 = musicSlider.value;
        Config.GameConfig.SoundConfig.MusicVolume = val2;
        Config.GlobalConfig.SoundConfig.MusicVolume = val2;
        JukeboxScript.SetMusicVolume(Config.GameConfig.SoundConfig.MusicVolume);
    }

    void Start()
    {
        // Start runs after Awake, so the sliders and their handlers already exist when the saved
        // values are loaded.
        soundSlider.value = Config.GameConfig.SoundVolume;
        musicSlider.value = Config.GameConfig.MusicVolume;

		if (classicMusicToggle != null)
		{
			classicMusicToggle.value = Config.GameConfig.ClassicMusicEnabled;
		}

        chatSlider.value = Config.GameConfig.GameConfigSection.VoiceChatVolume;
        // Casts the saved setting to an index into the option list built in Awake.
        chatSettingsSelector.CurrentOptionIndex = (int)Config.GameConfig.GameConfigSection.VoiceChatSettings;
    }

    public void Back()
    {
        // Copies every control into the configs again, because the toggle and selector have no
        // change handlers of their own.
        float val2 = soundSlider.value;
        Config.GameConfig.SoundConfig.SoundVolume = val2;
        Config.GlobalConfig.SoundConfig.SoundVolume = val2;
        val2 = musicSlider.value;
        Config.GameConfig.SoundConfig.MusicVolume = val2;
        Config.GlobalConfig.SoundConfig.MusicVolume = val2;
		
		if (classicMusicToggle != null)
		{
			bool val3 = classicMusicToggle.value;
			Config.GameConfig.SoundConfig.ClassicMusicEnabled = val3;
            Config.GlobalConfig.SoundConfig.ClassicMusicEnabled = val3;
        }

        Config.GameConfig.GameConfigSection.VoiceChatVolume = chatSlider.value;
        Config.GameConfig.GameConfigSection.VoiceChatSettings = (Config.GameConfigSection.VoiceChatSettingsValues)chatSettingsSelector.CurrentOptionIndex;

        // Both configs are applied before they are saved.
        Config.GameConfig.Instance.Apply();
        Config.GlobalConfig.Instance.Apply();

        Config.GameConfig.SaveConfig();
        Config.GlobalConfig.SaveConfig();

        // Pushes the final volumes to the jukebox.
        JukeboxScript.SetSoundVolume(Config.GameConfig.SoundConfig.SoundVolume);
        JukeboxScript.SetMusicVolume(Config.GameConfig.SoundConfig.MusicVolume);

        // Sent after saving so that components handling OnSettingsChanged see the updated config.
        Lorrevia.Utils.SceneUtils.BroadcastAll("OnSettingsChanged");

        // The panel closes only after everything above has been stored.
        PanelManager.Instance.Pop(true);
    }
}
