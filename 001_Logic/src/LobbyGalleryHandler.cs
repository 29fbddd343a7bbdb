/*
 * Lobby character gallery for one team. It puts a Random entry at index 0 ahead of the character
 * buttons and shifts every query by one to reach the base character gallery. Each character button
 * carries a small component that greys its label while IsCharacterAvailable reports that character
 * unavailable to the local slot. A co-op host picking the monster saves locally and moves on at
 * once. Everyone else asks the player's network behaviour and waits for OnCharacterSelected. A
 * host migration clears the wait lock, and Destroyed removes the constructor's subscription.
 */
using System.Collections.Generic;
using UnityEngine;

public class LobbyGalleryHandler : GalleryCharacterHandler
{
    public LobbyGalleryHandler(Teams team) : base(team)
    {
        // This must be matched by the unsubscribe in Destroyed; otherwise the network manager
        // keeps a reference to this handler and keeps calling it.
        MilkNetworkManager.singleton.OnHostMigration += OnHostMigration;
    }

    public override void Destroyed()
    {
        MilkNetworkManager.singleton.OnHostMigration -= OnHostMigration;
        base.Destroyed();
    }

    private void OnHostMigration(bool obj)
    {
        // Releasing the lock here keeps the screen from staying locked while it waits for
        // OnCharacterSelected.
        lockInteractions = false;
    }

    public override void CreateButtons(Transform parent, GameObject buttonPrefab)
    {
        CreateRandomButton(parent, buttonPrefab);
        base.CreateButtons(parent, buttonPrefab);
        SetDefaultIndex(true);
    }

    protected override GameObject CreateButton(Transform parent, GameObject buttonPrefab, CharacterDefinition def, int sortIndex)
    {
        var button = base.CreateButton(parent, buttonPrefab, def, sortIndex);
        // The component receives the definition so it can check that character's availability
        // every frame.
        CheckLobbyGalleryButton gb = button.AddComponent<CheckLobbyGalleryButton>();
        gb.CharacterDefinition = def;
        return button;
    }

    public override void OnSelect(int selectedIndex, int selectedVariation)
    {
        var player = MilkNetworkManager.singleton.LocalPlayer;
        if (player == null) return;

        var server = MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>();
        // Only the host in a co-op mode picks the monster this way. No network request is made and
        // lockInteractions stays false.
        if (Team == Teams.Monster && GameModesHelper.IsCoop(server.GameMode) && MilkNetworkManager.singleton.IsHost)
        {
            if (selectedIndex <= 0)
            {
                // The Random entry saves a null default and goes straight back to the lobby.
                SaveDefaultCharacter(null);
                PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
                PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
            }
            else
            {
                var item = items[selectedIndex - 1];
                if (PlayerProgressManager.Instance.IsUnlocked(item))
                {
                    SaveDefaultCharacter(item);
                    // A saved monster leads on to its skin gallery.
                    PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new LobbySkinGalleryHandler(item)), true, false);
                }
                else
                {
                    ShowItemLocked(item);
                    return;
                }
            }
        }
        else
        {
            var behaviour = player.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
            if (selectedIndex <= 0)
            {
                // The Random entry also goes through the network request, but without setting the
                // lock.
                behaviour.SelectCharacter(null, OnCharacterSelected);
            }
            else
            {
                var item = items[selectedIndex - 1];
                if (PlayerProgressManager.Instance.IsUnlocked(item))
                {
                    // Locks the screen until OnCharacterSelected answers.
                    lockInteractions = true;
                    behaviour.SelectCharacter(item, OnCharacterSelected);
                }
                else
                {
                    ShowItemLocked(item);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Network callback. When allowed, it saves the choice, then returns to the lobby for null or
    /// opens the skin gallery otherwise. When refused, it shows the same-character message. The
    /// lock is cleared in every case.
    /// </summary>
    private void OnCharacterSelected(CharacterDefinition ch, bool allowed)
    {
        if (allowed)
        {
            SaveDefaultCharacter(ch);

            // Just leave the lobby if they de-selected
            if (ch == null)
            {
                PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
                PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
            }
            else
            {
                PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new LobbySkinGalleryHandler(ch)), true, false);
            }
        }
        else
        {
            PanelManager.Instance.ShowMessageBox(Localization.Get("SameCharacterErrorTitle").ToUpper(), Localization.Get("SameCharacterErrorDesc"), true);
        }

        lockInteractions = false;
    }

    public override string GetSectionTitle()
    {
        // Any team other than Survivors gets the monster title.
        return Localization.Get(Team == Teams.Survivors ? "Select Survivor" : "Select Monster");
    }

    public override void OnBack()
    {
        GameModes gm = MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().GameMode;
        // Co-op and ranked modes return to the match lobby and keep the team. Other modes clear
        // the team and go to team selection.
        if (GameModesHelper.IsCoop(gm) || gm == GameModes.Ranked)
        {
            PanelManager.Instance.Switch("UI/Menu/MatchLobby", false, true);
        }
        else
        {
            var player = MilkNetworkManager.singleton.LocalPlayer;
            if (player != null)
            {
                var behaviour = player.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
                behaviour.ClearTeam();
            }
            PanelManager.Instance.Switch("UI/Menu/LobbySelectTeam", false, true);
        }
    }

    public override bool EnableBackButton
    {
        get
        {
            return true;
        }
    }

    public override List<CharacterStatData> GetSelectedStats(int selectedIndex)
    {
        if (selectedIndex <= 0) return null;
        return base.GetSelectedStats(selectedIndex - 1);
    }

    public override List<Perk> GetSelectedPerks(int selectedIndex)
    {
        if (selectedIndex <= 0) return null;
        var perks = base.GetSelectedPerks(selectedIndex - 1);
        var server = MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>();
        // In classic modes, only perks allowed there are kept.
        if (server != null && GameModesHelper.IsClassic(server.GameMode))
        {
            for (int i = 0; i < perks.Count; ++i)
            {
                if (!perks[i].AllowInClassicMode)
                {
                    // The i-- after RemoveAt re-checks the slot the next perk moved into. With [A
                    // allowed, B and C not allowed], B at 1 is removed and i becomes 0 then 1. C
                    // is now at 1 and is removed as well.
                    perks.RemoveAt(i--);
                }
            }
        }
        return perks;
    }

    public override List<MonsterPowers> GetSelectedPowers(int selectedIndex)
    {
        if (selectedIndex <= 0) return null;
        return base.GetSelectedPowers(selectedIndex - 1);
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

    public override GameObject GetSelectedModel(int selectedIndex, int selectedVariation)
    {
        if (selectedIndex <= 0)
        {
            // The Random entry has no definition, so a team-specific preview is loaded instead.
            // Any team other than Survivors gets the monster preview.
            var result = (GameObject)Object.Instantiate(Resources.Load<GameObject>(Team == Teams.Survivors ? "Characters/RandomSurvivorPreview" : "Characters/RandomMonsterPreview"));
            if (Team == Teams.Monster)
            {
                float scaleAdjustment = 1.1428572f;
                // when artist scales the model they also scale the controllerpivot but not the real asset..
                result.transform.localScale = new Vector3(scaleAdjustment, scaleAdjustment, scaleAdjustment);
            }
            return result;
        }

        return base.GetSelectedModel(selectedIndex - 1, selectedVariation);
    }

    // just a component to travel with that button and check if that character is available
    private class CheckLobbyGalleryButton : MonoBehaviour
    {
        public CharacterDefinition CharacterDefinition;

        string defaultText;
        UILabel label;
        bool available = true;

        /// <summary>
        /// Stores the label's starting text so it can be restored when the character becomes
        /// available again.
        /// </summary>
        private void Start()
        {
            label = GetComponentInChildren<UILabel>();
            defaultText = label.text;
        }
        private void Update()
        {
            // Checked every frame, starting from available. The label is rewritten only when
            // availability changes.
            bool charAvail = WhiteNoiseNetworkLogic.IsCharacterAvailable(MilkNetworkManager.singleton.LocalSlot, CharacterDefinition);
            if (available != charAvail)
            {
                available = charAvail;
                if (charAvail)
                {
                    label.text = defaultText;
                }
                else
                {
                    // The original text is wrapped in strike-through and grey colour tags.
                    label.text = "[s][808080]" + defaultText + "[-][-]";
                }
            }
        }
    }
}
