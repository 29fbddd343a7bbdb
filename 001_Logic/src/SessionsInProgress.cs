/*
 * Shows a summary of online activity in one label. After a 2-second delay, a coroutine searches
 * every 12 seconds for title sessions with no conditions set, estimates players and sessions in
 * progress, and counts Waiting sessions that report survivors or a monster. A session that
 * property 3 marks as in progress is skipped when property 4 is not 1 and another session shares
 * its host. The in-progress total is then scaled by 1.5, adding five players per added session,
 * and the widget is hidden whenever no line has a non-zero count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;
using Lorrevia.Game;
using Lorrevia.Game.Network;

class SessionsInProgress : MonoBehaviour
{
    /// <summary>
    /// Receives the summary text; the widget on this object is faded in or out around it.
    /// </summary>
    public UILabel WaitingLabel;

    private UIWidget widget;
    private IEnumerator coroutine;

    void Awake()
    {
        widget = GetComponent<UIWidget>();
    }

    void Start()
    {
        // Hidden until a search produces some text.
        widget.alpha = 0.0f;

        // OnEnable has normally started the loop already, so this only starts one if it has not.
        if (coroutine == null)
        {
            coroutine = CheckPlayers();
            StartCoroutine(coroutine);
        }
    }

    void OnEnable()
    {
        // Re-enabling begins a new loop, including its 2-second delay.
        coroutine = CheckPlayers();
        StartCoroutine(coroutine);
    }

    IEnumerator CheckPlayers()
    {
        // The first search waits 2 seconds after the loop starts.
        yield return new WaitForSeconds(2.0f);

        List<ISignedInGamer> signedInGamers = new List<ISignedInGamer>();
        ISignedInGamer localGamer = PlatformInterface.Instance.GetGamer(Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex.Value);
        if (localGamer == null || !localGamer.AllowOnlineSessions) yield break;
        // No find conditions are set, so the search is not narrowed the way the team pickers
        // narrow theirs.
        SessionFindProperties sfp = new SessionFindProperties();

        while (true)
        {
            var future = new Lorrevia.Utils.Future<IAvailableSessionCollection>();
            yield return NetworkInterface.Instance.Find(SessionType.TitleSession, SearchRange.TitleSessions, signedInGamers, sfp, future, false);

            var availableSessions = future.Value;
            int count = availableSessions != null ? availableSessions.Count : 0;
            int waitingCount = 0;
            int inProgressCount = 0;
            int totalPlayerCount = 0;
            int waitingSurvivorCount = 0;
            int waitingMonsterCount = 0;
            for (int i = 0; i < count; ++i)
            {
                // Property 3 compared with the InProgress state value decides the branch; a null
                // property takes the else branch.
                if (availableSessions[i].SessionProperties[3] == (int)Lorrevia.Game.Network.SessionState.InProgress)                
                {
                    // Some sessions don't seem to get set to InProgress, so imagine 50% added to the in progress count
                    bool shouldAdd = availableSessions[i].SessionProperties[4] == 1;
                    // If property 4 equals 1, the session counts directly. A null or any other
                    // value sends it through the same-host check.
                    if (!shouldAdd)
                    {
                        shouldAdd = true;
                        // Perhaps the session is older than 2 minutes then, let's check other sessions for the same host
                        for (int j = 0; j < count; ++j)
                        {
                            // A session is never compared with itself.
                            if (j == i) continue;

                            // Any other session with the same host gamertag drops this one from
                            // the counts.
                            if (availableSessions[j].HostGamertag == availableSessions[i].HostGamertag)
                            {
                                shouldAdd = false;
                                break;
                            }
                        }
                    }

                    if (shouldAdd)
                    {
                        ++inProgressCount;
                        // Player count comes from property 1, unmasked. Values below 5 get one
                        // added: 3 becomes 4, and 5 stays 5.
                        int gamerCount = availableSessions[i].SessionProperties[1] ?? 0;
                        if (gamerCount < 5)
                            ++gamerCount;
                        totalPlayerCount += gamerCount;
                    }
                }
                else
                {
                    // Waiting sessions feed the waiting counts. Any other state adds to the
                    // in-progress count.
                    if (availableSessions[i].SessionState == Lorrevia.Game.Network.SessionState.Waiting)
                    {
                        if (availableSessions[i].OpenPublicGamerSlots > 0)
                            ++waitingCount;

                        int tmpSurvivorsCount = availableSessions[i].SessionProperties[1] ?? 0;
                        int survivorsCount = tmpSurvivorsCount & 0xFFFF;
                        if (availableSessions[i].OpenPublicGamerSlots > 0 && survivorsCount > 0)
                        {
                            ++waitingSurvivorCount;
                        }
                        if (availableSessions[i].OpenPublicGamerSlots > 0)
                        {
                            int monsterCount = availableSessions[i].SessionProperties[2] ?? 0;
                            if (monsterCount > 0)
                                ++waitingMonsterCount;
                        }
                    }
                    else
                        ++inProgressCount;

                    // Players here come from CurrentGamerCount, with the same rule of adding one
                    // below 5.
                    int gamerCount = availableSessions[i].CurrentGamerCount;
                    if (gamerCount < 5)
                        ++gamerCount;

                    totalPlayerCount += gamerCount;
                }
            }

            // Scales sessions by 1.5 using Mathf.RoundToInt, which rounds halves to even. For
            // example, 4 gives 6, so the difference is 2, and 10 players are added.
            int diff = Mathf.RoundToInt(inProgressCount * 1.5f) - inProgressCount;
            inProgressCount += diff;
            totalPlayerCount += diff * 5;

            // Lines are added only for non-zero counts, separated by newlines, in a fixed order:
            // players, sessions, survivor, monster.
            string waitingText = string.Empty;
            if (totalPlayerCount > 0)
            {
                if (waitingText.Length > 0) waitingText += "\n";
                waitingText += Localization.Get("PlayersInProgress") + ": " + totalPlayerCount;
            }
            if (inProgressCount > 0)
            {
                if (waitingText.Length > 0) waitingText += "\n";
                waitingText += Localization.Get("SessionsInProgress") + ": " + inProgressCount;
            }
            if (waitingSurvivorCount > 0)
            {
                if (waitingText.Length > 0) waitingText += "\n";
                waitingText += Localization.Get("SessionsWaitingSurvivor") + ": " + waitingSurvivorCount;
            } 
            if (waitingMonsterCount > 0)
            {
                if (waitingText.Length > 0) waitingText += "\n";
                waitingText += Localization.Get("SessionsWaitingMonster") + ": " + waitingMonsterCount;
            }

            WaitingLabel.text = waitingText;
            // Fully shown when any line exists; otherwise hidden.
            if (waitingText.Length > 0)
            {
                widget.alpha = 1.0f;
            }
            else
            {
                widget.alpha = 0.0f;
            }

            // Polls again after 12 seconds of scaled time.
            yield return new WaitForSeconds(12.0f);
        }
    }
}
