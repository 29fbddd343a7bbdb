/*
 * Searches for network game sessions, shows them as buttons in a scrollable grid, and lets the
 * main player join one. A search runs as a coroutine that starts from Start, from OnEnable after
 * the first Start, or from the refresh button. The findCoroutine field also acts as a busy flag:
 * no new search starts while it is set, and it is cleared when DoFindGames finishes or the
 * component is disabled. DoFindGames empties the grid, searches either alone or as a party, then
 * sorts and filters the results into gamesFound. It creates one button per entry, and each
 * button's click handler indexes back into gamesFound. Before creating, refreshing or joining, the
 * code checks whether the main player's gamer may use online sessions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input.Controller;
using UnityEngine;
using Lorrevia.Utils;

internal class FindGames : MonoBehaviour
{
    public UIGrid Container;

    public UIScrollView ScrollView;

    public GameObject GameFoundButtonPrefab;
    public GameObject infoLabel;

    private UILabel infoLabelText;
    /// <summary>
    /// Holds the running search, or null when none is running; every entry point checks this field
    /// before starting a search.
    /// </summary>
    private IEnumerator findCoroutine;
    /// <summary>
    /// Set by Start so that OnEnable can ignore the first enable, which Unity runs before Start;
    /// Start launches that first search itself.
    /// </summary>
    private bool started = false;

    /// <summary>
    /// Sorted, filtered search results; button N in the grid corresponds to gamesFound[N].
    /// </summary>
    private List<Lorrevia.Game.Network.IAvailableSession> gamesFound;

    private void Awake()
    {
        // Replaces any inspector value with the first UIGrid found on this object or its children.
        Container = GetComponentInChildren<UIGrid>();
        // infoLabel must be assigned in the inspector, because it is dereferenced here before any
        // search runs.
        infoLabelText = infoLabel.GetComponentInChildren<UILabel>();
        infoLabel.SetActive(false);
    }

    public void BackButtonClick()
    {
        PanelManager.Instance.Pop(true);
    }

    public void CreateButtonClick()
    {
        var gamer = Lorrevia.Game.PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
        
        // A null gamer is not blocked; the create panel opens only when no gamer is found or the
        // gamer is allowed online sessions.
        if (gamer != null && !gamer.AllowOnlineSessions)
        {
            var result = Lorrevia.Game.PlatformInterface.Instance.ShowOnlineRestrictionMessage(gamer.PlayerIndex);
            // Only an Error result adds the generic no-network message box; for any other result
            // nothing more is shown here, and in both cases the panel is not pushed.
            if (result == Lorrevia.OnlineRestrictionNotifyResult.Error)
            {
                if (PanelManager.Instance != null)
                {
                    PanelManager.Instance.ShowMessageBox(Localization.Get("NoNetworkTitle").ToUpper(), Localization.Get("NoNetworkText"));
                }
            }
            return;
        }

        PanelManager.Instance.Push("UI/Menu/CustomGame", true);
    }

    /// <summary>
    /// Starts the first search without checking online restrictions; DoFindGames itself skips the
    /// network call when the gamer is missing or restricted.
    /// </summary>
    private void Start()
    {
        if (findCoroutine == null)
        {
            findCoroutine = DoFindGames();
            StartCoroutine(findCoroutine);
        }
        started = true;
    }

    /// <summary>
    /// Re-enabling restarts the search unless the gamer is restricted; unlike the refresh button,
    /// it shows no message.
    /// </summary>
    private void OnEnable()
    {
        if (!started)
            return;

        if (findCoroutine == null)
        {
            var gamer = Lorrevia.Game.PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
            if (gamer != null && !gamer.AllowOnlineSessions)
				return;
			
            findCoroutine = DoFindGames();
			StartCoroutine(findCoroutine);
        }
    }

    /// <summary>
    /// Clicks are ignored while a search is still running.
    /// </summary>
    public void RefreshButtonClick()
    {
        if (findCoroutine == null)
        {
            var gamer = Lorrevia.Game.PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);

            if (gamer != null && !gamer.AllowOnlineSessions)
            {
                var result = Lorrevia.Game.PlatformInterface.Instance.ShowOnlineRestrictionMessage(gamer.PlayerIndex);
                if (result == Lorrevia.OnlineRestrictionNotifyResult.Error)
                {
                    if (PanelManager.Instance != null)
                    {
                        PanelManager.Instance.ShowMessageBox(Localization.Get("NoNetworkTitle").ToUpper(), Localization.Get("NoNetworkText"));
                    }
                }
                return;
            }

            findCoroutine = DoFindGames();
            StartCoroutine(findCoroutine);
        }
    }

    private void OnDisable()
    {
        // Clearing the field lets the next OnEnable or refresh start a new search.
        findCoroutine = null;
    }

    private IEnumerator DoFindGames()
    {
        // Old buttons are destroyed and the results dropped before the new search, so the grid
        // never mixes old and new sessions.
        Lorrevia.Utils.SceneUtils.DestroyChildren(Container.gameObject);
        gamesFound = null;

        // The info label shows the searching text with its tween enabled and alpha reset to full.
        infoLabel.SetActive(true);
        infoLabelText.text = Localization.Get("FindGames");
        TweenAlpha tween = infoLabelText.GetComponent<TweenAlpha>();
        if (tween != null)
        {
            tween.enabled = true;
        }
        infoLabelText.alpha = 1.0f;

        // Stays empty; it is passed as the gamer list for a non-party search.
        var signedInGamers = new List<Lorrevia.Game.ISignedInGamer>();
        var localGamer = Lorrevia.Game.PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
        // If the search is skipped, nothing here fills this future, and the result check below
        // decides whether the no-games branch runs.
        var result = new Lorrevia.Utils.Future<Lorrevia.Game.Network.IAvailableSessionCollection>();

        // Without a signed-in gamer no search runs, as when online sessions are not allowed.
        if (localGamer != null && localGamer.AllowOnlineSessions)
        {
            var findProps = new Lorrevia.Game.Network.SessionFindProperties();
            // In a party, FindAsParty searches with the party object instead of the gamer list.
            // The coroutine resumes only after the object returned by either call finishes
            // yielding.
            if (!MilkParty.HasParty)
            {
                yield return Lorrevia.Game.Network.NetworkInterface.Instance.Find(Lorrevia.Game.Network.SessionType.Xna, Lorrevia.Game.Network.SearchRange.OnlineOfflineAdHoc, signedInGamers, findProps, result);
            }
            else
            {
                yield return Lorrevia.Game.Network.NetworkInterface.Instance.FindAsParty(Lorrevia.Game.Network.SessionType.Xna, Lorrevia.Game.Network.SearchRange.OnlineOfflineAdHoc, MilkParty.Instance.Party, findProps, result);
            }
        }
        
        if (result.Value != null && result.Value.Sessions != null)
        {
            gamesFound = new List<Lorrevia.Game.Network.IAvailableSession>(result.Value.Sessions);
            // Sorting comes before filtering, so the duplicate-host check below keeps the
            // highest-ranked session for each host.
            gamesFound.Sort(CompareInProgress);

            for (int i = 0; i < gamesFound.Count; i++)
            {
                // For Custom matchmaking sessions, a property 1 value of 0 removes the entry.
                // RemoveAt(i--) makes the loop look at the item that shifts into slot i: with
                // [A,B,C], removing B at i=1 sets i to 0, and the loop increment brings it back to
                // 1, which now holds C.
                var m = gamesFound[i].SessionProperties[3];
                if (m == (int)GameMatchmaking.Custom)
                {
                    var c = gamesFound[i].SessionProperties[1].GetValueOrDefault();
                    if (c == 0)
                    {
                        gamesFound.RemoveAt(i--);
                        continue;
                    }
                }
                // Compares the entry with every earlier kept entry; if an earlier one has the same
                // HostGamertag, the current one is dropped.
                for (int j = 0; j < i; j++)
                {
                    if (gamesFound[j].HostGamertag == gamesFound[i].HostGamertag)
                    {
                        gamesFound.RemoveAt(i--);
                        break;
                    }
                }
            }
        }

        var count = gamesFound != null ? gamesFound.Count : 0;
        if (count > 0)
        {
            // The loop index becomes the button index, which OnGameSelected uses to look up
            // gamesFound.
            for (int i = 0; i < count; i++)
            {
                CreateButton(gamesFound[i], i);
            }

            infoLabel.SetActive(false);

            // The grid is laid out after all buttons exist; then key bindings are refreshed and a
            // default button is selected.
            Container.Reposition();
            RebindKeys();
            SelectDefaultButton();
        }
        else
        {
            // With no results, the tween is stopped and alpha set to full, so the "no games" text
            // stays steadily visible.
            infoLabelText.text = Localization.Get("NoGamesFound");
            if (tween != null)
            {
                tween.enabled = false;
            }
            infoLabelText.alpha = 1.0f;
            infoLabel.SetActive(true);
            RebindKeys();
        }

        // Marks the search as finished so that a refresh or re-enable can start another.
        findCoroutine = null;
    }

    /// <summary>
    /// Sorts sessions that pass the join test before those that fail it. The join test is: open,
    /// property 0 equal to 89, join-in-progress allowed or not in progress, and not Ranked. Ties go
    /// next to sessions not in progress. Then joinable sessions are ordered by more current gamers
    /// first, and the rest by the higher low 16 bits of property 1 first. Example: joinable A with
    /// 3 gamers and joinable B with 5 gamers, both waiting, gives 5.CompareTo(3) = 1, so B sorts
    /// before A.
    /// </summary>
    private int CompareInProgress(Lorrevia.Game.Network.IAvailableSession s1, Lorrevia.Game.Network.IAvailableSession s2)
    {
        var love1 = s1.IsOpen && s1.SessionProperties[0] == 89 && (s1.AllowJoinInProgress || s1.SessionState != Lorrevia.Game.Network.SessionState.InProgress);
        var love2 = s2.IsOpen && s2.SessionProperties[0] == 89 && (s2.AllowJoinInProgress || s2.SessionState != Lorrevia.Game.Network.SessionState.InProgress);

        var mode1 = (GameModes)s1.SessionProperties[6].GetValueOrDefault();
        var mode2 = (GameModes)s2.SessionProperties[6].GetValueOrDefault();

        love1 = love1 && !(mode1 == GameModes.Ranked);
        love2 = love2 && !(mode2 == GameModes.Ranked);

        // Arguments are reversed so that true sorts first: love1 true and love2 false gives
        // false.CompareTo(true) = -1, placing s1 earlier.
        var joinble = love2.CompareTo(love1);
        if (joinble != 0)
            return joinble;

        bool inProgress1 = s1.SessionState == Lorrevia.Game.Network.SessionState.InProgress;
        bool inProgress2 = s2.SessionState == Lorrevia.Game.Network.SessionState.InProgress;
        if (inProgress1 != inProgress2)
            return inProgress1 ? 1 : -1;

        if (love1)
        {
            return s2.CurrentGamerCount.CompareTo(s1.CurrentGamerCount);
        }

        // Only the low 16 bits count here; FillGameFound reads the high 16 bits of the same
        // property separately.
        var surv1 = s1.SessionProperties[1].GetValueOrDefault() & 0xFFFF;
        var surv2 = s2.SessionProperties[1].GetValueOrDefault() & 0xFFFF;
        return surv2.CompareTo(surv1);
    }

    private void RebindKeys()
    {
        // Passing true also finds the component when it sits on an inactive child.
        MilkUIAutoButtonKeys autoKeys = Container.GetComponentInChildren<MilkUIAutoButtonKeys>(true);
        if (autoKeys)
        {
            autoKeys.RebindKeys(true);
        }
    }

    /// <summary>
    /// Selects the first grid child whose MilkUIButtonKeys has startsSelected; setting
    /// buttonController to null ends the loop through its condition.
    /// </summary>
    private void SelectDefaultButton()
    {
        MilkUIButtonController buttonController = GetComponent<MilkUIButtonController>();
        for (int i = 0; buttonController != null && i < Container.transform.childCount; i++)
        {
            Transform child = Container.transform.GetChild(i);
            MilkUIButtonKeys button = child.GetComponent<MilkUIButtonKeys>();
            if (button != null && button.startsSelected)
            {
                buttonController.selectedObject = child.gameObject;
                buttonController = null;
            }
        }
    }

    private void CreateButton(Lorrevia.Game.Network.IAvailableSession session, int index)
    {
        GameObject go = Instantiate(GameFoundButtonPrefab);
        go.transform.parent = Container.transform;
        go.transform.Reset();
        go.name = index.ToString();

        var button = go.GetComponent<UIButton>();
        int i = index;
        // The lambda captures i, a copy of this call's index, so each button reports its own
        // position in gamesFound.
        EventDelegate.Add(button.onClick, () => OnGameSelected(i));

        FillGameFound(go, session, index);
    }

    /// <summary>
    /// Orders binds by Order, then by Id when the orders are equal.
    /// </summary>
    private int CompareBinds(GameControllerBinds b1, GameControllerBinds b2)
    {
        if (b1.Order != b2.Order)
            return b1.Order.CompareTo(b2.Order);

        return b1.Id.CompareTo(b2.Id);
    }

    /// <summary>
    /// Repeats the join test used when sorting and filling rows; clicks on sessions that fail it do
    /// nothing. The setup is installed before StartGame, and the QuickJoin panel then receives the
    /// chosen session.
    /// </summary>
    private void OnGameSelected(int index)
    {
        var session = gamesFound[index];

        var hasLove = session.IsOpen && session.SessionProperties[0] == 89 && (session.AllowJoinInProgress || session.SessionState != Lorrevia.Game.Network.SessionState.InProgress);
        var mode = (GameModes)session.SessionProperties[6].GetValueOrDefault();
        hasLove = hasLove && !(mode == GameModes.Ranked); //ranked can't join in progress

        if (hasLove)
        {
            var gamer = Lorrevia.Game.PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
            if (gamer != null && !gamer.AllowOnlineSessions)
            {
                var result = Lorrevia.Game.PlatformInterface.Instance.ShowOnlineRestrictionMessage(gamer.PlayerIndex);
                if (result == Lorrevia.OnlineRestrictionNotifyResult.Error)
                {
                    if (PanelManager.Instance != null)
                    {
                        PanelManager.Instance.ShowMessageBox(Localization.Get("NoNetworkTitle").ToUpper(), Localization.Get("NoNetworkText"));
                    }
                }
                return;
            }

            WhiteNoiseGameSetup setup = new WhiteNoiseGameSetup(GameManager.MainPlayerIndex.Value);
            GameManager.SetSetup(setup);

            GameManager.StartGame();

            GameObject panel = PanelManager.Instance.Push("UI/Menu/QuickJoin", true);
            panel.GetComponent<QuickJoinScript>().SetJoinGame(session);
        }
    }

    /// <summary>
    /// Fills a button's labels from a session: a numbered host name, a ping color tag, a mode or
    /// state text, and a row of team icons.
    /// </summary>
    private void FillGameFound(GameObject button, Lorrevia.Game.Network.IAvailableSession session, int index)
    {
        UILabel nameLabel = button.GetChildWithSuffix("Text").GetComponent<UILabel>();
        UILabel modeLabel = button.GetChildWithSuffix("Mode").GetComponent<UILabel>();
        UILabel teamLabel = button.GetChildWithSuffix("Key").GetComponent<UILabel>();
        UILabel pingLabel = button.GetChildWithSuffix("Ping").GetComponent<UILabel>();

        nameLabel.text = (index + 1) + ". " + session.HostGamertag;

        if (session.IsAverageRoundtripTimeAvailable)
        {
            // The round-trip time is scaled by 1000, rounded and capped at 999. Example: 0.0804
            // gives 80, which is above 75 and at most 175, so the label becomes "{PingMedium}80".
            int ping = Math.Min(999, Mathf.RoundToInt(session.AverageRoundtripTime * 1000f));
            string color;
            if (ping <= 75)
                color = "{PingGood}";
            else if (ping <= 175)
                color = "{PingMedium}";
            else
                color = "{PingBad}";
            color += ping;
            pingLabel.text = color;
        }
        else
        {
            pingLabel.text = string.Empty;
        }
        
        var mode = (GameModes)session.SessionProperties[6].GetValueOrDefault();
        var hasLove = session.IsOpen && session.SessionProperties[0] == 89 && (session.AllowJoinInProgress || session.SessionState != Lorrevia.Game.Network.SessionState.InProgress);

        hasLove = hasLove && !(mode == GameModes.Ranked); //ranked can't join in progress

        // Sessions that fail the join test are greyed out: Ranked ones show their mode name, and
        // the others show the not-joinable text.
        if (!hasLove)
        {
            if(mode == GameModes.Ranked)
            {
                modeLabel.text = Localization.Get("GameMode_" + mode);
            }
            else
            {
                modeLabel.text = Localization.Get("NOT JOINABLE");
            }
            modeLabel.color = new Color(0.7f, 0.7f, 0.7f);
            nameLabel.color = new Color(0.7f, 0.7f, 0.7f);
            teamLabel.color = new Color(0.7f, 0.7f, 0.7f);
        }
        else if (session.SessionState == Lorrevia.Game.Network.SessionState.InProgress)
        {
            modeLabel.text = Localization.Get("IN PROGRESS");
            // The player count is property 7 modulo 100, shown out of a fixed 8. Example: 305
            // gives "(5/8)".
            var count = session.SessionProperties[7].GetValueOrDefault();
            var players = count % 100;
            modeLabel.text += " (" + players + "/" + 8 + ")";
        }
        else
        {
            modeLabel.text = Localization.Get("GameMode_" + mode);
        }

        // One monster icon when property 2 is 0, none when it is 1; coop modes always show none.
        int monsters = 1 - session.SessionProperties[2].GetValueOrDefault();
        if (GameModesHelper.IsCoop(mode))
        {
            monsters = 0;
        }
        // Property 1 is split into two parts: the high 16 bits give bigsurvs, and 4 minus the low
        // 16 bits gives survivors. Example: 0x00020001 gives bigsurvs 2 and survivors 3.
        var count2 = session.SessionProperties[1].GetValueOrDefault();
        int bigsurvs = count2 >> 16;

        count2 &= 0xFFFF;
        var survivors = 4 - count2;

        // When current gamers plus open public slots exceed the mode's maximum, one gamer is left
        // out of the count before the random icons are computed. Example: 4 current, 5 open, max 8
        // gives minusHost 3; with 1 monster and 3 survivors, randoms is -1, and no Random icons
        // are drawn.
        int inGame = session.CurrentGamerCount + session.OpenPublicGamerSlots;
        int maxPlayers = GameGlobals.MaxPlayerCount(mode);
        int minusHost = session.CurrentGamerCount;
        if (inGame > maxPlayers)
        {
            minusHost -= 1;
        }
        int randoms = minusHost - monsters - survivors;

        var matchMake = session.SessionProperties[3];
        // For Custom matchmaking, the whole property 1 value becomes the survivor count, and no
        // monster or random icons are shown.
        if (matchMake == (int)GameMatchmaking.Custom)
        {
            survivors = session.SessionProperties[1].GetValueOrDefault();
            monsters = randoms = 0;
        }

        string enabledTeams = string.Empty;
        // Icons are listed as monsters, then survivors (the first bigsurvs of them as
        // SurvivorWoman), then randoms.
        for (int j = 0; j < monsters; ++j)
            enabledTeams += "{Monster}";
        for (int j = 0; j < survivors; ++j)
            enabledTeams += j < bigsurvs ? "{SurvivorWoman}" : "{Survivor}";
        for (int j = 0; j < randoms; ++j)
            enabledTeams += "{Random}";

        teamLabel.text = enabledTeams;
    }
}
