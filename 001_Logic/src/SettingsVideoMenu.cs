/*
 * Video-options panel. Awake finds each control by child name suffix, Start fills them from the
 * screen, the quality settings and both configs, and Apply writes them back to GlobalConfig and
 * GameConfig, applies, saves and notifies the scene. Back always applies before closing, so
 * leaving the panel keeps the changes. The cached resolution array links the list shown in Start
 * to the entry Apply reads.
 */
using UnityEngine;
using Lorrevia.Utils;

using Lorrevia.GameUtils.Mode;
using Lorrevia.Game;
using Config;

public class SettingsVideoMenu : MonoBehaviour
{
	public string ResolutionSelectorTag;
	public string FullscreenCheckboxTag;
	public string QualitySelectorTag;
	public string VSyncTag;
	public string AntialiasingTag;
	public string AmbientOcclusionTag;
	public string DepthOfFieldTag;
	
	MilkUISelector resolutionSelector;
	UIToggle fullscreenToggle;
	
	MilkUISelector qualitySelector;
	UIToggle vSyncToggle;
	UIToggle aaToggle;
	MilkUISelector aoSelector;

	MilkUISelector dofSelector;
	public string DepthOfFieldToggleTag = "DOFToggle";
	UIToggle dofToggle;
	public string FilmGrainTag="FilmGrain";
	UIToggle filmGrainToggle;
	public string ViewBobTag="ViewBob";
	UIToggle viewBobToggle;
	/// <summary>
	/// Filled in GetResolutions; Apply indexes it with the selector's index, so both must stay in
	/// the same order.
	/// </summary>
	Resolution[] resolutions;
	
	void Awake(){
		resolutionSelector = gameObject.GetChildWithSuffix(ResolutionSelectorTag).GetComponent<MilkUISelector>();
		fullscreenToggle =  gameObject.GetChildWithSuffix(FullscreenCheckboxTag).GetComponent<UIToggle>();
		
		qualitySelector = gameObject.GetChildWithSuffix(QualitySelectorTag).GetComponent<MilkUISelector>();
		vSyncToggle = gameObject.GetChildWithSuffix(VSyncTag).GetComponent<UIToggle>();
		aaToggle = gameObject.GetChildWithSuffix(AntialiasingTag).GetComponent<UIToggle>();
		aoSelector = gameObject.GetChildWithSuffix(AmbientOcclusionTag).GetComponent<MilkUISelector>();
		dofSelector = gameObject.GetChildWithSuffix(DepthOfFieldTag).GetComponent<MilkUISelector>();
		dofToggle = gameObject.GetChildWithSuffix(DepthOfFieldToggleTag).GetComponent<UIToggle>();
		filmGrainToggle = gameObject.GetChildWithSuffix(FilmGrainTag).GetComponent<UIToggle>();
		viewBobToggle = gameObject.GetChildWithSuffix(ViewBobTag).GetComponent<UIToggle>();

		// The DOF toggle is found and then removed; depth of field is set through dofSelector
		// only.
		GameObject.Destroy(dofToggle.gameObject);
	}
	
	void Start () {
		GetResolutions();
		GetAmbientOcclusion();
		fullscreenToggle.value = Screen.fullScreen;
		vSyncToggle.value = (QualitySettings.vSyncCount==0) ? false:true;
		aaToggle.value =Config.GlobalConfig.Instance.Antialiasing;
		GetDOF();
		GetQuality();
		filmGrainToggle.value = Config.GlobalConfig.Instance.FilmGrain;
		viewBobToggle.value = Config.GameConfig.GameConfigSection.ViewBob;
	}
	
	void GetResolutions(){
		resolutionSelector.Options.Clear();
		resolutions = Screen.resolutions;
		for(int i=0;i<resolutions.Length;i++){
			var r = resolutions[i];
			resolutionSelector.Options.Add(r.width+" x "+r.height+" @ "+r.refreshRate+"Hz");
			// The match ignores refresh rate, so when one size has several rates the last listed
			// one is selected; 1920x1080 at 60 and at 144 picks the 144 entry.
			if(ChekCurrentResolution(r)){
				resolutionSelector.CurrentOptionIndex = i;
			}
		}
		var curR= Screen.currentResolution;
		Debug.Log("Current resolution: " + curR.width+" x "+curR.height+" @ "+curR.refreshRate+"Hz");
		resolutionSelector.UpdateValues();
	}
	
	void GetAmbientOcclusion(){
		aoSelector.Options.Clear();
		aoSelector.Options.Add(Localization.Get("Disabled"));
		aoSelector.Options.Add(Localization.Get("Low"));
		aoSelector.Options.Add(Localization.Get("High"));
		// Options are added in Disabled, Low, High order, and the enum value is read and written
		// as the option index.
		aoSelector.CurrentOptionIndex = (int)Config.GlobalConfig.Instance.AmbientOcclusion;
		aoSelector.UpdateValues();
	}
	
	void GetDOF(){
		dofSelector.Options.Clear();
		dofSelector.Options.Add(Localization.Get("Disabled"));
		dofSelector.Options.Add(Localization.Get("Low"));
		dofSelector.Options.Add(Localization.Get("High"));
		dofSelector.CurrentOptionIndex = (int)Config.GlobalConfig.Instance.DepthOfField;
		dofSelector.UpdateValues();
	}
	
	void GetQuality(){
		qualitySelector.Options.Clear();
		var names = QualitySettings.names;
		for(int i=0;i<names.Length;i++){
			// Labels come from localization keys made of Quality plus each level name, in
			// QualitySettings order, so the current level index selects the right entry.
			qualitySelector.Options.Add(Localization.Get("Quality"+names[i]));
		}
		qualitySelector.CurrentOptionIndex = QualitySettings.GetQualityLevel();
		qualitySelector.UpdateValues();
	}
	
	bool ChekCurrentResolution(Resolution r1){
		// Fullscreen compares against the display's current mode, windowed against the window
		// size; refresh rate is not checked.
		if(Screen.fullScreen){
			var cur = Screen.currentResolution;
			return r1.width == cur.width && r1.height == cur.height;
			
		}
		return r1.width == Screen.width && r1.height == Screen.height;
	}
	
	public void Apply() {
		var r = resolutions[resolutionSelector.CurrentOptionIndex];
		Config.GlobalConfig.Instance.Antialiasing = aaToggle.value;
		Config.GlobalConfig.Instance.AmbientOcclusion = (Config.AmbientOcclusionLevel)aoSelector.CurrentOptionIndex;
		Config.GlobalConfig.Instance.DepthOfField = (Config.DepthOfFieldLevel)dofSelector.CurrentOptionIndex;
		// Only width and height are stored; the chosen refresh rate is dropped.
		Config.GlobalConfig.GraphicsConfig.Resolution = new Int2(r.width,r.height);
		Config.GlobalConfig.GraphicsConfig.Fullscreen = fullscreenToggle.value;
		Config.GlobalConfig.GraphicsConfig.Quality = qualitySelector.CurrentOptionIndex;
		Config.GlobalConfig.GraphicsConfig.VSync = vSyncToggle.value;
		Config.GlobalConfig.Instance.FilmGrain = filmGrainToggle.value;
		
		Config.GameConfig.GameConfigSection.ViewBob = viewBobToggle.value;
		
		// Both configs apply before saving, and listeners are told last.
		Config.GameConfig.Instance.Apply ();
		Config.GlobalConfig.Instance.Apply ();
		
		Config.GameConfig.SaveConfig ();
		Config.GlobalConfig.SaveConfig ();
		
		Lorrevia.Utils.SceneUtils.BroadcastAll ("OnSettingsChanged");
		
	}

	public void Back() {
		Apply ();
		PanelManager.Instance.Pop (true);
	}
}
