// Test helper: what the boot, menu and Stage scenes and their assets hold for a solo game as the monster
// against survivor bots (monster, perks, HUD, pause and photo mode tests).
using System;
using System.Collections.Generic;
using Logic.Mode;
using Logic.Perks;
using Logic.Perks.Monster;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

public static partial class StageScene
{
    /// <summary>A key the player holds: added to the local player's input group, as a bound key is.</summary>
    public sealed class MonsterTestKey : IInput
    {
        public bool Held;

        public InputType Type
        {
            get { return InputType.Button; }
        }

        public bool ButtonValue
        {
            get { return Held; }
        }

        public Vector2 Axis2Value
        {
            get { return Vector2.zero; }
        }
    }

    private static GameObject MonsterTestPart(GameObject parent, string name, params Type[] components)
    {
        GameObject part = EngineLoop.NewPrefab(name);
        if (parent != null)
        {
            part.transform.parent = parent.transform;
        }
        foreach (Type type in components)
        {
            typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(part, null);
        }
        return part;
    }

    /// <summary>A placeholder of art: a mesh with its material and a particle system.</summary>
    private static GameObject MonsterTestArt(GameObject parent, string name)
    {
        GameObject art = MonsterTestPart(parent, name, typeof(MeshRenderer), typeof(ParticleSystem));
        art.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
        return art;
    }

    private static GameObject MonsterTestPrefab(string path, params Type[] components)
    {
        GameObject prefab = MonsterTestPart(null, path.Substring(path.LastIndexOf('/') + 1), components);
        EngineLoop.RegisterResource(path, prefab);
        return prefab;
    }

    private static T MonsterTestAsset<T>(string path) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = path.Substring(path.LastIndexOf('/') + 1);
        EngineLoop.RegisterResource(path, asset);
        return asset;
    }

    /// <summary>
    /// Boots the game to the main menu with player One's profile, starts a solo game as the monster
    /// "Stalker" (powers SpeedBoost, Invisible, Scream, Decoy; perk: one more life for survivors)
    /// against four survivor bots ("Runner" has the Athlete perk: noise x0.5, tiredness x0.8), and
    /// runs the Stage scene until it plays.
    /// </summary>
    public static StageScript StartMonsterTestStage()
    {
        // GameInit as the boot scene makes it (its first start brings the game up for the process), then a fresh
        // platform with what GameInit brings up on it, and the boot object kept across scenes, which reads input.
        AudioMixer mixer = new AudioMixer();
        TestGame.StartPlatform();
        if (GameInit.Instance == null)
        {
            TestGame.Stop();
            MonsterTestPrefab("GoogleAnalytics", typeof(GoogleAnalyticsV4)).SetActive(false);
            new GameObject("GameInit").AddComponent<GameInit>();
            TestGame.StartPlatform();
        }
        new GameObject("GameInit").AddComponent<GameInit>();
        PlatformInterface.Instance.InitStatManager();
        PlatformInterface.Instance.InitAwardManager();
        PlatformInterface.Instance.InitDLCManager();
        GameControllerManager.Init();
        LevelDefinition level = MonsterTestLevel();
        MonsterClothingDefinition monster;
        TotemDefinition totem;
        MonsterTestCharacters(out monster, out totem);
        MonsterTestHud();
        // The game reads its catalogue of characters once, on first use: read it from these assets.
        CharacterManager.RefreshCollection();
        EngineLoop.RegisterScene("MainMenu", () =>
        {
            new GameObject("UICamera").AddComponent<Camera>().gameObject.AddComponent<UICamera>();
            new GameObject("UI Root").AddComponent<PanelManager>().gameObject.AddComponent<MenuScreenScript>();
        });
        EngineLoop.RegisterScene("LoadStage", () => new GameObject("StageLoader").AddComponent<StageLoader>());
        EngineLoop.RegisterScene("Stage", () =>
        {
            new GameObject("Level Camera").AddComponent<Camera>().gameObject.tag = "MainCamera";
            GameObject stage = new GameObject("Stage");
            stage.AddComponent<StageScript>().Mixer = mixer;
            GameObject pathfinding = new GameObject("Pathfinding");
            pathfinding.transform.parent = stage.transform;
            pathfinding.AddComponent<AstarPath>();
        });
        SceneManager.LoadScene("MainMenu");
        TestGame.StepUntil(() => PanelManager.Instance != null);
        // What the title screen does for the player who pressed start.
        GameManager.SetMainPlayer(PlayerIndex.One);
        Config.GameConfig.InitInstance(PlayerIndex.One);
        GameStats.InitInstance(PlayerIndex.One);
        PlayerProgressManager.InitInstance(PlayerIndex.One);
        TestGame.StepUntil(() => Config.GameConfig.Initialized && PlayerProgressManager.Initialized && GameStats.Initialized);
        // What the solo menu's team, level, character, flashlight and totem pickers store.
        GameManager.SetSetup(new WhiteNoiseGameSetup(PlayerIndex.One));
        GameManager.StartGame();
        var data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        data.SetSinglePlayerTeam(Teams.Monster);
        data.SetSinglePlayerLevel(level);
        data.SetSinglePlayerMonster(monster);
        data.SetSinglePlayerTotem(totem, 0);
        SinglePlayerCharacterHandler.StartSinglePlayerGame();
        TestGame.Step(2);
        // The loading panel's animation event.
        UnityEngine.Object.FindObjectsOfType<IntroLoadScript>()[0].OnIntroFinished();
        TestGame.StepUntil(() => StageScript.Instance != null && StageScript.Instance.State == StageScript.StageState.Playing, 1500);
        return StageScript.Instance;
    }

    /// <summary>A flat level: 12 goal groups with every goal kind, 4 survivor spawns, 2 monster spawns,
    /// 60 battery and 6 totem spawns and a finale group; the goal and item prefabs it places.</summary>
    private static LevelDefinition MonsterTestLevel()
    {
        LevelDefinition level = MonsterTestAsset<LevelDefinition>("Levels/TestLevel");
        level.Id = "TestLevel";
        GameObject prefab = MonsterTestPrefab("LevelPrefabs/TestLevel", typeof(LevelScript));
        level.GoalSpawnGroups = new LevelDefinition.GoalSpawnGroup[12];
        for (int g = 0; g < level.GoalSpawnGroups.Length; g++)
        {
            GameObject group = MonsterTestPart(prefab, "Goals" + g, typeof(TapeGroupDefinition));
            group.GetComponent<TapeGroupDefinition>().IsLandmark = g % 2 == 0;
            var spawns = new LevelDefinition.SpawnGroup[(int)LandmarkGoalSpawns.Count];
            for (int kind = 0; kind < spawns.Length; kind++)
            {
                spawns[kind] = new LevelDefinition.SpawnGroup { Spawns = new Vector3[6] };
                for (int i = 0; i < 6; i++)
                {
                    spawns[kind].Spawns[i] = new Vector3(-90 + g * 15, 0, 60 + kind * 3 + i * 0.5f);
                    GameObject marker = MonsterTestPart(group, "Goal" + kind + "_" + i, typeof(GoalSpawnDefinition));
                    marker.transform.localPosition = spawns[kind].Spawns[i];
                    marker.GetComponent<GoalSpawnDefinition>().Goal = (LandmarkGoalSpawns)kind;
                }
            }
            level.GoalSpawnGroups[g] = new LevelDefinition.GoalSpawnGroup { IsLandmark = g % 2 == 0, GoalSpawns = spawns };
        }
        GameObject players = MonsterTestPart(prefab, "PlayerSpawns", typeof(PlayerSpawnPointGroupDefinition));
        var playerSpawns = new Vector3[4];
        for (int i = 0; i < playerSpawns.Length; i++)
        {
            playerSpawns[i] = new Vector3(i * 2, 0, -40);
            MonsterTestPart(players, "Spawn" + i, typeof(SpawnPointDefinition)).transform.localPosition = playerSpawns[i];
        }
        level.PlayerSpawnGroups = new[] { new LevelDefinition.SpawnGroup { Spawns = playerSpawns } };
        level.MonsterSpawns = new[] { new Vector3(0, 0, 10), new Vector3(30, 0, 0) };
        foreach (Vector3 spawn in level.MonsterSpawns)
        {
            MonsterTestPart(prefab, "MonsterSpawn", typeof(MonsterSpawnPointDefinition)).transform.localPosition = spawn;
        }
        var batteries = new List<LevelDefinition.SpawnPoint>();
        for (int i = 0; i < 60; i++)
        {
            batteries.Add(new LevelDefinition.SpawnPoint(new Vector3(-75 + (i % 10) * 5, 0, -20 + (i / 10) * 5), Quaternion.identity));
            MonsterTestPart(prefab, "Battery" + i, typeof(BatterySpawnDefinition)).transform.localPosition = batteries[i].Point;
        }
        level.BatterySpawns = batteries.ToArray();
        var totems = new List<LevelDefinition.SpawnPoint>();
        for (int i = 0; i < 6; i++)
        {
            totems.Add(new LevelDefinition.SpawnPoint(new Vector3(20 + i * 8, 0, -30), Quaternion.identity));
        }
        level.TotemSpawns = totems.ToArray();
        level.FinaleSpawnGroups = new[] { new LevelDefinition.FinaleGroup { Spawns = new[] { new Vector3(50, 0, 50), new Vector3(55, 0, 50), new Vector3(60, 0, 50), new Vector3(65, 0, 50) }, PortalSpawn = new Vector3(70, 0, 70) } };
        MonsterTestAsset<LevelResources>("LevelResources/TestLevel").Prefab = prefab.GetComponent<LevelScript>();

        foreach (string path in new[] { LevelScript.TapePath, LevelScript.BookPath, LevelScript.EggPath, LevelScript.CombinationLock_LockPath,
            LevelScript.CombinationLock_ButtonPath, LevelScript.Ritual_ItemPath, LevelScript.Ritual_PentagramPath, LevelScript.BatteryPath,
            LevelScript.MedkitResourcePath, LevelScript.TransmitterResourcePath, LevelScript.PainkillersResourcePath, LevelScript.BaitResourcePath,
            LevelScript.IncenseResourcePath, LevelScript.FlashbangResourcePath, LevelScript.EnergyBarResourcePath })
        {
            GameObject item = MonsterTestPrefab(path, typeof(Collider), typeof(AudioSource));
            MonsterTestArt(item, "Model");
            MonsterTestPart(item, "Loop", typeof(AudioSource), typeof(AudioLoopHelper));
            MonsterTestPart(item, "Light", typeof(Light));
        }
        GameObject lockPrefab = Resources.Load<GameObject>(LevelScript.CombinationLock_LockPath);
        CombinationLockInstance combinationLock = lockPrefab.AddComponent<CombinationLockInstance>();
        combinationLock.Glyphs = new List<MeshRenderer>();
        for (int i = 0; i < 6; i++)
        {
            combinationLock.Glyphs.Add(MonsterTestArt(lockPrefab, "Glyph" + i).GetComponent<MeshRenderer>());
        }
        combinationLock.FinalGlyph = MonsterTestArt(lockPrefab, "FinalGlyph");
        combinationLock.MainLockMesh = combinationLock.FinalGlyph.GetComponent<MeshRenderer>();
        combinationLock.VfxUnlocked = MonsterTestArt(lockPrefab, "VfxUnlocked");
        GameObject buttonPrefab = Resources.Load<GameObject>(LevelScript.CombinationLock_ButtonPath);
        buttonPrefab.AddComponent<CombinationLockButtonInstance>().Glyph = MonsterTestArt(buttonPrefab, "Glyph");
        Resources.Load<GameObject>(LevelScript.Ritual_ItemPath).AddComponent<RitualItemInstance>();
        GameObject pentagramPrefab = Resources.Load<GameObject>(LevelScript.Ritual_PentagramPath);
        RitualPentagramInstance pentagram = pentagramPrefab.AddComponent<RitualPentagramInstance>();
        pentagram.ActiveFX = MonsterTestArt(pentagramPrefab, "ActiveFX");
        pentagram.InteractionFX = MonsterTestArt(pentagramPrefab, "InteractionFX");
        pentagram.ReadyFX = MonsterTestArt(pentagramPrefab, "ReadyFX");
        pentagram.ProgressSound = MonsterTestArt(pentagramPrefab, "ProgressSound");
        pentagram.RitualItems = new GameObject[6];
        for (int i = 0; i < 6; i++)
        {
            pentagram.RitualItems[i] = MonsterTestArt(pentagramPrefab, "RitualItem" + i);
        }
        MonsterTestPart(MonsterTestPrefab("LevelIntroCamera", typeof(Camera), typeof(LevelIntroCamera)), "Light", typeof(Light));
        return level;
    }

    private static void MonsterTestCharacters(out MonsterClothingDefinition monster, out TotemDefinition totem)
    {
        Athlete athlete = ScriptableObject.CreateInstance<Athlete>();
        athlete.Id = "Athlete";
        athlete.Multiplier = 0.5f;
        athlete.TirednessMultiplier = 0.8f;
        ModifySurvivorLives lives = ScriptableObject.CreateInstance<ModifySurvivorLives>();
        lives.Id = "ExtraSurvivorLife";
        lives.Value = 1;
        MonsterDefinition stalker = MonsterTestAsset<MonsterDefinition>(CharacterManager.CHARACTERS_PATH + "Stalker");
        stalker.Powers = new[] { MonsterPowers.SpeedBoost, MonsterPowers.Invisible, MonsterPowers.Scream, MonsterPowers.Decoy };
        stalker.Perks = new MonsterPerk[] { lives };
        monster = MonsterTestAsset<MonsterClothingDefinition>(CharacterManager.CLOTHING_PATH + "Stalker_Default");
        monster.CharacterId = "Stalker";
        var clothings = new List<ClothingDefinition> { monster };
        foreach (string id in new[] { "Runner", "Walker", "Climber", "Sleeper" })
        {
            MonsterTestAsset<SurvivorDefinition>(CharacterManager.CHARACTERS_PATH + id).Perks = id == "Runner" ? new SurvivorPerk[] { athlete } : new SurvivorPerk[0];
            SurvivorClothingDefinition clothing = MonsterTestAsset<SurvivorClothingDefinition>(CharacterManager.CLOTHING_PATH + id + "_Default");
            clothing.CharacterId = id;
            clothings.Add(clothing);
        }
        foreach (ClothingDefinition clothing in clothings)
        {
            GameObject body = MonsterTestPart(null, clothing.name + "_Body", typeof(Animator), typeof(RootMotion.FinalIK.FullBodyBipedIK), typeof(RootMotion.FinalIK.LookAtIK));
            GameObject hips = MonsterTestPart(body, "hips");
            MonsterTestPart(hips, "head", typeof(SkinnedMeshRenderer)).transform.localPosition = new Vector3(0, 1.7f, 0);
            MonsterTestPart(hips, "hand_r").transform.localPosition = new Vector3(0.3f, 1.1f, 0.2f);
            MonsterTestAsset<ClothingResources>(CharacterManager.CLOTHINGRESOURCES_PATH + clothing.CharacterId + "/" + clothing.name).Prefab = body;
        }
        MonsterTestAsset<BoneNameDefinition>("BoneNames").BoneNameList = new[]
        {
            new BoneNameDefinition.BoneName { BoneId = "Head", BoneNames = new[] { "head" } },
            new BoneNameDefinition.BoneName { BoneId = "RightHand", BoneNames = new[] { "hand_r" } },
        };
        MonsterTestAsset<FlashlightDefinition>(CharacterManager.FLASHLIGHTS_PATH + "Flashlight1");
        FlashlightResources flashlightResources = MonsterTestAsset<FlashlightResources>(CharacterManager.FLASHLIGHTRESOURCES_PATH + "Flashlight1");
        flashlightResources.Prefab = MonsterTestPart(null, "FlashlightModel", typeof(FlashlightScript));
        MonsterTestPart(flashlightResources.Prefab, "Light", typeof(Light));
        flashlightResources.ColorVariations = new[] { new Material((Shader)null) };
        totem = MonsterTestAsset<TotemDefinition>(CharacterManager.TOTEMS_PATH + "Totem1");
        totem.Perks = new TotemPerk[0];
        TotemResources totemResources = MonsterTestAsset<TotemResources>(CharacterManager.TOTEMRESOURCES_PATH + "Totem1");
        totemResources.Prefab = MonsterTestPart(null, "TotemModel");
        Totem totemModel = totemResources.Prefab.AddComponent<Totem>();
        totemModel.SurvivorModel = MonsterTestArt(totemResources.Prefab, "SurvivorModel");
        totemModel.MonsterModel = MonsterTestArt(totemResources.Prefab, "MonsterModel");
        totemModel.DestroyFX = MonsterTestArt(totemResources.Prefab, "DestroyFX");
        totemResources.PreviewPrefab = MonsterTestPart(null, "TotemPreview", typeof(Collider));
        totemResources.ColorVariations = new[] { new Material((Shader)null) };

        MonsterTestCharacter("Characters/PlayerBot", typeof(WhiteNoiseBotFirstPersonInput), typeof(SurvivorBotEntityMovement), typeof(SurvivorController));
        MonsterTestCharacter("Characters/MonsterLocal", typeof(WhiteNoiseLocalFirstPersonInput), typeof(LocalEntityMovement), typeof(MonsterController));
    }

    private static void MonsterTestCharacter(string path, Type input, Type movement, Type controller)
    {
        GameObject character = MonsterTestPrefab(path, typeof(CharacterController), typeof(Collider), controller, typeof(Seeker), typeof(Pathfinding.FunnelModifier));
        // The player's camera with the effects photo mode switches.
        MonsterTestPart(character, "Camera", typeof(Camera), typeof(CameraEffects), typeof(UnityStandardAssets.CinematicEffects.DepthOfField), typeof(CameraDepthOfField))
            .transform.localPosition = new Vector3(0, 1.6f, 0);
        foreach (Type type in new[] { typeof(MilkFirstPersonController), typeof(MilkFirstPersonCamera), input, movement, typeof(CharacterBody) })
        {
            typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(character, null);
        }
        // What the serializer gives a prefab's scripts: their [Serializable] class fields hold instances.
        foreach (MonoBehaviour script in character.GetComponents<MonoBehaviour>())
        {
            foreach (var field in script.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                Type type = field.FieldType;
                bool shown = field.IsPublic || field.IsDefined(typeof(SerializeField), true);
                if (shown && field.GetValue(script) == null && type.IsSerializable && type.IsClass && !type.IsAbstract && !type.IsArray && !type.IsGenericType
                    && type != typeof(string) && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    field.SetValue(script, Activator.CreateInstance(type));
                }
            }
        }
        CharacterBody body = character.GetComponent<CharacterBody>();
        body.LeftHandIK = MonsterTestPart(character, "LeftHandIK");
        body.RightHandIK = MonsterTestPart(character, "RightHandIK");
        body.LookAtIK = MonsterTestPart(character, "LookAtIK");
        body.InteractionNode = MonsterTestPart(character, "InteractionNode");
        if (controller == typeof(SurvivorController))
        {
            MonsterTestPart(character, "AliveLight", typeof(Light));
            MonsterTestPart(character, "GhostLight", typeof(Light));
        }
    }

    /// <summary>The HUD (with its contextual help), the pause menu, the loading panel and the dialog.</summary>
    private static void MonsterTestHud()
    {
        MonsterTestPart(MonsterTestPrefab("UI/HUD/UI Root", typeof(UIRoot), typeof(PanelManager)), "Camera", typeof(Camera), typeof(UICamera));
        GameObject hud = MonsterTestPrefab("UI/HUD/Game", typeof(UIPanel), typeof(GameHud));
        hud.GetComponent<GameHud>().PausePrefabName = "UI/Menu/Pause";
        MonsterTestPart(hud, "ContextualHelp", typeof(UIPanel), typeof(UILabel), typeof(ContextualHelpHud));
        MonsterTestPrefab("UI/Menu/Pause", typeof(UIPanel), typeof(PauseMenu), typeof(MilkUIAutoButtonKeys));
        MonsterTestPrefab("UI/Menu/Loading", typeof(UIPanel), typeof(IntroLoadScript)).GetComponent<IntroLoadScript>().SceneName = "LoadStage";
        GameObject dialog = MonsterTestPrefab(PanelManager.DefaultDialog, typeof(UIPanel), typeof(UIMessageBoxContainer));
        MonsterTestPart(dialog, "Dialog_Title", typeof(UILabel));
        MonsterTestPart(dialog, "Dialog_Body", typeof(UILabel));
        foreach (string button in new[] { "Dialog_Ok", "Dialog_Yes", "Dialog_No" })
        {
            MonsterTestPart(MonsterTestPart(dialog, button, typeof(UIButton)), "Label", typeof(UILabel));
        }
    }
}
