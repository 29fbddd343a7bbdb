/*
 * Game-options panel. Awake finds its selectors and toggles among the children by name suffix,
 * Start fills them from the game config, localization and ban list, and Back writes the choices
 * back, applies and saves the configs, notifies the scene and closes the panel. The help and
 * lightstick selectors rely on each option index equalling its enum value, so Back can cast the
 * index straight back. Resetting progress goes through a confirmation dialog before player data is
 * cleared.
 */
using UnityEngine;
using Lorrevia.Utils;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
public class SettingsGameMenu : MonoBehaviour {
	MilkUISelector languageSelector;
	MilkUISelector helpSelector;
	MilkUISelector lightstickColorSelector;

	UIToggle hideLevelToggle;
	UIToggle showTombsToggle;
	
	GameObject clearBannedPlayers;

	public string LanguageSelectorTag = "Language";
	public string GameHelpSelectorTag = "GameHelp";
	public string LightstickColor = "LightstickColor";
	public string HideLevelTag = "HideLevel";
	public string ShowTombs = "ShowTombs";
	public string ClearBans = "ClearBans";
	void Awake(){
		languageSelector = gameObject.GetComponentInChildWithSuffix<MilkUISelector>(LanguageSelectorTag);
		helpSelector=gameObject.GetComponentInChildWithSuffix<MilkUISelector>(GameHelpSelectorTag);
		hideLevelToggle = gameObject.GetComponentInChildWithSuffix<UIToggle>(HideLevelTag);
		showTombsToggle = gameObject.GetComponentInChildWithSuffix<UIToggle>(ShowTombs);
		lightstickColorSelector = gameObject.GetComponentInChildWithSuffix<MilkUISelector>(LightstickColor,true);
		clearBannedPlayers = gameObject.GetChildWithSuffix(ClearBans,true);
	}
	
	/// <summary>
	/// Turns a vertical field of view into a horizontal one for the given aspect, in radians since
	/// Mathf.Tan takes radians; π/2 at 16:9 gives 2·atan(1·1.778) ≈ 2.12 rad, about 121°.
	/// </summary>
	float VerticalToHorizontalFOV(float vFOV, float aspectRatio){
		return 2 * Mathf.Atan(Mathf.Tan(vFOV / 2) * aspectRatio);
	}
	
	void Start(){
		GetLanguages();
		GetHelp();
		GetLightstickColors(); 
		hideLevelToggle.value = Config.GameConfig.GameConfigSection.HideLevel;
		if(showTombsToggle!=null)
			showTombsToggle.value = Config.GameConfig.GameConfigSection.ShowTombs;
		// The clear-bans button shows only when stats exist and at least one player is banned; its
		// label formats the ban count into the localized text.
		if(GameStats.Initialized && GameStats.Instance.BannedPlayers.Count>0){
			clearBannedPlayers.SetActive(true);
			clearBannedPlayers.GetComponentInChildren<UILabel>().text = string.Format(Localization.Get("ClearBannedPlayers"),GameStats.Instance.BannedPlayers.Count);
		}else{
			clearBannedPlayers.SetActive(false);
		}
	}
	
	void GetHelp(){
		helpSelector.Options.Clear();
		ContextualHelpHud.TipsLevel level = (Config.GameConfig.GameConfigSection.InGameHelp);
		// Runs from 0 through TipsLevel.All inclusive; if the saved level matches no index, the
		// selector keeps its previous index.
		for(int i=0;i<= (int)ContextualHelpHud.TipsLevel.All;i++){
			helpSelector.Options.Add(Localization.Get("TipsLevel_" + ((ContextualHelpHud.TipsLevel)i).ToString()));
			if(i==(int)level){
				helpSelector.CurrentOptionIndex = i;
			}
		}
		helpSelector.UpdateValues();
	}
	
	void GetLightstickColors(){
		lightstickColorSelector.Options.Clear();
		LightstickColors currentLevel = (Config.GameConfig.GameConfigSection.LightstickColor);
		for(int i=0;i< 10;i++){
			// Each entry is the helper's text for that colour, then the localized colour name,
			// then NGUI's [-] to close the colour markup.
			lightstickColorSelector.Options.Add(LightstickColorHelper.GetLightstickColorText((LightstickColors)i) +Localization.Get("Color_" + ((LightstickColors)i).ToString())+"[-]");
			if(i==(int)currentLevel){
				lightstickColorSelector.CurrentOptionIndex = i;
			}
		}
		lightstickColorSelector.UpdateValues();
	}
	
	void GetLanguages()
	{
		// With no language selector this does nothing, and Back keeps the current language.
		if (languageSelector != null) {

			// Add all available languages to the selector
			languageSelector.Options.Clear();
			for (int i = 0; i < Localization.knownLanguages.Length; i++) {
				var language = Localization.knownLanguages [i];
				languageSelector.Options.Add (language.ToUpper ());
				// Languages are compared as stored, before uppercasing, so the current language's
				// entry becomes selected.
				if (language == Localization.language) {
					languageSelector.CurrentOptionIndex = i;
				}
			}
			languageSelector.UpdateValues ();
		} 
	}

	public void Back() {
		//Save settings
		if(languageSelector != null && Lorrevia.Utils.GameMath.Between(0, Localization.knownLanguages.Length-1,languageSelector.CurrentOptionIndex))
			Localization.language = Localization.knownLanguages[languageSelector.CurrentOptionIndex];
		// These index-to-enum casts mirror the order in which GetHelp and GetLightstickColors
		// built the options.
		Config.GameConfig.GameConfigSection.InGameHelp = (ContextualHelpHud.TipsLevel)helpSelector.CurrentOptionIndex;
		Config.GameConfig.GameConfigSection.LightstickColor = (LightstickColors)lightstickColorSelector.CurrentOptionIndex;
		Config.GameConfig.GameConfigSection.HideLevel = hideLevelToggle.value;
		if(showTombsToggle!=null)
			Config.GameConfig.GameConfigSection.ShowTombs = showTombsToggle.value;
		//Apply to components
		Config.GameConfig.Instance.Apply ();
		Config.GameConfig.SaveConfig ();
		Config.GlobalConfig.SaveConfig ();
		Logic.Mode.WhiteNoisePersistentGameData data ;
		Lorrevia.Utils.SceneUtils.BroadcastAll("OnSettingsChanged");
		// Only an online session with a local player gets its level refreshed; offline play just
		// saves and closes.
		if (Lorrevia.GameUtils.Mode.GameManager.TryGetPersistentData<WhiteNoisePersistentGameData> ( out data)  ){
			if(data.IsOnline){
				if(MilkNetworkManager.singleton != null && MilkNetworkManager.singleton.LocalPlayer != null){
					MilkNetworkManager.singleton.LocalPlayer.GetComponent<WhiteNoiseNetworkPlayerBehaviour>().UpdateLevel();
				}
			}
		}
		PanelManager.Instance.Pop (true);
	}

	public void ResetProgress(){
		PanelManager.Instance.ShowDialog(Localization.Get("ResetProgress"),Localization.Get("ResetProgressText"),OnResetProgress);
	}


	/// <summary>
	/// Runs from the dialog with the player's choice; after clearing progress, a connected local
	/// player's level and character are reset too.
	/// </summary>
	void OnResetProgress(bool confirm)
	{
		if (!confirm)
			return;

		PlayerProgressManager.Instance.ClearGameData ();
		if(MilkNetworkManager.singleton != null && MilkNetworkManager.singleton.LocalPlayer != null){
			MilkNetworkManager.singleton.LocalPlayer.GetComponent<WhiteNoiseNetworkPlayerBehaviour>().UpdateLevel();
			MilkNetworkManager.singleton.LocalPlayer.GetComponent<WhiteNoiseNetworkPlayerBehaviour>().ClearCharacter();
		}
	}

	public void ClearBannedPlayers(){
		if(GameStats.Initialized)
			GameStats.Instance.ClearBannedPlayers();
		// Re-reads the count after clearing so the label shows the new total.
		clearBannedPlayers.GetComponentInChildren<UILabel>().text = string.Format(Localization.Get("ClearBannedPlayers"),GameStats.Instance.BannedPlayers.Count);

	}
}
