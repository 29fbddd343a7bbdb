/*
 * Drives survivor or monster choice in single-player setup, with a random entry at index 0 ahead
 * of the inherited characters; per-index queries shift by one and return null for that slot.
 * Picking an unlocked character saves it as the default and pushes that character's skin gallery.
 * The random slot clears the stored choice and then either pushes the flashlight gallery for
 * survivors or starts the game at once for monsters. StartSinglePlayerGame is the shared final
 * step, also called from the totem handler.
 */
using System.Collections.Generic;
using Logic;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using UnityEngine;

public class SinglePlayerCharacterHandler : GalleryCharacterHandler
{
	public SinglePlayerCharacterHandler(Teams team) : base(team)
	{
	}

	public override void CreateButtons(Transform parent, GameObject buttonPrefab)
	{
		// Random button first so it holds index 0 and real characters start at items[selectedIndex
		// - 1].
		CreateRandomButton(parent, buttonPrefab);
		base.CreateButtons(parent, buttonPrefab);
		SetDefaultIndex();
	}
	public override void OnSelect(int selectedIndex, int selectedVariation)
	{
		if (selectedIndex <= 0)
		{
			var playerData = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
			// The random slot stores a null default and a null single-player character or monster.
			SaveDefaultCharacter(null);
			// A random survivor skips skin choice and goes straight to the flashlight; a random
			// monster skips both skin and totem and starts the game.
			if (Team == Teams.Survivors)
			{
				playerData.SetSinglePlayerCharacter(null);
				PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new SinglePlayerFlashlightHandler()));
			}
			else
			{
				playerData.SetSinglePlayerMonster(null);
				StartSinglePlayerGame();
			}
		}
		else
		{
			var character = items[selectedIndex - 1];
			// A locked character shows the lock notice and pushes nothing.
			if (PlayerProgressManager.Instance.IsUnlocked(character))
			{
				SaveDefaultCharacter(character);
				PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new SinglePlayerSkinHandler(character)));
			}
			else
			{
				ShowItemLocked(character);
			}
		}
	}

	public static void StartSinglePlayerGame()
	{
		var playerData = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
		// CurrentGame is read only after InitSinglePlayerGame and PrepareNextRound have run, and
		// the stage is prepared on it before any panel work.
		playerData.InitSinglePlayerGame();
		GameManager.PrepareNextRound();
		// The cast expects CurrentGame to be a WhiteNoiseGameData.
		var g = playerData.CurrentGame as WhiteNoiseGameData;
		g.PrepareNextStage();
		PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
		// The load section is set to Stage before the loading panel is pushed.
		StageLoader.LoadSection = StageLoader.Sections.Stage;
		PanelManager.Instance.Push("UI/Menu/Loading");
	}

	public override string GetSectionTitle()
	{
		return Localization.Get(Team == Teams.Survivors ? "Select Survivor" : "Select Monster");
	}
	public override string GetSelectedDescription(int selectedIndex)
	{
		if (selectedIndex <= 0) return null;
		return base.GetSelectedDescription(selectedIndex - 1);
	}
	public override List<IGalleryHandler.CharacterStatData> GetSelectedStats(int selectedIndex)
	{
		if (selectedIndex <= 0) return null;
		return base.GetSelectedStats(selectedIndex - 1);
	}
	public override List<Perk> GetSelectedPerks(int selectedIndex)
	{
		if (selectedIndex <= 0) return null;
		var perks = base.GetSelectedPerks(selectedIndex - 1);
		return perks;
	}
	public override List<MonsterPowers> GetSelectedPowers(int selectedIndex)
	{
		if (selectedIndex <= 0) return null;
		return base.GetSelectedPowers(selectedIndex - 1);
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
			// The random preview resource is picked by team, survivor or monster.
			return GameObject.Instantiate(
				Resources.Load<GameObject>(Team == Teams.Survivors ? "Characters/RandomSurvivorPreview" : "Characters/RandomMonsterPreview")) as GameObject;
		}
		return base.GetSelectedModel(selectedIndex - 1, selectedVariation);
	}

	public override string GetSelectedLocked(int selectedIndex)
	{
		if (selectedIndex <= 0) return null;
		return base.GetSelectedLocked(selectedIndex - 1);
	}

	public override string GetSelectedStatDescription(int selectedIndex)
	{
		if (selectedIndex <= 0) return null;
		return base.GetSelectedStatDescription(selectedIndex - 1);
	}
}
