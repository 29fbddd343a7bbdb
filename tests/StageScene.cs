using System;
using System.Collections.Generic;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;

/// <summary>
/// A solo game as the menu sets it up and the Stage scene and its assets hold it: a flat level
/// with goal, spawn, battery and finale markers, survivor Anna (Eve is locked), the monster
/// Wraith, their character prefabs, items, HUD and cameras.
/// </summary>
public static partial class StageScene
{
    /// <summary>A key or stick bound to one of the local player's actions.</summary>
    public sealed class SoloKey : IInput
    {
        public bool Held;
        public Vector2 Axis;

        public SoloKey(InputType type)
        {
            Type = type;
        }

        public InputType Type { get; }
        public bool ButtonValue => Held;
        public Vector2 Axis2Value => Axis;
    }

    public static readonly Vector3 SoloPlayerSpawn = new Vector3(0f, 0f, -50f);
    private static readonly Vector3 SoloMonsterSpawn = new Vector3(0f, 0f, 0f);

    /// <summary>
    /// The main menu scene with the signed-in player's profile (config, stats, progress) loaded,
    /// as PressAToStart leaves it, and every asset a solo game loads registered.
    /// </summary>
    public static PanelManager StartSoloMenu()
    {
        // The boot scene's GameInit as launched by Steam: the first in the process brings the
        // platform and analytics up itself, so a fresh platform follows; the GameInit kept then
        // only runs its frames (platform, input).
        TestGame.StartPlatform();
        TestGame.Stop();
        GameObject analytics = SoloPrefab("GoogleAnalytics");
        analytics.AddComponent<GoogleAnalyticsV4>();
        analytics.SetActive(false);
        new GameObject("GameInit").AddComponent<GameInit>();
        TestGame.StartPlatform();
        new GameObject("GameInit").AddComponent<GameInit>();
        GameGlobals.Init();
        Lorrevia.Game.Steam.Network.SteamNetworkInterface.Init();
        Lorrevia.Input.Controller.GameControllerManager.Init();
        Localization.LoadCSV("KEY,English\nRandom,Random\nItemLockedErrorTitle,Locked\n");
        Localization.language = "English";
        AudioMixer mixer = new AudioMixer();
        SoloMenuAssets();
        SoloLevel("Manor");
        SoloLevel("Random").Enabled = false;
        SoloCharacters();
        SoloItems();
        LevelDefinitionManager.RefreshCollection();
        CharacterManager.RefreshCollection();
        EngineLoop.RegisterScene("MainMenu", null);
        EngineLoop.RegisterScene("Stage", () =>
        {
            GameObject stage = new GameObject("Stage");
            stage.AddComponent<StageScript>().Mixer = mixer;
            GameObject pathfinding = new GameObject("Pathfinding");
            pathfinding.transform.parent = stage.transform;
            pathfinding.AddComponent<AstarPath>();
            GameObject camera = new GameObject("Level Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
        });
        PanelManager panels = null;
        EngineLoop.BuildScene(() =>
        {
            GameObject camera = new GameObject("UICamera");
            camera.AddComponent<Camera>();
            camera.AddComponent<UICamera>();
            panels = new GameObject("UI Root").AddComponent<PanelManager>();
            foreach (string pivot in new[] { "LevelPreviewPivot", "SurvivorPreviewPivot", "MonsterPreviewPivot", "FlashlightPreviewPivot", "TotemPreviewPivot" })
            {
                new GameObject(pivot);
            }
        });
        GameManager.Clear();
        GameManager.SetMainPlayer(PlayerIndex.One);
        Config.GameConfig.InitInstance(PlayerIndex.One);
        GameStats.InitInstance(PlayerIndex.One);
        PlayerProgressManager.InitInstance(PlayerIndex.One);
        TestGame.StepUntil(() => Config.GameConfig.Initialized && PlayerProgressManager.Initialized && GameStats.Initialized);
        return panels;
    }

    /// <summary>
    /// A solo game as survivor Anna with the Torch against the Wraith bot, set up as the pickers
    /// leave it and started by StartSinglePlayerGame; returns the stage once it has loaded.
    /// </summary>
    public static StageScript LoadSoloStage()
    {
        StartSoloMenu();
        GameManager.SetSetup(new WhiteNoiseGameSetup(PlayerIndex.One));
        GameManager.StartGame();
        var data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        data.SetSinglePlayerTeam(Teams.Survivors);
        data.SetSinglePlayerLevel(Resources.Load<LevelDefinition>("Levels/Manor"));
        data.SetSinglePlayerCharacter(Resources.Load<SurvivorClothingDefinition>("Characters/Clothings/AnnaCasual"));
        data.SetSinglePlayerFlashlight(Resources.Load<FlashlightDefinition>("Characters/Flashlights/Torch"), 0);
        data.SetSinglePlayerMonster(Resources.Load<MonsterClothingDefinition>("Characters/Clothings/WraithShroud"));
        data.SetSinglePlayerTotem(Resources.Load<TotemDefinition>("Characters/Totems/Idol"), 0);
        SinglePlayerCharacterHandler.StartSinglePlayerGame();
        TestGame.StepUntil(() => StageScript.Instance != null && StageScript.Instance.Loaded, 900);
        return StageScript.Instance;
    }

    /// <summary>
    /// The solo game of LoadSoloStage once its intro is over and it is playing, with a key bound
    /// to each of the local player's actions.
    /// </summary>
    public static StageScript StartSoloStage(out Dictionary<CharacterInput.InputActions, SoloKey> keys)
    {
        LoadSoloStage();
        TestGame.StepUntil(() => StageScript.Instance.State == StageScript.StageState.Playing);
        StageScript stage = StageScript.Instance;
        keys = new Dictionary<CharacterInput.InputActions, SoloKey>();
        foreach (CharacterInput.InputActions action in Enum.GetValues(typeof(CharacterInput.InputActions)))
        {
            if (action != CharacterInput.InputActions.Count)
            {
                bool axis = action == CharacterInput.InputActions.Move || action == CharacterInput.InputActions.Aim;
                keys[action] = new SoloKey(axis ? InputType.Axis : InputType.Button);
                stage.LocalCharacterMovement.InputGroup.AddInput((int)action, keys[action]);
            }
        }
        return stage;
    }

    /// <summary>Stands the survivor a step in front of the object, facing it, and presses Interact.</summary>
    public static void SoloInteract(SoloKey interact, Component target)
    {
        Transform me = StageScript.Instance.LocalCharacter.transform;
        me.rotation = Quaternion.identity;
        me.position = target.transform.position + new Vector3(0f, -0.875f, -1f);
        interact.Held = true;
        TestGame.Step(2);
        interact.Held = false;
        TestGame.Step();
    }

    private static GameObject SoloPart(GameObject parent, string name, Vector3 position = default(Vector3))
    {
        GameObject part = EngineLoop.NewPrefab(name);
        if (parent != null)
        {
            part.transform.parent = parent.transform;
        }
        part.transform.position = position;
        return part;
    }

    private static GameObject SoloPrefab(string path)
    {
        GameObject prefab = SoloPart(null, path.Substring(path.LastIndexOf('/') + 1));
        EngineLoop.RegisterResource(path, prefab);
        return prefab;
    }

    private static T SoloAsset<T>(string path) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = path.Substring(path.LastIndexOf('/') + 1);
        EngineLoop.RegisterResource(path, asset);
        return asset;
    }

    private static GameObject SoloPanel(string path)
    {
        GameObject panel = SoloPrefab(path);
        panel.AddComponent<UIPanel>();
        return panel;
    }

    private static void SoloMenuAssets()
    {
        GameObject team = SoloPanel("UI/Menu/SinglePlayerSelectTeam");
        team.AddComponent<MilkUIButtonController>().ButtonActions = new List<MilkUIButtonController.ButtonData>();
        team.AddComponent<SinglePlayerSelectTeam>();
        foreach (string side in new[] { "Team_Monster", "Team_Survivor" })
        {
            GameObject button = SoloPart(team, side);
            button.AddComponent<UIButton>();
            SoloPart(button, "Team_Subtitle").AddComponent<UILabel>();
        }
        GameObject gallery = SoloPanel("UI/Menu/GalleryList");
        gallery.AddComponent<MilkUIButtonController>().ButtonActions = new List<MilkUIButtonController.ButtonData>();
        GalleryListMenu menu = gallery.AddComponent<GalleryListMenu>();
        menu.SectionTitle = SoloPart(gallery, "Title").AddComponent<UILabel>();
        SoloPart(gallery, "List").AddComponent<UIGrid>();
        GameObject listButton = SoloPart(gallery, "Button");
        menu.ListButton = listButton.AddComponent<UIButton>();
        SoloPart(listButton, "Label").AddComponent<UILabel>();
        menu.Description = SoloPart(gallery, "Description").AddComponent<UILabel>();
        menu.Locked = SoloPart(gallery, "Locked").AddComponent<UILabel>();
        gallery.SetActive(false);
        GameObject dialog = SoloPanel(PanelManager.DefaultDialog);
        dialog.AddComponent<UIMessageBoxContainer>();
        SoloPart(dialog, "Dialog_Title").AddComponent<UILabel>();
        SoloPart(dialog, "Dialog_Body").AddComponent<UILabel>();
        foreach (string name in new[] { "Dialog_Ok", "Dialog_Yes", "Dialog_No" })
        {
            GameObject part = SoloPart(dialog, name);
            part.AddComponent<UIButton>();
            SoloPart(part, "Label").AddComponent<UILabel>();
        }
        SoloPanel("UI/Menu/Loading").AddComponent<StageLoader>();
        GameObject hudRoot = SoloPrefab("UI/HUD/UI Root");
        hudRoot.AddComponent<UIRoot>();
        hudRoot.AddComponent<PanelManager>();
        GameObject hudCamera = SoloPart(hudRoot, "HUD Camera");
        hudCamera.AddComponent<Camera>();
        hudCamera.AddComponent<UICamera>();
        SoloPanel("UI/HUD/Game");
        SoloPanel("UI/HUD/WaitingForPlayers");
        GameObject intro = SoloPrefab("LevelIntroCamera");
        intro.AddComponent<Camera>();
        LevelIntroCamera introCamera = intro.AddComponent<LevelIntroCamera>();
        introCamera.Duration = 1f;
        introCamera.Duration2 = 0.5f;
        SoloPart(intro, "IntroLight").AddComponent<Light>();
        SoloPrefab("GameOverCamera").AddComponent<Camera>();
    }

    /// <summary>
    /// A level: 13 goal groups (the first 8 landmarks) with spawns of every goal kind, four player
    /// spawns, two monster spawns, 48 battery spots, two totem spots and two finale groups; the
    /// definition holds what the prefab's markers hold.
    /// </summary>
    private static LevelDefinition SoloLevel(string id)
    {
        LevelDefinition level = SoloAsset<LevelDefinition>("Levels/" + id);
        level.Id = id;
        level.PreviewObject = SoloPart(null, id + "Preview");
        level.BatterySpawnCount = 10;
        GameObject prefab = SoloPart(null, id + "Level");
        SoloAsset<LevelResources>("LevelResources/" + id).Prefab = prefab.AddComponent<LevelScript>();
        int[] perKind = { 2, 6, 1, 1, 6, 9, 1 };
        level.GoalSpawnGroups = new LevelDefinition.GoalSpawnGroup[13];
        for (int g = 0; g < level.GoalSpawnGroups.Length; g++)
        {
            GameObject groupMarker = SoloPart(prefab, "Group" + g);
            groupMarker.AddComponent<TapeGroupDefinition>();
            var group = new LevelDefinition.GoalSpawnGroup { IsLandmark = g < 8, GoalSpawns = new LevelDefinition.SpawnGroup[(int)LandmarkGoalSpawns.Count] };
            for (int kind = 0; kind < perKind.Length; kind++)
            {
                var spots = new Vector3[perKind[kind]];
                for (int i = 0; i < spots.Length; i++)
                {
                    spots[i] = new Vector3(g * 100f + i * 5f, 0f, 300f + kind * 8f);
                    SoloPart(groupMarker, "Goal" + kind + "_" + i, spots[i]).AddComponent<GoalSpawnDefinition>().Goal = (LandmarkGoalSpawns)kind;
                }
                group.GoalSpawns[kind] = new LevelDefinition.SpawnGroup { Spawns = spots };
            }
            level.GoalSpawnGroups[g] = group;
        }
        GameObject players = SoloPart(prefab, "PlayerSpawns");
        players.AddComponent<PlayerSpawnPointGroupDefinition>();
        var playerSpots = new Vector3[4];
        for (int i = 0; i < playerSpots.Length; i++)
        {
            playerSpots[i] = SoloPlayerSpawn + new Vector3(i * 2f, 0f, 0f);
            SoloPart(players, "Spawn" + i, playerSpots[i]).AddComponent<SpawnPointDefinition>();
        }
        level.PlayerSpawnGroups = new[] { new LevelDefinition.SpawnGroup { Spawns = playerSpots } };
        level.MonsterSpawns = new[] { SoloMonsterSpawn, SoloMonsterSpawn + new Vector3(3f, 0f, 2f) };
        foreach (Vector3 spot in level.MonsterSpawns)
        {
            SoloPart(prefab, "MonsterSpawn", spot).AddComponent<MonsterSpawnPointDefinition>();
        }
        level.TotemSpawns = new[] { new LevelDefinition.SpawnPoint(new Vector3(50f, 0f, 0f), Quaternion.identity), new LevelDefinition.SpawnPoint(new Vector3(-50f, 0f, 0f), Quaternion.identity) };
        level.BatterySpawns = new LevelDefinition.SpawnPoint[48];
        for (int i = 0; i < level.BatterySpawns.Length; i++)
        {
            Vector3 spot = new Vector3(-300f + (i % 8) * 6f, 0f, -300f + (i / 8) * 6f);
            level.BatterySpawns[i] = new LevelDefinition.SpawnPoint(spot, Quaternion.identity);
            SoloPart(prefab, "BatterySpawn" + i, spot).AddComponent<BatterySpawnDefinition>();
        }
        level.FinaleSpawnGroups = new LevelDefinition.FinaleGroup[2];
        for (int f = 0; f < level.FinaleSpawnGroups.Length; f++)
        {
            GameObject finale = SoloPart(prefab, "Finale" + f);
            finale.AddComponent<FinaleGroupDefinition>();
            Vector3 portal = new Vector3(-150f + f * 300f, 0f, 20f);
            SoloPart(finale, "Portal", portal).AddComponent<FinalePortalSpawnDefinition>();
            var keys = new Vector3[6];
            for (int k = 0; k < keys.Length; k++)
            {
                keys[k] = portal + new Vector3(k * 6f, 0f, 5f);
                SoloPart(finale, "Key" + k, keys[k]).AddComponent<FinaleKeySpawnDefinition>();
            }
            level.FinaleSpawnGroups[f] = new LevelDefinition.FinaleGroup { Spawns = keys, PortalSpawn = portal };
        }
        return level;
    }

    private static readonly string[] SoloBones = { "Head", "RightHand", "LeftHand", "Chest", "LeftKnee", "RightKnee" };

    private static GameObject SoloBody(string name)
    {
        GameObject body = SoloPart(null, name);
        body.AddComponent<Animator>();
        body.AddComponent<SurvivorAnimation>();
        body.AddComponent<RootMotion.FinalIK.FullBodyBipedIK>();
        body.AddComponent<RootMotion.FinalIK.GrounderFBBIK>();
        GameObject hips = SoloPart(body, "Bip Hips");
        foreach (string bone in SoloBones)
        {
            SoloPart(hips, "Bip " + bone);
        }
        SoloPart(body, "Mesh").AddComponent<SkinnedMeshRenderer>();
        return SoloSerialized(body);
    }

    /// <summary>Survivors Anna and Eve (level 50), the monster Wraith, the Torch and the Idol totem, and the character prefabs.</summary>
    private static void SoloCharacters()
    {
        BoneNameDefinition bones = SoloAsset<BoneNameDefinition>("BoneNames");
        bones.BoneNameList = new BoneNameDefinition.BoneName[SoloBones.Length];
        for (int i = 0; i < SoloBones.Length; i++)
        {
            bones.BoneNameList[i] = new BoneNameDefinition.BoneName { BoneId = SoloBones[i], BoneNames = new[] { "Bip " + SoloBones[i] } };
        }
        foreach (string id in new[] { "Anna", "Eve" })
        {
            SurvivorDefinition survivor = SoloAsset<SurvivorDefinition>("Characters/Bodies/" + id);
            survivor.Perks = new SurvivorPerk[0];
            survivor.Speed = survivor.Endurance = survivor.Stealth = survivor.Exploration = survivor.Flashlight = survivor.Bravery = survivor.Vitality = SurvivorStatValues.Standard;
            SurvivorClothingDefinition clothing = SoloAsset<SurvivorClothingDefinition>("Characters/Clothings/" + id + "Casual");
            clothing.CharacterId = id;
            if (id == "Eve")
            {
                survivor.RequiredPlayerLevel = clothing.RequiredPlayerLevel = 50;
            }
            ClothingResources resources = SoloAsset<ClothingResources>("Characters/ClothingResources/" + id + "/" + id + "Casual");
            resources.Prefab = SoloBody(id + "Body");
            resources.VoicePack = SoloPart(null, id + "Voice");
            resources.VoicePack.AddComponent<AudioSource>();
            SurvivorSounds sounds = resources.VoicePack.AddComponent<SurvivorSounds>();
            sounds.Cough = sounds.Strangled = sounds.Scream = sounds.Shout = sounds.GhostShout = sounds.Pickup = sounds.Emote = sounds.GhostEmote = sounds.Contextual = new AudioClip[0];
            SoloSerialized(resources.VoicePack);
        }
        MonsterDefinition monster = SoloAsset<MonsterDefinition>("Characters/Bodies/Wraith");
        monster.Perks = new MonsterPerk[0];
        monster.Powers = new[] { MonsterPowers.Decoy, MonsterPowers.SpeedBoost, MonsterPowers.Scream, MonsterPowers.Track };
        SoloAsset<MonsterClothingDefinition>("Characters/Clothings/WraithShroud").CharacterId = "Wraith";
        SoloAsset<ClothingResources>("Characters/ClothingResources/Wraith/WraithShroud").Prefab = SoloBody("WraithBody");
        FlashlightDefinition torch = SoloAsset<FlashlightDefinition>("Characters/Flashlights/Torch");
        torch.Range = torch.Battery = torch.Clarity = torch.Speed = torch.Endurance = SurvivorStatValues.Standard;
        FlashlightResources light = SoloAsset<FlashlightResources>("Characters/FlashlightResources/Torch");
        light.Prefab = SoloPart(null, "TorchModel");
        light.Prefab.AddComponent<FlashlightScript>();
        SoloPart(light.Prefab, "Beam").AddComponent<Light>();
        SoloSerialized(light.Prefab);
        light.ColorVariations = new[] { new Material(Shader.Find("Standard")) };
        SoloAsset<TotemDefinition>("Characters/Totems/Idol").Perks = new TotemPerk[0];
        TotemResources totem = SoloAsset<TotemResources>("Characters/TotemResources/Idol");
        totem.Prefab = SoloPart(null, "IdolTotem");
        SoloSerialized(totem.Prefab.AddComponent<Totem>().gameObject);
        totem.PreviewPrefab = SoloPart(null, "IdolPreview");
        totem.ColorVariations = new[] { new Material(Shader.Find("Standard")) };
        SoloCharacter("Characters/PlayerLocal", true, true);
        SoloCharacter("Characters/MonsterBot", false, false);
    }

    /// <summary>A character prefab: controller, first-person rig, input, movement, body.</summary>
    private static void SoloCharacter(string path, bool survivor, bool local)
    {
        GameObject character = SoloPrefab(path);
        character.AddComponent<CharacterController>();
        character.AddComponent<MilkFirstPersonController>();
        if (local)
        {
            character.AddComponent<WhiteNoiseLocalFirstPersonInput>();
        }
        else
        {
            character.AddComponent<WhiteNoiseBotFirstPersonInput>();
        }
        SoloPart(character, "Camera").AddComponent<Camera>();
        character.AddComponent<MilkFirstPersonCamera>();
        if (local)
        {
            character.AddComponent<LocalEntityMovement>();
        }
        else
        {
            character.AddComponent<Seeker>();
            character.AddComponent<Pathfinding.FunnelModifier>();
            character.AddComponent<MonsterBotEntityMovement>();
        }
        if (survivor)
        {
            character.AddComponent<SurvivorController>();
            SoloPart(character, "AliveLight").AddComponent<Light>();
            SoloPart(character, "GhostLight").AddComponent<Light>();
            SoloPart(SoloPart(character, "Hand_ItemSlot"), "ItemRoot");
        }
        else
        {
            character.AddComponent<MonsterController>();
        }
        CharacterBody body = character.AddComponent<CharacterBody>();
        body.RightHandIK = SoloPart(character, "RightHandIK");
        body.LeftHandIK = SoloPart(character, "LeftHandIK");
        body.LookAtIK = SoloPart(character, "LookAtIK");
        body.InteractionNode = SoloPart(character, "InteractionNode");
        SoloSerialized(character);
    }

    private static GameObject SoloItem(string path)
    {
        GameObject item = SoloPrefab(path);
        SoloPart(item, "Mesh").AddComponent<MeshRenderer>();
        GameObject audio = SoloPart(item, "Audio");
        audio.AddComponent<AudioSource>();
        audio.AddComponent<AudioLoopHelper>();
        SoloPart(item, "Light").AddComponent<Light>();
        item.AddComponent<Collider>();
        return item;
    }

    /// <summary>Goal, battery, consumible and finale items, and the effects the stage loads.</summary>
    private static void SoloItems()
    {
        SoloItem(LevelScript.TapePath);
        SoloItem(LevelScript.BookPath).AddComponent<BookInstance>();
        SoloItem(LevelScript.EggPath).AddComponent<EggInstance>();
        GameObject lockItem = SoloItem(LevelScript.CombinationLock_LockPath);
        lockItem.AddComponent<AudioSource>();
        CombinationLockInstance combination = lockItem.AddComponent<CombinationLockInstance>();
        combination.Glyphs = new List<MeshRenderer>();
        for (int i = 0; i < 6; i++)
        {
            combination.Glyphs.Add(SoloPart(lockItem, "Glyph" + i).AddComponent<MeshRenderer>());
        }
        GameObject button = SoloItem(LevelScript.CombinationLock_ButtonPath);
        button.AddComponent<AudioSource>();
        button.AddComponent<CombinationLockButtonInstance>();
        SoloItem(LevelScript.Ritual_ItemPath).AddComponent<RitualItemInstance>();
        GameObject pentagram = SoloItem(LevelScript.Ritual_PentagramPath);
        RitualPentagramInstance ritual = pentagram.AddComponent<RitualPentagramInstance>();
        ritual.RitualItems = new GameObject[6];
        for (int i = 0; i < ritual.RitualItems.Length; i++)
        {
            ritual.RitualItems[i] = SoloPart(pentagram, "Piece" + i);
            ritual.RitualItems[i].AddComponent<MeshRenderer>();
        }
        SoloItem(LevelScript.BatteryPath);
        SoloItem(LevelScript.FinaleKeyPath);
        SoloItem(LevelScript.FinalePortalPath);
        foreach (string consumible in new[] { "Medkit", "Transmitter", "Painkillers", "Bait", "Incense", "Flashbang", "EnergyBar" })
        {
            SoloItem("Items/Survivor/" + consumible);
            SoloPrefab("Items/Survivor/Models/" + consumible);
        }
        SoloPrefab("FX/SurvivorCaught").AddComponent<ParticleSystem>();
        foreach (string path in new[] { LevelScript.TapePath, LevelScript.BookPath, LevelScript.EggPath, LevelScript.CombinationLock_LockPath, LevelScript.CombinationLock_ButtonPath, LevelScript.Ritual_ItemPath, LevelScript.Ritual_PentagramPath })
        {
            SoloSerialized(Resources.Load<GameObject>(path));
        }
    }

    /// <summary>
    /// What the editor's serializer leaves on a prefab's game scripts: every public field the
    /// inspector shows holds something (empty arrays, placeholder parts for objects, renderers,
    /// lights and sounds, a material, new instances of serializable classes).
    /// </summary>
    private static GameObject SoloSerialized(GameObject prefab)
    {
        foreach (MonoBehaviour script in prefab.GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (script.GetType().Assembly != typeof(StageScript).Assembly)
            {
                continue;
            }
            foreach (var field in script.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            {
                object value = field.GetValue(script);
                if (value != null && !(value is UnityEngine.Object && (UnityEngine.Object)value == null))
                {
                    continue;
                }
                Type type = field.FieldType;
                if (type.IsArray)
                {
                    field.SetValue(script, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (type == typeof(GameObject))
                {
                    field.SetValue(script, SoloPart(script.gameObject, field.Name).AddComponent<MeshRenderer>().gameObject);
                }
                else if (type == typeof(Renderer))
                {
                    field.SetValue(script, SoloPart(script.gameObject, field.Name).AddComponent<MeshRenderer>());
                }
                else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform) && !typeof(MonoBehaviour).IsAssignableFrom(type))
                {
                    field.SetValue(script, typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(SoloPart(script.gameObject, field.Name), null));
                }
                else if (type == typeof(Material))
                {
                    field.SetValue(script, new Material(Shader.Find("Standard")));
                }
                else if (type.IsClass && type.IsSerializable && !type.IsGenericType && type != typeof(string) && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    field.SetValue(script, Activator.CreateInstance(type));
                }
            }
        }
        return prefab;
    }
}
