/*
 * Settings hub. Each button pushes its sub-panel prefab, loaded from the Menu folder under the UI
 * prefab path, onto the panel stack, and Back pops this panel to return to the previous one.
 */
using UnityEngine;
using Lorrevia.Utils;
using Logic.Mode;

using Lorrevia.GameUtils.Mode;
using Lorrevia.Game;
using Config;

public class SettingsMenu : MonoBehaviour {
	
	public void GameSettings(){
		PanelManager.Instance.Push(AppConfig.Conventions.UiPrefabsPath + "Menu/SettingsGame",true);
	}
	
	public void VideoSettings(){
		PanelManager.Instance.Push(AppConfig.Conventions.UiPrefabsPath + "Menu/SettingsVideo",true);
	}
	
	public void AudioSettings(){
		PanelManager.Instance.Push(AppConfig.Conventions.UiPrefabsPath + "Menu/SettingsAudio",true);
	}
	
	public void InputSettings(){
		PanelManager.Instance.Push(AppConfig.Conventions.UiPrefabsPath + "Menu/SettingsInput",true);
	}
	
	public void Back() {
		PanelManager.Instance.Pop (true);
	}
}
