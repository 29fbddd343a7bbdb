/*
 * Tutorial video list. Awake makes one button per Videos entry from the ListButton template inside
 * the grid and lays them out. Start rebinds button keys and selects the first button marked to
 * start selected. A click opens the entry's URL when it has no local path; otherwise it plays the
 * local file in a pushed video panel and logs an analytics event.
 */
using System;
using UnityEngine;
using Lorrevia.Utils;

using Lorrevia.GameUtils.Mode;
using Lorrevia.Game;
using Config;

public class TutorialVideos : MonoBehaviour {

	public UIButton ListButton;
	public Video[] Videos;
	private UIGrid grid;
	
	[Serializable]
	public struct Video {
		public string Name;
		public string URL;
		public string LocalPath;
		public bool DisableOnXbox;
		public bool DisableOnPS4;
	}

	void Awake ()
	{
		grid = GetComponentInChildren<UIGrid>();
		CreateButtons(grid.transform, ListButton.gameObject);
		for(int i=0;i<grid.transform.childCount;i++){
			GameObject item = grid.transform.GetChild(i).gameObject;
			item.transform.Reset();
		}
		grid.Reposition();
	}
	
	MilkUIButtonController mbc;
	
	void Start(){
		MilkUIAutoButtonKeys autoKeys = grid.GetComponentInChildren<MilkUIAutoButtonKeys>(true);
		if (autoKeys) {
			autoKeys.RebindKeys(true);
		}
		MilkUIButtonController buttonController = GetComponent<MilkUIButtonController>();
		// Setting buttonController to null ends the loop, so only the first startsSelected button
		// is chosen.
		for(int i = 0; buttonController != null && i < grid.transform.childCount; i++)
		{
			Transform item = grid.transform.GetChild(i);
			MilkUIButtonKeys keys = item.GetComponent<MilkUIButtonKeys>();
			if(keys != null && keys.startsSelected){
				buttonController.selectedObject = item.gameObject;
				buttonController = null;
			}
		}
	}
	
	void CreateButtons(Transform parent, GameObject buttonPrefab){
		for(int i=0;i<Videos.Length;i++){
			CreateButton(parent, buttonPrefab,i);
		}
	}
	
	protected virtual void CreateButton(Transform parent, GameObject buttonPrefab,int index){
		var instance = GameObject.Instantiate(buttonPrefab);
		// Instance names join the template name, index and video name, so index 2 gives
		// templateName:2|videoName.
		instance.name = buttonPrefab.name+ ":"+index+"|"+Videos[index].Name;
		UILabel lUnityLabel = instance.GetComponentInChildren<UILabel>();
		lUnityLabel.text = Localization.Get(Videos[index].Name).ToUpper();
		var button =instance.GetComponent<UIButton>();
		// The lambda captures this call's index parameter, so each button keeps its own entry.
		button.onClick.Add(new EventDelegate(()=>{VideoClicked(index);}));
		instance.transform.parent = parent;
	}
	
	public void PlayVideo(int index){
		VideoClicked (index);
	}
	
	void VideoClicked(int index)
	{
		// Out-of-range indices, including ones passed to PlayVideo, are ignored.
		if (!Lorrevia.Utils.GameMath.Between (0, Videos.Length - 1, index)) {
			return;
		}
		if (string.IsNullOrEmpty (Videos [index].LocalPath)) {
			PlatformInterface.Instance.OpenURL (Videos [index].URL);
		} else {
			// A fixed 1280 by 720 size is set on the panel class before the instance is made.
			MilkVideoPanel.VideoWidth = 1280;
			MilkVideoPanel.VideoHeight = 720;
			GameObject videoPrefab =  Resources.Load<GameObject>(AppConfig.Conventions.UiPrefabsPath + "Menu/VideoPanel");
			GameObject instance = GameObject.Instantiate(videoPrefab);
			var videoPanel = instance.GetComponent<MilkVideoPanel>();
			videoPanel.Play (Videos [index].LocalPath, Videos [index].URL);
			PanelManager.Instance.Push(instance,true,false);
			doLog(Videos[index].Name);
		}
	}
	/// <summary>
	/// Sends a VideoTutorial / PlayVideo event labelled with the video name; only local playback
	/// calls it.
	/// </summary>
	void doLog(string label = ""){
		var hit = new EventHitBuilder();
		hit.SetEventCategory("VideoTutorial");
		hit.SetEventAction("PlayVideo");
		hit.SetEventLabel(label);
		GoogleAnalyticsV4.getInstance().LogEvent(hit);
	}
	
	public void Back() {
		PanelManager.Instance.Pop (true);
	}
}
