/*
 * Drives the end-of-round results screen. Start reads the local player's last-round score and
 * level progress, then builds localized score-event lines for either a survivor or a monster
 * score. It launches one coroutine that reveals those lines one by one and another that animates
 * the level bar from the previous progress to the current one, plays sounds and lists new unlocks.
 * The two share the finishedLevel and finishedEvents flags. Each coroutine calls endWait when it
 * finishes, and only the call that finds both flags set waits EndWaitTime and then runs Continue,
 * which routes to the next menu.
 */
using Logic;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Logic.Mode;

public class EndGameProgress : MonoBehaviour
{
    /// <summary>
    /// Real-time delay before each animation begins and before the unlock text is revealed.
    /// </summary>
    private const float StartWaitTime = 1f;
    /// <summary>
    /// Seconds shown after both animations finish before moving on automatically.
    /// </summary>
    public const float EndWaitTime = 15f;

    public UILabel LevelNumber;
    public UISprite LevelProgress;

    public UILabel EventsLabel;
    public UILabel UnlockLabel;

    public AudioClip LevelUpSound;
    public AudioClip ProgressEndSound;
    public AudioSource ProgressLoop;

    /// <summary>
    /// Set by the two coroutines, or up front when there is nothing to show; endWait proceeds only
    /// once both are true.
    /// </summary>
    private bool finishedLevel;
    private bool finishedEvents;

    private EndGameReplay endGameReplay;

    private void Awake()
    {
        // Kept invisible until updateLevel reveals it, and only when something was unlocked.
        if (UnlockLabel != null)
            UnlockLabel.alpha = 0;

        finishedLevel = finishedEvents = false;
    }

    public void SetReplay(EndGameReplay replay)
    {
        endGameReplay = replay;
    }

    private void Start()
    {
        if (EventsLabel != null)
            EventsLabel.text = string.Empty;

        var events = new List<string>();

        WhiteNoiseGameData gameData = null;
        // If there is no current game, gameData stays null and the else branch below just shows
        // the current level.
        GameManager.TryGetCurrentGame(out gameData);

        Scoring.EntityScore score = null;
        if (gameData != null)
            score = gameData.LastRoundScore.GetLocalFullScore();

        int playerLevel = PlayerProgressManager.Instance.LevelProgress;
        int previousPlayerLevel = PlayerProgressManager.Instance.PreviousLevelProgress;

        // At player level 100 the progress is shown as 0, so the bar at the top level appears
        // empty instead of partly filled.
        if (PlayerProgressManager.Instance.PlayerLevel == 100)
            playerLevel = 0;

        if (PlayerProgressManager.Instance.PreviousPlayerLevel == 100)
            previousPlayerLevel = 0;

        EventsLabel.text = string.Empty;
        if (score != null && gameData != null)
        {
            var scoring = gameData.LastRoundScore;

            // Animates from the stored previous level and progress up to the current ones.
            StartCoroutine(updateLevel(PlayerProgressManager.Instance.PreviousPlayerLevel, previousPlayerLevel, PlayerProgressManager.Instance.PlayerLevel, playerLevel));

            var survivorScore = score as Scoring.SurvivorScore;
            if (survivorScore != null)
            {
                // Bonuses in this block apply only when survivors won; the lightstick and compass
                // bonuses are also skipped in classic modes.
                if (gameData.LastRoundScore.WinnerTeam == Teams.Survivors)
                {
                    events.Add(getEventString("ScoreVictory", 750));
                    if (!GameModesHelper.IsClassic(scoring.GameMode))
                    {
                        if (survivorScore.LightsticksThrown == 0)
                            events.Add(getEventString("ScoreNoLightsticks", 500));

                        if (survivorScore.CompassActivations == 0)
                            events.Add(getEventString("ScoreNoCompass", 1000));
                    }

                    if (survivorScore.Shouts == 0)
                        events.Add(getEventString("ScoreNoShouts", 200));

                    if (survivorScore.Survived)
                        events.Add(getEventString("ScoreSurvived", 250));

                    if (scoring.EveryoneSurvived)
                        events.Add(getEventString("ScoreSurvivedTeam", 500));
                }

                // The remaining categories are listed whether or not the team won, and each
                // appears only when its score is above zero.
                int value = 0;
                value = survivorScore.PickedTapesScore + survivorScore.SpecialGoalsScore;
                if (value > 0)
                    events.Add(getEventString("ScoreYourClues", value));

                // Points earned by the rest of the team, computed from the round's full scoring.
                value = survivorScore.GetTeamPickedTapesScore(scoring) + survivorScore.GetTeamSpecialGoalsScore(scoring);
                if (value > 0)
                    events.Add(getEventString("ScoreOtherClues", value));

                value = survivorScore.BrokenSigilsScore;
                if (value > 0)
                    events.Add(getEventString("ScoreYourSigils", value));

                value = survivorScore.GetTeamBrokenSigilsScore(scoring);
                if (value > 0)
                    events.Add(getEventString("ScoreOtherSigils", value));

                value = survivorScore.PickedBatteriesScore;
                if (value > 0)
                    events.Add(getEventString("ScoreYourBatteries", value));

                value = survivorScore.UsedConsumiblesScore;
                if (value > 0)
                    events.Add(getEventString("ScoreYourItems", value));

                value = survivorScore.MonsterFlashesScore;
                if (value > 0)
                    events.Add(getEventString("ScoreMonsterStuns", value));

                value = survivorScore.PartnersSavedScore;
                if (value > 0)
                    events.Add(getEventString("ScoreSurvivorsSaved", value));

                value = survivorScore.DisabledTotemScore;
                if (value > 0)
                    events.Add(getEventString("ScoreTotemsDisabled", value));
            }

            // The same score is tested again as a monster score; whichever cast succeeds decides
            // which lines appear.
            var monsterScore = score as Scoring.MonsterScore;
            if (monsterScore != null)
            {
                if (gameData.LastRoundScore.WinnerTeam == Teams.Monster)
                {
                    events.Add(getEventString("ScoreVictory", 400));
                }

                int value = 0;
                value = monsterScore.TotemsScore;
                if (value > 0)
                    events.Add(getEventString("ScoreTotems", value));

                value = monsterScore.SurvivorsKilledScore;
                if (value > 0)
                    events.Add(getEventString("ScoreSurvivorsKilled", value));

                // First-attempt kills are not listed in classic modes.
                if (!GameModesHelper.IsClassic(scoring.GameMode))
                {
                    value = monsterScore.SurvivorsKilledFirstAttemptScore;
                    if (value > 0)
                        events.Add(getEventString("ScoreSurvivorsKilledFirstAttempt", value));
                }

                value = monsterScore.SurvivorsCaughtScore;
                if (value > 0)
                    events.Add(getEventString("ScoreSurvivorsCaught", value));

                value = monsterScore.SurvivorsCrazedScore;
                if (value > 0)
                    events.Add(getEventString("ScoreSurvivorsCrazed", value));

                value = monsterScore.TrapsSetOffScore;
                if (value > 0)
                    events.Add(getEventString("ScoreTrapsSetOff", value));
            }

            // With no lines to show, the events flag is set at once, so endWait only waits on the
            // level animation.
            if (events.Count > 0)
            {
                StartCoroutine(updateEvents(events));
            }
            else
            {
                finishedEvents = true;
            }
        }
        else
        {
            finishedEvents = true;
            // With no score, the start and target level match and the start progress usually
            // equals the target, so the loop never runs. The bar is just drawn, and no end sound
            // plays because hasSomeProgress stays false.
            StartCoroutine(updateLevel(PlayerProgressManager.Instance.PlayerLevel, PlayerProgressManager.Instance.LevelProgress, PlayerProgressManager.Instance.PlayerLevel, playerLevel));
        }
    }

    private string getEventString(string title, int value)
    {
        // E.g. ("ScoreVictory", 750) gives the localized title followed by " [00FFFF]+750[-]", so
        // the number sits inside a colour markup tag.
        return Localization.Get(title) + " [00FFFF]" + "+" + value + "[-]";
    }

    /// <summary>
    /// Uses real-time waits, so time scale does not affect it. After the start delay it adds one
    /// line every 0.5 s, and TrimEnd drops the newline AppendLine leaves after the last line.
    /// </summary>
    private IEnumerator updateEvents(List<string> events)
    {
        EventsLabel.text = string.Empty;

        yield return new WaitForSecondsRealtime(StartWaitTime);

        StringBuilder sb = new StringBuilder();
        foreach (var ev in events)
        {
            yield return new WaitForSecondsRealtime(0.5f);

            sb.AppendLine(ev);
            EventsLabel.text = sb.ToString().TrimEnd();
        }

        finishedEvents = true;
        StartCoroutine(endWait());
    }

    private IEnumerator updateLevel(int lastLevel, int lastProgress, int targetLevel, int targetProgress)
    {
        int currentLevel = lastLevel;
        int currentProgress = lastProgress;
        // Experience needed to fill the bar at the starting level; it is refreshed on each
        // level-up.
        int nextLevelProgress = GameGlobals.GetExperienceToNextLevel(currentLevel);

        LevelNumber.text = currentLevel.ToString();
        LevelProgress.fillAmount = Mathf.Clamp01((float)currentProgress / nextLevelProgress);

        yield return new WaitForSecondsRealtime(StartWaitTime);

        if (ProgressLoop != null)
        {
            // The loop sound plays only if a level is gained or the gain exceeds 15% of level 1's
            // requirement. For example, if level 1 needs 1000, gains of 150 or less stay silent.
            // The volume starts at 0 and fades in below.
            if (targetLevel > lastLevel || (targetProgress - lastProgress) > GameGlobals.GetExperienceToNextLevel(1) * 0.15f)
                ProgressLoop.Play();
            ProgressLoop.volume = 0f;
        }


        bool hasSomeProgress = false;
        // Continues until the target level is reached and the progress there reaches the target
        // amount.
        while (currentLevel < targetLevel || (currentLevel == targetLevel && currentProgress < targetProgress))
        {
            hasSomeProgress = true;
            if (currentProgress < nextLevelProgress)
            {
                // t stays 0 below the target level, giving a fill rate of 800 per second. On the
                // target level, the rate eases toward 300 as the bar fills. For example, at half
                // full t*t is 0.25 and the rate is 675 per second.
                float t = 0;
                if (currentLevel == targetLevel)
                    t = (float)currentProgress / nextLevelProgress;

                // The product is truncated to int, so at 60 fps and 675 per second each frame adds
                // about 11.
                currentProgress += (int)(Time.unscaledDeltaTime * Mathf.Lerp(800, 300f, t * t));
            }
            else
            {
                // Level-up: progress restarts from 0, the level label pops to double size, and the
                // loop sound stops while the level-up sound plays. The label then eases back to
                // normal size over one real-time second before the loop resumes.
                currentProgress = 0;
                currentLevel++;
                nextLevelProgress = GameGlobals.GetExperienceToNextLevel(currentLevel);
                LevelNumber.text = currentLevel.ToString();
                LevelNumber.transform.localScale = Vector3.one * 2;

                if (ProgressLoop != null)
                {
                    ProgressLoop.volume = 0;
                    ProgressLoop.Stop();
                }

                if (LevelUpSound != null)
                    LevelUpSound.PlaySound(true);

                float startTime = Time.unscaledTime;
                while (Time.unscaledTime - startTime < 1f)
                {
                    LevelNumber.transform.localScale = Vector3.Lerp(LevelNumber.transform.localScale, Vector3.one, Time.unscaledDeltaTime * 8);
                    yield return new WaitForEndOfFrame();
                }

                if (ProgressLoop != null)
                    ProgressLoop.Play();
            }

            // On the final level, any overshoot from the last frame's step is cut back to the
            // target so the loop ends exactly there.
            if (currentLevel >= targetLevel)
                currentProgress = Mathf.Clamp(currentProgress, 0, targetProgress);

            LevelProgress.fillAmount = Mathf.Clamp01((float)currentProgress / nextLevelProgress);
            if (ProgressLoop != null)
                ProgressLoop.volume = Mathf.Lerp(ProgressLoop.volume, 1f, Time.unscaledDeltaTime * 5f);

            yield return new WaitForEndOfFrame();
        }

        if (ProgressLoop != null)
            ProgressLoop.Stop();

        // Played only if the loop ran at least once.
        if (ProgressEndSound != null && hasSomeProgress)
            ProgressEndSound.PlaySound(true);

        // Unlocks are listed only when the level changed, starting from the level after the one
        // the round began at.
        if (lastLevel != targetLevel && UnlockLabel != null)
        {
            UnlockLabel.text = getUnlocks(lastLevel + 1, targetLevel);
            // getUnlocks returns an empty string when nothing falls in the range, in which case
            // the label stays hidden.
            if (UnlockLabel.text != null && UnlockLabel.text.Length > 0)
            {
                yield return new WaitForSecondsRealtime(StartWaitTime);

                // Uses the label's tween for the reveal if it has one; otherwise the label is made
                // visible at once.
                var tween = UnlockLabel.GetComponent<MilkUIPlayTween>();
                if (tween != null)
                    tween.PlayTween();
                else
                    UnlockLabel.alpha = 1;
            }
        }

        finishedLevel = true;
        StartCoroutine(endWait());
    }

    private IEnumerator endWait()
    {
        // The first coroutine to finish leaves here; the second, finding both flags set, does the
        // final wait.
        if (!finishedLevel || !finishedEvents)
            yield break;

        yield return new WaitForSecondsRealtime(EndWaitTime);
        Continue();
    }

    /// <summary>
    /// Builds the unlock lines for a level range. Items whose DLC is locked are skipped. Survivor
    /// skins are checked for every survivor, but monster skins are checked only when the monster
    /// itself unlocks in the range. Flashlights and totems are listed by name alone, without a
    /// format string.
    /// </summary>
    private string getUnlocks(int startLevel, int targetLevel)
    {
        var sb = new StringBuilder();
        foreach (var survivor in CharacterManager.Survivors)
        {
            if (PlayerProgressManager.Instance.IsLockedDLC(survivor))
                continue;

            if (GameMath.Between(startLevel, targetLevel, survivor.RequiredPlayerLevel))
                sb.AppendLine(string.Format(Localization.Get("UnlockSurvivor"), "[00FFFF]" + Localization.Get(survivor.Name) + "[-]"));

            foreach (var clothing in CharacterManager.GetClothingList(survivor))
            {
                if(GameMath.Between(startLevel, targetLevel, clothing.RequiredPlayerLevel))
                    sb.AppendLine(string.Format(Localization.Get("UnlockSkin"), Localization.Get(survivor.Name), "[00FFFF]" + Localization.Get(clothing.Name) + "[-]"));
            }
        }

        foreach (var flashlight in CharacterManager.Flashlights)
        {
            if (PlayerProgressManager.Instance.IsLockedDLC(flashlight))
                continue;

            if (GameMath.Between(startLevel, targetLevel, flashlight.RequiredPlayerLevel))
                sb.AppendLine(Localization.Get(flashlight.Name));
        }

        foreach (var totem in CharacterManager.Totems)
        {
            if (PlayerProgressManager.Instance.IsLockedDLC(totem))
                continue;

            if (GameMath.Between(startLevel, targetLevel, totem.RequiredPlayerLevel))
                sb.AppendLine(Localization.Get(totem.Name));
        }

        foreach (var monster in CharacterManager.Monsters)
        {
            if (PlayerProgressManager.Instance.IsLockedDLC(monster))
                continue;

            if (GameMath.Between(startLevel, targetLevel, monster.RequiredPlayerLevel))
            {
                sb.AppendLine(string.Format(Localization.Get("UnlockMonster"), "[00FFFF]" + Localization.Get(monster.Name) + "[-]"));

                foreach (var clothing in CharacterManager.GetClothingList(monster))
                {
                    if (GameMath.Between(startLevel, targetLevel, clothing.RequiredPlayerLevel))
                        sb.AppendLine(string.Format(Localization.Get("UnlockSkin"), Localization.Get(monster.Name), "[00FFFF]" + Localization.Get(clothing.Name) + "[-]"));
                }
            }
        }

        // Trim removes the newline after the last entry.
        return sb.ToString().Trim();
    }

    /// <summary>
    /// The replay handed in through SetReplay is hidden while this screen is disabled and destroyed
    /// together with it below.
    /// </summary>
    private void OnDisable()
    {
        if (endGameReplay != null)
        {
            endGameReplay.gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        if (endGameReplay != null)
        {
            Destroy(endGameReplay.gameObject);
        }
    }

    /// <summary>
    /// Does nothing when there is no persistent game data. Ranked online games stop the online
    /// session, dispose the game and show ranked results. Other online games dispose only the
    /// current game and return to the match lobby. Offline games clear the GameManager and go to
    /// the main menu.
    /// </summary>
    public void Continue()
    {
        if (GameManager.TryGetPersistentData(out WhiteNoisePersistentGameData persistentGameData))
        {
            if (persistentGameData.IsOnline)
            {
                if (persistentGameData.GameMode == GameModes.Ranked)
                {
                    if (GameManager.TryGetPersistentData(out WhiteNoisePersistentGameData pgd))
                        pgd.StopOnline();

                    GameManager.CurrentGame.Dispose();
                    PanelManager.Instance.Switch("UI/Menu/RankedResult", true, true);
                }
                else
                {
                    GameManager.CurrentGame.Dispose();
                    PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
                }
            }
            else
            {
                GameManager.Clear();
                PanelManager.Instance.Switch("UI/Menu/MainMenu", true, true);
            }
        }
    }
}
