// Test helper: the Stage scene and the assets a game loads into it (level, characters, items, HUD, cameras,
// end-game panels), and a solo game set up as the menu's pickers leave it and loaded by StageLoader.
using System;
using System.Collections.Generic;
using Logic.Mode;
using Logic.Perks;
using Logic.Perks.Monster;
using Lorrevia;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.StandIn;

/// <summary>
/// Prefabs and assets are handed to EngineLoop.RegisterResource under the paths the game loads, so
/// Resources.Load in game code finds them. Register has to run before anything loads the Stage
/// scene or refreshes the level and character collections.
/// </summary>
public static class StageScene
{
    /// <summary>A key or stick bound to one of the local player's actions.</summary>
    public sealed class Key : IInput
    {
        /// <summary>
        /// Held is read through ButtonValue and Axis through Axis2Value. Tests change them between
        /// frame steps, and Type stays fixed from construction.
        /// </summary>
        public bool Held;
        public Vector2 Axis;

        public Key(InputType type = InputType.Button)
        {
            Type = type;
        }

        public InputType Type { get; }
        public bool ButtonValue => Held;
        public Vector2 Axis2Value => Axis;
    }

    /// <summary>
    /// Player spawn i sits at PlayerSpawn plus (2i, 0, 0), so spawn 3 is at (6, 0, -50).
    /// </summary>
    public static readonly Vector3 PlayerSpawn = new Vector3(0f, 0f, -50f);

    /// <summary>
    /// Every body gets a child named "Bip " plus each entry, under Bip Hips, and BoneNames maps
    /// each entry to that same name, so the two stay in step.
    /// </summary>
    private static readonly string[] Bones = { "Head", "RightHand", "LeftHand", "Chest", "LeftKnee", "RightKnee" };

    /// <summary>
    /// Boots to the main menu with player One's profile loaded (MenuScene) and registers the Stage
    /// scene and its assets with the level of that id.
    /// </summary>
    public static LevelDefinition StartMenu(string levelId)
    {
        MenuScene.BootAndChoosePlayerOne();
        // These keys are loaded after the boot: the locked-item title, the unlock message with its
        // {0} placeholder for the name, and the names of the three survivors that have a level
        // gate.
        Localization.LoadCSV("KEY,English\nItemLockedErrorTitle,Locked\nUnlockSurvivor,New survivor: {0}\nCleoName,Cleo\nDoraName,Dora\nEveName,Eve\n");
        return Register(levelId);
    }

    /// <summary>
    /// A solo game on the level, set up as the team, level, character, flashlight, monster and
    /// totem pickers leave it: survivor Anna with the Torch against that monster's bot, or that
    /// monster against four survivor bots; started by StartSinglePlayerGame. A first goal given
    /// takes the place of the first one drawn (a special goal outside the landmarks), in its group.
    /// Returns the stage once it has loaded.
    /// </summary>
    public static StageScript LoadSolo(string levelId, Teams team, string monster, GoalSpawnSelection firstGoal = null)
    {
        LevelDefinition level = StartMenu(levelId);
        // The setup and the game start come first, because the persistent data the pickers fill is
        // read from the running game.
        GameManager.SetSetup(new WhiteNoiseGameSetup(PlayerIndex.One));
        GameManager.StartGame();
        var data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        data.SetSinglePlayerTeam(team);
        data.SetSinglePlayerLevel(level);
        if (team == Teams.Survivors)
        {
            // Only a survivor game sets a character and flashlight. The monster and totem are set
            // for both teams, because the monster is either the bot opponent or the played
            // character.
            data.SetSinglePlayerCharacter(Resources.Load<SurvivorClothingDefinition>("Characters/Clothings/AnnaCasual"));
            data.SetSinglePlayerFlashlight(Resources.Load<FlashlightDefinition>("Characters/Flashlights/Torch"), 0);
        }
        data.SetSinglePlayerMonster(Resources.Load<MonsterClothingDefinition>("Characters/Clothings/" + monster + "Shroud"));
        data.SetSinglePlayerTotem(Resources.Load<TotemDefinition>("Characters/Totems/Idol"), 0);
        SinglePlayerCharacterHandler.StartSinglePlayerGame();
        // The replacement happens after StartSinglePlayerGame has drawn Goals but before any frame
        // is stepped. The given goal inherits the group of the goal it replaces.
        if (firstGoal != null)
        {
            firstGoal.Group = data.Goals[0].Group;
            data.Goals[0] = firstGoal;
        }
        // StepUntil receives 1800 as its limit, since loading the stage takes many frames.
        TestGame.StepUntil(() => StageScript.Instance != null && StageScript.Instance.Loaded, 1800);
        return StageScript.Instance;
    }

    /// <summary>The solo game of LoadSolo once its intro is over and it plays.</summary>
    public static StageScript PlaySolo(string levelId, Teams team, string monster, GoalSpawnSelection firstGoal = null)
    {
        LoadSolo(levelId, team, monster, firstGoal);
        // PlaySolo waits again after the load, until the intro is over and the state is Playing.
        TestGame.StepUntil(() => StageScript.Instance.State == StageScript.StageState.Playing, 1800);
        return StageScript.Instance;
    }

    /// <summary>A key bound to each of the local player's actions.</summary>
    public static Dictionary<CharacterInput.InputActions, Key> BindKeys(StageScript stage)
    {
        var keys = new Dictionary<CharacterInput.InputActions, Key>();
        // Every action except the Count marker gets a key. Move and Aim are axes and everything
        // else is a button, and each key is added to the input group under the action's integer
        // value.
        foreach (CharacterInput.InputActions action in Enum.GetValues(typeof(CharacterInput.InputActions)))
        {
            if (action != CharacterInput.InputActions.Count)
            {
                bool axis = action == CharacterInput.InputActions.Move || action == CharacterInput.InputActions.Aim;
                keys[action] = new Key(axis ? InputType.Axis : InputType.Button);
                stage.LocalCharacterMovement.InputGroup.AddInput((int)action, keys[action]);
            }
        }
        return keys;
    }

    /// <summary>Stands the survivor a step in front of the object, facing it, and presses Interact.</summary>
    public static void Interact(Key interact, Component target)
    {
        // An identity rotation faces +z, and the survivor is placed 1 m behind the target on z and
        // 0.875 m below it. A target at (0, 1, 5) puts the survivor at (0, 0.125, 4), facing it.
        Transform me = StageScript.Instance.LocalCharacter.transform;
        me.rotation = Quaternion.identity;
        me.position = target.transform.position + new Vector3(0f, -0.875f, -1f);
        // The key is held for two frames and then released for one more, so both the press and the
        // release are stepped.
        interact.Held = true;
        TestGame.Step(2);
        interact.Held = false;
        TestGame.Step();
    }

    /// <summary>
    /// Runs the ending after EndStage until StageLoader has loaded the MainMenu scene and its
    /// MenuScreenScript has opened the end-game panel, whose Replay starts the replay.
    /// </summary>
    public static void FinishMatch()
    {
        // There are two bounded waits: up to 3000 for the EndGame section, then up to 300 for a
        // Replay component to exist in the scene.
        TestGame.StepUntil(() => StageLoader.LoadSection == StageLoader.Sections.EndGame, 3000);
        TestGame.StepUntil(() => UnityEngine.Object.FindObjectsOfType<Replay>().Length > 0, 300);
    }

    /// <summary>
    /// The Stage scene (the stage with its pathfinding, the level camera) and what it loads: the
    /// level of that id (and the disabled Random one), the characters, items, HUD, pause, loading
    /// and end-game panels and the cameras. Returns the level.
    /// </summary>
    public static LevelDefinition Register(string levelId)
    {
        // The factory runs when the Stage scene loads. It builds the stage with the game's audio
        // mixer and a pathfinding child, plus a camera tagged MainCamera so that Camera.main finds
        // it.
        EngineLoop.RegisterScene("Stage", () =>
        {
            StageScript stage = new GameObject("Stage").AddComponent<StageScript>();
            stage.Mixer = GameInit.Instance.AudioMixer;
            Part(stage.gameObject, "Pathfinding", typeof(AstarPath));
            GameObject camera = new GameObject("Level Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
        });
        LevelDefinition level = Level(levelId);
        // The Random level is registered as well, but disabled.
        Level("Random").Enabled = false;
        Characters();
        Items();
        Panels();
        // Both refreshes come after every asset is registered, so the managers see the new levels
        // and characters.
        LevelDefinitionManager.RefreshCollection();
        CharacterManager.RefreshCollection();
        return level;
    }

    private static Component AddScript(GameObject target, Type type)
    {
        // The component type is only known at run time, so the generic AddComponent is reached by
        // reflection, using the overload with no parameters.
        return (Component)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(target, null);
    }

    private static GameObject Part(GameObject parent, string name, params Type[] components)
    {
        GameObject part = EngineLoop.NewPrefab(name);
        // A null parent leaves the part at the scene root, which is how prefabs are made.
        part.transform.parent = parent == null ? null : parent.transform;
        foreach (Type type in components)
        {
            AddScript(part, type);
        }
        return part;
    }

    private static GameObject Spot(GameObject parent, string name, Vector3 position, Type definition)
    {
        GameObject spot = Part(parent, name, definition);
        spot.transform.position = position;
        return spot;
    }

    private static GameObject Prefab(string path, params Type[] components)
    {
        // The object is named after the last path segment, so "UI/HUD/Game" gives "Game".
        GameObject prefab = Part(null, path.Substring(path.LastIndexOf('/') + 1), components);
        EngineLoop.RegisterResource(path, prefab);
        return prefab;
    }

    /// <summary>A scriptable asset at that path; an item is unlocked from the start unless set.</summary>
    private static T Asset<T>(string path) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = path.Substring(path.LastIndexOf('/') + 1);
        // Only items are zeroed here. Characters sets RequiredPlayerLevel after Asset returns,
        // which overrides this value for the gated survivors.
        if (asset is ItemDefinition)
        {
            (asset as ItemDefinition).RequiredPlayerLevel = 0;
        }
        EngineLoop.RegisterResource(path, asset);
        return asset;
    }

    /// <summary>
    /// A flat level: 13 goal groups (the first 8 landmarks) with spawns of every goal kind, four
    /// player spawns, two monster spawns, 48 battery spots, two totem spots and two finale groups,
    /// replayed on a 400 m square around (0, 0, 100); the prefab's markers hold the same spots.
    /// </summary>
    private static LevelDefinition Level(string id)
    {
        LevelDefinition level = Asset<LevelDefinition>("Levels/" + id);
        level.Id = id;
        level.PreviewObject = Part(null, id + "Preview");
        // Ten of the 48 battery spots are to be used.
        level.BatterySpawnCount = 10;
        level.ReplayCenter = new Vector3(0, 0, 100);
        level.ReplaySize = new Vector2(400, 400);
        GameObject prefab = Part(null, id + "Level");
        // The LevelResources asset points at the LevelScript on the level prefab, whose children
        // are the markers built below.
        Asset<LevelResources>("LevelResources/" + id).Prefab = prefab.AddComponent<LevelScript>();
        // The spots per goal kind are indexed by LandmarkGoalSpawns value, giving 26 spots per
        // group.
        int[] perKind = { 2, 6, 1, 1, 6, 9, 1 };
        level.GoalSpawnGroups = new LevelDefinition.GoalSpawnGroup[13];
        for (int g = 0; g < level.GoalSpawnGroups.Length; g++)
        {
            GameObject groupMarker = Part(prefab, "Group" + g, typeof(TapeGroupDefinition));
            // Groups 0 to 7 are landmarks and groups 8 to 12 are not.
            var group = new LevelDefinition.GoalSpawnGroup { IsLandmark = g < 8, GoalSpawns = new LevelDefinition.SpawnGroup[(int)LandmarkGoalSpawns.Count] };
            for (int kind = 0; kind < perKind.Length; kind++)
            {
                var spots = new Vector3[perKind[kind]];
                for (int i = 0; i < spots.Length; i++)
                {
                    // x is g*100 + i*5 and z is 300 + kind*8. Group 2, kind 1, spot 3 gives (215,
                    // 0, 308). Each spot is written both to the data and to a marker.
                    spots[i] = new Vector3(g * 100f + i * 5f, 0f, 300f + kind * 8f);
                    Spot(groupMarker, "Goal" + kind + "_" + i, spots[i], typeof(GoalSpawnDefinition)).GetComponent<GoalSpawnDefinition>().Goal = (LandmarkGoalSpawns)kind;
                }
                group.GoalSpawns[kind] = new LevelDefinition.SpawnGroup { Spawns = spots };
            }
            level.GoalSpawnGroups[g] = group;
        }
        GameObject players = Part(prefab, "PlayerSpawns", typeof(PlayerSpawnPointGroupDefinition));
        var playerSpots = new Vector3[4];
        for (int i = 0; i < playerSpots.Length; i++)
        {
            playerSpots[i] = PlayerSpawn + new Vector3(i * 2f, 0f, 0f);
            Spot(players, "Spawn" + i, playerSpots[i], typeof(SpawnPointDefinition));
        }
        level.PlayerSpawnGroups = new[] { new LevelDefinition.SpawnGroup { Spawns = playerSpots } };
        level.MonsterSpawns = new[] { Vector3.zero, new Vector3(3f, 0f, 2f) };
        foreach (Vector3 spot in level.MonsterSpawns)
        {
            Spot(prefab, "MonsterSpawn", spot, typeof(MonsterSpawnPointDefinition));
        }
        level.TotemSpawns = new[] { new LevelDefinition.SpawnPoint(new Vector3(50f, 0f, 0f), Quaternion.identity), new LevelDefinition.SpawnPoint(new Vector3(-50f, 0f, 0f), Quaternion.identity) };
        level.BatterySpawns = new LevelDefinition.SpawnPoint[48];
        for (int i = 0; i < level.BatterySpawns.Length; i++)
        {
            // The grid has 8 per row, 6 m apart, starting at (-300, 0, -300). For i = 10 that is
            // column 2, row 1, which is (-288, 0, -294). The 48 spots make six rows.
            Vector3 spot = new Vector3(-300f + (i % 8) * 6f, 0f, -300f + (i / 8) * 6f);
            level.BatterySpawns[i] = new LevelDefinition.SpawnPoint(spot, Quaternion.identity);
            Spot(prefab, "BatterySpawn" + i, spot, typeof(BatterySpawnDefinition));
        }
        level.FinaleSpawnGroups = new LevelDefinition.FinaleGroup[2];
        for (int f = 0; f < level.FinaleSpawnGroups.Length; f++)
        {
            GameObject finale = Part(prefab, "Finale" + f, typeof(FinaleGroupDefinition));
            // The portals sit at x = -150 and x = 150. Each portal's six keys run 6 m apart along
            // x, starting 5 m past the portal on z.
            Vector3 portal = new Vector3(-150f + f * 300f, 0f, 20f);
            Spot(finale, "Portal", portal, typeof(FinalePortalSpawnDefinition));
            var keys = new Vector3[6];
            for (int k = 0; k < keys.Length; k++)
            {
                keys[k] = portal + new Vector3(k * 6f, 0f, 5f);
                Spot(finale, "Key" + k, keys[k], typeof(FinaleKeySpawnDefinition));
            }
            level.FinaleSpawnGroups[f] = new LevelDefinition.FinaleGroup { Spawns = keys, PortalSpawn = portal };
        }
        return level;
    }

    /// <summary>A character's body (animator, IK rig, bones, mesh) and its voice.</summary>
    private static void Body(ClothingDefinition clothing, bool monster)
    {
        // The path is built from CharacterId, so callers set CharacterId before calling Body.
        ClothingResources resources = Asset<ClothingResources>(CharacterManager.CLOTHINGRESOURCES_PATH + clothing.CharacterId + "/" + clothing.name);
        resources.Prefab = Part(null, clothing.CharacterId + "Body", typeof(Animator), typeof(SurvivorAnimation), typeof(FullBodyBipedIK), typeof(GrounderFBBIK));
        GameObject hips = Part(resources.Prefab, "Bip Hips");
        foreach (string bone in Bones)
        {
            Part(hips, "Bip " + bone);
        }
        Part(resources.Prefab, "Mesh", typeof(SkinnedMeshRenderer));
        // Serialized runs after the explicit parts, so it only fills the body scripts' fields that
        // are still empty.
        Serialized(resources.Prefab);
        resources.VoicePack = Part(null, clothing.CharacterId + "Voice", typeof(AudioSource), monster ? typeof(MonsterSounds) : typeof(SurvivorSounds));
        Serialized(resources.VoicePack);
    }

    /// <summary>
    /// Survivors Anna, Runner (Athlete: noise x0.5, tiredness x0.8), Walker and Climber, free;
    /// Cleo at level 2, Dora at level 2 in a DLC, Eve at level 7. Monsters Wraith, Monster
    /// (powers Decoy, SpeedBoost, Scream, Track) and Stalker (SpeedBoost, Invisible, Scream, Decoy;
    /// one more life for survivors). The Torch, the Idol totem and the character prefabs.
    /// </summary>
    private static void Characters()
    {
        // Each bone id maps to a single name, the same "Bip " name Body gives the child.
        Asset<BoneNameDefinition>("BoneNames").BoneNameList = Array.ConvertAll(Bones, bone => new BoneNameDefinition.BoneName { BoneId = bone, BoneNames = new[] { "Bip " + bone } });
        Athlete athlete = ScriptableObject.CreateInstance<Athlete>();
        athlete.Id = "Athlete";
        athlete.Multiplier = 0.5f;
        athlete.TirednessMultiplier = 0.8f;
        foreach (string id in new[] { "Anna", "Runner", "Walker", "Climber", "Cleo", "Dora", "Eve" })
        {
            SurvivorDefinition survivor = Asset<SurvivorDefinition>(CharacterManager.CHARACTERS_PATH + id);
            // One Athlete instance serves as Runner's only perk. Every other survivor has none.
            survivor.Perks = id == "Runner" ? new SurvivorPerk[] { athlete } : new SurvivorPerk[0];
            survivor.Speed = survivor.Endurance = survivor.Stealth = survivor.Exploration = survivor.Flashlight = survivor.Bravery = survivor.Vitality = SurvivorStatValues.Standard;
            // Eve needs level 7, Cleo and Dora need level 2, and the rest are free. Only Dora has
            // a RequiredDLC.
            survivor.RequiredPlayerLevel = id == "Eve" ? 7 : id == "Cleo" || id == "Dora" ? 2 : 0;
            survivor.RequiredDLC = id == "Dora" ? "999999" : null;
            SurvivorClothingDefinition clothing = Asset<SurvivorClothingDefinition>(CharacterManager.CLOTHING_PATH + id + "Casual");
            clothing.CharacterId = id;
            Body(clothing, false);
        }
        // Stalker alone gets this perk, with Value 1.
        ModifySurvivorLives lives = ScriptableObject.CreateInstance<ModifySurvivorLives>();
        lives.Id = "ExtraSurvivorLife";
        lives.Value = 1;
        foreach (string id in new[] { "Wraith", "Monster", "Stalker" })
        {
            MonsterDefinition monster = Asset<MonsterDefinition>(CharacterManager.CHARACTERS_PATH + id);
            bool stalker = id == "Stalker";
            monster.Perks = stalker ? new MonsterPerk[] { lives } : new MonsterPerk[0];
            monster.Powers = stalker ? new[] { MonsterPowers.SpeedBoost, MonsterPowers.Invisible, MonsterPowers.Scream, MonsterPowers.Decoy }
                : new[] { MonsterPowers.Decoy, MonsterPowers.SpeedBoost, MonsterPowers.Scream, MonsterPowers.Track };
            MonsterClothingDefinition clothing = Asset<MonsterClothingDefinition>(CharacterManager.CLOTHING_PATH + id + "Shroud");
            clothing.CharacterId = id;
            Body(clothing, true);
        }
        // The power sounds asset is registered at its own resource path with default values.
        Asset<MonsterPowerSounds>(MonsterPowerSounds.ResourcePath);
        FlashlightDefinition torch = Asset<FlashlightDefinition>(CharacterManager.FLASHLIGHTS_PATH + "Torch");
        torch.Range = torch.Battery = torch.Clarity = torch.Speed = torch.Endurance = SurvivorStatValues.Standard;
        FlashlightResources light = Asset<FlashlightResources>(CharacterManager.FLASHLIGHTRESOURCES_PATH + "Torch");
        light.Prefab = Part(null, "TorchModel", typeof(FlashlightScript));
        Part(light.Prefab, "Beam", typeof(Light));
        Serialized(light.Prefab);
        // There is a single colour variation, which matches the index 0 that LoadSolo passes for
        // both the flashlight and the totem.
        light.ColorVariations = new[] { new Material(Shader.Find("Standard")) };
        Asset<TotemDefinition>(CharacterManager.TOTEMS_PATH + "Idol").Perks = new TotemPerk[0];
        TotemResources totem = Asset<TotemResources>(CharacterManager.TOTEMRESOURCES_PATH + "Idol");
        totem.Prefab = Serialized(Part(null, "IdolTotem", typeof(Totem)));
        totem.PreviewPrefab = Part(null, "IdolPreview", typeof(Collider));
        totem.ColorVariations = new[] { new Material(Shader.Find("Standard")) };
        // This builds six prefabs: Player and Monster, each as Local, Remote and Bot. The bots
        // differ only in their movement type.
        foreach (string side in new[] { "Player", "Monster" })
        {
            Character("Characters/" + side + "Local", typeof(WhiteNoiseLocalFirstPersonInput), typeof(LocalEntityMovement));
            Character("Characters/" + side + "Remote", typeof(RemoteFirstPersonInput), typeof(RemoteEntityMovement));
            Character("Characters/" + side + "Bot", typeof(WhiteNoiseBotFirstPersonInput), side == "Player" ? typeof(SurvivorBotEntityMovement) : typeof(MonsterBotEntityMovement));
        }
    }

    /// <summary>
    /// A character prefab: controller, collider, first-person rig with its camera (and the effects
    /// photo mode switches), input and movement of its kind, path seeker, body nodes.
    /// </summary>
    private static void Character(string path, Type input, Type movement)
    {
        // The side is taken from the path: "Characters/PlayerBot" is a survivor and
        // "Characters/MonsterLocal" is not.
        bool survivor = path.Contains("Player");
        GameObject character = Prefab(path, typeof(CharacterController), typeof(Collider), typeof(MilkFirstPersonController), input);
        // The camera sits 1.6 m up on the rig, with the effects that photo mode switches.
        GameObject camera = Part(character, "Camera", typeof(Camera), typeof(CameraEffects), typeof(UnityStandardAssets.CinematicEffects.DepthOfField), typeof(CameraDepthOfField));
        camera.transform.localPosition = new Vector3(0, 1.6f, 0);
        character.AddComponent<MilkFirstPersonCamera>().Camera = camera.GetComponent<Camera>();
        foreach (Type type in new[] { typeof(Seeker), typeof(Pathfinding.FunnelModifier), movement, survivor ? typeof(SurvivorController) : typeof(MonsterController) })
        {
            AddScript(character, type);
        }
        // Only survivors get the alive and ghost lights and the hand item slot.
        if (survivor)
        {
            Part(character, "AliveLight", typeof(Light));
            Part(character, "GhostLight", typeof(Light));
            Part(Part(character, "Hand_ItemSlot"), "ItemRoot");
        }
        CharacterBody body = character.AddComponent<CharacterBody>();
        body.RightHandIK = Part(character, "RightHandIK");
        body.LeftHandIK = Part(character, "LeftHandIK");
        body.LookAtIK = Part(character, "LookAtIK");
        body.InteractionNode = Part(character, "InteractionNode");
        // This comes last, so the explicitly assigned body nodes and camera are kept and only
        // empty fields are filled.
        Serialized(character);
    }

    /// <summary>Goal, battery, consumible and finale items, and the effects the stage loads.</summary>
    private static void Items()
    {
        // Each entry maps an item path to its extra scripts. Entries with empty arrays get only
        // the common parts added below.
        var items = new Dictionary<string, Type[]>
        {
            { LevelScript.TapePath, new Type[0] }, { LevelScript.BookPath, new[] { typeof(BookInstance) } }, { LevelScript.EggPath, new[] { typeof(EggInstance) } },
            { LevelScript.CombinationLock_LockPath, new[] { typeof(AudioSource), typeof(CombinationLockInstance) } },
            { LevelScript.CombinationLock_ButtonPath, new[] { typeof(AudioSource), typeof(CombinationLockButtonInstance) } },
            { LevelScript.Ritual_ItemPath, new[] { typeof(RitualItemInstance) } }, { LevelScript.Ritual_PentagramPath, new[] { typeof(RitualPentagramInstance) } },
            { LevelScript.BatteryPath, new Type[0] }, { LevelScript.FinaleKeyPath, new Type[0] }, { LevelScript.FinalePortalPath, new Type[0] },
        };
        foreach (string consumible in new[] { "Medkit", "Transmitter", "Painkillers", "Bait", "Incense", "Flashbang", "EnergyBar" })
        {
            // Each consumable gets both an item entry and a separate model prefab under Models.
            items["Items/Survivor/" + consumible] = new Type[0];
            Prefab("Items/Survivor/Models/" + consumible);
        }
        foreach (var item in items)
        {
            // Every item gets a collider plus mesh, audio and light children before its own
            // scripts.
            GameObject prefab = Prefab(item.Key, typeof(Collider));
            Part(prefab, "Mesh", typeof(MeshRenderer));
            Part(prefab, "Audio", typeof(AudioSource), typeof(AudioLoopHelper));
            Part(prefab, "Light", typeof(Light));
            foreach (Type type in item.Value)
            {
                AddScript(prefab, type);
            }
        }
        GameObject lockPrefab = Resources.Load<GameObject>(LevelScript.CombinationLock_LockPath);
        // The six glyph renderers are assigned before Serialized runs, and Serialized skips fields
        // that already hold a value, so the list is kept.
        lockPrefab.GetComponent<CombinationLockInstance>().Glyphs = new List<MeshRenderer>();
        for (int i = 0; i < 6; i++)
        {
            lockPrefab.GetComponent<CombinationLockInstance>().Glyphs.Add(Part(lockPrefab, "Glyph" + i, typeof(MeshRenderer)).GetComponent<MeshRenderer>());
        }
        RitualPentagramInstance pentagram = Resources.Load<GameObject>(LevelScript.Ritual_PentagramPath).GetComponent<RitualPentagramInstance>();
        // All six pieces share one material, and the interaction effect starts inactive.
        pentagram.RitualItems = new GameObject[6];
        pentagram.InteractionFX = Part(pentagram.gameObject, "InteractionFX", typeof(ParticleSystem), typeof(ParticleGroup));
        pentagram.InteractionFX.SetActive(false);
        Material pieceMaterial = new Material(Shader.Find("Standard"));
        for (int i = 0; i < 6; i++)
        {
            pentagram.RitualItems[i] = Part(pentagram.gameObject, "Piece" + i, typeof(MeshRenderer));
            pentagram.RitualItems[i].GetComponent<MeshRenderer>().sharedMaterial = pieceMaterial;
        }
        foreach (string path in items.Keys)
        {
            // Serialized runs on every item only after the lock and pentagram fields are set
            // explicitly.
            Serialized(Resources.Load<GameObject>(path));
        }
        foreach (string effect in new[] { "FX/SurvivorCaught", "FX/BatterySabotaged", "FX/MonsterTeleport" })
        {
            Prefab(effect, typeof(ParticleSystem));
        }
    }

    /// <summary>
    /// The HUD (its root and camera, the game panel with its contextual help and team messages,
    /// waiting for players),
    /// the pause menu, the loading panel, the intro and game-over cameras, and the end-game panels:
    /// the replay with its map, then the progress screen.
    /// </summary>
    private static void Panels()
    {
        Part(Prefab("UI/HUD/UI Root", typeof(UIRoot), typeof(PanelManager)), "HUD Camera", typeof(Camera), typeof(UICamera));
        GameObject hud = Prefab("UI/HUD/Game", typeof(UIPanel), typeof(GameHud));
        // The pause name matches the path of the Pause prefab registered two lines below.
        hud.GetComponent<GameHud>().PausePrefabName = "UI/Menu/Pause";
        Part(hud, "ContextualHelp", typeof(UIPanel), typeof(UILabel), typeof(ContextualHelpHud));
        MessageLabelHud message = Part(hud, "Message", typeof(UIWidget), typeof(MilkUIPlayTween), typeof(MessageLabelHud)).GetComponent<MessageLabelHud>();
        message.Message = Part(message.gameObject, "Text", typeof(UILabel)).GetComponent<UILabel>();
        message.Name = Part(message.gameObject, "Name", typeof(UILabel)).GetComponent<UILabel>();
        message.Icon = Part(message.gameObject, "Icon", typeof(UISprite)).GetComponent<UISprite>();
        Prefab("UI/HUD/WaitingForPlayers", typeof(UIPanel));
        Prefab("UI/Menu/Pause", typeof(UIPanel), typeof(PauseMenu), typeof(MilkUIAutoButtonKeys));
        Prefab("UI/Menu/Loading", typeof(UIPanel), typeof(StageLoader));
        GameObject intro = Prefab("LevelIntroCamera", typeof(Camera), typeof(LevelIntroCamera));
        // The intro camera's two durations are set explicitly here, rather than left for
        // Serialized.
        intro.GetComponent<LevelIntroCamera>().Duration = 1f;
        intro.GetComponent<LevelIntroCamera>().Duration2 = 0.5f;
        Part(intro, "IntroLight", typeof(Light));
        Prefab("GameOverCamera", typeof(Camera));

        GameObject replay = Prefab("UI/Menu/EndGame", typeof(UIPanel), typeof(Replay));
        replay.GetComponent<Replay>().StatsGrid = Part(replay, "Stats", typeof(UIGrid)).GetComponent<UIGrid>();
        UITexture map = Part(replay, "EndGameTexture", typeof(UITexture)).GetComponent<UITexture>();
        // The 400 by 400 map matches the 400 by 400 replay square that Level gives each level.
        map.width = 400;
        map.height = 400;
        Part(map.gameObject, "TimeLabel", typeof(UILabel));
        Part(map.gameObject, "ResultLabel", typeof(UILabel));
        // The replay scene's camera is orthographic.
        Part(Prefab("Replay/ReplayScene", typeof(EndGameReplay)), "Camera", typeof(Camera)).GetComponent<Camera>().orthographic = true;
        Part(Prefab("Replay/Character", typeof(CharacterReplay)), "Marker", typeof(MeshRenderer));
        Prefab("Replay/Icon", typeof(UITexture));
        Prefab("Replay/Marker", typeof(UISprite), typeof(TweenScale));
        GameObject progress = Prefab("UI/Menu/EndGameProgress", typeof(UIPanel), typeof(EndGameProgress));
        EndGameProgress screen = progress.GetComponent<EndGameProgress>();
        screen.LevelNumber = Part(progress, "LevelNumber", typeof(UILabel)).GetComponent<UILabel>();
        screen.LevelProgress = Part(progress, "LevelBar", typeof(UISprite)).GetComponent<UISprite>();
        screen.EventsLabel = Part(progress, "Events", typeof(UILabel)).GetComponent<UILabel>();
        screen.UnlockLabel = Part(progress, "Unlocks", typeof(UILabel)).GetComponent<UILabel>();
    }

    /// <summary>
    /// What the editor's serializer leaves on a prefab's game scripts: every public field the
    /// inspector shows holds something (empty arrays, placeholder parts for objects, renderers,
    /// lights and sounds, a material, new instances of serializable classes).
    /// </summary>
    private static GameObject Serialized(GameObject prefab)
    {
        // Inactive children are included, and only scripts from the game's own assembly are
        // filled. Engine and plugin components are left alone.
        foreach (MonoBehaviour script in prefab.GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (script.GetType().Assembly != typeof(StageScript).Assembly)
            {
                continue;
            }
            foreach (var field in script.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            {
                object value = field.GetValue(script);
                // A field counts as empty when it is null or when it holds a Unity object that
                // compares equal to null, such as a destroyed one.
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
                    field.SetValue(script, Part(script.gameObject, field.Name, typeof(MeshRenderer)));
                }
                else if (type == typeof(Renderer))
                {
                    field.SetValue(script, Part(script.gameObject, field.Name, typeof(MeshRenderer)).GetComponent<MeshRenderer>());
                }
                else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform) && !typeof(MonoBehaviour).IsAssignableFrom(type))
                {
                    field.SetValue(script, AddScript(Part(script.gameObject, field.Name), type));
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
