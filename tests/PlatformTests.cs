using System;
using System.Collections.Generic;
using System.IO;
using Config;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Steam;
using Lorrevia.Game.Steam.Network;
using Lorrevia.Game.Storage;
using Lorrevia.GameUtils.Mode;
using Steamworks;
using Xunit;

/// <summary>
/// The platform's gamers, the storage queue, the game's config files and the GameManager.
/// </summary>
public class PlatformTests
{
    [Fact]
    public void PlayerOneIsSignedInAndSigningOutRaisesSignedOut()
    {
        SteamPlatformInterface platform = TestGame.StartPlatform();
        ISignedInGamer gamer = platform.GetGamer(PlayerIndex.One);
        Assert.NotNull(gamer);
        Assert.Equal(SteamUser.GetSteamID().ToString(), gamer.UniqueId);
        Assert.Equal(new[] { gamer }, platform.Gamers);

        ISignedInGamer fromPad = null;
        // The callback runs before ShowSignIn returns and hands back the gamer already signed in.
        platform.ShowSignIn(GamepadIndex.KeyboardMouse, false, (signedIn, pad) => fromPad = signedIn);
        Assert.Same(gamer, fromPad);

        var signedOut = new List<KeyValuePair<PlayerIndex, ISignedInGamer>>();
        platform.SignedOut += (who, leaving) => signedOut.Add(new KeyValuePair<PlayerIndex, ISignedInGamer>(who, leaving));
        platform.SignOut(PlayerIndex.One);

        // SignedOut is raised exactly once, with the player and the gamer who left.
        Assert.Equal(new[] { new KeyValuePair<PlayerIndex, ISignedInGamer>(PlayerIndex.One, gamer) }, signedOut);
        Assert.Null(platform.GetGamer(PlayerIndex.One));
        Assert.Empty(platform.Gamers);
    }

    [Fact]
    public void StorageWorkersRunOneAFrameInOrderEachFollowedByItsDone()
    {
        TestGame.StartPlatform();
        var log = new List<string>();
        foreach (string name in new[] { "a", "b" })
        {
            // Posted with no player, the worker still gets a container ("aTrue").
            StorageManager.Instance.Post(null, (container, parameters, debug) => log.Add("work " + parameters + (container != null)),
                name, (parameters, error) => log.Add("done " + parameters + (error == null)));
        }
        Assert.Empty(log);

        TestGame.Step();
        // Nothing runs on Post. Each step runs one worker and then its done callback.
        Assert.Equal(2, log.Count);
        TestGame.Step();
        Assert.Equal(new[] { "work aTrue", "done aTrue", "work bTrue", "done bTrue" }, log);
    }

    [Fact]
    public void AWorkersExceptionReachesItsDoneAndTheQueueGoesOn()
    {
        TestGame.StartPlatform();
        // A device is chosen first, so the worker gets a container to open from.
        StorageManager.Instance.AskForStorageDevice(PlayerIndex.One, null);
        Exception error = null;
        bool nextRan = false;
        StorageManager.Instance.Post(PlayerIndex.One, (container, parameters, debug) => container.OpenFile("missing.xml", FileMode.Open).Dispose(),
            null, (parameters, e) => error = e);
        StorageManager.Instance.Post(PlayerIndex.One, (container, parameters, debug) => nextRan = true, null);

        // The second worker running shows that the queue went on after the first one threw.
        TestGame.StepUntil(() => nextRan);
        Assert.IsType<FileNotFoundException>(error);
    }

    [Fact]
    public void APlayerGetsAContainerOnlyOnceItsStorageDeviceIsChosen()
    {
        TestGame.StartPlatform();
        IStorageFile seen = null;
        bool ran = false;
        Action<IStorageFile, object, Lorrevia.Utils.Future<string>> worker = (container, parameters, debug) =>
        {
            seen = container;
            ran = true;
        };
        StorageManager.Instance.Post(PlayerIndex.One, worker, null);
        TestGame.StepUntil(() => ran);
        // Before the player's device is chosen, the worker still runs, but it gets a null
        // container.
        Assert.Null(seen);

        // Player Two is given no device; player One gets one.
        Assert.Null(AskForDevice(PlayerIndex.Two));
        Assert.NotNull(AskForDevice(PlayerIndex.One));
        Assert.True(StorageManager.Instance.PlayerStorageDeviceReady(PlayerIndex.One));

        ran = false;
        StorageManager.Instance.Post(PlayerIndex.One, worker, null);
        TestGame.StepUntil(() => ran);
        Assert.IsAssignableFrom<IPlayerStorageFile>(seen);
    }

    [Fact]
    public void GameManagerHandsBackTheGameItWasGivenUntilCleared()
    {
        GameManager.SetMainPlayer(PlayerIndex.One);
        var setup = new WhiteNoiseGameSetup(GameManager.MainPlayerIndex.Value);
        GameManager.SetSetup(setup);
        // A current game exists only after StartGame and PrepareNextRound.
        GameManager.StartGame();
        GameManager.PrepareNextRound();

        Assert.Same(setup, GameManager.CurrentSetup);
        Assert.Equal((int)Logic.Mode.GameMode.WhiteNoise, GameManager.CurrentSetup.GameMode);
        WhiteNoisePersistentGameData data;
        Assert.True(GameManager.TryGetPersistentData(out data));
        Assert.Same(setup, data.Setup);
        Assert.Same(data, GameManager.GetCurrentGame<WhiteNoiseGameData>().PersistentData);

        GameManager.Clear();
        Assert.Null(GameManager.CurrentSetup);
        Assert.Null(GameManager.GetPersistentData<WhiteNoisePersistentGameData>());
        // Clear drops the setup, the persistent data and the current game, but keeps the main
        // player index.
        Assert.Throws<InvalidOperationException>(() => GameManager.GetCurrentGame<WhiteNoiseGameData>());
        Assert.Equal(PlayerIndex.One, GameManager.MainPlayerIndex);
    }

    [Fact]
    public void GameConfigSavedWithChangesReadsThemBackInAFreshLoad()
    {
        TestGame.StartPlatform();
        SteamNetworkInterface.Init();
        StorageManager.Instance.AskForStorageDevice(PlayerIndex.One, null);
        GameConfig.InitInstance(PlayerIndex.One);
        TestGame.StepUntil(() => GameConfig.Initialized);
        // 0.5 is the default when nothing has been saved yet.
        Assert.Equal(0.5f, GameConfig.GameConfigSection.MouseSensitivity);

        GameConfig.GameConfigSection.MouseSensitivity = 0.75f;
        GameConfig.GameConfigSection.SelectedLevelId = "level_2";
        GameConfig.SoundConfig.MusicVolume = 0.25f;
        // There is no explicit save call here; the fresh instance must still find the changed
        // values in storage.
        GameConfig.ClearInstance();
        GameConfig.InitInstance(PlayerIndex.One);
        TestGame.StepUntil(() => GameConfig.Initialized);

        Assert.Equal(0.75f, GameConfig.GameConfigSection.MouseSensitivity);
        Assert.Equal("level_2", GameConfig.GameConfigSection.SelectedLevelId);
        Assert.Equal(0.25f, GameConfig.MusicVolume);
        // SoundVolume was never touched, so it keeps its default of 0.8.
        Assert.Equal(0.8f, GameConfig.SoundVolume);
        GameConfig.ClearInstance();
    }

    [Theory]
    [InlineData(null)]
    [InlineData("<Config><Sound><SoundVolume>0.1")]
    public void GlobalConfigWithoutAReadableFileTakesTheDefaults(string fileText)
    {
        TestGame.StartPlatform();
        if (fileText != null)
        {
            // A cut-off XML file in the storage root stands for an unreadable config.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("STEAM_STORAGE_DIR"), "global_config.xml"), fileText);
        }
        // These values are set in memory before loading, so the defaults must overwrite them.
        GlobalConfig.Instance.FilmGrain = false;
        GlobalConfig.Instance.AmbientOcclusion = AmbientOcclusionLevel.High;
        GlobalConfig.SoundConfig.SoundVolume = 0.1f;

        bool loaded = false;
        GlobalConfig.LoadConfig(() => loaded = true);
        // Loading completes over frames and reports through the callback.
        TestGame.StepUntil(() => loaded);

        Assert.True(GlobalConfig.Instance.FilmGrain);
        Assert.True(GlobalConfig.Instance.Antialiasing);
        Assert.Equal(AmbientOcclusionLevel.Low, GlobalConfig.Instance.AmbientOcclusion);
        Assert.Equal(0.8f, GlobalConfig.SoundVolume);
        Assert.Equal(0.5f, GlobalConfig.MusicVolume);
    }

    private static IStorageDevice AskForDevice(PlayerIndex who)
    {
        IStorageDevice given = null;
        // The callback has to run before AskForStorageDevice returns, and it must report the
        // player that was asked about.
        PlayerIndex answered = (PlayerIndex)(-1);
        Assert.True(StorageManager.Instance.AskForStorageDevice(who, (device, player) =>
        {
            given = device;
            answered = player;
        }));
        Assert.Equal(who, answered);
        return given;
    }
}
