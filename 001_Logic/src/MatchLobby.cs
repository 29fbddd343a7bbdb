/*
 * Runs the match lobby panel. Start builds five player previews, finds its labels, sets which
 * buttons show and subscribes to network manager events; OnDestroy undoes all of this. Each frame,
 * Update mirrors the server's level and game mode into labels, the local ready flag into the ready
 * button, and, for the host, the all-ready state into a sound and a widget. Which buttons show
 * depends on being host and on the game mode, and host migration recomputes it. Actions that open
 * another panel first send not-ready, and enabling the panel again sends ready.
 */
using Config;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using System.Collections.Generic;
using UnityEngine;
using Logic.Mode;
using Lorrevia.Game.Network;

/// <summary>
/// Shows a lobby for current match
/// </summary>
public class MatchLobby : MonoBehaviour
{
    /// <summary>
    /// Name suffixes of child objects, looked up through SceneUtils to find each label, widget,
    /// button and grid.
    /// </summary>
    public string LevelLabelTag = "Level";
    public string GameModeLabelTag = "GameMode";
    public string LevelPreviewTag = "LevelPreview";
    public string StartGameButtonTag = "StartGame";
    public string SelectLevelButtonTag = "SelectLevel";
    public string MenuGridTag = "MenuGrid";
    public string ChangeVisibilityButtonTag = "ChangeVisibility";
    public string PlayersReadyTag = "PlayersReady";
    public string SetAsReadyButtonTag = "SetAsReady";
    public string SelectCreatureButtonTag = "SelectCreature";
    public string InviteButtonTag = "Invite";

    /// <summary>
    /// Played on the host when the whole lobby becomes ready.
    /// </summary>
    public AudioClip PlayersReady;



    private UILabel levelLabel, gameModeLabel;
    private UIButton changeVisibilityButton;
    private UIButton setAsReadyButton;
    private UIButton selectCreatureButton;
    private UIWidget playersReadyWidget, levelPreviewWidget;
    /// <summary>
    /// Filled in Start, enabled and disabled together with this panel, and destroyed in OnDestroy.
    /// </summary>
    private List<LobbyPlayerPreview> playerPreviews = new List<LobbyPlayerPreview>();

    /// <summary>
    /// Last frame's ReadyToBegin value, so the ready sound fires only on a change from not ready to
    /// ready.
    /// </summary>
    private bool wasReady;
    private int previousCountdown = 100;


    /// <summary>
    /// Setup label references
    /// </summary>
    private void Start()
    {
        // Initialize components
        this.levelLabel = SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(gameObject, LevelLabelTag, false);
        this.gameModeLabel = SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(gameObject, GameModeLabelTag, false);
        // Hidden until Update finds the whole lobby ready while this client is host.
        this.playersReadyWidget = SceneUtils.GetComponentInChildrenWithSuffix<UIWidget>(gameObject, PlayersReadyTag, false);
        if (this.playersReadyWidget != null)
        {
            this.playersReadyWidget.gameObject.SetActive(false);
        }
        // Hidden here, but the setLevel call near the end of Start activates it again with a
        // preview texture.
        this.levelPreviewWidget = SceneUtils.GetComponentInChildrenWithSuffix<UIWidget>(gameObject, LevelPreviewTag, false);
        if (this.levelPreviewWidget != null)
        {
            this.levelPreviewWidget.gameObject.SetActive(false);
        }

        // Create player previews
        for (var i = 0; i < 4; i++)
        {
            // Four survivor previews (index 0 to 3) and one monster preview, matching the four
            // survivor and one monster slots counted by the team selection screen.
            CreatePlayerPreview(Teams.Survivors, i);
        }

        CreatePlayerPreview(Teams.Monster, 0);

        // Setup buttons
        this.changeVisibilityButton = SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(gameObject, ChangeVisibilityButtonTag, false);

        // Must come after changeVisibilityButton is assigned, because UpdateHostButtons calls
        // SetActive on it.
        UpdateHostButtons();

        // Bind network events
        MilkNetworkManager.singleton.OnPlayerGamerInfoReceived += PlayerGamerInfoReceivedEvent;
        // Every subscription here is removed in OnDestroy; a handler added here must also be
        // removed there.
        MilkNetworkManager.singleton.OnPlayerDisconnected += PlayerDisconnectedEvent;
        MilkNetworkManager.singleton.OnHostMigration += OnHostMigration;
        MilkNetworkManager.singleton.OnEndGame += OnEndGame;
        MilkNetworkManager.singleton.OnServerEndGame += OnServerEndGame;

        // Set default 
        this.setLevel(null);
        // Until Update sees a server behaviour, the lobby shows the random level and an empty mode
        // label.
        this.setGameMode(null);

        if (LobbyCountdown.HasInstance)
        {
            // Registers this lobby with the countdown singleton, but only when one already exists.
            LobbyCountdown.Instance.MatchLobby = this;
        }

        if (GameManager.MainPlayerIndex.HasValue)
        {
            // Presence is set to the lobby here and back to the menu in OnDestroy.
            PlatformInterface.Instance.SetPresence(GameManager.MainPlayerIndex.Value, "Lobby", "PresenceLobby");
        }
    }

    /// <summary>
    /// Both the client and server end-game messages send ready again, but only while this panel is
    /// enabled and active.
    /// </summary>
    private void OnEndGame(UnityEngine.Networking.NetworkMessage obj)
    {
        if (enabled && gameObject.activeInHierarchy)
        {
            SetAsReady();
        }
    }

    private void OnServerEndGame(UnityEngine.Networking.MessageBase obj)
    {
        if (enabled && gameObject.activeInHierarchy)
        {
            SetAsReady();
        }
    }

    /// <summary>
    /// Reads the game mode from the server behaviour. Mode is null when there is none, and buttons
    /// are then shown as for a non-ranked mode.
    /// </summary>
    private void UpdateHostButtons()
    {
        GameModes? gameMode = null;
        WhiteNoiseNetworkServerBehaviour wnsb = null;

        if (MilkNetworkManager.singleton.ServerBehaviour != null)
        {

            wnsb = MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>();
            if (wnsb != null)
            {
                gameMode = wnsb.GameMode;
            }
        }

        // Invite enabled on any gamemode, except ranked
        var inviteButton = SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(gameObject, InviteButtonTag, true);
        // A null mode also compares unequal to Ranked, so the invite button shows unless the mode
        // is known to be ranked.
        inviteButton.gameObject.SetActive(gameMode != GameModes.Ranked || !gameMode.HasValue);

        if (!MilkNetworkManager.singleton.IsHost)
        {
            // Clients that are not host never see the start, level or visibility buttons.
            SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(gameObject, StartGameButtonTag, true).gameObject.SetActive(false);
            SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(gameObject, SelectLevelButtonTag, true).gameObject.SetActive(false);
            changeVisibilityButton.gameObject.SetActive(false);


        }
        else
        {
            SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(gameObject, StartGameButtonTag, true).gameObject.SetActive(true);

            // SELECT LEVEL and CHANGE LOBBY VISIBILITY is not available on ranked mode
            if (gameMode != GameModes.Ranked || !gameMode.HasValue)
            {
                SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(gameObject, SelectLevelButtonTag, true).gameObject.SetActive(true);
            }
            else
            {
                SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(gameObject, SelectLevelButtonTag, true).gameObject.SetActive(false);
            }
            if (gameMode != GameModes.Ranked || !gameMode.HasValue)
            {
                changeVisibilityButton.gameObject.SetActive(true);
                // Refreshes the label so it names the action that the next press will take.
                UpdateVisibilityButton();
            }
            else
            {
                changeVisibilityButton.gameObject.SetActive(false);
            }
        }
        // Assigned here rather than in Start; Update skips the ready label while this is still
        // null.
        this.setAsReadyButton = SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(gameObject, SetAsReadyButtonTag, true);

        // You can always press setasready button, except on host and on ranked
        if (gameMode != GameModes.Ranked || !gameMode.HasValue)
        {
            if (MilkNetworkManager.singleton.IsHost)
            {
                this.setAsReadyButton.gameObject.SetActive(false);
            }
            else
            {
                this.setAsReadyButton.gameObject.SetActive(true);
            }
        }
        else
        {
            this.setAsReadyButton.gameObject.SetActive(false);
        }

        // You can change creature only on coop (and host)
        this.selectCreatureButton = SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(gameObject, SelectCreatureButtonTag, false);
        // Needs the host and a server behaviour; with no server behaviour, the creature button
        // stays hidden.
        if (MilkNetworkManager.singleton.IsHost && wnsb != null && wnsb.GameMode.IsCoop())
        {
            this.selectCreatureButton.gameObject.SetActive(true);
        }
        else
        {
            this.selectCreatureButton.gameObject.SetActive(false);
        }

        // Grid should reposition
        SceneUtils.GetComponentInChildrenWithSuffix<UIGrid>(gameObject, MenuGridTag, true).Reposition();
    }

    /// <summary>
    /// Button key relations are rebuilt one frame later whenever a player's gamer info arrives, but
    /// only while the panel is active.
    /// </summary>
    private void PlayerGamerInfoReceivedEvent(MilkNetworkPlayerBehaviour arg1, Lorrevia.Game.IGamer arg2)
    {
        if (enabled && gameObject.activeInHierarchy)
        {
            StartCoroutine(Coroutines.DelayOneFrame(() => { GetComponent<MilkUIAutoButtonKeys>().ReassignRelations(false); }, true));
        }
    }

    /// <summary>
    /// A player leaving changes which previews hold players, so relations are rebuilt the same way.
    /// </summary>
    private void PlayerDisconnectedEvent(MilkNetworkPlayerBehaviour obj)
    {
        if (enabled && gameObject.activeInHierarchy)
        {
            // Finds RELATIONS
            StartCoroutine(Coroutines.DelayOneFrame(() => { GetComponent<MilkUIAutoButtonKeys>().ReassignRelations(false); }, true));
        }
    }

    /// <summary>
    /// Migration can make this client host, so visibility is recomputed first and keys are rebound
    /// afterwards to match the new set of active buttons.
    /// </summary>
    private void OnHostMigration(bool isHost)
    {
        // Rebinds HOST BUTTONS
        UpdateHostButtons();
        // Updates KEYS
        GetComponentInChildren<MilkUIAutoButtonKeys>().RebindKeys(true);
    }

    private void OnEnable()
    {
        // Runs each time the panel becomes active again, such as on returning from the gallery or
        // team screen that sent not-ready. On the first enable, Start has not run yet, so the
        // preview list is still empty.
        SetAsReady();

        // Enable previews again
        foreach (LobbyPlayerPreview theButton in playerPreviews)
        {
            if (theButton == null) continue;

            theButton.Enable();
        }

        // Reassign button relations
        StartCoroutine(Coroutines.DelayOneFrame(() => { GetComponent<MilkUIAutoButtonKeys>().ReassignRelations(false); }, true));
    }

    /// <summary>
    /// Sends ready for the local player. It does nothing if the manager is gone, not started, or
    /// has no local player.
    /// </summary>
    private void SetAsReady()
    {
        // Prevent in case of host migration
        if (MilkNetworkManager.singleton == null)
        {
            return;
        }

        // Also prevent in case of a early disconnect
        if (!MilkNetworkManager.singleton.IsStarted)
        {
            return;
        }


        var behaviour = MilkNetworkManager.singleton.LocalPlayer;

        if (behaviour == null)
        {
            return;
        }

        behaviour.SendReadyToBeginMessage(true);
    }

    private void CreatePlayerPreview(Teams team, int index)
    {
        // The name joins the team and index, for example "PlayerPreviewSurvivors2" for survivor
        // slot 2.
        GameObject go = new GameObject("PlayerPreview" + team + index);
        var button = go.AddComponent<LobbyPlayerPreview>();

        button.Init(team, index);

        playerPreviews.Add(button);
    }

    public void SettingsButtonClick()
    {
        PanelManager.Instance.Push("UI/Menu/Settings", true);
    }

    public void TutorialsButtonClick()
    {
        PanelManager.Instance.Push("UI/Menu/Tutorials", true);
    }

    /// <summary>
    /// Sends not-ready first, then branches on mode. Coop always requests the survivor team. Ranked
    /// requests the current team again, or the enum's default value if none is set. Other modes
    /// clear the team and open the team selection screen.
    /// </summary>
    public void SelectCharacter()
    {
        var behaviour = MilkNetworkManager.singleton.LocalPlayer;

        if (behaviour == null)
        {
            return;
        }

        // Set unready to prevent start down
        behaviour.SendReadyToBeginMessage(false);

        var mode = MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().GameMode;

        if (mode.IsCoop())
        {
            behaviour.GetComponent<WhiteNoiseNetworkPlayerBehaviour>().SelectTeam(Teams.Survivors, OnCoopTeamSelected);
        }
        else if (mode == GameModes.Ranked)
        {
            var wnp = behaviour.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
            wnp.SelectTeam(wnp.SelectedTeam.GetValueOrDefault(), OnRankedTeamSelected);
        }
        else
        {
            behaviour.GetComponent<WhiteNoiseNetworkPlayerBehaviour>().ClearTeam();
            PanelManager.Instance.Switch("UI/Menu/LobbySelectTeam", false, true);
        }
    }

    public void SelectCoopCreature()
    {
        // Only the host may pick the coop creature, which opens the gallery for the monster team.
        if (MilkNetworkManager.singleton != null && !MilkNetworkManager.singleton.IsHost)
        {
            return;
        }

        var behaviour = MilkNetworkManager.singleton.LocalPlayer;

        if (behaviour == null)
        {
            return;
        }

        // Set unready to prevent start down
        behaviour.SendReadyToBeginMessage(false);

        PanelManager.Instance.Switch(GalleryListMenu.CreateGalleryList(new LobbyGalleryHandler(Teams.Monster)), false);
    }

    /// <summary>
    /// A valid coop request opens the gallery for that team; a refused one shows the team-full
    /// message.
    /// </summary>
    private void OnCoopTeamSelected(Teams team, bool valid)
    {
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
    /// In ranked mode, a refused request shows nothing and the player stays on the lobby.
    /// </summary>
    private void OnRankedTeamSelected(Teams team, bool valid)
    {
        // Check aquisition request
        if (valid)
        {
            // Open gallery and let it return here
            PanelManager.Instance.Switch(GalleryListMenu.CreateGalleryList(new LobbyGalleryHandler(team)), false);
        }
    }

    /// <summary>
    /// Host only. It sends not-ready, then opens the level gallery.
    /// </summary>
    public void SelectLevel()
    {
        if (!MilkNetworkManager.singleton.IsHost)
        {
            return;
        }

        var behaviour = MilkNetworkManager.singleton.LocalPlayer;

        if (behaviour == null)
        {
            return;
        }

        // Set unready to prevent start down
        behaviour.SendReadyToBeginMessage(false);
        PanelManager.Instance.Switch(GalleryListMenu.CreateGalleryList(new LobbyLevelHandler()), false);
    }

    /// <summary>
    /// Mirrors Start by unsubscribing every event, destroying the preview objects and resetting
    /// presence to the menu.
    /// </summary>
    void OnDestroy()
    {
        MilkNetworkManager.singleton.OnPlayerDisconnected -= PlayerDisconnectedEvent;
        MilkNetworkManager.singleton.OnPlayerGamerInfoReceived -= PlayerGamerInfoReceivedEvent;
        MilkNetworkManager.singleton.OnHostMigration -= OnHostMigration;
        MilkNetworkManager.singleton.OnEndGame -= OnEndGame;
        MilkNetworkManager.singleton.OnServerEndGame -= OnServerEndGame;

        // Destroy previews
        foreach (LobbyPlayerPreview theButton in playerPreviews)
        {
            if (theButton == null) continue;

            GameObject.Destroy(theButton.gameObject);
        }

        playerPreviews.Clear();


        // Checks PlatformInterface.Instance here, unlike Start, before it sets presence.
        if (GameManager.MainPlayerIndex.HasValue && PlatformInterface.Instance != null)
        {
            PlatformInterface.Instance.SetPresence(GameManager.MainPlayerIndex.Value, "Menu", "PresenceMenu");
        }
    }

    /// <summary>
    /// Host only, and only if a countdown singleton exists. A countdown starts at 5 if none is
    /// running, or is cut back to 5 if more than 5 is left. For example, 12 left becomes 5, while 3
    /// left is ignored. If not every player is ready, a message box is shown instead.
    /// </summary>
    public void StartCountdown()
    {
        if (!MilkNetworkManager.singleton.IsHost)
        {
            return;
        }

        if (!LobbyCountdown.HasInstance)
        {
            return;
        }

        if (!LobbyCountdown.Instance.IsCountdown || LobbyCountdown.Instance.CountdownTimeLeft > 5)
        {
            var ready = MilkNetworkManager.singleton.ReadyToBegin;

            if (ready == false)
            {
                PanelManager.Instance.ShowMessageBox(Localization.Get("LobbyNotReadyTitle").ToUpper(), Localization.Get("LobbyNotReadyMessage"), true);
            }
            else
            {
                LobbyCountdown.Instance.StartCountdown(5);
            }
        }
    }

    /// <summary>
    /// Pairs with OnEnable; each preview is disabled while the lobby panel is hidden.
    /// </summary>
    private void OnDisable()
    {
        foreach (LobbyPlayerPreview theButton in playerPreviews)
        {
            if (theButton == null) continue;

            theButton.Disable();
        }
    }

    public void InviteFriends()
    {
        MilkNetworkManager.singleton.Session.ShowInviteDialog();
    }

    public void Back()
    {
        // Leaving takes effect only if confirmed, in OnLeaveSession.
        PanelManager.Instance.ShowDialog(Localization.Get("LeaveSession").ToUpper(), Localization.Get("LeaveSessionConfirm"), OnLeaveSession, true);
    }

    private void UpdateVisibilityButton()
    {
        if (MilkNetworkManager.singleton != null && MilkNetworkManager.singleton.Session != null)
        {
            // The label names the opposite state: a public session shows "SWITCH TO PRIVATE".
            changeVisibilityButton.GetComponentInChildren<UILabel>().text = Localization.Get(MilkNetworkManager.singleton.Session.Visibility == SessionVisibility.Public ? "SWITCH TO PRIVATE" : "SWITCH TO PUBLIC");
        }
    }

    public void SetAsReadyButtonClick()
    {
        var behaviour = MilkNetworkManager.singleton.LocalPlayer;

        if (behaviour == null)
        {
            return;
        }

        // Toggles the local player's ready flag.
        behaviour.SendReadyToBeginMessage(!behaviour.readyToBegin);
    }

    public void ChangeVisibility()
    {
        if (MilkNetworkManager.singleton != null && MilkNetworkManager.singleton.Session != null)
        {
            // Toggles between Public and FriendsOnly, then refreshes the button label.
            MilkNetworkManager.singleton.Session.ChangeVisibility(MilkNetworkManager.singleton.Session.Visibility == SessionVisibility.Public ? SessionVisibility.FriendsOnly : SessionVisibility.Public);
        }

        UpdateVisibilityButton();
    }

    /// <summary>
    /// Leave the lobby and back to menu
    /// </summary>
    /// <param name="leave"></param>
    private void OnLeaveSession(bool leave)
    {
        // On confirmation, stops online play if persistent game data exists, then goes back to the
        // main menu.
        if (leave)
        {
            WhiteNoisePersistentGameData gameData;

            if (GameManager.TryGetPersistentData(out gameData))
            {
                gameData.StopOnline();
            }

            PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
            PanelManager.Instance.Switch("UI/Menu/MainMenu", true, true);
        }
    }


    /// <summary>
    /// Loads a preview and shows current level image and texture
    /// </summary>
    /// <param name="levelDef"></param>
    private void setLevel(LevelDefinition levelDef)
    {
        this.currentLevel = levelDef;

        if (this.levelLabel != null)
        {
            // The level Id is used as a localization key, with "RandomLevel" for null, and the
            // result is upper-cased.
            this.levelLabel.text = Localization.Get(levelDef == null ? "RandomLevel" : levelDef.Id).ToUpper();
        }

        if (this.levelPreviewWidget != null)
        {
            this.levelPreviewWidget.gameObject.SetActive(true);
            var tex = this.levelPreviewWidget.GetComponentInChildren<UITexture>();
            if (levelDef != null)
            {
                tex.mainTexture = levelDef.PreviewTexture;
            }
            else
            {
                // A null level shows the preview of the "Levels/Random" resource.
                var levelDefRandom = Resources.Load<LevelDefinition>("Levels/Random");
                tex.mainTexture = levelDefRandom.PreviewTexture;
            }
        }
    }

    /// <summary>
    /// Sets gamemode label and current texture
    /// </summary>
    /// <param name="mode"></param>
    private void setGameMode(GameModes? mode)
    {
        currentGameMode = mode;

        if (this.gameModeLabel != null)
        {
            // For a mode, the localized "Mode: {0}" pattern is filled with the localized
            // "GameMode_" key plus the mode name, for example "GameMode_Ranked", and then
            // upper-cased.
            this.gameModeLabel.text = mode == null ? string.Empty : string.Format(Localization.Get("Mode: {0}"), (Localization.Get("GameMode_" + mode.Value))).ToUpper();
        }
    }

    /// <summary>
    /// The values shown last, so Update calls the setters only when the server's values change.
    /// </summary>
    private LevelDefinition currentLevel;
    private GameModes? currentGameMode;

    /// <summary>
    /// Refreshes level and mode images
    /// </summary>
	public void Update()
    {
        if (MilkNetworkManager.singleton != null)
        {
            // Exceptions while syncing level and mode are logged and do not stop the ready
            // handling below.
            try
            {
                var mnsb = MilkNetworkManager.singleton.ServerBehaviour;
                if (mnsb != null)
                {
                    var wnsb = mnsb.GetComponent<WhiteNoiseNetworkServerBehaviour>();
                    if (wnsb != null)
                    {
                        if (wnsb.LevelDefinition != currentLevel)
                        {
                            setLevel(wnsb.LevelDefinition);
                        }
                        if (wnsb.GameMode != currentGameMode)
                        {
                            setGameMode(wnsb.GameMode);
                        }
                    }
                    else
                    {
                        Debug.LogError("WN Server Behaviour is null!");
                    }
                }
                else
                {
                    // With no server behaviour, the random level and empty mode are set again
                    // every frame.
                    setLevel(null);
                    setGameMode(null);
                }

            }
            catch (System.Exception e)
            {
                Debug.LogError("Exception in MatchLobby.Update() (First segment)");
                Debug.LogException(e);
            }

            if (this.setAsReadyButton != null)
            {
                var behaviour = MilkNetworkManager.singleton.LocalPlayer;

                if (behaviour == null)
                {
                    // Without a local player, the ready sound and the ready widget are also
                    // skipped this frame.
                    return;
                }

                // Changes label    
                this.setAsReadyButton.GetComponentInChildren<UILabel>(true).text = Localization.Get(behaviour.readyToBegin ? "STATUS: READY" : "STATUS: NOT READY");
            }


            // Play ready
            if (this.PlayersReady != null && MilkNetworkManager.singleton.ReadyToBegin && !wasReady)
            {
                // Only the host plays the sound, and only on the frame the lobby turns ready. The
                // widget's tweens are reset so its animation plays again.
                if (MilkNetworkManager.singleton.IsHost)
                {
                    SceneUtils.PlaySound(this.PlayersReady, true);
                    // Reset widgets
                    if (this.playersReadyWidget != null)
                    {
                        var controllers = this.playersReadyWidget.GetComponentsInChildren<UITweener>();

                        foreach (var controller in controllers)
                        {
                            controller.ResetToBeginning();
                        }
                    }
                }
            }

            // Updated every frame on every client, so the change is tracked even when this client
            // is not host.
            wasReady = MilkNetworkManager.singleton.ReadyToBegin;

            // Show players ready
            if (this.playersReadyWidget != null && MilkNetworkManager.singleton.IsHost)
            {
                // The host sees the ready widget exactly while every player is ready.
                this.playersReadyWidget.gameObject.SetActive(wasReady);
            }
        }
    }
}
