/*
 * Sends Google Analytics events for the local player's match. The constructor fills one event
 * builder with fixed dimensions and metrics: level, team, online or local, clothing, flashlight or
 * totem, lineup, mode, player count, level and rank. It logs the start and a rank bucket, then
 * subscribes to stage events and to the local survivor's or monster's events. Each handler goes
 * through LogEvent, which reuses that builder and only changes elapsed time, action, label and
 * value. Without a local character the constructor returns before building anything or
 * subscribing.
 */
using System;
using UnityEngine;

public class GameAnalytics
{
    SurvivorController localSurvivor;
    MonsterController localMonster;

    /// <summary>
    /// Shared by every event; dimensions set in the constructor persist across all later logs.
    /// </summary>
    EventHitBuilder builder;

    public GameAnalytics()
    {
        // With no local character the builder stays null and no handlers are attached, so LogEvent
        // is never reached.
        if (!StageScript.Instance.HasLocalCharacter)
        {
            return;
        }

        builder = new EventHitBuilder();

        builder.SetCustomDimension(1, StageScript.Instance.CurrentLevelDefinition.Id);
        var team = StageScript.Instance.LocalCharacter.Data.Team;
        builder.SetCustomDimension(2, team.ToString());
        builder.SetCustomDimension(3, StageScript.Instance.IsOnline ? "Online" : "Local");
        builder.SetCustomDimension(4, StageScript.Instance.LocalCharacter.Body.Clothing.Id);
        builder.SetCustomDimension(5, StageScript.Instance.LocalCharacter.Body.Clothing.CharacterId);

        if (StageScript.Instance.LocalCharacter.IsSurvivor)
        {
            // Dimension 6 holds the flashlight id for a survivor, the totem id for a monster, and
            // a fixed text otherwise.
            builder.SetCustomDimension(6, ((SurvivorController)StageScript.Instance.LocalCharacter).Data.FlashlightDefinition.Id);
        }
        else if(StageScript.Instance.LocalCharacter.IsMonster)
        {
            builder.SetCustomDimension(6, ((MonsterController)StageScript.Instance.LocalCharacter).Data.TotemDefinition.Id);
        }
        else
        {
            builder.SetCustomDimension(6, "No Flashlight");
        }

        // For example, three survivors against a bot monster give "3vsAI", and against a player
        // "3vs1".
        builder.SetCustomDimension(7, StageScript.Instance.InitialSurvivorCount + "vs" + (StageScript.Instance.Monster.IsBot ? "AI" : "1"));

        builder.SetCustomDimension(8, StageScript.Instance.GameMode.ToString());

        // Counts every player, the survivors plus the one monster.
        builder.SetCustomMetric(1, (StageScript.Instance.InitialSurvivorCount + 1).ToString());
        // Placeholder; LogEvent overwrites metric 2 with the seconds since stage start on each
        // event.
        builder.SetCustomMetric(2, "0");
        builder.SetCustomMetric(3, PlayerProgressManager.Instance.PlayerLevel.ToString());
        int rank = PlayerProgressManager.Instance.GetRank(team);
        builder.SetCustomMetric(4, rank.ToString());

        // -1 stays when the game is local or no player levels are found.
        int avgSurvivorLevel = -1;
        int monsterLevel = -1;

        if (StageScript.Instance.IsOnline)
        {
            int sumLevels = 0;
            int count = 0;
            foreach (var survivor in StageScript.Instance.Survivors)
            {
                if (survivor == null)
                {
                    continue;
                }

                var survivorPlayer = MilkNetworkManager.singleton.GetPlayerFromSlot(survivor.Selection.Slot);
                if (survivorPlayer != null)
                {
                    var survivorPlayerBehaviour = survivorPlayer.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
                    if (survivorPlayerBehaviour != null)
                    {
                        // Absolute values are summed and averaged with Mathf.RoundToInt, which
                        // rounds halves to even: levels 3 and 4 give 3.5, reported as 4.
                        sumLevels += System.Math.Abs(survivorPlayerBehaviour.Level);
                        count++;
                    }
                }
            }

            if (count > 0)
            {
                avgSurvivorLevel = Mathf.RoundToInt((float)sumLevels / count);
            }

            var monsterPlayer = MilkNetworkManager.singleton.GetPlayerFromSlot(StageScript.Instance.Monster.Selection.Slot);
            if (monsterPlayer != null)
            {
                var monsterPlayerBehaviour = monsterPlayer.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
                if (monsterPlayerBehaviour != null)
                {
                    monsterLevel = System.Math.Abs(monsterPlayerBehaviour.Level);
                }
            }
        }

        builder.SetCustomMetric(5, avgSurvivorLevel.ToString());
        builder.SetCustomMetric(6, monsterLevel.ToString());
        builder.SetEventCategory("Gameplay");

        StageScript.Instance.OnClearGoal += Instance_OnClearGoal;
        StageScript.Instance.OnStageEnded += Instance_OnStageEnded;
        StageScript.Instance.OnStageFinished += Instance_OnStageFinished;

        // Only the local survivor's events are hooked, so other survivors' actions are never
        // logged.
        foreach (var survivor in StageScript.Instance.Survivors)
        {
            if (survivor.IsLocal)
            {
                localSurvivor = survivor;

                survivor.Data.OnBatteryCharged += Data_OnBatteryCharged;
                survivor.Data.OnCaught += Data_OnCaught;
                survivor.Data.OnDisableTotem += Data_OnDisableTotem;
                survivor.Data.OnDie += Data_OnDie;
            }
        }

        if (StageScript.Instance.Monster.IsLocal)
        {
            localMonster = StageScript.Instance.Monster;

            localMonster.Data.OnCatchSurvivor += Data_OnCatchSurvivor;
            localMonster.Data.OnUsePower += Data_OnUsePower;
            localMonster.Data.OnPlaceTotem += Data_OnPlaceTotem;
            localMonster.Data.OnTeleport += Data_OnTeleport;
            localMonster.Data.OnFlashed += Data_OnFlashed;
        }

        builder.SetEventAction("Start Game");

        // The session is started before the start event is sent, and Instance_OnStageFinished
        // stops it.
        GoogleAnalyticsV4.getInstance().StartSession();
        GoogleAnalyticsV4.getInstance().LogEvent(builder);

        // Ranks are bucketed by tens using integer division: rank 27 is logged as "2".
        string levelCat = (rank / 10).ToString();
        LogEvent("Rank", levelCat);
    }

    void Data_OnFlashed(SurvivorData obj)
    {
        LogEvent("Monster Flashed");
    }

    /// <summary>
    /// Logs only when current game data exists, a stage with a local character is present, and a
    /// last-round score is available. The session is stopped first, then the end reason and the
    /// local player's score are sent.
    /// </summary>
    void Instance_OnStageFinished(bool gameFinished, bool disconnect)
    {
        Logic.Mode.WhiteNoiseGameData mode;
        if (Lorrevia.GameUtils.Mode.GameManager.TryGetCurrentGame(out mode)
            && BaseStageScript.HasInstance
            && StageScript.Instance.LocalCharacter != null
            && mode.LastRoundScore != null)
        {
            GoogleAnalyticsV4.getInstance().StopSession();

            LogEvent("StageFinished", mode.LastRoundScore.EndReason.ToString(), mode.LastRoundScore.GetScore(StageScript.Instance.LocalCharacter.PlayerSlot));
        }
    }

    void LogEvent(string action, long value)
    {
        LogEvent(action, null, value);
    }

    private void Data_OnTeleport(MonsterData.TeleportReason reason)
    {
        LogEvent("Teleport", reason.ToString());
    }

    /// <summary>
    /// Default value 1 makes plain events count as one occurrence; a null label becomes an empty
    /// string before being set.
    /// </summary>
    void LogEvent(string action, string label = null, long value = 1)
    {
        builder.GetCustomMetrics()[2] = (Time.time - StageScript.Instance.StartTime).ToString();
        builder.SetEventAction(action);

        if (label == null)
        {
            label = string.Empty;
        }

        builder.SetEventLabel(label);
        builder.SetEventValue(value);

        GoogleAnalyticsV4.getInstance().LogEvent(builder);
    }

    private void Data_OnPlaceTotem(TotemSpawn obj)
    {
        // The totem spawn index is sent as the event value.
        LogEvent("Place Totem", obj.Index);
    }

    private void Data_OnUsePower(MonsterPowerIndices index, MonsterPowers obj)
    {
        LogEvent("Use Power", obj.ToString());
    }

    private void Data_OnCatchSurvivor(SurvivorData obj, bool wasLosingEndurance, SurvivorData.SurvivorStates previousState)
    {
        // The value is the caught survivor's remaining lives.
        LogEvent("Catch Survivor", obj.LivesLeft);
    }

    void Data_OnDie()
    {
        LogEvent("Die");
    }

    void Data_OnDisableTotem(Totem obj)
    {
        LogEvent("Disable Totem", obj.Index);
    }

    void Data_OnCaught()
    {
        LogEvent("Caught");
    }

    void Data_OnBatteryCharged(SurvivorData survivor, PickableBattery obj)
    {
        LogEvent("Battery charged", obj.LevelBatteryIndex);
    }

    private void Instance_OnStageEnded(StageScript.EndStageReasons reason)
    {
        // The event value is the number of goals cleared when the stage ended.
        LogEvent("End Game", reason.ToString(), StageScript.Instance.ClearedGoals);
    }

    void Instance_OnClearGoal(SurvivorController sc, GoalInstance tape, bool monsterTeleported)
    {
        // Only goals cleared by the local survivor are logged, with the goal group as value.
        if (sc.IsLocal)
        {
            LogEvent("Clear Goal", tape.GoalGroup);
        }
    }
}
