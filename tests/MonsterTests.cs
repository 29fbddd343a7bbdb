/*
 * Tests that start a solo match on the Manor level and drive it with simulated key presses, direct
 * calls on monster and survivor data, moved transforms and stepped frames, then assert on the
 * resulting states, events and HUD. Each test builds its own stage through StageScene.PlaySolo,
 * and Dispose stops the menu scene after it. Press is the shared input path: a key held for one
 * frame, then released for one. TestGame.Step advances a given number of frames, and StepUntil
 * advances until its condition holds, with a limit passed in some calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using UnityEngine;
using Xunit;

/// <summary>
/// A solo match as the monster against survivor bots: the monster's powers and totems, the perks,
/// the contextual help, pause and abandon, and photo mode, driven by keys, contacts and frames;
/// and, from a survivor's side, the monster bot's sight and photo mode.
/// </summary>
public class MonsterTests : IDisposable
{
    public void Dispose()
    {
        // xUnit makes a new instance for each fact and disposes it afterwards, so this runs after
        // every test and leaves no scene running into the next.
        MenuScene.Stop();
    }

    /// <summary>Holds the key for one frame, as a press does, and lets go.</summary>
    private static void Press(StageScript stage, CharacterInput.InputActions action)
    {
        // The key object is shared with the input group, so flipping Held below changes what the
        // group reads on the next frame.
        var key = new StageScene.Key { Held = true };
        stage.LocalCharacterMovement.InputGroup.AddInput((int)action, key);
        TestGame.Step();
        // Releasing and stepping again gives a frame with the key up, so two Press calls in a row
        // are seen as two separate presses.
        key.Held = false;
        TestGame.Step();
    }

    [Fact]
    public void APowerIsRefusedUntilItsCooldownsHaveRunAndPlacedTotemsCount()
    {
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Monster, "Stalker");
        // The survivor bots stand by at their spawns, so none walks up to the monster with its flashlight.
        foreach (SurvivorController bot in stage.Survivors)
        {
            bot.GetComponent<SurvivorBotEntityMovement>().enabled = false;
        }
        MonsterData monster = stage.Monster.Data;
        int used = 0;
        monster.OnUsePower += (index, power) => used++;
        // This first press comes before the cooldowns have run, so the state staying Standard
        // shows the press was refused.
        Press(stage, CharacterInput.InputActions.MonsterPower1);
        Assert.Equal(MonsterData.MonsterStates.Standard, monster.State);
        TestGame.StepUntil(() => monster.CanUsePower(MonsterPowerIndices.One), 1800);
        Press(stage, CharacterInput.InputActions.MonsterPower1);
        Assert.Equal(MonsterData.MonsterStates.UsingPower, monster.State);
        // The OnUsePower counter reaching one, with the state back to Standard, marks that the
        // power went through once and finished.
        TestGame.StepUntil(() => used == 1 && monster.State == MonsterData.MonsterStates.Standard);
        Assert.True(monster.SpeedBoost);
        // Right after a use the cooldowns have started again, so this press must be refused as
        // well.
        Press(stage, CharacterInput.InputActions.MonsterPower1);
        Assert.Equal(MonsterData.MonsterStates.Standard, monster.State);

        // Two metres before a totem spawn, facing it; the second press finds the spawn taken.
        stage.Monster.transform.position = stage.CurrentLevelDefinition.TotemSpawns[0].Point - new Vector3(0, 0, 2);
        // With the identity rotation the monster faces +z, and the spawn lies at position + (0, 0,
        // 2), two metres straight ahead.
        stage.Monster.transform.rotation = Quaternion.identity;
        TestGame.Step();
        Press(stage, CharacterInput.InputActions.Interact);
        TestGame.StepUntil(() => monster.State == MonsterData.MonsterStates.Standard);
        Press(stage, CharacterInput.InputActions.Interact);
        TestGame.StepUntil(() => monster.State == MonsterData.MonsterStates.Standard);
        // Two interact presses at the same spawn leave one totem, at spawn index 0.
        Assert.Equal(1, monster.TotemsPlaced);
        Assert.Equal(0, stage.Totems.Single().Index);
    }

    [Fact]
    public void SabotageBatteryTakesTheNearestBatteryWhenNoConsumibleIsLeft()
    {
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Monster, "Stalker");
        foreach (SurvivorController bot in stage.Survivors)
        {
            bot.GetComponent<SurvivorBotEntityMovement>().enabled = false;
        }
        MonsterData monster = stage.Monster.Data;
        // This Stalker's second power is Sabotage Battery; the survivors have picked up every
        // consumible, and the monster stands two metres before a battery.
        monster.CharacterDefinition.Powers[1] = MonsterPowers.SabotageBattery;
        // Picked marks each consumible as taken, leaving the batteries as the only target for the
        // power.
        foreach (PickableConsumible item in stage.Consumibles)
        {
            item.Picked();
        }
        PickableBattery battery = stage.Batteries[0];
        stage.Monster.transform.position = battery.transform.position - new Vector3(0, 0, 2);
        // The monster's rotation is left as spawned here; the wait allows up to 2400 frames for
        // the second power's cooldowns.
        TestGame.StepUntil(() => monster.CanUsePower(MonsterPowerIndices.Two), 2400);
        Press(stage, CharacterInput.InputActions.MonsterPower2);
        TestGame.StepUntil(() => monster.State == MonsterData.MonsterStates.Standard);
        Assert.True(battery.IsSabotaged);
    }

    [Fact]
    public void ACatchEndsTheInnocenceSpeedUpAndSaysSo()
    {
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Monster, "Stalker");
        MonsterData monster = stage.Monster.Data;
        monster.CharacterDefinition.Powers[1] = MonsterPowers.Innocence;
        var speedUp = new List<bool>();
        monster.OnSetLightSpeedUp += on => speedUp.Add(on);
        // Maxing both the power's own cooldown and the shared one makes the power ready at once,
        // instead of waiting as the first test does.
        monster.GetPowerCooldown(MonsterPowerIndices.Two).MaxOut();
        monster.SharedPowerCooldown.MaxOut();
        Press(stage, CharacterInput.InputActions.MonsterPower2);
        // One recorded event means the speed-up has switched on; the assert below shows that value
        // was true.
        TestGame.StepUntil(() => speedUp.Count == 1);

        // The catch has to produce exactly one more event, false, so the recorded list reads true
        // then false.
        monster.CatchSurvivor(stage.Survivors[0].Data);
        Assert.Equal(MonsterData.MonsterStates.Catch, monster.State);
        Assert.Equal(new[] { true, false }, speedUp);
    }

    [Fact]
    public void LeavingPhotoModeLetsTimeRunAgain()
    {
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Monster, "Stalker");
        GameObject photoMode = new GameObject("PhotoMode");
        photoMode.AddComponent<Light>();
        // Three frames after the camera is added, time runs at 0.0001 and the first-person camera
        // is off.
        PhotoModeCamera camera = photoMode.AddComponent<PhotoModeCamera>();
        TestGame.Step(3);
        Assert.Equal(0.0001f, Time.timeScale);
        Assert.False(stage.LocalCharacterMovement.FPSCamera.enabled);
        camera.Destroy();
        TestGame.Step();
        Assert.Equal(1f, Time.timeScale);
        Assert.True(stage.LocalCharacterMovement.FPSCamera.enabled);
        // Destroy must also clear the static instance, as well as restore the time scale and the
        // first-person camera.
        Assert.Null(PhotoModeCamera.instance);
    }

    [Fact]
    public void LeavingPhotoModeAsASurvivorLetsTheMonsterCostSanityAgain()
    {
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Survivors, "Wraith");
        SurvivorController me = (SurvivorController)stage.LocalCharacter;
        GameObject photoMode = new GameObject("PhotoMode");
        photoMode.AddComponent<Light>();
        PhotoModeCamera camera = photoMode.AddComponent<PhotoModeCamera>();
        TestGame.Step(3);
        camera.Destroy();
        // Photo mode is entered and left before the monster is placed, so the sanity check below
        // runs after leaving it.
        TestGame.Step();
        // The monster stands still four metres before the survivor's eyes.
        stage.Monster.GetComponent<MonsterBotEntityMovement>().enabled = false;
        me.transform.rotation = Quaternion.identity;
        // The identity rotation makes the survivor face +z, so the monster at +4 on z is straight
        // ahead.
        stage.Monster.transform.position = me.transform.position + new Vector3(0f, 0f, 4f);
        float sanity = me.Data.Sanity.Progress;
        // Over 30 frames with the monster in view, sanity progress must fall below its starting
        // value.
        TestGame.Step(30);
        Assert.True(me.Data.Sanity.Progress < sanity, "sanity " + sanity + " -> " + me.Data.Sanity.Progress);
    }

    [Fact]
    public void TheMonsterBotChasesAnUnlitSurvivorCloseBy()
    {
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Survivors, "Wraith");
        SurvivorController me = (SurvivorController)stage.LocalCharacter;
        MonsterBotEntityMovement bot = stage.Monster.GetComponent<MonsterBotEntityMovement>();
        // Flashlight off, five metres beside the wandering bot.
        me.Data.SetFlashlight(false);
        // The survivor is placed again in every frame because the bot keeps wandering; the bot
        // must reach FollowingSurvivor within 120 frames.
        TestGame.StepUntil(() =>
        {
            me.transform.position = stage.Monster.transform.position + new Vector3(5f, 0f, 0f);
            return bot.State == MonsterBotEntityMovement.MonsterStates.FollowingSurvivor;
        }, 120);
    }

    [Fact]
    public void TheMonsterBotFollowsAFootprintInFrontOfItAndNotOneBehindIt()
    {
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Survivors, "Wraith");
        SurvivorController me = (SurvivorController)stage.LocalCharacter;
        MonsterBotEntityMovement bot = stage.Monster.GetComponent<MonsterBotEntityMovement>();
        Transform monster = stage.Monster.transform;
        // The survivor is out of sight (unlit, 25 metres off); a print of hers lies 3 metres
        // behind the wandering bot, then 3 metres ahead of it.
        me.Data.SetFlashlight(false);
        GameObject print = new GameObject("Footprint");
        print.AddComponent<MeshRenderer>();
        print.AddComponent<Footprint>().Survivor = me;
        print.transform.parent = FootprintsRoot.Instance.transform;
        // For 120 frames the print is kept three metres behind the bot's current facing, and it
        // must never lead to FollowingSurvivor.
        for (int frame = 0; frame < 120; frame++)
        {
            me.transform.position = monster.position + new Vector3(25f, 0f, 0f);
            // monster.forward is recomputed each frame, so the print stays behind however the bot
            // turns.
            print.transform.position = monster.position - monster.forward * 3f;
            TestGame.Step();
            Assert.NotEqual(MonsterBotEntityMovement.MonsterStates.FollowingSurvivor, bot.State);
        }
        // The same setup with the print three metres ahead must bring FollowingSurvivor within 120
        // frames.
        TestGame.StepUntil(() =>
        {
            me.transform.position = monster.position + new Vector3(25f, 0f, 0f);
            print.transform.position = monster.position + monster.forward * 3f;
            return bot.State == MonsterBotEntityMovement.MonsterStates.FollowingSurvivor;
        }, 120);
    }

    [Fact]
    public void PerksChangeTheStatsTheySet()
    {
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Monster, "Stalker");
        // Single throws unless exactly one survivor has this id, so the match must hold one Runner
        // and one Walker.
        SurvivorData runner = stage.Survivors.Single(s => s.Data.CharacterDefinition.Id == "Runner").Data;
        SurvivorData walker = stage.Survivors.Single(s => s.Data.CharacterDefinition.Id == "Walker").Data;
        // Compared to four decimal places: the Runner's perks set running noise to 0.5 and
        // tiredness to 0.8, while the Walker's noise stays 1.
        Assert.Equal(0.5f, runner.RunningNoiseFactor.Value, 4);
        Assert.Equal(0.8f, runner.TirednessFactor.Value, 4);
        Assert.Equal(1f, walker.RunningNoiseFactor.Value, 4);
        // Every survivor must end up with four lives.
        Assert.All(stage.Survivors, s => Assert.Equal(4, s.Data.Lives.Value));
    }

    [Fact]
    public void AContextualTipShowsOnItsEventAndNotAgainWithinItsTime()
    {
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Monster, "Stalker");
        MonsterData monster = stage.Monster.Data;
        // Single requires exactly one contextual help HUD in the scene.
        ContextualHelpHud help = UnityEngine.Object.FindObjectsOfType<ContextualHelpHud>().Single();
        UILabel tip = help.GetComponent<UILabel>();
        TestGame.StepUntil(() => tip.text == "GameTipMonsterStart");

        // A survivor's flashlight flashes the monster.
        monster.StartFlashed(stage.Survivors[0].Data);
        // Sixty frames after the flash, the flash tip must be on screen at full alpha.
        TestGame.Step(60);
        Assert.Equal("GameTipMonsterFlashed", tip.text);
        Assert.Equal(1f, help.GetComponent<UIWidget>().alpha);
        // The tip must fade to alpha 0 and the monster return to Standard within 1200 frames
        // before the second flash.
        TestGame.StepUntil(() => help.GetComponent<UIWidget>().alpha == 0f && monster.State == MonsterData.MonsterStates.Standard, 1200);
        monster.StartFlashed(stage.Survivors[0].Data);
        TestGame.Step(60);
        // The second flash counts, making two in all, yet the tip stays hidden because it was
        // shown too recently.
        Assert.Equal(2, monster.TimesFlashed);
        Assert.Equal(0f, help.GetComponent<UIWidget>().alpha);
    }

    [Fact]
    public void PauseStopsTimeAndInputAndAbandonAsksThenReturnsToTheMainMenu()
    {
        // A minimal English table, so the dialog title can be compared as text; the assert below
        // expects it in upper case.
        Localization.LoadCSV("KEY,English\nAbandonGame,Abandon game\nAbandonGameConfirm,Abandon the game?\nYes,Yes\nNo,No\n");
        Localization.language = "English";
        StageScript stage = StageScene.PlaySolo("Manor", Teams.Monster, "Stalker");
        InputGroup input = stage.LocalCharacterMovement.InputGroup;
        PanelManager panels = PanelManager.Instance;
        Press(stage, CharacterInput.InputActions.Pause);
        Assert.True(stage.IsPaused);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(input.Enabled);
        // The panel is taken only once its fade has finished, so CurrentPanel is the pause menu.
        TestGame.StepUntil(() => !panels.IsFading);
        panels.CurrentPanel.GetComponent<PauseMenu>().Resume();
        TestGame.StepUntil(() => !panels.IsFading);
        Assert.True(stage.IsPlaying);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(input.Enabled);

        Press(stage, CharacterInput.InputActions.Pause);
        TestGame.StepUntil(() => !panels.IsFading);
        // Exit opens the confirmation dialog rather than leaving at once, and the stage stays
        // paused meanwhile.
        panels.CurrentPanel.GetComponent<PauseMenu>().Exit();
        TestGame.StepUntil(() => !panels.IsFading);
        GameObject dialog = panels.CurrentPanel.gameObject;
        Assert.Equal("ABANDON GAME", dialog.transform.Find("Dialog_Title").GetComponent<UILabel>().text);
        Assert.True(stage.IsPaused);
        // What a click on the button does: NGUI sends it OnClick.
        dialog.transform.Find("Dialog_Yes").gameObject.SendMessage("OnClick");
        // Confirming must lead to the Loading panel with its fade done, leaving the stage Finished
        // and time back at 1.
        TestGame.StepUntil(() => panels.CurrentPanel != null && panels.CurrentPanel.name == "UI/Menu/Loading" && !panels.IsFading);
        Assert.Equal(StageScript.StageState.Finished, stage.State);
        Assert.Equal(1f, Time.timeScale);
        // The main menu scene must become active, with no stage instance and no current game left.
        TestGame.StepUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu" && StageScript.Instance == null);
        Assert.Null(GameManager.CurrentGame);
    }
}
