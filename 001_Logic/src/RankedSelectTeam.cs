/*
 * Lets the player pick a team for a ranked match. Start locates the monster, survivor and random
 * buttons by name suffix, blanks their subtitles and preselects the saved team. OnEnable starts a
 * coroutine that searches title sessions every 10 seconds and writes per-team counts of joinable
 * games into the subtitles. SelectTeam checks online permission, pushes the QuickJoin panel in
 * Ranked mode with the chosen team (null for random) and saves the choice for Start to read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Lorrevia;
using Lorrevia.Utils;
using Lorrevia.Game;
using Lorrevia.Game.Network;

class RankedSelectTeam : MonoBehaviour
{
    /// <summary>
    /// The active polling loop. It is set by OnEnable, and Start fills it only if it is still null.
    /// </summary>
    private IEnumerator coroutine;
    private UIButton monsterButton;
    private UIButton survivorButton;
    private UIButton randomButton;
    private UILabel monsterGamesLabel;
    private UILabel survivorGamesLabel;
    private UILabel randomGamesLabel;

    /// <summary>
    /// Suffixes that identify the team buttons among the children. Each button's "Subtitle" child
    /// label receives its count.
    /// </summary>
    public string MonsterLabelSuffix = "Monster";
    public string SurvivorLabelSuffix = "Survivor";
    public string RandomLabelSuffix = "Random";

    void Start()
    {
        GameObject monsterObject = Lorrevia.Utils.SceneUtils.GetChildWithSuffix(gameObject, MonsterLabelSuffix);
        GameObject survivorObject = Lorrevia.Utils.SceneUtils.GetChildWithSuffix(gameObject, SurvivorLabelSuffix);
        GameObject randomObject = Lorrevia.Utils.SceneUtils.GetChildWithSuffix(gameObject, RandomLabelSuffix);

        monsterGamesLabel = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(monsterObject, "Subtitle", false);
        survivorGamesLabel = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(survivorObject, "Subtitle", false);
        randomGamesLabel = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(randomObject, "Subtitle", false);
        // Kept empty until the first search result arrives, and left empty if the gamer may not
        // play online.
        monsterGamesLabel.text = string.Empty;
        survivorGamesLabel.text = string.Empty;
        randomGamesLabel.text = string.Empty;

        // OnEnable runs before Start, so this guard usually skips and prevents two loops from
        // running at once.
        if (coroutine == null)
        {
            coroutine = CheckPlayers();
            StartCoroutine(coroutine);
        }

        // The team SelectTeam saved last time: -1 for random, otherwise the Teams value as an int.
        int team = Config.GameConfig.GameConfigSection.SelectedTeam;

        var buttonController = GetComponent<MilkUIButtonController>();

        MilkUIButtonKeys keys;
        // Values 0 and 1 preselect survivor and monster. Any other value, including -1, preselects
        // random.
        switch (team)
        {
            case -1:
            default:
                // Adds MilkUIButtonKeys if absent, then marks this button as the initial
                // selection.
                keys = NGUITools.AddMissingComponent<MilkUIButtonKeys>(randomObject);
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
    }

    void OnEnable()
    {
        // Each enable launches a new search loop.
        coroutine = CheckPlayers();
        StartCoroutine(coroutine);
    }

    public void SelectMonster()
    {
        SelectTeam(Teams.Monster);
    }

    public void SelectSurvivor()
    {
        SelectTeam(Teams.Survivors);
    }

    public void SelectRandom()
    {
        // No team: the QuickJoin panel receives null, and the config stores -1.
        SelectTeam(null);
    }

    void SelectTeam(Teams? selectedTeam)
    {
        // A null gamer passes through. A gamer without online permission sees the platform
        // restriction message instead of the panel.
        var gamer = PlatformInterface.Instance.GetGamer(Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex.Value);
        if (gamer != null && !gamer.AllowOnlineSessions)
        {
            // The fallback no-network box needs both an Error result and an existing PanelManager.
            // The early return skips the push and the save either way.
            if (PlatformInterface.Instance.ShowOnlineRestrictionMessage(gamer.PlayerIndex) == OnlineRestrictionNotifyResult.Error && PanelManager.Instance != null)
            {
                PanelManager.Instance.ShowMessageBox(Localization.Get("NoNetworkTitle").ToUpper(), Localization.Get("NoNetworkText"), true);
            }
            return;
        }

        var newPanel = PanelManager.Instance.Push("UI/Menu/QuickJoin", true);
        QuickJoinScript quickJoinScript = newPanel.GetComponent<QuickJoinScript>();
        // Same panel as quick join, but set to Ranked mode with standard rules and normal AI
        // difficulty.
        quickJoinScript.SetMode(QuickJoinScript.Mode.Ranked, selectedTeam, GameModes.Standard, AIDifficulties.Normal);

        // Persisted so that Start can preselect the same button the next time this menu opens.
        Config.GameConfig.GameConfigSection.SelectedTeam = selectedTeam.HasValue ? (int)selectedTeam : -1;
        Config.GameConfig.SaveConfig();
    }

    IEnumerator CheckPlayers()
    {
        List<ISignedInGamer> signedInGamers = new List<ISignedInGamer>();
        ISignedInGamer localGamer = PlatformInterface.Instance.GetGamer(Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex.Value);
        // The loop needs a gamer allowed online sessions; otherwise it stops before any search.
        if (localGamer == null || !localGamer.AllowOnlineSessions) yield break;
        SessionFindProperties sfp = new SessionFindProperties();
        sfp[0] = new FindCondition(89, FindCondition.Conditions.Equals);
        sfp[3] = new FindCondition(0, FindCondition.Conditions.Equals);
        sfp[4] = new FindCondition(0, FindCondition.Conditions.Equals);
        // Same filter slots as the quick-join picker, except slot 6 must equal 4 here instead of
        // 0.
        sfp[6] = new FindCondition(4, FindCondition.Conditions.Equals);

        while (true)
        {
            var future = new Lorrevia.Utils.Future<IAvailableSessionCollection>();
            // A new Future each pass receives that pass's search result.
            yield return NetworkInterface.Instance.Find(SessionType.TitleSession, SearchRange.TitleSessions, signedInGamers, sfp, future, false);

            var availableSessions = future.Value;
            // No result means a count of zero, and the labels show NoGames.
            int count = availableSessions != null ? availableSessions.Count : 0;
            int waitingCount = 0;
            int inProgressCount = 0;
            int totalPlayerCount = 0;
            int waitingSurvivorCount = 0;
            int waitingMonsterCount = 0;
            for (int i = 0; i < count; ++i)
            {
                // Unlike quick join, IsOpen is not checked; a free public slot and the Waiting
                // state are enough.
                if (availableSessions[i].OpenPublicGamerSlots > 0 && availableSessions[i].SessionState == Lorrevia.Game.Network.SessionState.Waiting)
                {
                    ++waitingCount;
                }
                else if (availableSessions[i].SessionState == Lorrevia.Game.Network.SessionState.InProgress)
                {
                    ++inProgressCount;
                }

                int tmpSurvivorsCount = availableSessions[i].SessionProperties[1] ?? 0;
                // Masks property 1 to its low 16 bits; 0x00010000 becomes 0 and does not count.
                int survivorsCount = tmpSurvivorsCount & 0xFFFF;
                if (availableSessions[i].OpenPublicGamerSlots > 0 && survivorsCount > 0)
                {
                    ++waitingSurvivorCount;
                }

                // Any session with a free public slot and a non-zero property 2 counts for
                // monster, whatever its state.
                if (availableSessions[i].OpenPublicGamerSlots > 0)
                {
                    int monsterCount = availableSessions[i].SessionProperties[2] ?? 0;
                    if (monsterCount > 0)
                        ++waitingMonsterCount;
                }

                totalPlayerCount += availableSessions[i].CurrentGamerCount;
            }

            monsterGamesLabel.text = GetGamesText(waitingMonsterCount);
            survivorGamesLabel.text = GetGamesText(waitingSurvivorCount);
            randomGamesLabel.text = GetGamesText(waitingCount);

            // Searches again after 10 seconds of scaled time.
            yield return new WaitForSeconds(10.0f);
        }
    }

    /// <summary>
    /// Builds the subtitle text: above 1 uses the plural word, exactly 1 the singular, and zero or
    /// negative the NoGames text.
    /// </summary>
    private string GetGamesText(int gameCount)
    {
        if (gameCount > 1)
            return GameMath.IntToString(gameCount) + " " + Localization.Get("games");
        else if (gameCount > 0)
            return GameMath.IntToString(gameCount) + " " + Localization.Get("game");

        return Localization.Get("NoGames");
    }

    public void OnBack()
    {
        // Returns to the previous panel.
        PanelManager.Instance.Pop(true);
    }
}
