// Stage test helper, end of match: a solo monster game against four bot survivors, set up as the
// solo menus leave it and loaded by StageLoader into the Stage scene, then the end-game screens.
using System.Collections.Generic;
using System.Linq;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Steam;
using Lorrevia.Game.Storage;
using Lorrevia.GameUtils.Mode;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;

public static partial class StageScene
{
    public static LevelDefinition EndGameLevel;
    public static MonsterClothingDefinition EndGameMonsterSkin;

    private static readonly Dictionary<LandmarkGoalSpawns, int> EndGameSpawnsPerGoal = new Dictionary<LandmarkGoalSpawns, int>
    {
        { LandmarkGoalSpawns.Tape, 2 }, { LandmarkGoalSpawns.Books, 6 }, { LandmarkGoalSpawns.BreakEgg, 1 },
        { LandmarkGoalSpawns.CombinationLock_Lock, 1 }, { LandmarkGoalSpawns.CombinationLock_Button, 6 },
        { LandmarkGoalSpawns.Ritual_Item, 9 }, { LandmarkGoalSpawns.Ritual_Portal, 1 },
    };

    /// <summary>
    /// Boots the game, signs player One's profile in, picks a monster game on the level (as
    /// SinglePlayerSelectTeam and the level, monster and totem pickers do) and runs
    /// StartSinglePlayerGame; returns the stage once it plays.
    /// </summary>
    public static StageScript StartEndGameMatch(string levelId)
    {
        // No profile of an earlier test stays signed in; its last saves go to its own storage.
        Config.GameConfig.ClearInstance();
        GameStats.ClearInstance();
        PlayerProgressManager.ClearInstance();
        // GameInit as the boot scene makes it (it stays GameInit.Instance for the process), then a fresh platform.
        SteamPlatformInterface platform = TestGame.StartPlatform();
        if (GameInit.Instance == null)
        {
            TestGame.Stop();
            EndGamePrefab("GoogleAnalytics").AddComponent<GoogleAnalyticsV4>();
            new GameObject("GameInit").AddComponent<GameInit>();
            platform = TestGame.StartPlatform();
        }
        platform.InitStatManager();
        platform.InitAwardManager();
        platform.InitDLCManager();
        new GameObject("GoogleAnalytics").AddComponent<GoogleAnalyticsV4>();
        AudioMixer mixer = new AudioMixer();
        EngineLoop.RegisterScene("MainMenu", () => EndGameMenuRoot().AddComponent<MenuScreenScript>());
        EngineLoop.RegisterScene("Stage", () =>
        {
            GameObject stage = new GameObject("Stage");
            stage.AddComponent<StageScript>().Mixer = mixer;
            EndGamePart(stage, "Pathfinding").AddComponent<AstarPath>();
        });
        EndGameAssets(levelId);
        EngineLoop.BuildScene(() => EndGameMenuRoot());
        TestGame.Step();
        StorageManager.Instance.AskForStorageDevice(PlayerIndex.One, null);

        // What PressAToStart.PlayerChosen does for the signed-in player.
        GameManager.Clear();
        GameManager.SetMainPlayer(PlayerIndex.One);
        Config.GameConfig.InitInstance(PlayerIndex.One);
        GameStats.InitInstance(PlayerIndex.One);
        PlayerProgressManager.InitInstance(PlayerIndex.One);
        TestGame.StepUntil(() => Config.GameConfig.Initialized && GameStats.Initialized && PlayerProgressManager.Initialized);

        // The solo button, then the team, level, monster and totem pickers.
        GameManager.SetSetup(new WhiteNoiseGameSetup(PlayerIndex.One));
        GameManager.StartGame();
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        data.SetSinglePlayerTeam(Teams.Monster);
        data.SetSinglePlayerLevel(EndGameLevel);
        data.SetSinglePlayerMonster(EndGameMonsterSkin);
        data.SetSinglePlayerTotem(Resources.Load<TotemDefinition>("Characters/Totems/Stone"));
        SinglePlayerCharacterHandler.StartSinglePlayerGame();
        TestGame.StepUntil(() => StageScript.Instance != null && StageScript.Instance.State == StageScript.StageState.Playing, 1800);
        return StageScript.Instance;
    }

    /// <summary>
    /// Runs the ending after EndStage until StageLoader has loaded the MainMenu scene and its
    /// MenuScreenScript has opened the end-game panel, whose Replay starts the replay.
    /// </summary>
    public static void FinishEndGameMatch()
    {
        TestGame.StepUntil(() => StageLoader.LoadSection == StageLoader.Sections.EndGame, 3000);
        TestGame.StepUntil(() => UnityEngine.Object.FindObjectsOfType<Replay>().Length > 0, 300);
    }

    private static GameObject EndGameMenuRoot()
    {
        GameObject camera = new GameObject("UICamera");
        camera.AddComponent<Camera>();
        camera.AddComponent<UICamera>();
        GameObject root = new GameObject("UI Root");
        root.AddComponent<PanelManager>();
        return root;
    }

    private static GameObject EndGamePart(GameObject parent, string name, Vector3 position = default(Vector3))
    {
        GameObject part = EngineLoop.NewPrefab(name);
        part.transform.parent = parent == null ? null : parent.transform;
        part.transform.position = position;
        return part;
    }

    private static GameObject EndGamePrefab(string path)
    {
        GameObject prefab = EngineLoop.NewPrefab(path.Substring(path.LastIndexOf('/') + 1));
        EngineLoop.RegisterResource(path, prefab);
        return prefab;
    }

    private static T EndGameAsset<T>(string path) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = path.Substring(path.LastIndexOf('/') + 1);
        EngineLoop.RegisterResource(path, asset);
        return asset;
    }

    /// <summary>
    /// What the project's Resources hold for this match: the texts, the level, the characters and
    /// their prefabs, the items, the stage's UI and cameras.
    /// </summary>
    private static void EndGameAssets(string levelId)
    {
        Localization.LoadCSV("KEY,English\nUnlockSurvivor,New survivor: {0}\nCleoName,Cleo\nDoraName,Dora\nEveName,Eve\n");
        Localization.language = "English";

        // Bodies with the bones the characters look up, and the voices the replay plays.
        string[] bones = { "Head", "RightHand", "LeftHand", "Chest", "LeftKnee", "RightKnee" };
        BoneNameDefinition boneNames = EndGameAsset<BoneNameDefinition>("BoneNames");
        boneNames.BoneNameList = bones.Select(bone => new BoneNameDefinition.BoneName { BoneId = bone, BoneNames = new[] { "Bip " + bone } }).ToArray();
        string[] characters = { "Ada", "Bea", "Cid", "Dan", "Cleo", "Dora", "Eve", "Monster" };
        foreach (string id in characters)
        {
            ClothingDefinition clothing;
            if (id == "Monster")
            {
                MonsterDefinition monster = EndGameAsset<MonsterDefinition>("Characters/Bodies/Monster");
                monster.Perks = new MonsterPerk[0];
                monster.Powers = new[] { MonsterPowers.Decoy, MonsterPowers.SpeedBoost, MonsterPowers.Scream, MonsterPowers.Track };
                clothing = EndGameMonsterSkin = EndGameAsset<MonsterClothingDefinition>("Characters/Clothings/MonsterSkin");
            }
            else
            {
                // Four free survivors for the bots, Cleo at level 2, Dora at level 2 in a DLC, Eve at level 7.
                SurvivorDefinition survivor = EndGameAsset<SurvivorDefinition>("Characters/Bodies/" + id);
                survivor.Perks = new SurvivorPerk[0];
                survivor.RequiredPlayerLevel = id == "Eve" ? 7 : id.Length == 4 ? 2 : 0;
                survivor.RequiredDLC = id == "Dora" ? "999999" : null;
                clothing = EndGameAsset<SurvivorClothingDefinition>("Characters/Clothings/" + id + "Coat");
            }
            clothing.CharacterId = id;
            ClothingResources resources = EndGameAsset<ClothingResources>(CharacterManager.CLOTHINGRESOURCES_PATH + id + "/" + clothing.name);
            resources.Prefab = EndGamePart(null, id + "Body");
            resources.Prefab.AddComponent<Animator>();
            resources.Prefab.AddComponent<SurvivorAnimation>();
            resources.Prefab.AddComponent<FullBodyBipedIK>();
            resources.Prefab.AddComponent<GrounderFBBIK>();
            GameObject hips = EndGamePart(resources.Prefab, "Bip Hips");
            foreach (string bone in bones)
            {
                EndGamePart(hips, "Bip " + bone);
            }
            resources.VoicePack = EndGamePart(null, id + "Voice");
            resources.VoicePack.AddComponent<AudioSource>();
            if (id == "Monster")
            {
                MonsterSounds voice = resources.VoicePack.AddComponent<MonsterSounds>();
                voice.RoamingSounds = voice.DizzySounds = voice.InvisibleSounds = new AudioClip[0];
                voice.StunLoop = resources.VoicePack.GetComponent<AudioSource>();
            }
            else
            {
                SurvivorSounds voice = resources.VoicePack.AddComponent<SurvivorSounds>();
                voice.Cough = voice.Strangled = voice.Scream = voice.Shout = voice.GhostShout = voice.Pickup = voice.Emote = voice.GhostEmote = voice.Contextual = new AudioClip[0];
            }
        }
        EndGameAsset<MonsterPowerSounds>(MonsterPowerSounds.ResourcePath);
        EndGameAsset<FlashlightDefinition>("Characters/Flashlights/Torch").ColorVariations = 1;
        FlashlightResources torch = EndGameAsset<FlashlightResources>("Characters/FlashlightResources/Torch");
        torch.Prefab = EndGamePart(null, "TorchModel");
        torch.Prefab.AddComponent<FlashlightScript>();
        EndGamePart(torch.Prefab, "Beam").AddComponent<Light>();
        torch.ColorVariations = new[] { new Material(Shader.Find("Standard")) };
        TotemDefinition totem = EndGameAsset<TotemDefinition>("Characters/Totems/Stone");
        totem.Perks = new TotemPerk[0];
        totem.ColorVariations = 1;
        foreach (string path in new[] { "Characters/PlayerLocal", "Characters/PlayerBot", "Characters/MonsterLocal", "Characters/MonsterBot" })
        {
            GameObject character = EndGamePrefab(path);
            character.AddComponent<CharacterController>();
            character.AddComponent<MilkFirstPersonController>();
            MilkFirstPersonCamera view = character.AddComponent<MilkFirstPersonCamera>();
            view.Camera = EndGamePart(character, "Camera").AddComponent<Camera>();
            view.PitchLimits = new MilkFirstPersonCamera.PitchLimitsModule();
            view.HeadOffset = new MilkFirstPersonCamera.HeadOffsetModule();
            view.FovKick = new MilkFirstPersonCamera.FovKickModule();
            view.StrafeRoll = new MilkFirstPersonCamera.StrafeRollModule();
            view.AirPitch = new MilkFirstPersonCamera.AirPitchModule();
            view.ViewBob = new MilkFirstPersonCamera.ViewBobModule();
            bool local = path.EndsWith("Local"), survivor = path.Contains("Player");
            if (local)
            {
                character.AddComponent<WhiteNoiseLocalFirstPersonInput>();
                character.AddComponent<LocalEntityMovement>();
            }
            else
            {
                character.AddComponent<WhiteNoiseBotFirstPersonInput>();
                character.AddComponent<Seeker>();
                if (survivor)
                {
                    character.AddComponent<SurvivorBotEntityMovement>();
                }
                else
                {
                    character.AddComponent<MonsterBotEntityMovement>();
                }
            }
            if (survivor)
            {
                character.AddComponent<SurvivorController>();
                EndGamePart(character, "AliveLight").AddComponent<Light>();
                EndGamePart(character, "GhostLight").AddComponent<Light>();
                EndGamePart(EndGamePart(character, "Hand_ItemSlot"), "ItemRoot");
            }
            else
            {
                character.AddComponent<MonsterController>();
            }
            CharacterBody body = character.AddComponent<CharacterBody>();
            body.RightHandIK = EndGamePart(character, "RightHandIK");
            body.LeftHandIK = EndGamePart(character, "LeftHandIK");
            body.LookAtIK = EndGamePart(character, "LookAtIK");
            body.InteractionNode = EndGamePart(character, "InteractionNode");
        }

        // The level: goal groups (8 landmark ones), a player spawn group, monster spawns and battery spots.
        EndGameLevel = EndGameAsset<LevelDefinition>("Levels/" + levelId);
        EndGameLevel.Id = levelId;
        EndGameLevel.BatterySpawnCount = 2;
        EndGameLevel.ReplayCenter = new Vector3(0, 0, 100);
        EndGameLevel.ReplaySize = new Vector2(400, 400);
        EndGameLevel.TotemSpawns = new LevelDefinition.SpawnPoint[0];
        GameObject level = EndGamePart(null, levelId + "Level");
        EndGameAsset<LevelResources>("LevelResources/" + levelId).Prefab = level.AddComponent<LevelScript>();
        EndGameLevel.GoalSpawnGroups = new LevelDefinition.GoalSpawnGroup[13];
        for (int g = 0; g < 13; g++)
        {
            var group = new LevelDefinition.GoalSpawnGroup { IsLandmark = g < 8, GoalSpawns = new LevelDefinition.SpawnGroup[(int)LandmarkGoalSpawns.Count] };
            GameObject groupObject = EndGamePart(level, "Group" + g);
            groupObject.AddComponent<TapeGroupDefinition>();
            foreach (KeyValuePair<LandmarkGoalSpawns, int> kind in EndGameSpawnsPerGoal)
            {
                Vector3[] spots = new Vector3[kind.Value];
                for (int i = 0; i < spots.Length; i++)
                {
                    spots[i] = new Vector3(g * 100 + i * 5, 0, 300 + (int)kind.Key * 8);
                    if (kind.Key == LandmarkGoalSpawns.Tape)
                    {
                        EndGamePart(groupObject, "Tape" + i, spots[i]).AddComponent<GoalSpawnDefinition>();
                    }
                }
                group.GoalSpawns[(int)kind.Key] = new LevelDefinition.SpawnGroup { Spawns = spots };
            }
            EndGameLevel.GoalSpawnGroups[g] = group;
        }
        GameObject players = EndGamePart(level, "PlayerSpawns");
        players.AddComponent<PlayerSpawnPointGroupDefinition>();
        Vector3[] playerSpots = new Vector3[4];
        for (int i = 0; i < 4; i++)
        {
            playerSpots[i] = new Vector3(i * 2, 0, -50);
            EndGamePart(players, "Spawn" + i, playerSpots[i]).AddComponent<SpawnPointDefinition>();
        }
        EndGameLevel.PlayerSpawnGroups = new[] { new LevelDefinition.SpawnGroup { Spawns = playerSpots } };
        EndGameLevel.MonsterSpawns = new[] { new Vector3(0, 0, 0) };
        EndGamePart(level, "MonsterSpawn0").AddComponent<MonsterSpawnPointDefinition>();
        EndGameLevel.BatterySpawns = new LevelDefinition.SpawnPoint[24];
        for (int i = 0; i < 24; i++)
        {
            Vector3 spot = new Vector3(-300 + i * 6, 0, -300);
            EndGameLevel.BatterySpawns[i] = new LevelDefinition.SpawnPoint(spot, Quaternion.identity);
            EndGamePart(level, "BatterySpawn" + i, spot).AddComponent<BatterySpawnDefinition>();
        }
        LevelDefinitionManager.RefreshCollection();
        CharacterManager.RefreshCollection();

        // Items the stage places, the stage's UI and cameras.
        foreach (string item in new[] { "Items/Tape", "Items/Survivor/Battery", "Items/Survivor/Medkit", "Items/Survivor/Transmitter", "Items/Survivor/Painkillers", "Items/Survivor/Bait", "Items/Survivor/Incense", "Items/Survivor/Flashbang", "Items/Survivor/EnergyBar" })
        {
            GameObject prefab = EndGamePrefab(item);
            EndGamePart(prefab, "Mesh").AddComponent<MeshRenderer>();
            GameObject sound = EndGamePart(prefab, "Audio");
            sound.AddComponent<AudioSource>();
            sound.AddComponent<AudioLoopHelper>();
            EndGamePart(prefab, "Light").AddComponent<Light>();
        }
        foreach (string effect in new[] { "FX/SurvivorCaught", "FX/BatterySabotaged", "FX/MonsterTeleport" })
        {
            EndGamePrefab(effect).AddComponent<ParticleSystem>();
        }
        // The end-game panels: the replay with its map, then the progress screen.
        GameObject replay = EndGamePrefab("UI/Menu/EndGame");
        replay.AddComponent<UIPanel>();
        replay.AddComponent<Replay>().StatsGrid = EndGamePart(replay, "Stats").AddComponent<UIGrid>();
        UITexture map = EndGamePart(replay, "EndGameTexture").AddComponent<UITexture>();
        map.width = 400;
        map.height = 400;
        EndGamePart(map.gameObject, "TimeLabel").AddComponent<UILabel>();
        EndGamePart(map.gameObject, "ResultLabel").AddComponent<UILabel>();
        GameObject scene = EndGamePrefab("Replay/ReplayScene");
        scene.AddComponent<EndGameReplay>();
        EndGamePart(scene, "Camera").AddComponent<Camera>().orthographic = true;
        GameObject replayCharacter = EndGamePrefab("Replay/Character");
        replayCharacter.AddComponent<CharacterReplay>();
        EndGamePart(replayCharacter, "Marker").AddComponent<MeshRenderer>();
        EndGamePrefab("Replay/Icon").AddComponent<UITexture>();
        GameObject marker = EndGamePrefab("Replay/Marker");
        marker.AddComponent<UISprite>();
        marker.AddComponent<TweenScale>();
        GameObject progress = EndGamePrefab("UI/Menu/EndGameProgress");
        progress.AddComponent<UIPanel>();
        EndGameProgress screen = progress.AddComponent<EndGameProgress>();
        screen.LevelNumber = EndGamePart(progress, "LevelNumber").AddComponent<UILabel>();
        screen.LevelProgress = EndGamePart(progress, "LevelBar").AddComponent<UISprite>();
        screen.EventsLabel = EndGamePart(progress, "Events").AddComponent<UILabel>();
        screen.UnlockLabel = EndGamePart(progress, "Unlocks").AddComponent<UILabel>();
        GameObject hud = EndGamePrefab("UI/HUD/UI Root");
        hud.AddComponent<PanelManager>();
        EndGamePart(hud, "HUD Camera").AddComponent<Camera>().gameObject.AddComponent<UICamera>();
        EndGamePrefab("UI/HUD/Game").AddComponent<UIPanel>();
        EndGamePrefab("UI/HUD/WaitingForPlayers").AddComponent<UIPanel>();
        EndGamePrefab("UI/Menu/Loading").AddComponent<StageLoader>();
        GameObject intro = EndGamePrefab("LevelIntroCamera");
        intro.AddComponent<Camera>();
        EndGamePart(intro, "IntroLight").AddComponent<Light>();
        intro.AddComponent<LevelIntroCamera>().Duration = 1f;
        EndGamePrefab("GameOverCamera").AddComponent<Camera>();
    }
}
