/*
 * The final step of single-player monster setup, with a random entry at index 0; per-index queries
 * shift by one and return neutral values for it. An unlocked totem, or the random slot stored as
 * null with variation 0, is saved as the default and written to persistent data, then the game
 * starts. A locked totem shows the lock notice and returns, so the game does not start.
 */
using System.Collections.Generic;
using Logic;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using UnityEngine;

public class SinglePlayerTotemHandler : GalleryTotemHandler
{
	public SinglePlayerTotemHandler()
	{
	}

	public override string GetSectionTitle()
	{
		return Localization.Get("Select Totem");
	}

	public override void CreateButtons(Transform parent, GameObject buttonPrefab)
	{
		// Random button first so it holds index 0.
		CreateRandomButton(parent, buttonPrefab);
		base.CreateButtons(parent, buttonPrefab);
		SetDefaultIndex();
	}
	public override void OnSelect(int selectedIndex, int selectedVariation)
	{
		var playerData = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
		if (selectedIndex > 0)
		{
			var totemDef = items[selectedIndex - 1];
			if (PlayerProgressManager.Instance.IsUnlocked(totemDef))
			{
				SaveDefaultTotem(totemDef, selectedVariation);
				playerData.SetSinglePlayerTotem(totemDef, selectedVariation);
			}
			else
			{
				ShowItemLocked(totemDef);
				// Returning keeps a locked totem from starting the game.
				return;
			}
		}
		else
		{
			SaveDefaultTotem(null, 0);
			playerData.SetSinglePlayerTotem(null, 0);
		}
		// Both real and random picks start the game through the character handler's shared
		// routine.
		SinglePlayerCharacterHandler.StartSinglePlayerGame();
	}

	public override List<IGalleryHandler.CharacterStatData> GetSelectedStats(int selectedIndex)
	{
		if (selectedIndex <= 0) return null;
		return base.GetSelectedStats(selectedIndex - 1);
	}
	public override int GetDefaultSkinVariation(int selectedIndex)
	{
		if (selectedIndex <= 0) return 0;
		return base.GetDefaultSkinVariation(selectedIndex - 1);
	}

	public override List<Perk> GetSelectedPerks(int selectedIndex)
	{
		if (selectedIndex <= 0) return null;
		return base.GetSelectedPerks(selectedIndex - 1);
	}

	public override string GetSelectedStatDescription(int selectedIndex)
	{
		if (selectedIndex <= 0) return null;
		return base.GetSelectedStatDescription(selectedIndex - 1);
	}

	public override string GetSelectedLocked(int selectedIndex)
	{
		if (selectedIndex <= 0) return null;
		return base.GetSelectedLocked(selectedIndex - 1);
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

	public override int GetSelectedSkinVariations(int selectedIndex)
	{
		// The random slot reports one skin variation rather than zero.
		if (selectedIndex <= 0) return 1;
		return base.GetSelectedSkinVariations(selectedIndex - 1);
	}

	public override GameObject GetSelectedModel(int selectedIndex, int selectedVariation)
	{
		if (selectedIndex <= 0)
		{
			// A fresh random-totem preview is instantiated on each call.
			var totemObj = GameObject.Instantiate(Resources.Load<GameObject>("Characters/RandomTotemPreview")) as GameObject;
			return totemObj;
		}
		return base.GetSelectedModel(selectedIndex - 1, selectedVariation);
	}
}
