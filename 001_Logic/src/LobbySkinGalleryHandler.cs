/*
 * Lobby skin gallery for one character. It has no Random entry, so indices map straight to the
 * base skin list. Picking an unlocked skin plays its quote. A co-op host picking a monster skin
 * has it applied directly and goes to the totem gallery. Everyone else asks the player's network
 * behaviour and waits, with lockInteractions set, for OnClothingSelected. Destroyed removes the
 * constructor's host-migration subscription, and a host migration releases the lock.
 */
using UnityEngine;

public class LobbySkinGalleryHandler : GalleryCharacterSkinHandler
{
    public LobbySkinGalleryHandler(CharacterDefinition charDef) : base(charDef)
    {
        MilkNetworkManager.singleton.OnHostMigration += OnHostMigration;
    }

    public override void Destroyed()
    {
        MilkNetworkManager.singleton.OnHostMigration -= OnHostMigration;
        base.Destroyed();
    }

    private void OnHostMigration(bool obj)
    {
        lockInteractions = false;
    }

    public override void CreateButtons(Transform parent, GameObject buttonPrefab)
    {
        base.CreateButtons(parent, buttonPrefab);
        // Passes false here, while the galleries that add a Random button pass true.
        SetDefaultIndex(false);
    }

    public override void OnSelect(int selectedIndex, int selectedVariation)
    {
        var player = MilkNetworkManager.singleton.LocalPlayer;
        if (player == null) return;

        var item = items[selectedIndex];
        if (PlayerProgressManager.Instance.IsUnlocked(item))
        {
            PlayQuote(item);
            var server = MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>();
            // Uses the same host, co-op and monster test as the character gallery, checked against
            // the skin's team.
            if (item.Team == Teams.Monster && GameModesHelper.IsCoop(server.GameMode) && MilkNetworkManager.singleton.IsHost)
            {
                // immediately select the skin as no confirmation is needed
                server.SelectCoopMonsterClothing(item);
                SaveDefaultClothing(item);
                PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new LobbyTotemHandler()), true, false);
            }
            else
            {
                // Locks the screen until OnClothingSelected answers.
                lockInteractions = true;
                var behaviour = player.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
                behaviour.SelectClothing(item, OnClothingSelected);
            }
        }
        else
        {
            ShowItemLocked(item);
        }
    }

    /// <summary>
    /// Network callback. When allowed, it saves the skin and opens the next gallery based on the
    /// player's team: flashlight for survivors, totem for the monster, and the match lobby for any
    /// other team or no team. When refused, it shows the same-skin message.
    /// </summary>
    private void OnClothingSelected(ClothingDefinition ch, bool allowed)
    {
        if (allowed)
        {
            var player = MilkNetworkManager.singleton.LocalPlayer;
            if (player == null) return;
            SaveDefaultClothing(ch);
            var behaviour = player.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
            if (behaviour.SelectedTeam != null && behaviour.SelectedTeam.HasValue)
            {
                if (behaviour.SelectedTeam.Value == Teams.Survivors)
                {
                    PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new LobbyFlashlightHandler()), true, false);
                }
                else if (behaviour.SelectedTeam.Value == Teams.Monster)
                {
                    PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new LobbyTotemHandler()), true, false);
                }
                else
                {
                    PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
                }
            }
            else
            {
                PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
            }
        }
        else
        {
            PanelManager.Instance.ShowMessageBox(Localization.Get("SameSkinErrorTitle").ToUpper(), Localization.Get("SameSkinErrorDesc"), true);
        }

        lockInteractions = false;
    }

    public override void OnBack()
    {
        var player = MilkNetworkManager.singleton.LocalPlayer;
        var server = MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>();
        // The co-op monster host keeps its pick. Every other player has the character cleared
        // before going back.
        bool handleClearCoop = charDef.IsMonster && GameModesHelper.IsCoop(server.GameMode) && MilkNetworkManager.singleton.IsHost;

        if (handleClearCoop)
        {
            // leave coop items as they are for now
        }
        else if (player != null)
        {
            var behaviour = player.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
            behaviour.ClearCharacter();
        }
        base.OnBack();
    }

    public override string GetSectionTitle()
    {
        return Localization.Get("Select Skin");
    }
}
