using Config;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Game;
using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Team picker panel that shows free slots per side, stores the chosen team in the config and sends
/// the choice to the server.
/// </summary>
public class LobbySelectTeam : MonoBehaviour
{
    public string MonsterLabelSuffix = "Monster";
    public string SurvivorLabelSuffix = "Survivor";
    public string RandomLabelSuffix = "Random";
    /// <summary>
    /// Both labels are looked up in Start and rewritten every frame by Update.
    /// </summary>
    private UILabel monsterSlotsLabel, survivorSlotsLabel;
    /// <summary>
    /// Set while a team request is waiting for its answer, so buttons and Back do nothing until
    /// OnTeamSelected or a host migration clears it.
    /// </summary>
    private bool lockInteractions;

    /// <summary>
    /// Prepares the screen and preselects the stored team
    /// </summary>
    private void Start()
    {
        // Get objects
        var monsterObject = SceneUtils.GetChildWithSuffix(gameObject, MonsterLabelSuffix);
        var survivorObject = SceneUtils.GetChildWithSuffix(gameObject, SurvivorLabelSuffix);
        var randomObject = SceneUtils.GetChildWithSuffix(gameObject, RandomLabelSuffix);

        // Get components
        monsterSlotsLabel = SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(monsterObject, "Subtitle", false);
        survivorSlotsLabel = SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(survivorObject, "Subtitle", false);

        // Set default values
        monsterSlotsLabel.text = string.Empty;
        survivorSlotsLabel.text = string.Empty;

        // Select current team
        var team = GameConfig.GameConfigSection.SelectedTeam;
        var controller = GetComponent<MilkUIButtonController>();

        switch (team)
        {
            // Any stored value other than 0 or 1, including -1, preselects the Random button.
            case -1:
            default:
                var keys = NGUITools.AddMissingComponent<MilkUIButtonKeys>(randomObject);
                keys.startsSelected = true;
                break;
            case 0:
                keys = NGUITools.AddMissingComponent<MilkUIButtonKeys>(survivorObject);
                keys.startsSelected = true;
                break;
            case 1:
                keys = NGUITools.AddMissingComponent<MilkUIButtonKeys>(monsterObject);
                keys.startsSelected = true;
                break;
        }

        // Bind host migration
        MilkNetworkManager.singleton.OnHostMigration += OnHostMigration;
    }

    /// <summary>
    /// Unlocks interactions on host migration
    /// </summary>
    /// <param name="obj"></param>
    private void OnHostMigration(bool obj)
    {
        // A pending team request may never be answered after the host changes, so the lock is
        // dropped here to keep the screen usable.
        lockInteractions = false;
    }

    /// <summary>
    /// Selects monster team
    /// </summary>
    public void SelectMonster()
    {
        if (lockInteractions) return;
        SelectTeam(Teams.Monster);
    }

    /// <summary>
    /// Selects survivor team
    /// </summary>
    public void SelectSurvivor()
    {
        if (lockInteractions) return;
        SelectTeam(Teams.Survivors);
    }

    /// <summary>
    /// Selcts random team
    /// </summary>
    public void SelectRandom()
    {
        if (lockInteractions) return;
        // Random sends no request to the server; it only returns to the lobby and stores -1 so
        // Start preselects Random next time.
        PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);

        // Store config
        GameConfig.GameConfigSection.SelectedTeam = -1;
        GameConfig.SaveConfig();
    }

    /// <summary>
    /// Selects a team and send player's request
    /// </summary>
    /// <param name="team"></param>
    private void SelectTeam(Teams team)
    {
        // Check localplayer state
        var localPlayer = MilkNetworkManager.singleton.LocalPlayer;

        // Without a local player no request can be sent, and the lock is left unset so the buttons
        // stay usable.
        if (localPlayer == null)
        {
            return;
        }

        // Locked before the request is sent, so a second press cannot send another request while
        // the first is pending.
        lockInteractions = true;

        // Select team
        localPlayer.GetComponent<WhiteNoiseNetworkPlayerBehaviour>().SelectTeam(team, OnTeamSelected);

        // Store config
        GameConfig.GameConfigSection.SelectedTeam = (int)team;
        // The team is saved as soon as it is requested, even if the server later reports it full.
        GameConfig.SaveConfig();
    }

    /// <summary>
    /// Unbinds handlers
    /// </summary>
    private void OnDestroy()
    {
        if (MilkNetworkManager.singleton != null)
        {
            MilkNetworkManager.singleton.OnHostMigration -= OnHostMigration;
        }
    }

    /// <summary>
    /// Handles back action 
    /// </summary>
    public void OnBack()
    {
        if (lockInteractions) return;
        PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
    }

    /// <summary>
    /// Handles acquire team respond
    /// </summary>
    /// <param name="team">Team requested</param>
    /// <param name="valid">True if team is valid</param>
    private void OnTeamSelected(Teams team, bool valid)
    {
        // Unlocked on both answers, so after a full-team warning the player can pick again.
        lockInteractions = false;

        // Check aquisition request
        if (valid)
        {
            // Open gallery and let it return here
            PanelManager.Instance.Switch(GalleryListMenu.CreateGalleryList(new LobbyGalleryHandler(team)), false);
        }
        else
        {
            // Show warning
            PanelManager.Instance.ShowMessageBox(Localization.Get("TeamFullTitle").ToUpper(), Localization.Get("TeamFullDesc"), true);
        }

    }

    /// <summary>
    /// Check players counts
    /// </summary>
    private void Update()
    {
        // Until persistent game data exists, slot labels keep their last text, which starts empty.
        var gameData = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        
        if (gameData == null)
        {
            return;
        }

        var monsterCount = 0;
        var survivorsCount = 0;

        foreach (var player in MilkNetworkManager.singleton.PlayerList)
        {
            var netPlayer = player.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
            // Players with no team yet, and teams other than these two, count toward neither side.
            if (netPlayer.SelectedTeam.HasValue)
            {
                switch (netPlayer.SelectedTeam.Value)
                {
                    case Teams.Monster:
                        monsterCount++;
                        break;
                    case Teams.Survivors:
                        survivorsCount++;
                        break;
                }
            }
        }

        // One monster and four survivor places; with two monsters selected this gives -1, shown as
        // no slots.
        var monsterSlots = 1 - monsterCount;
        var survivorSlots = 4 - survivorsCount;

        monsterSlotsLabel.text = GetSlotsText(monsterSlots);
        survivorSlotsLabel.text = GetSlotsText(survivorSlots);
    }

    /// <summary>
    /// Gets Slots text based in current count
    /// </summary>
    /// <param name="gameCount"></param>
    /// <returns></returns>
    private string GetSlotsText(int gameCount)
    {
        // Example: 3 gives "3 slots", 1 gives "1 slot", and 0 or less gives the no-slots text.
        if (gameCount > 1)
        {
            return Lorrevia.Utils.GameMath.IntToString(gameCount) + " " + Localization.Get("slots");
        }
        else if (gameCount > 0)
        {
            return Lorrevia.Utils.GameMath.IntToString(gameCount) + " " + Localization.Get("slot");
        }
        else
        {
            return Localization.Get("NoSlots");
        }
    }
}
