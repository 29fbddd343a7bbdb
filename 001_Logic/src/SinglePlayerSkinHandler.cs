/*
 * Handles skin choice for one character; it has no random entry, so selectedIndex indexes items
 * directly. An unlocked skin plays its quote and is saved as the default. It is then stored as the
 * single-player survivor or monster according to its team, and the flashlight or totem gallery
 * follows.
 */
using Logic;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using UnityEngine;

public class SinglePlayerSkinHandler : GalleryCharacterSkinHandler
{
	public SinglePlayerSkinHandler(CharacterDefinition charDef) : base(charDef)
	{
	}

	public override void CreateButtons(Transform parent, GameObject buttonPrefab)
	{
		base.CreateButtons(parent, buttonPrefab);
		SetDefaultIndex(false);
	}
	public override void OnSelect(int selectedIndex, int selectedVariation)
	{
		var playerData = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
		// No offset, because no random button is created here.
		var skinDef = items[selectedIndex];
		if (PlayerProgressManager.Instance.IsUnlocked(skinDef))
		{
			PlayQuote(skinDef);
			SaveDefaultClothing(skinDef);
			// The skin's own team picks both the stored slot and the next gallery.
			if (skinDef.Team == Teams.Survivors)
			{
				playerData.SetSinglePlayerCharacter(items[selectedIndex]);
				PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new SinglePlayerFlashlightHandler()));
			}
			else
			{
				playerData.SetSinglePlayerMonster(items[selectedIndex]);
				PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new SinglePlayerTotemHandler()));
			}
		}
		else
		{
			ShowItemLocked(skinDef);
		}
	}
	public override string GetSectionTitle()
	{
		return Localization.Get("Select Skin");
	}
}
