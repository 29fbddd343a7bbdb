/*
 * Picks the single-player level, with a random entry at index 0 that stores a null level. Either
 * choice is saved as the default and written to persistent data, and then the character gallery
 * opens for the team already stored there. Other queries shift the index by one, and the random
 * preview comes from the Levels/Random definition.
 */
using Logic;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using UnityEngine;

public class SinglePlayerLevelHandler : GalleryLevelHandler
{
	public SinglePlayerLevelHandler() : base()
	{
	}

	public override void CreateButtons(Transform parent, GameObject buttonPrefab)
	{
		CreateRandomButton(parent, buttonPrefab);
		base.CreateButtons(parent, buttonPrefab);
		SetDefaultIndex();
	}

	public override void OnSelect(int selectedIndex, int selectedVariation)
	{
		var playerData = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
		// Only exactly 0 is the random entry here; other indices read
		// LevelDefinitionManager.Levels shifted by one, e.g. index 2 selects Levels[1].
		if (selectedIndex == 0)
		{
			SaveDefaultLevel(null);
			playerData.SetSinglePlayerLevel(null);
		}
		else
		{
			var levelDef = LevelDefinitionManager.Levels[selectedIndex - 1];
			SaveDefaultLevel(levelDef);
			playerData.SetSinglePlayerLevel(levelDef);
		}
		// The next gallery's team comes from persistent data, not from this handler.
		PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new SinglePlayerCharacterHandler(playerData.SinglePlayerTeam)));
	}

	public override string GetSectionTitle()
	{
		return Localization.Get("Select Level");
	}
	public override string GetSelectedDescription(int selectedIndex)
	{
		if (selectedIndex <= 0) return null;
		return base.GetSelectedDescription(selectedIndex - 1);
	}
	public override void PreloadModel(int selectedIndex)
	{
		if (selectedIndex <= 0) return;
		base.PreloadModel(selectedIndex - 1);
	}
	public override GameObject GetSelectedModel(int selectedIndex, int selectedVariation)
	{
		if (selectedIndex <= 0)
		{
			// The random entry's preview is taken from a level definition asset rather than a
			// prefab.
			var levelDef = Resources.Load<LevelDefinition>("Levels/Random");
			// The preview is instantiated twice, and the returned copy takes the name of the
			// first, which avoids an added "(Clone)" suffix; the first copy is then destroyed.
			var sceneObj = GameObject.Instantiate(levelDef.PreviewObject) as GameObject;
			var obj = GameObject.Instantiate(sceneObj);
			obj.name = sceneObj.name;
			GameObject.Destroy(sceneObj);
			return obj;
		}
		return base.GetSelectedModel(selectedIndex - 1, selectedVariation);
	}
}
