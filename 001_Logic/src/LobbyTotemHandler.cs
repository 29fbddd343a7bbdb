/*
 * Adapts the totem gallery for the match lobby by placing a random entry at index 0, ahead of the
 * inherited items. Every per-index query therefore shifts the index down by one before delegating
 * to the base, and returns a neutral value (null, 0 or 1) for the random slot. Choosing a totem
 * saves it as the default, then sends it through the server behaviour when this machine hosts a
 * co-op mode, or through the local player's behaviour otherwise, and switches to the match lobby
 * panel. Backing out clears clothing along the same co-op-or-player split before the base back
 * handling runs.
 */
using Logic;
using System.Collections.Generic;
using UnityEngine;

public class LobbyTotemHandler : GalleryTotemHandler
{
	public LobbyTotemHandler()
	{
	}
	public override string GetSectionTitle()
	{
		return Localization.Get("Select Totem");
	}
	public override void CreateButtons(Transform parent, GameObject buttonPrefab)
	{
		// The random button is created before the base buttons so that it takes index 0; the
		// overrides below depend on this, e.g. selectedIndex 3 maps to items[2].
		CreateRandomButton(parent, buttonPrefab);
		base.CreateButtons(parent, buttonPrefab);
		// Called last, once both the random button and the base buttons are in place.
		SetDefaultIndex();
	}
	public override void OnSelect(int selectedIndex, int selectedVariation)
	{
		var player = MilkNetworkManager.singleton.LocalPlayer;
		// Without a local player the whole selection is dropped, including saving the default.
		if (player == null) return;
		var playerBehaviour = player.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
		var serverBehaviour = MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>();
		// Co-op routing needs both a co-op mode and host status; a non-host in co-op takes the
		// per-player path.
		var isCoop = serverBehaviour.GameMode.IsCoop() && MilkNetworkManager.singleton.IsHost;
		if (selectedIndex > 0)
		{
			var totemDef = items[selectedIndex - 1];
			// A locked totem is neither saved nor sent; the lock notice is shown and the panel
			// does not switch.
			if (PlayerProgressManager.Instance.IsUnlocked(totemDef))
			{
				SaveDefaultTotem(totemDef, selectedVariation);
				if (isCoop)
					serverBehaviour.SelectCoopTotem(totemDef, selectedVariation);
				else
					playerBehaviour.SelectTotem(totemDef, selectedVariation);
				PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
			}
			else
			{
				ShowItemLocked(totemDef);
			}
		}
		else
		{
			// The random slot is saved and sent as a null totem with variation 0.
			SaveDefaultTotem(null, 0);
			if (isCoop)
				serverBehaviour.SelectCoopTotem(null, 0);
			else
				playerBehaviour.SelectTotem(null, 0);
			PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
		}
	}

	public override void OnBack()
	{
		var serverBehaviour = MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>();
		// Same co-op-and-host test as in OnSelect, so clearing follows the same route that
		// selecting used.
		var isCoop = serverBehaviour.GameMode.IsCoop() && MilkNetworkManager.singleton.IsHost;
		if (isCoop)
			serverBehaviour.ClearCoopMonsterClothing();
		else
		{
			var player = MilkNetworkManager.singleton.LocalPlayer;
			if (player != null)
			{
				var playerBehaviour = player.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
				playerBehaviour.ClearClothing();
			}
		}
		// Clothing is cleared before the base back handling runs.
		base.OnBack();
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
			// A fresh random-totem preview is loaded and instantiated on each call, and the new
			// instance is handed to the caller.
			var totemObj = GameObject.Instantiate(Resources.Load<GameObject>("Characters/RandomTotemPreview")) as GameObject;
			return totemObj;
		}
		return base.GetSelectedModel(selectedIndex - 1, selectedVariation);
	}
}
