/*
 * Input-options panel. Awake finds sliders, toggles and remap buttons by child name suffix and
 * sets up the mouse slider's label range. Start loads values from the game config and hooks
 * vibration changes. Back stores everything, notifies the scene, applies and saves the configs and
 * closes. The remap buttons push a shared remap panel, handing it the chosen controller.
 */
using UnityEngine;
using Lorrevia.Utils;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using Config;

public class SettingsInputMenu : MonoBehaviour{
	
	UISlider mouseSensitivitySlider;
	UISlider gamepadSensitivitySlider;
	
	UIToggle invertHorizontalCheckbox;
	UIToggle invertVerticalCheckbox;
	UIToggle vibrationCheckbox;

	GameObject customizeKeyboard;
	GameObject customizeMouse;
	GameObject customizeController;
	
	/// <summary>
	/// Last seen vibration state, so a test rumble fires only when the box goes from off to on.
	/// </summary>
	bool previousVibrationValue = false;

	public string MouseSensitivitySliderTag = "MouseSensitivity";
	public string GamepadSensitivitySliderTag = "GamepadSensitivity";
	public string InvertHorizontalCheckTag = "InvertX";
	public string InvertVerticalCheckTag = "InvertY";
	public string VibrationCheckTag = "Vibration";
	public string CustomizeKeyboardButtonTag = "CustomizeKeyboard";
	public string CustomizeMouseButtonTag = "CustomizeMouse";
	public string CustomizeControllerButtonTag = "CustomizeController";
	
	void Awake()
	{
		//Get components
		var mouseSensitivityGO_ = gameObject.GetChildWithSuffix(MouseSensitivitySliderTag);
		mouseSensitivitySlider=mouseSensitivityGO_.GetComponentInChildren<UISlider>();
		gamepadSensitivitySlider = gameObject.GetChildWithSuffix(GamepadSensitivitySliderTag).GetComponentInChildren<UISlider>();

		invertHorizontalCheckbox = gameObject.GetChildWithSuffix(InvertHorizontalCheckTag).GetComponentInChildren<UIToggle>();
		invertVerticalCheckbox = gameObject.GetChildWithSuffix(InvertVerticalCheckTag).GetComponentInChildren<UIToggle>();
		vibrationCheckbox = gameObject.GetChildWithSuffix(VibrationCheckTag).GetComponentInChildren<UIToggle>();
		customizeKeyboard= gameObject.GetChildWithSuffix(CustomizeKeyboardButtonTag);

		customizeMouse = gameObject.GetChildWithSuffix(CustomizeMouseButtonTag);
		customizeController = gameObject.GetChildWithSuffix(CustomizeControllerButtonTag);

		
		// The slider on the mouse object itself gets the step count; if it or the label component
		// is missing, the range is left alone.
		var sliderValue_ = mouseSensitivityGO_.GetComponent<UISlider>();
		var sliderText_ = mouseSensitivityGO_.GetComponentInChildren<UISliderValue>();
		if(sliderValue_ != null && sliderText_ != null) {
			sliderText_.MinValue = 0.1f;
			sliderText_.MaxValue = 12.0f;
			// floor(12 / 0.1 - 1) gives about 119 slider steps for the 0.1 to 12 label range.
			sliderValue_.numberOfSteps = Mathf.FloorToInt((12.0f / 0.1f) - 1);
		}
		
		// The controller customize button is removed when the only player index listed is -1.
		if(InputManager.PlayerIndices.Count == 1 && InputManager.PlayerIndices[0].Index == -1){
			Destroy(customizeController);
		}
	}
	
	void OnVibrationChange(){
		if(vibrationCheckbox.value && previousVibrationValue != vibrationCheckbox.value){
			Debug.Log(Gamepad.VibrationEnabled);
			Gamepad.VibrateFor(InputManager.PlayerIndices,0.7f,0.7f,0.25f);
		}
		previousVibrationValue = vibrationCheckbox.value;
	}
	
	// Use this for initialization
	void Start () {
		mouseSensitivitySlider.value = GameConfig.GameConfigSection.MouseSensitivity;
		gamepadSensitivitySlider.value = GameConfig.GameConfigSection.GamepadSensitivity;
		
		invertHorizontalCheckbox.value = GameConfig.GameConfigSection.InvertX;
		invertVerticalCheckbox.value = GameConfig.GameConfigSection.InvertY;
		
		// Both start equal and the handler is added afterwards, so opening the panel causes no
		// rumble.
		vibrationCheckbox.value = previousVibrationValue = Lorrevia.Input.Gamepad.VibrationEnabled;
		
		EventDelegate.Add(vibrationCheckbox.onChange, OnVibrationChange);
	}

	public void Back() {
		//Save settings
		GameConfig.GameConfigSection.MouseSensitivity = mouseSensitivitySlider.value;
		GameConfig.GameConfigSection.GamepadSensitivity = gamepadSensitivitySlider.value;
		
		GameConfig.GameConfigSection.InvertX = invertHorizontalCheckbox.value;
		GameConfig.GameConfigSection.InvertY = invertVerticalCheckbox.value;
		
		GameConfig.GameConfigSection.VibrationEnabled = vibrationCheckbox.value;
		// Stored in the config and pushed to the gamepad layer at once.
		Lorrevia.Input.Gamepad.VibrationEnabled = vibrationCheckbox.value;
		
		//Apply to components
		Lorrevia.Utils.SceneUtils.BroadcastAll ("OnSettingsChanged");
		GameConfig.Instance.Apply ();
		GlobalConfig.Instance.Apply ();
		GameConfig.SaveConfig ();

		PanelManager.Instance.Pop (true);
	}
	
	public void RemapKeyboard(){
		Remap(Controller.Keyboard);
	}
	
	public void RemapMouse(){
		Remap(Controller.Mouse);
	}
	
	public void RemapController(){
		Remap(Controller.XBox360);
	}
	
	void Remap(Controller controller){
		// Opens the remap panel on the stack and tells its InputMappings which controller to edit;
		// the gamepad button passes the XBox360 layout.
		GameObject instance = PanelManager.Instance.Push(AppConfig.Conventions.UiPrefabsPath + "Menu/SettingsInputRemap",true);
		instance.GetComponent<InputMappings>().Controller = controller;
	}

}
