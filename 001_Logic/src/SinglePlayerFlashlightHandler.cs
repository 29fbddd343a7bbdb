/*
 * Handles flashlight choice for a single-player survivor, with a random entry at index 0;
 * per-index queries shift by one. An unlocked pick, or the random slot stored as null with
 * variation 0, is saved as the default and written to persistent single-player data, then the
 * monster character gallery is pushed. A locked pick shows the lock notice and goes no further.
 * Stats and stat tips are computed against the survivor and clothing already stored in persistent
 * data, so they reflect the earlier character choice when there is one.
 */
using System.Collections.Generic;
using Logic;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using UnityEngine;

public class SinglePlayerFlashlightHandler : GalleryFlashlightHandler
{
	public SinglePlayerFlashlightHandler() : base()
	{
	}

	public override string GetSectionTitle()
	{
		return Localization.Get("Select Flashlight");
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
			var flashlightDef = items[selectedIndex - 1];
			if (PlayerProgressManager.Instance.IsUnlocked(flashlightDef))
			{
				SaveDefaultFlashlight(flashlightDef, selectedVariation);
				playerData.SetSinglePlayerFlashlight(flashlightDef, selectedVariation);
			}
			else
			{
				ShowItemLocked(flashlightDef);
				// Returning here keeps a locked pick from advancing to the monster gallery.
				return;
			}
		}
		else
		{
			SaveDefaultFlashlight(null, 0);
			playerData.SetSinglePlayerFlashlight(null, 0);
		}
		// Both real and random picks advance to monster character selection.
		PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new SinglePlayerCharacterHandler(Teams.Monster)));
	}

	public override List<IGalleryHandler.CharacterStatData> GetSelectedStats(int selectedIndex)
	{
		if (selectedIndex <= 0) return null;
		var playerData = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();

		// The survivor stays null when no character is stored, as after a random survivor pick,
		// and the base receives null.
		SurvivorDefinition survivor = null;
		if (playerData.SinglePlayerCharacter != null)
		{
			survivor = CharacterManager.GetSurvivor(playerData.SinglePlayerCharacter.CharacterId);
		}
		// The as-cast yields null when the stored character is not a SurvivorClothingDefinition.
		return base.GetSelectedStats(selectedIndex - 1, survivor, playerData.SinglePlayerCharacter as SurvivorClothingDefinition);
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
	public override int GetDefaultSkinVariation(int selectedIndex)
	{
		if (selectedIndex <= 0) return 0;
		return base.GetDefaultSkinVariation(selectedIndex - 1);
	}
	public override string GetSelectedStatDescription(int selectedIndex)
	{
		if (selectedIndex <= 0) return null;
		var playerData = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
		// Missing persistent data gives no stat tips.
		if (playerData == null) return null;

		SurvivorDefinition survivor = null;
		if (playerData.SinglePlayerCharacter != null)
		{
			survivor = CharacterManager.GetSurvivor(playerData.SinglePlayerCharacter.CharacterId);
			// Unlike GetSelectedStats, a stored character whose id resolves to no survivor gives
			// no tips at all, rather than passing a null survivor on.
			if (survivor == null) return null;
		}

		return GetStatTips(selectedIndex - 1, survivor, playerData.SinglePlayerCharacter as SurvivorClothingDefinition);
	}

	public override string GetSelectedLocked(int selectedIndex)
	{
		if (selectedIndex <= 0) return null;
		var locked = base.GetSelectedLocked(selectedIndex - 1);
		// Empty lock text is normalised to null, so "" and null both come back as null.
		if (!string.IsNullOrEmpty(locked)) return locked;
		return null;
	}
	public override int GetSelectedSkinVariations(int selectedIndex)
	{
		if (selectedIndex <= 0) return 1;
		return base.GetSelectedSkinVariations(selectedIndex - 1);
	}
	public override GameObject GetSelectedModel(int selectedIndex, int selectedVariation)
	{
		if (selectedIndex <= 0)
		{
			var model = GameObject.Instantiate(Resources.Load<GameObject>("Characters/RandomFlashlightPreview")) as GameObject;
			// The returned object is whatever CheckPreviewPivot gives back, not necessarily the
			// one just instantiated.
			model = CheckPreviewPivot(model);
			return model;
		}
		return base.GetSelectedModel(selectedIndex - 1, selectedVariation);
	}
}
