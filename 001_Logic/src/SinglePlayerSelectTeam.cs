/*
 * Single-player team picker. Start blanks both subtitle labels and marks the side stored in config
 * as the one selected first. Each button records the team in the persistent game data and the
 * config, saves, and opens the level gallery.
 */
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using UnityEngine;

class SinglePlayerSelectTeam : MonoBehaviour
{
	public string MonsterLabelSuffix = "Monster";
	public string SurvivorLabelSuffix = "Survivor";
	private void Start(){
		GameObject monsterSide = gameObject.GetChildWithSuffix(MonsterLabelSuffix);
		GameObject survivorSide = gameObject.GetChildWithSuffix(SurvivorLabelSuffix);
		var monsterLabel = monsterSide.GetComponentInChildrenWithSuffix<UILabel>("Subtitle");
		var survivorLabel = survivorSide.GetComponentInChildrenWithSuffix<UILabel>("Subtitle");
		monsterLabel.text = string.Empty;
		survivorLabel.text = string.Empty;
		int selectedTeam = Config.GameConfig.GameConfigSection.SelectedTeam;
		var buttonController = GetComponent<MilkUIButtonController>();
		switch(selectedTeam){
		// Any stored value other than Monster, including out-of-range ones, preselects the
		// survivor side.
		default:
		case (int)Teams.Survivors:
			var keys = survivorSide.AddMissingComponent<MilkUIButtonKeys>();
			keys.startsSelected = true;
			break;
		case (int)Teams.Monster:
			keys = monsterSide.AddMissingComponent<MilkUIButtonKeys>();
			keys.startsSelected = true;
			break;
		}
	}

	public void SelectMonster()
	{
		SelectTeam(Teams.Monster);
	}

	public void SelectSurvivor()
	{
		SelectTeam(Teams.Survivors);
	}

	private void SelectTeam(Teams selectedTeam)
	{
		WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
		data.SetSinglePlayerTeam(selectedTeam);
		Config.GameConfig.GameConfigSection.SelectedTeam = (int)selectedTeam;
		Config.GameConfig.SaveConfig ();
		// The team is saved before the single-player level gallery opens.
		PanelManager.Instance.Push (GalleryListMenu.CreateGalleryList(new SinglePlayerLevelHandler()), true, false);
	}
	public void OnBack()
	{
		PanelManager.Instance.Pop (true);
	}
}
