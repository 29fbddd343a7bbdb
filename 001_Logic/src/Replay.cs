using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;

/// <summary>
/// Points at the prefab for replays
/// </summary>
public class Replay : MonoBehaviour
{
    /// <summary>
    /// The replay panel stays at least 10 seconds, or the replay length minus 15 seconds if that is
    /// longer. For example, a 40 second replay gives 25 seconds.
    /// </summary>
    private const float EndWaitTime = 10f;
    private const float AutoSwitchStatTime = 8f;

    public UIGrid StatsGrid;
    private PlayerTag[] playerTags;
    private const string MapTexture = "EndGameTexture";
    private EndGameReplay endGameReplay;
    private WhiteNoiseGameData gameData;
    private IEnumerator endWaitCoroutine;
    private Coroutine autoStatCoroutine;
    /// <summary>
    /// The stat shown on every player tag, stepped through as an int and cast back to the enum.
    /// </summary>
    private int currentStat = (int)PlayerTag.PlayerTagInfo.LocalLevel;

    /// <summary>
    /// Grab a copy of the replay scene prefab
    /// </summary>
    void Start()
    {
        //instantiate the replay scene
        GameObject replayScene = (GameObject)Instantiate((GameObject)Resources.Load("Replay/ReplayScene"));

        //get the component off the replay scene
        endGameReplay = replayScene.GetComponent<EndGameReplay>();

        //find the map texture game object
        GameObject mapTexture = GameObject.Find(MapTexture);

        //get the UITexture off the map texture object
        UITexture uiTexture = mapTexture.GetComponent<UITexture>();

        //set the texture onto our end game replay script
        endGameReplay.SetTexture(uiTexture);

        //reset the cursor lock mode
        GameInit.Instance.CursorLockMode = CursorLockMode.Confined;

        // With no grid, playerTags stays null and updateStat must not run. The stat timer still
        // calls it, though.
        if (StatsGrid != null)
        {
            playerTags = StatsGrid.GetComponentsInChildren<PlayerTag>();
            updateStat();
        }

        autoStatCoroutine = StartCoroutine(autoShowNextStat());
        endWaitCoroutine = endWait();
        StartCoroutine(endWaitCoroutine);

        // gameData is fetched after the coroutines start, but the first stat switch comes 8
        // seconds later, so showNextStat sees it.
        GameManager.TryGetCurrentGame<WhiteNoiseGameData>(out gameData);
    }

    private IEnumerator autoShowNextStat()
    {
        while (true)
        {
            // Realtime waits keep the stats rotating and the end timer running even when time
            // scale is zero.
            yield return new WaitForSecondsRealtime(AutoSwitchStatTime);
            showNextStat();
        }
    }

    private IEnumerator endWait()
    {
        // Reads ReplayDuration once, when the wait begins.
        yield return new WaitForSecondsRealtime(System.Math.Max(EndWaitTime, endGameReplay.ReplayDuration - 15));
        Continue();
    }

    private void updateStat()
    {
        foreach (var playerTag in playerTags)
        {
            playerTag.Info = (PlayerTag.PlayerTagInfo)currentStat;
        }
    }

    void OnEnable()
    {
        // Restarts the stored iterator after a disable. This does nothing on the first enable,
        // because Start has not created it yet.
        if (endWaitCoroutine != null)
        {
            StartCoroutine(endWaitCoroutine);
        }
    }

    void OnDisable()
    {
    }

    void OnDestroy()
    {
    }

    private void showNextStat()
    {
        currentStat++;

        // Classic modes cycle the stats from LocalLevel up to just before LightsticksTotems. Other
        // modes go up to just before Count.
        if (gameData != null && gameData.LastRoundScore != null && GameModesHelper.IsClassic(gameData.LastRoundScore.GameMode))
        {
            if (currentStat >= (int)PlayerTag.PlayerTagInfo.LightsticksTotems)
                currentStat = (int)PlayerTag.PlayerTagInfo.LocalLevel;
        }
        else
        {
            if (currentStat >= (int)PlayerTag.PlayerTagInfo.Count)
                currentStat = (int)PlayerTag.PlayerTagInfo.LocalLevel;
        }
        updateStat();
    }

    /// <summary>
    /// A manual step stops the automatic rotation for the rest of this screen.
    /// </summary>
    public void NextStat()
    {
        if (autoStatCoroutine != null)
        {
            StopCoroutine(autoStatCoroutine);
            autoStatCoroutine = null;
        }
        showNextStat();
    }

    public void Continue()
    {
        // Go to the next screen if we can
        if (PanelManager.Instance != null)
        {
            GameObject newPanel = (GameObject)PanelManager.Instance.Switch("UI/Menu/EndGameProgress", true, true);
            EndGameProgress panel = newPanel.GetComponent<EndGameProgress>();
            // Hands the replay instance on so the progress screen can keep using it.
            panel.SetReplay(endGameReplay);
        }
    }
}
