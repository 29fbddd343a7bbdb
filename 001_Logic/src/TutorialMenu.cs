/*
 * Tutorial hub: Videos and HowToPlay push their Menu prefabs onto the panel stack, and Back pops
 * this panel.
 */
using UnityEngine;
using Lorrevia.Utils;

using Lorrevia.GameUtils.Mode;
using Lorrevia.Game;
using Config;

public class TutorialMenu : MonoBehaviour {
	
	public void Videos(){
		PanelManager.Instance.Push(AppConfig.Conventions.UiPrefabsPath + "Menu/TutorialVideos",true);
	}
	
	public void HowToPlay(){
		PanelManager.Instance.Push(AppConfig.Conventions.UiPrefabsPath + "Menu/HowToPlay",true);
	}
	
	public void Back() {
		PanelManager.Instance.Pop (true);
	}
}
