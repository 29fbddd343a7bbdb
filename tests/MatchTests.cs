using System;
using System.Collections.Generic;
using System.Linq;
using Logic.Mode;
using Lorrevia;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using Steamworks;
using UnityEngine;
using Xunit;
using Actions = CharacterInput.InputActions;

/// <summary>
/// The match in a solo game: the menu's setup, the stage, the survivor's keys, goals, items and
/// the monster's catch, driven as keys, contacts and frames would.
/// </summary>
public class MatchTests : IDisposable
{
    public void Dispose()
    {
        // Tests move the load section to Stage or EndGame, so it is set back for the next test.
        StageLoader.LoadSection = StageLoader.Sections.MainMenu;
        MenuScene.Stop();
    }

    /// <summary>Waits for the panels to settle, as the player does before the next click.</summary>
    private static void Settle()
    {
        // Waiting for the fade alone is not enough. One more frame lets the new panel take input.
        TestGame.StepUntil(() => !PanelManager.Instance.IsFading);
        TestGame.Step();
    }

    /// <summary>Chooses the gallery entry of the item with this id, as a click on its button does.</summary>
    private static void Pick(string id, int variation = 0)
    {
        GalleryListMenu gallery = PanelManager.Instance.CurrentPanel.GetComponent<GalleryListMenu>();
        Transform grid = gallery.GetComponentInChildren<UIGrid>().transform;
        var names = Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i).name).ToList();
        // Gallery buttons are named ending in "|" and the item id.
        int index = names.FindIndex(name => name.EndsWith("|" + id));
        // On failure the message lists the handler and every button name.
        Assert.True(index >= 0, id + " not in " + gallery.Handler.GetType().Name + ": " + string.Join(", ", names));
        gallery.Handler.OnSelect(index, variation);
        Settle();
    }

    /// <summary>Presses the key for a frame and lets it go.</summary>
    private static void Press(StageScene.Key key)
    {
        // The key is held for two frames and released for two, so both the press and the release
        // are read.
        key.Held = true;
        TestGame.Step(2);
        key.Held = false;
        TestGame.Step(2);
    }

    [Fact]
    public void SoloGameKeepsTheChosenTeamCharacterLevelAndBotAndRefusesALockedCharacter()
    {
        StageScene.StartMenu("Manor");
        PanelManager panels = MenuScene.Panels;
        GameManager.SetSetup(new WhiteNoiseGameSetup(PlayerIndex.One));
        GameManager.StartGame();
        panels.Push("UI/Menu/SinglePlayerSelectTeam", true);
        Settle();
        panels.CurrentPanel.GetComponent<SinglePlayerSelectTeam>().SelectSurvivor();
        Settle();
        Pick("Manor");
        IGalleryHandler survivors = panels.CurrentPanel.GetComponent<GalleryListMenu>().Handler;

        // Eve is locked. Choosing her opens the LOCKED dialog, and closing it returns to the same
        // survivor gallery, not a new one.
        Pick("Eve");
        Assert.Equal(PanelManager.DefaultDialog, panels.CurrentPanel.name);
        Assert.Equal("LOCKED", panels.CurrentPanel.gameObject.GetChild("Dialog_Title", true).GetComponent<UILabel>().text);
        panels.Pop();
        Settle();
        Assert.Same(survivors, panels.CurrentPanel.GetComponent<GalleryListMenu>().Handler);

        // Picks go in this order: survivor, skin, flashlight with variation 1, monster, skin,
        // totem.
        Pick("Anna");
        Pick("AnnaCasual");
        Pick("Torch", 1);
        Pick("Wraith");
        Pick("WraithShroud");
        Pick("Idol");
        var data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        Assert.Equal(Teams.Survivors, data.SinglePlayerTeam);
        Assert.Equal("Manor", data.NextLevel.Id);
        Assert.False(data.IsOnline);
        // The player takes slot 0 and the monster bot slot 100. Each is listed with its flashlight
        // or totem.
        Assert.Equal(new[] { "0:Survivors:Anna:Torch", "100:Monster:Wraith:Idol" },
            data.SpawnList.Select(s => s.Slot + ":" + s.Team + ":" + s.Clothing.CharacterId + ":" + (s.Flashlight != null ? s.Flashlight.Id : s.Totem.Id)));
        // Variation 1 picked for the torch becomes flashlight skin 1.
        Assert.Equal(1, data.SpawnList[0].FlashlightSkin);
        Assert.Equal(StageLoader.Sections.Stage, StageLoader.LoadSection);
        Assert.Equal("UI/Menu/Loading", panels.CurrentPanel.name);
    }

    [Fact]
    public void StageStartsWithThePlayersAtTheirSpawnsTheGoalsAndItemsPlacedAndTheHudUp()
    {
        StageScript stage = StageScene.LoadSolo("Manor", Teams.Survivors, "Wraith");
        var data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();

        Assert.Equal(StageScript.StageState.Intro, stage.State);
        Assert.Equal("Anna", ((SurvivorController)stage.LocalCharacter).Data.CharacterDefinition.Id);
        Assert.Equal(StageScene.PlayerSpawn, stage.LocalCharacter.transform.position);
        Assert.True(stage.Monster.IsBot);
        Assert.Contains(stage.Monster.transform.position, stage.CurrentLevelDefinition.MonsterSpawns);
        // Manor places eight tapes, all at z 300.
        Assert.Equal(8, stage.Goals.OfType<TapeInstance>().Count());
        Assert.All(stage.Goals.OfType<TapeInstance>(), tape => Assert.Equal(300f, tape.transform.position.z));
        // Batteries stand at the spawn points the saved indices choose. Both sides are sorted, so
        // placement order does not matter.
        Assert.Equal(data.Batteries.Select(i => stage.CurrentLevelDefinition.BatterySpawns[i].Point).OrderBy(p => p.x).ThenBy(p => p.z),
            stage.Batteries.Select(b => b.transform.position).OrderBy(p => p.x).ThenBy(p => p.z));
        Assert.Equal(data.Consumibles.Select(c => c.Value).OrderBy(c => c), stage.Consumibles.Select(c => c.ConsumibleType).OrderBy(c => c));

        // The stage starts in Intro, and the game HUD is up once it turns to Playing.
        TestGame.StepUntil(() => stage.State == StageScript.StageState.Playing);
        Assert.Equal("UI/HUD/Game", PanelManager.Instance.CurrentPanel.name);
    }

    [Fact]
    public void RunningUsesStaminaUntilEmptyRestGivesItBackAndTheFlashlightDrainsItsBattery()
    {
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Survivors, "Wraith");
        var keys = StageScene.BindKeys(stage);
        SurvivorData me = ((SurvivorController)stage.LocalCharacter).Data;
        Vector3 start = stage.LocalCharacter.transform.position;
        keys[Actions.Move].Axis = new Vector2(0f, 1f);
        keys[Actions.Sprint].Held = true;

        // After 60 frames of sprinting, stamina is partly used but not gone.
        TestGame.Step(60);
        Assert.True(me.IsRunning);
        Assert.InRange(me.Stamina.Value, 0.1f, me.Stamina.MaxValue - 0.1f);
        // Sprinting continues until stamina hits 0, within 1200 frames. At 0 running stops and
        // cannot restart.
        TestGame.StepUntil(() => me.Stamina.Value == 0f, 1200);
        TestGame.Step(10);
        Assert.False(me.IsRunning);
        Assert.False(me.CanRun);
        Assert.True(stage.LocalCharacter.transform.position.z > start.z + 10f);
        keys[Actions.Move].Axis = Vector2.zero;
        keys[Actions.Sprint].Held = false;
        // 300 frames of rest give back enough stamina to run again.
        TestGame.Step(300);
        Assert.True(me.CanRun);

        bool wasOn = me.FlashlightOn;
        // Two presses bring the flashlight back to its first state.
        Press(keys[Actions.Flashlight]);
        Assert.NotEqual(wasOn, me.FlashlightOn);
        Press(keys[Actions.Flashlight]);
        // The battery read after the second press must be lower 120 frames later.
        float battery = me.BatteryLife.Value;
        TestGame.Step(120);
        Assert.Equal(wasOn, me.FlashlightOn);
        Assert.True(me.BatteryLife.Value < battery);
    }

    [Fact]
    public void EachTapeCountsOnceAndTheLastStartsTheFinaleWithItsPortalAndSigils()
    {
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Survivors, "Wraith");
        var keys = StageScene.BindKeys(stage);
        SurvivorData me = ((SurvivorController)stage.LocalCharacter).Data;
        List<TapeInstance> tapes = stage.Goals.OfType<TapeInstance>().ToList();

        StageScene.Interact(keys[Actions.Interact], tapes[0]);
        // A second interaction with a cleared tape does not count again.
        StageScene.Interact(keys[Actions.Interact], tapes[0]);
        Assert.True(tapes[0].IsCleared);
        Assert.Equal(1, stage.ClearedGoals);
        Assert.Equal(1, me.TapesFound);
        Assert.False(stage.IsFinale);

        foreach (TapeInstance tape in tapes.Skip(1))
        {
            StageScene.Interact(keys[Actions.Interact], tape);
        }
        Assert.Equal(8, me.TapesFound);
        Assert.True(stage.IsFinale);
        // The portal's position matches exactly one finale group. All four keys stand on that
        // group's spawns.
        LevelDefinition.FinaleGroup finale = stage.CurrentLevelDefinition.FinaleSpawnGroups.Single(group => group.PortalSpawn == stage.FinalePortal.transform.position);
        Assert.Equal(4, stage.FinaleKeys.Count);
        Assert.All(stage.FinaleKeys, key => Assert.Contains(key.transform.position, finale.Spawns));
    }

    [Fact]
    public void TheRitualOpensOnceItsPiecesArePickedAndCountsWhenPerformedWithItsMessageOnTheHud()
    {
        var ritual = new GoalSpawnSelection(LandmarkGoals.Ritual, 0, new List<byte> { 0, 0, 1, 2 });
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Survivors, "Wraith", ritual);
        var keys = StageScene.BindKeys(stage);
        SurvivorData me = ((SurvivorController)stage.LocalCharacter).Data;
        RitualPentagramInstance pentagram = stage.Goals.OfType<RitualPentagramInstance>().First(goal => goal.GoalIndex == 0);
        List<RitualItemInstance> pieces = stage.Goals.OfType<RitualItemInstance>().Where(piece => piece.Pentagram == pentagram).ToList();
        int cleared = stage.ClearedGoals;

        // The pentagram does nothing before its pieces are picked, and the survivor stays
        // Standard.
        StageScene.Interact(keys[Actions.Interact], pentagram);
        Assert.Equal(SurvivorData.SurvivorStates.Standard, me.State);
        StageScene.Interact(keys[Actions.Interact], pieces[0]);
        Assert.False(pentagram.Unlocked);
        // Two picked pieces unlock the pentagram, and the third counts as cleared with them.
        StageScene.Interact(keys[Actions.Interact], pieces[1]);
        Assert.True(pentagram.Unlocked);
        Assert.True(pieces[2].IsCleared);

        StageScene.Interact(keys[Actions.Interact], pentagram);
        Assert.Equal(SurvivorData.SurvivorStates.PerformingRitual, me.State);
        // The ritual runs for up to 1200 frames and clears one goal.
        TestGame.StepUntil(() => me.State == SurvivorData.SurvivorStates.Standard, 1200);
        Assert.True(pentagram.IsCleared);
        Assert.Equal(cleared + 1, stage.ClearedGoals);
        Assert.Equal(1, me.SpecialGoalsAccomplished);
        Assert.Equal("Message_SurvivorFinishRitual", PanelManager.Instance.CurrentPanel.GetComponentInChildren<MessageLabelHud>().Message.text);
    }

    [Fact]
    public void TheActionBarFadesOutWhenTheReadEndsThoughAPauseHidTheHudMeanwhile()
    {
        var books = new GoalSpawnSelection(LandmarkGoals.Books, 0, new List<byte> { 0, 1 });
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Survivors, "Wraith", books);
        var keys = StageScene.BindKeys(stage);
        SurvivorData me = ((SurvivorController)stage.LocalCharacter).Data;
        // The HUD's action bar: its widget and sound, the progress bar and the icon.
        GameObject hud = PanelManager.Instance.CurrentPanel.gameObject;
        // The action bar is built as the HUD holds it. ActionProgressHud is added last, so its
        // children already exist when Unity runs its Awake.
        GameObject action = new GameObject("ActionProgress");
        action.transform.parent = hud.transform;
        UIWidget widget = action.AddComponent<UIWidget>();
        action.AddComponent<AudioSource>();
        UIProgressBar bar = new GameObject("Bar").AddComponent<UIProgressBar>();
        bar.transform.parent = action.transform;
        bar.foregroundWidget = new GameObject("Foreground").AddComponent<UISprite>();
        new GameObject("Action_Icon").AddComponent<UISprite>().transform.parent = action.transform;
        action.AddComponent<ActionProgressHud>();
        // One frame lets ActionProgressHud start before the read begins.
        TestGame.Step();

        StageScene.Interact(keys[Actions.Interact], stage.Goals.OfType<BookInstance>().First());
        Assert.Equal(SurvivorData.SurvivorStates.ReadingBook, me.State);
        Assert.Equal(1f, widget.alpha);
        // Pausing hides the HUD, so the bar is inactive until Resume. It must still fade to 0 once
        // the read ends.
        Press(keys[Actions.Pause]);
        Settle();
        Assert.False(action.activeInHierarchy);
        PanelManager.Instance.CurrentPanel.GetComponent<PauseMenu>().Resume();
        Settle();
        Assert.True(action.activeInHierarchy);
        TestGame.StepUntil(() => me.State == SurvivorData.SurvivorStates.Standard, 1200);
        TestGame.Step(2);
        Assert.Equal(0f, widget.alpha);
    }

    [Fact]
    public void ABatteryRechargesTheFlashlightOnceAndAnItemPickedOverAnotherPutsTheFirstBack()
    {
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Survivors, "Wraith");
        var keys = StageScene.BindKeys(stage);
        SurvivorData me = ((SurvivorController)stage.LocalCharacter).Data;
        // The battery starts at 0.3. One battery brings it to 0.75–0.8, a gain of about 0.45–0.5.
        me.BatteryLife.Progress = 0.3f;
        PickableBattery battery = stage.Batteries[0];

        StageScene.Interact(keys[Actions.Interact], battery);
        Assert.Equal(SurvivorData.SurvivorStates.ChargingBattery, me.State);
        TestGame.StepUntil(() => me.State != SurvivorData.SurvivorStates.ChargingBattery, 1200);
        Assert.True(battery.IsPicked);
        Assert.InRange(me.BatteryLife.Progress, 0.75f, 0.8f);
        // A picked battery cannot be used again. The survivor stays Standard and the count stays
        // 1.
        StageScene.Interact(keys[Actions.Interact], battery);
        Assert.Equal(SurvivorData.SurvivorStates.Standard, me.State);
        Assert.Equal(1, me.BatteriesFound);

        PickableConsumible medkit = stage.Consumibles.First(item => item.ConsumibleType == ConsumibleItems.Medkit);
        PickableConsumible bar = stage.Consumibles.First(item => item.ConsumibleType == ConsumibleItems.EnergyBar);
        StageScene.Interact(keys[Actions.Interact], medkit);
        TestGame.StepUntil(() => me.State == SurvivorData.SurvivorStates.Standard, 1200);
        Assert.Equal(ConsumibleItems.Medkit, me.CurrentConsumibleItem);
        int items = stage.Consumibles.Count;
        // The medkit is dropped where the energy bar stood, so its spot is saved before the pick.
        Vector3 spot = bar.transform.position;
        StageScene.Interact(keys[Actions.Interact], bar);
        TestGame.StepUntil(() => me.State == SurvivorData.SurvivorStates.Standard, 1200);
        Assert.Equal(ConsumibleItems.EnergyBar, me.CurrentConsumibleItem);
        // The dropped medkit is added as a new, unpicked item at the end of the list.
        Assert.Equal(items + 1, stage.Consumibles.Count);
        PickableConsumible back = stage.Consumibles.Last();
        Assert.Equal(ConsumibleItems.Medkit, back.ConsumibleType);
        Assert.False(back.IsPicked);
        Assert.Equal(spot, back.transform.position);
    }

    [Fact]
    public void EachCatchCostsALifeAndTheLastEndsTheMatchWithTheMonstersWinAndRecordsTheDeath()
    {
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Survivors, "Wraith");
        SurvivorData me = ((SurvivorController)stage.LocalCharacter).Data;
        MonsterData monster = stage.Monster.Data;
        // The bot stands by, so only the test's catches happen.
        stage.Monster.GetComponent<MonsterBotEntityMovement>().enabled = false;
        // The monster stands one unit ahead of the survivor on z.
        stage.Monster.transform.position = stage.LocalCharacter.transform.position + new Vector3(0f, 0f, 1f);
        int caught = 0;
        stage.OnSurvivorCaught += survivor => caught++;
        MilkFirstPersonController walk = stage.LocalCharacterMovement.FirstPersonController;
        float unhurt = walk.WalkingSpeed;

        // The survivor has three lives. After catch 1, LivesLeft is 2 and caught is 1. After catch
        // 2 they are 1 and 2. Catch 3 ends the match.
        for (int lives = 2; lives > 0; lives--)
        {
            monster.CatchSurvivor(me);
            TestGame.Step();
            Assert.Equal(SurvivorData.SurvivorStates.Caught, me.State);
            // Both sides must leave the catch, within 3000 frames, before the next catch.
            TestGame.StepUntil(() => me.State == SurvivorData.SurvivorStates.Standard && monster.State != MonsterData.MonsterStates.Catch, 3000);
            Assert.Equal(lives, me.LivesLeft);
            Assert.Equal(3 - lives, caught);
            // The wound slows the walk from then on.
            TestGame.Step(5);
            // Speeds are compared to 4 decimal places.
            Assert.Equal(unhurt * GameGlobals.SurvivorWoundedSpeed(me.Lives, me.Vitality), walk.WalkingSpeed, 4);
        }
        monster.CatchSurvivor(me);
        TestGame.Step();
        Assert.Equal(0, me.LivesLeft);
        Assert.Equal(StageScript.StageState.Ending, stage.State);
        Assert.Equal(StageScript.EndStageReasons.MonsterWon, stage.EndReason);

        // The death is recorded by the time the EndGame section loads, within 1800 frames.
        TestGame.StepUntil(() => StageLoader.LoadSection == StageLoader.Sections.EndGame, 1800);
        Assert.False(me.IsAlive);
        GameStats.Death death = GameStats.Instance.GetDeaths(stage.CurrentLevelDefinition).Single();
        Assert.Equal(new[] { "Anna", "Wraith" }, new[] { death.Victim, death.Killer });
    }

    [Fact]
    public void TheMonsterEarnsCatchUnawareForASurvivorCaughtFromBehindNotFaceToFace()
    {
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Monster, "Wraith");
        MonsterData monster = stage.Monster.Data;
        Transform hunter = stage.Monster.transform;
        // Playing the monster, the survivors are bots in slots 100 and 101.
        SurvivorController facing = stage.GetSurvivorFromSlot(100), unaware = stage.GetSurvivorFromSlot(101);
        // The bots stand by, so none comes to flash the monster off its catch.
        foreach (SurvivorController bot in stage.Survivors)
        {
            bot.GetComponent<SurvivorBotEntityMovement>().enabled = false;
        }
        // Steam keeps achievements for the whole run, so an earlier match may have earned this one.
        SteamUserStats.ClearAchievement("catch_unaware");
        bool achieved;

        // Each is caught at full sanity with a working flashlight by the monster a step behind it,
        // facing +z: the first turned toward it, the second looking the same way.
        Assert.True(facing.Data.Sanity.IsMaxedOut && !facing.Data.IsFlashlightDisabled);
        // This survivor turns to face -z, toward the monster behind it. The achievement is not
        // earned.
        facing.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        hunter.rotation = Quaternion.identity;
        hunter.position = facing.transform.position - new Vector3(0f, 0f, 1f);
        monster.CatchSurvivor(facing.Data);
        Assert.Equal(SurvivorData.SurvivorStates.Caught, facing.Data.State);
        // GetAchievement must succeed and report the achievement as not yet earned.
        Assert.True(SteamUserStats.GetAchievement("catch_unaware", out achieved) && !achieved);
        // The monster must be back to Standard before it can catch again.
        TestGame.StepUntil(() => monster.State == MonsterData.MonsterStates.Standard, 3000);

        Assert.True(unaware.Data.Sanity.IsMaxedOut && !unaware.Data.IsFlashlightDisabled);
        // This survivor faces +z like the monster, so it is caught from behind and the achievement
        // is earned.
        unaware.transform.rotation = Quaternion.identity;
        hunter.rotation = Quaternion.identity;
        hunter.position = unaware.transform.position - new Vector3(0f, 0f, 1f);
        monster.CatchSurvivor(unaware.Data);
        Assert.Equal(SurvivorData.SurvivorStates.Caught, unaware.Data.State);
        Assert.True(SteamUserStats.GetAchievement("catch_unaware", out achieved) && achieved);
    }

    [Fact]
    public void MonsterBotWalksTowardItsTargetAlongItsPath()
    {
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Survivors, "Wraith");
        Transform monster = stage.Monster.transform;
        Pathfinding.Path path = null, walked = null;
        // Every path the Seeker completes is recorded here.
        stage.Monster.GetComponent<Seeker>().pathCallback += p => path = p;
        Vector3 from = Vector3.zero, end = Vector3.zero;

        // Each new path (a wander, a chase) starts the walk again from where the bot stands.
        TestGame.StepUntil(() =>
        {
            if (path != walked)
            {
                walked = path;
                from = monster.position;
                end = path.vectorPath[path.vectorPath.Count - 1];
            }
            // The walk counts once the bot is over one unit closer to the path's end than where
            // that path started. It has up to 900 frames.
            return walked != null && Vector3.Distance(monster.position, end) < Vector3.Distance(from, end) - 1f;
        }, 900);

        CharacterController capsule = monster.GetComponent<CharacterController>();
        // The bot walks at the height it started, grounded, faster than 0.5 and with no vertical
        // velocity.
        Assert.Equal(from.y, monster.position.y);
        Assert.True(capsule.isGrounded);
        Assert.True(capsule.velocity.magnitude > 0.5f && capsule.velocity.y == 0f, "velocity " + capsule.velocity);
    }
}
