/*
 * Drives the quick-join team picker. Start finds the monster, survivor and random buttons by name
 * suffix, blanks their subtitles and preselects the button for the saved team. A polling
 * coroutine, started from OnEnable, searches title sessions every 10 seconds and writes per-team
 * counts of joinable games into those subtitles. A team button calls SelectTeam, which checks
 * online permission, pushes the QuickJoin panel in QuickJoin mode with that team (null for random)
 * and saves the choice for the next visit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Lorrevia;
using Lorrevia.Utils;
using Lorrevia.Game;
using Lorrevia.Game.Network;

class QuickJoinSelectTeam : MonoBehaviour
{
    /// <summary>
    /// Holds the running polling loop. OnEnable replaces it, and Start only starts a loop while it
    /// is still null.
    /// </summary>
    private IEnumerator coroutine;
    private UIButton monsterButton;
    private UIButton survivorButton;
    private UIButton randomButton;
    private UILabel monsterGamesLabel;
    private UILabel survivorGamesLabel;
    private UILabel randomGamesLabel;

    /// <summary>
    /// Name suffixes used to find the three team buttons among this object's children. Each button
    /// has a child ending in "Subtitle" that shows its game count.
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
        // The labels start blank, so nothing shows until the first search completes. If the main
        // gamer cannot go online, the loop exits and the labels stay blank.
        monsterGamesLabel.text = string.Empty;
        survivorGamesLabel.text = string.Empty;
        randomGamesLabel.text = string.Empty;

        // Unity calls OnEnable before Start, so on first show a loop is already running, and this
        // guard keeps a second one from starting.
        if (coroutine == null)
        {
            coroutine = CheckPlayers();
            StartCoroutine(coroutine);
        }

        // Reads back what SelectTeam saved: -1 for random, otherwise the chosen Teams value cast
        // to int.
        int team = Config.GameConfig.GameConfigSection.SelectedTeam;

        var buttonController = GetComponent<MilkUIButtonController>();

        MilkUIButtonKeys keys;
        // A value of 0 preselects survivor and 1 selects monster. Both -1 and any unexpected value
        // fall through to random.
        switch (team)
        {
            case -1:
            default:
                // AddMissingComponent reuses an existing MilkUIButtonKeys or adds one, and the
                // button is then flagged to start selected.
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
        // Starts a fresh polling loop every time the object is enabled.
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
        // Null means no preferred team. It is passed to the QuickJoin panel as is and stored as
        // -1.
        SelectTeam(null);
    }

    void SelectTeam(Teams? selectedTeam)
    {
        // A gamer who exists but lacks online permission is stopped here. A null gamer is let
        // through to the panel push.
        var gamer = PlatformInterface.Instance.GetGamer(Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex.Value);
        if (gamer != null && !gamer.AllowOnlineSessions)
        {
            // The generic no-network box appears only when the platform notice reports Error and a
            // PanelManager exists. In every case the method returns without pushing a panel or
            // saving.
            if (PlatformInterface.Instance.ShowOnlineRestrictionMessage(gamer.PlayerIndex) == OnlineRestrictionNotifyResult.Error && PanelManager.Instance != null)
            {
                PanelManager.Instance.ShowMessageBox(Localization.Get("NoNetworkTitle").ToUpper(), Localization.Get("NoNetworkText"), true);
            }
            return;
        }

        var newPanel = PanelManager.Instance.Push("UI/Menu/QuickJoin", true);
        QuickJoinScript quickJoinScript = newPanel.GetComponent<QuickJoinScript>();
        // The pushed panel's QuickJoinScript is set to QuickJoin mode with the standard game mode
        // and normal AI difficulty.
        quickJoinScript.SetMode(QuickJoinScript.Mode.QuickJoin, selectedTeam, GameModes.Standard, AIDifficulties.Normal);

        // The choice is saved after the push so that Start can preselect it next time. For
        // example, SelectRandom stores -1.
        Config.GameConfig.GameConfigSection.SelectedTeam = selectedTeam.HasValue ? (int) selectedTeam : -1;
        Config.GameConfig.SaveConfig();
    }

    IEnumerator CheckPlayers()
    {
        List<ISignedInGamer> signedInGamers = new List<ISignedInGamer>();
        ISignedInGamer localGamer = PlatformInterface.Instance.GetGamer(Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex.Value);
        // If no gamer is allowed online sessions, the coroutine ends at once and never searches.
        if (localGamer == null || !localGamer.AllowOnlineSessions) yield break;
        SessionFindProperties sfp = new SessionFindProperties();
        // Search filter with equality conditions on property slots 0, 3, 4 and 6. It is built once
        // and reused on every pass.
        sfp[0] = new FindCondition(89, FindCondition.Conditions.Equals);
        sfp[3] = new FindCondition(0, FindCondition.Conditions.Equals);
        sfp[4] = new FindCondition(0, FindCondition.Conditions.Equals);
        sfp[6] = new FindCondition(0, FindCondition.Conditions.Equals);

        while (true)
        {
            var future = new Lorrevia.Utils.Future<IAvailableSessionCollection>();
            // Waits for the search to finish. A new Future on each pass keeps one result from
            // carrying into the next.
            yield return NetworkInterface.Instance.Find(SessionType.TitleSession, SearchRange.TitleSessions, signedInGamers, sfp, future, false);

            var availableSessions = future.Value;
            // A null result counts as zero sessions, so all three labels fall back to the no-games
            // text.
            int count = availableSessions != null ? availableSessions.Count : 0;
            int waitingCount = 0;
            int inProgressCount = 0;
            int totalPlayerCount = 0;
            int waitingSurvivorCount = 0;
            int waitingMonsterCount = 0;
            for (int i = 0; i < count; ++i)
            {
                // The random label counts only open sessions in the Waiting state that have a free
                // public slot.
                if (availableSessions[i].IsOpen && availableSessions[i].OpenPublicGamerSlots > 0 && availableSessions[i].SessionState == Lorrevia.Game.Network.SessionState.Waiting)
                {
                    ++waitingCount;
                }
                else if (availableSessions[i].SessionState == Lorrevia.Game.Network.SessionState.InProgress)
                {
                    ++inProgressCount;
                }

                int tmpSurvivorsCount = availableSessions[i].SessionProperties[1] ?? 0;
                // Only the low 16 bits of property 1 are tested. For example, 0x00030002 masks to
                // 2, so the session counts as having survivors.
                int survivorsCount = tmpSurvivorsCount & 0xFFFF;
                if (availableSessions[i].IsOpen && availableSessions[i].OpenPublicGamerSlots > 0 && survivorsCount > 0)
                {
                    ++waitingSurvivorCount;

                }

                // Neither the survivor count nor the monster count checks session state, so a
                // session with both properties set adds to both labels.
                if (availableSessions[i].IsOpen && availableSessions[i].OpenPublicGamerSlots > 0)
                {
                    // A missing property 2 reads as 0 and is not counted.
                    int monsterCount = availableSessions[i].SessionProperties[2] ?? 0;
                    if (monsterCount > 0)
                        ++waitingMonsterCount;
                }

                totalPlayerCount += availableSessions[i].CurrentGamerCount;
            }

            monsterGamesLabel.text = GetGamesText(waitingMonsterCount);
            survivorGamesLabel.text = GetGamesText(waitingSurvivorCount);
            randomGamesLabel.text = GetGamesText(waitingCount);

            // Repeats the search every 10 seconds of scaled game time while the coroutine runs.
            yield return new WaitForSeconds(10.0f);
        }
    }

    /// <summary>
    /// Turns a count into subtitle text: 3 gives "3" plus the localized plural, 1 gives the
    /// singular, and 0 or less gives the NoGames text.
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
        // Closes this panel, returning to the one beneath it.
        PanelManager.Instance.Pop(true);
    }
}
