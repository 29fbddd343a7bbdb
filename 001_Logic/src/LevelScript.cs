/*
 * Builds a level's runtime objects from spawn markers placed in the scene: memorial tombs for past
 * deaths, goals, the finale portal and keys, batteries, consumables and player or monster spawn
 * positions. Each Create method loads a prefab from Resources, looks up marker components under
 * this object, instantiates the prefab at a marker's position and rotation, and parents it to a
 * named root so related objects stay grouped. Callers choose markers by index, and each index is
 * checked against the marker array before use, so an index means a position in hierarchy order.
 * Only tombsRoot is kept between calls, so that settings changes can show or hide the tombs later.
 */
using Lorrevia.Utils;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marker component with no members.
/// </summary>
internal class LightSource : MonoBehaviour
{
	
}


public class LevelScript : MonoBehaviour
{
    /// <summary>
    /// Child node names in the level hierarchy; within this class only PlayerSpawnsNodeName is
    /// used, by the parameterless GetSpawnpoint.
    /// </summary>
    public static readonly string TapeSpawnName = "TapeSpawn";
    public static readonly string PlayerSpawnsNodeName = "PlayerSpawns";
    public static readonly string LandmarksNodeName = "Landmarks";
    //Items
    public static readonly string TapePath = "Items/Tape";
    /// <summary>
    /// Prefab paths relative to a Resources folder, passed to Resources.Load or LoadAsync; a wrong
    /// path makes Load return null, and the Instantiate calls here do not check for that.
    /// </summary>
    public static readonly string BookPath = "Items/Book";
    public static readonly string EggPath = "Items/Egg";
    public static readonly string CombinationLock_LockPath = "Items/Lock_Lock";
    public static readonly string CombinationLock_ButtonPath = "Items/Lock_Button";
    public static readonly string Ritual_ItemPath = "Items/Ritual_Item";
    public static readonly string Ritual_PentagramPath = "Items/Ritual_Pentagram";
    public static readonly string BatteryPath = "Items/Survivor/Battery";
    public static readonly string FinaleKeyPath = "Items/FinaleKey";
    public static readonly string FinalePortalPath = "Items/FinalePortal";
    public static readonly string LightstickPath = "Items/Survivor/Lightstick";
    public static readonly string GhostLightPath = "Items/Survivor/GhostLight";
    public static readonly string FlashbangPath = "Items/Survivor/FlashbangGrenade";
    public static readonly string EMPPath = "Items/Monster/EMP";
    public static readonly string MandrakePath = "Items/Monster/Mandrake";
    public static readonly string CairnPath = "Items/Monster/Cairn";
    public static readonly string SpikesPath = "Items/Monster/Spikes";
    public static readonly string WispPath = "Items/Monster/Wisp";
    public static readonly string ScarecrowPath = "Items/Monster/Scarecrow";
    public static readonly string DecoyPath = "Items/Monster/Decoy";
    public static readonly string PheromonesPath = "Items/Monster/Pheromones";
    public static readonly string BeaconPath = "Items/Monster/Beacon";
    //Consumibles
    public static readonly string MedkitResourcePath = "Items/Survivor/Medkit";
    /// <summary>
    /// Pickup prefabs for consumables, chosen by ConsumibleItems in CreateConsumible.
    /// </summary>
    public static readonly string TransmitterResourcePath = "Items/Survivor/Transmitter";
    public static readonly string PainkillersResourcePath = "Items/Survivor/Painkillers";
    public static readonly string BaitResourcePath = "Items/Survivor/Bait";
    public static readonly string BaitDecoyPath = "Items/Survivor/BaitDecoy";
    public static readonly string IncenseResourcePath = "Items/Survivor/Incense";
    public static readonly string FlashbangResourcePath = "Items/Survivor/Flashbang";
    public static readonly string EnergyBarResourcePath = "Items/Survivor/EnergyBar";
    
    //Consumible models
    public static readonly string MedkitModelPath = "Items/Survivor/Models/Medkit";
    /// <summary>
    /// Model prefabs for consumables; in this class only FlashbangModelPath is used, and only for
    /// the preload in Start.
    /// </summary>
    public static readonly string TransmitterModelPath = "Items/Survivor/Models/Transmitter";
    public static readonly string PainkillersModelPath = "Items/Survivor/Models/Painkillers";
    public static readonly string BaitModelPath = "Items/Survivor/Models/Bait";
    public static readonly string IncenseModelPath = "Items/Survivor/Models/Incense";
    public static readonly string FlashbangModelPath = "Items/Survivor/Models/Flashbang";
    public static readonly string EnergyBarModelPath = "Items/Survivor/Models/EnergyBar";

    /// <summary>
    /// Set only by CreateTombs, and only when there were deaths and tombs were enabled at that
    /// time; stays null otherwise.
    /// </summary>
    private GameObject tombsRoot = null;
    /// <summary>
    /// Shows or hides existing tombs to match the current ShowTombs setting. If tombs were off when
    /// CreateTombs ran, no root exists, so switching the setting on later shows nothing until
    /// CreateTombs runs again.
    /// </summary>
    public void OnSettingsChanged()
    {
        if (tombsRoot != null)
            tombsRoot.SetActive(Config.GameConfig.GameConfigSection.ShowTombs);
    }


    public LevelScript()
    {
        
    }

    private void Awake()
    {
      
    }

    /// <summary>
    /// Starts asynchronous loads of prefabs that are used later. The returned requests are
    /// discarded, so nothing waits for them or reads their results.
    /// </summary>
    private void Start()
    {
        Resources.LoadAsync<GameObject>(FinaleKeyPath);
        Resources.LoadAsync<GameObject>(FinalePortalPath);
        Resources.LoadAsync<GameObject>(LightstickPath);
        Resources.LoadAsync<GameObject>(GhostLightPath);
        Resources.LoadAsync<GameObject>(EMPPath);
        Resources.LoadAsync<GameObject>(WispPath);
        Resources.LoadAsync<GameObject>(ScarecrowPath);
        Resources.LoadAsync<GameObject>(DecoyPath);
        Resources.LoadAsync<GameObject>(FlashbangModelPath);
    }

    /// <summary>
    /// Places a memorial for each recorded death in this level, with a text label naming the
    /// victim, the killer if known, and the date. Returns early, creating nothing, when there are
    /// no deaths or ShowTombs is off.
    /// </summary>
    public void CreateTombs(LevelDefinition levelDef)
    {
        List<GameStats.Death> deaths = GameStats.Instance.GetDeaths(levelDef);
        if (deaths == null || deaths.Count <= 0 || !Config.GameConfig.GameConfigSection.ShowTombs)
            return;

        // All tombs go under one root parented to the level, so OnSettingsChanged can toggle them
        // together.
        tombsRoot = new GameObject("TombsRoot");
        tombsRoot.transform.parent = transform;
        SceneUtils.Reset(tombsRoot.transform);
        // The hit struct and the string builder are reused for every death to avoid a new
        // allocation each time.
        RaycastHit hit = new RaycastHit();
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        foreach (var death in deaths)
        {
            // A memorial prefab named after the victim is tried first, then the generic one; the
            // death is skipped if neither exists.
            GameObject go = Resources.Load<GameObject>("Items/Memoriales/Memorial" + death.Victim);
            if (go == null)
                go = Resources.Load<GameObject>("Items/Memoriales/Memorial");
            if (go == null)
                continue;
            // The ray starts 0.5 above the death position and is 1 long, so only occluder-layer
            // ground within 0.5 below the death point counts. For a death at y = 10 it searches
            // from 10.5 down to 9.5. If nothing is hit, no tomb is placed for that death.
            if (Physics.Raycast(death.Position + new Vector3(0,0.5f,0), Vector3.down, out hit, 1, 1 << GameGlobals.LayerOccluder))
            {                
                // Clears the builder reused from the previous tomb.
                sb.Length = 0;
                // Gives each tomb a random yaw; AngleAxis takes degrees, so the angle from
                // RandomAngle is multiplied by Rad2Deg.
                var tombGO = GameObject.Instantiate(go, hit.point, Quaternion.AngleAxis(GameMath.RandomAngle() * Mathf.Rad2Deg, Vector3.up)) as GameObject;
                tombGO.transform.parent = tombsRoot.transform;
                TombName tombText = tombGO.GetComponentInChildren<TombName>();
                // First line is the victim's gamertag, followed by " - " and the localized
                // character name when the character is known, then a line break.
                sb.Append(death.VictimGamertag);
                var character = CharacterManager.GetCharacter(death.Victim);
                if (character != null)
                    sb.AppendLine(" - " + Localization.Get(character.Name));
                else
                    sb.AppendLine();

                // A killer line is added only when a killer gamertag is recorded and the killer's
                // character is found. It is wrapped in [ff6600] ... [-] color markup.
                if (!string.IsNullOrEmpty(death.KillerGamertag))
                {
                    var character2 = CharacterManager.GetCharacter(death.Killer);
                    if (character2 != null)
                        sb.AppendLine("[ff6600]" + Localization.Get("Tombstone") + " " + death.KillerGamertag + " - " + Localization.Get(character2.Name) + "[-]");
                }
                // The date line uses the current culture's short date format and has no trailing
                // line break.
                sb.Append("[ff6600]" + death.Date.ToShortDateString() + "[-]");
                tombText.TombText = sb.ToString();
                tombText.enabled = true;
            }
        }
    }

    /// <summary>
    /// Spawns every selected goal under a new "Goals" root and returns their instances. Each
    /// selection names a TapeGroupDefinition by position among this level's groups, a goal type,
    /// and spawn indices within that group. One voice list made from audioRandSeed is passed to
    /// every goal's Init.
    /// </summary>
    public List<GoalInstance> CreateGoals(List<GoalSpawnSelection> goals, long audioRandSeed)
    {        
        GameObject goalsRoot = new GameObject("Goals");
        goalsRoot.transform.parent = transform;
        GoalInstance.GoalVoiceList voiceList = new GoalInstance.GoalVoiceList(audioRandSeed);

        // Group indices refer to this array's order, which follows the hierarchy. Unity skips
        // inactive children here by default, so disabling a group shifts the index of every later
        // group.
        TapeGroupDefinition[] goalGroups = GetComponentsInChildren<TapeGroupDefinition>();
        List<GoalInstance> goalList = new List<GoalInstance>();
        // A selection that fails the group check or its main spawn index check hits continue
        // before the increment at the end of the loop, so it does not use up an index. For
        // example, if the second of three selections has a bad group, the first and third get goal
        // indices 0 and 1.
        byte goalIndex = 0;
        foreach (GoalSpawnSelection spawnSelection in goals)
        {
            if (!GameMath.Between(0, goalGroups.Length - 1, spawnSelection.Group))
            {
                Debug.LogError("Invalid goal group index!");
                continue;
            }
            var goalGroup = goalGroups[spawnSelection.Group];
            // Spawn markers in the group whose type matches the goal's main spawn kind, in
            // hierarchy order; the selection's indices point into this filtered list.
            var tapeDefinitions = GetGoalList(goalGroup.gameObject.GetComponentsInChildren<GoalSpawnDefinition>(), LandmarkGoalsHelper.GetGoalSpawn(spawnSelection.Goal));

            switch (spawnSelection.Goal)
            {
                // Tape and BreakEgg use a single spawn marker chosen by Index.
                case LandmarkGoals.Tape:
                case LandmarkGoals.BreakEgg:
                    {
                        if (!GameMath.Between(0, tapeDefinitions.Count - 1, spawnSelection.Index))
                        {
                            Debug.LogError("Invalid goal spawn index! (Remember to update the tape definitions on WN2Utils)");
                            continue;
                        }
                        GoalSpawnDefinition tapeDefinition = tapeDefinitions[spawnSelection.Index];
                        goalList.Add(SpawnGoal(goalsRoot, goalIndex, spawnSelection, tapeDefinition, voiceList));
                        break;
                    }
                // Books use several markers from Indices. An out-of-range entry is logged and
                // dropped, and the rest still spawn, so fewer books than indices can appear.
                case LandmarkGoals.Books:
                    {
                        List<GoalSpawnDefinition> spawns = new List<GoalSpawnDefinition>(spawnSelection.Indices.Length);
                        for (int j = 0; j < spawnSelection.Indices.Length; j++)
                        {
                            byte spawnIndex = spawnSelection.Indices[j];
                            if (!GameMath.Between(0, tapeDefinitions.Count - 1, spawnIndex))
                            {
                                Debug.LogError("Invalid tape spawn index! (Remember to update the tape definitions on WN2Utils)");
                                continue;
                            }
                            spawns.Add(tapeDefinitions[spawnIndex]);
                        }
                        goalList.AddRange(SpawnGoals(goalsRoot, goalIndex, spawnSelection, spawns, voiceList));
                        break;
                    }
                // Indices[0] selects the lock from the main list, and the remaining entries select
                // buttons from the CombinationLock_Button markers. With Indices [3, 0, 2], spawns
                // becomes [lock marker 3, button 0, button 2]. Only a bad lock index rejects the
                // whole selection; bad button indices are dropped.
                case LandmarkGoals.CombinationLock:
                    {
                        List<GoalSpawnDefinition> spawns = new List<GoalSpawnDefinition>(spawnSelection.Indices.Length);
                        var buttons = GetGoalList(goalGroup.gameObject.GetComponentsInChildren<GoalSpawnDefinition>(), LandmarkGoalSpawns.CombinationLock_Button);
                        if (!GameMath.Between(0, tapeDefinitions.Count - 1, spawnSelection.Indices[0]))
                        {
                            Debug.LogError("Invalid goal spawn index! (Remember to update the tape definitions on WN2Utils)");
                            continue;
                        }
                        spawns.Add(tapeDefinitions[spawnSelection.Indices[0]]);
                        for (int j = 1; j < spawnSelection.Indices.Length; j++)
                        {
                            byte spawnIndex = spawnSelection.Indices[j];
                            if (!GameMath.Between(0, buttons.Count - 1, spawnIndex))
                            {
                                Debug.LogError("Invalid tape spawn index! (Remember to update the tape definitions on WN2Utils)");
                                continue;
                            }
                            spawns.Add(buttons[spawnIndex]);
                        }
                        goalList.AddRange(SpawnGoals(goalsRoot, goalIndex, spawnSelection, spawns, voiceList));
                        break;
                    }
                // Same layout as the combination lock: Indices[0] picks the pentagram marker, and
                // later entries pick Ritual_Item markers.
                case LandmarkGoals.Ritual:
                    {
                        List<GoalSpawnDefinition> spawns = new List<GoalSpawnDefinition>(spawnSelection.Indices.Length);
                        var buttons = GetGoalList(goalGroup.gameObject.GetComponentsInChildren<GoalSpawnDefinition>(), LandmarkGoalSpawns.Ritual_Item);
                        if (!GameMath.Between(0, tapeDefinitions.Count - 1, spawnSelection.Indices[0]))
                        {
                            Debug.LogError("Invalid goal spawn index! (Remember to update the tape definitions on WN2Utils)");
                            continue;
                        }
                        spawns.Add(tapeDefinitions[spawnSelection.Indices[0]]);
                        for (int j = 1; j < spawnSelection.Indices.Length; j++)
                        {
                            byte spawnIndex = spawnSelection.Indices[j];
                            if (!GameMath.Between(0, buttons.Count - 1, spawnIndex))
                            {
                                Debug.LogError("Invalid tape spawn index! (Remember to update the tape definitions on WN2Utils)");
                                continue;
                            }
                            spawns.Add(buttons[spawnIndex]);
                        }
                        goalList.AddRange(SpawnGoals(goalsRoot, goalIndex, spawnSelection, spawns, voiceList));
                        break;
                    }
            }
            // Reached by every selection that did not hit continue, including goal types without a
            // case here.
            goalIndex++;
        }
        return goalList;
    }

    /// <summary>
    /// Keeps only the markers of the requested spawn kind and preserves their input order, which is
    /// what makes the selection indices stable.
    /// </summary>
    private List<GoalSpawnDefinition> GetGoalList(GoalSpawnDefinition[] goals, LandmarkGoalSpawns goal)
    {        
        List<GoalSpawnDefinition> tapeDefinitions = new List<GoalSpawnDefinition>(goals.Length);
        foreach (var goalDef in goals)
        {
            if (goalDef.Goal == goal)
                tapeDefinitions.Add(goalDef);
        }
        return tapeDefinitions;
    }

    /// <summary>
    /// Instantiates a single-marker goal at its marker and names it after the marker. The prefab is
    /// chosen by goal type, and any type without a case uses the tape prefab. Only Tape and
    /// BreakEgg get a GoalInstance; every other type returns null. CreateGoals calls this only for
    /// those two types.
    /// </summary>
    private GoalInstance SpawnGoal(GameObject goalParent, byte goalIndex, GoalSpawnSelection spawnSelection, GoalSpawnDefinition spawn, GoalInstance.GoalVoiceList voiceList)
    {
        string resPath = null;
        switch (spawnSelection.Goal)
        {
            default:
            case LandmarkGoals.Tape:
            case LandmarkGoals.Books:
                {
                    resPath = TapePath;
                    break;
                }
            case LandmarkGoals.BreakEgg:
                {
                    resPath = EggPath;
                    break;
                }
            case LandmarkGoals.CombinationLock:
                {
                    resPath = CombinationLock_LockPath;
                    break;
                }
            case LandmarkGoals.Ritual:
                {
                    resPath = Ritual_PentagramPath;
                    break;
                }
        }
        GameObject t1Res = Resources.Load<GameObject>(resPath);
        GameObject t1 = GameObject.Instantiate(t1Res) as GameObject;
        t1.transform.position = spawn.transform.position;
        t1.transform.rotation = spawn.transform.rotation;
        t1.transform.parent = goalParent.transform;
        t1.name = spawn.name;
        switch (spawnSelection.Goal)
        {
            case LandmarkGoals.Tape:
                {
                    // The tape gets a fresh TapeInstance, while the egg uses AddMissingComponent,
                    // which keeps an EggInstance already on the prefab instead of adding a second
                    // one.
                    var tapeInstance = t1.AddComponent<TapeInstance>();
                    tapeInstance.Init(goalIndex, spawnSelection.Group, voiceList);
                    return tapeInstance;
                }
            case LandmarkGoals.BreakEgg:
                {
                    var tapeInstance = NGUITools.AddMissingComponent<EggInstance>(t1);
                    tapeInstance.Init(goalIndex, spawnSelection.Group, voiceList);
                    return tapeInstance;
                }
        }
        return null;
    }

    /// <summary>
    /// Instantiates goals built from several markers and returns all their instances. spawns must
    /// already be in the order CreateGoals builds: for Books, all entries are books; for the lock
    /// and ritual, entry 0 is the central object and the rest are its parts. Goal types without a
    /// case return an empty list.
    /// </summary>
    private List<GoalInstance> SpawnGoals(GameObject goalParent, byte goalIndex, GoalSpawnSelection spawnSelection, List<GoalSpawnDefinition> spawns, GoalInstance.GoalVoiceList voiceList)
    {
        List<GoalInstance> goalsList = new List<GoalInstance>();
        switch (spawnSelection.Goal)
        {
            case LandmarkGoals.Books:
                {
                    var BookResource = Resources.Load<GameObject>(BookPath);
                    // Each book gets a sequential id starting at 0. The last argument is true only
                    // for the first book, so exactly one book in a set is flagged, provided the
                    // set is not empty.
                    byte id = 0;
                    for (byte i = 0; i < spawns.Count; i++)
                    {
                        GoalSpawnDefinition spawn = spawns[i];
                        GameObject bookNew = GameObject.Instantiate(BookResource) as GameObject;
                        bookNew.transform.position = spawn.transform.position;
                        bookNew.transform.rotation = spawn.transform.rotation;
                        bookNew.transform.parent = goalParent.transform;
                        bookNew.name = spawn.name;
                        var book = NGUITools.AddMissingComponent<BookInstance>(bookNew);
                        book.Init(goalIndex, spawnSelection.Group, voiceList, id, i == 0);
                        id++;
                        goalsList.Add(book);
                    }
                    break;
                }
            case LandmarkGoals.CombinationLock:
                {
                    var buttonRes = Resources.Load<GameObject>(CombinationLock_ButtonPath);
                    var lockRes = Resources.Load<GameObject>(CombinationLock_LockPath);
                    List<CombinationLockButtonInstance> buttons = new List<CombinationLockButtonInstance>();
                    // Buttons are created first so the finished list can be passed to the lock.
                    // Each button's id is its position in spawns, starting at 1, because id 0
                    // belongs to the lock. Buttons dropped in CreateGoals do not leave gaps: two
                    // surviving buttons get ids 1 and 2.
                    for (byte i = 1; i < spawns.Count; i++)
                    {
                        GoalSpawnDefinition spawn = spawns[i];
                        GameObject buttonNew = GameObject.Instantiate(buttonRes) as GameObject;
                        buttonNew.transform.position = spawn.transform.position;
                        buttonNew.transform.rotation = spawn.transform.rotation;
                        buttonNew.transform.parent = goalParent.transform;
                        buttonNew.name = spawn.name;
                        var button = NGUITools.AddMissingComponent<CombinationLockButtonInstance>(buttonNew);
                        button.Init(goalIndex, spawnSelection.Group, voiceList, i);
                        buttons.Add(button);
                        goalsList.Add(button);
                    }
                    // The lock uses marker 0 and id 0. Unlike the buttons, it keeps the prefab's
                    // name rather than the marker's.
                    GoalSpawnDefinition spawn2 = spawns[0];
                    GameObject lockNew = GameObject.Instantiate(lockRes) as GameObject;
                    lockNew.transform.position = spawn2.transform.position;
                    lockNew.transform.rotation = spawn2.transform.rotation;
                    lockNew.transform.parent = goalParent.transform;
                    var comblock = NGUITools.AddMissingComponent<CombinationLockInstance>(lockNew);
                    comblock.Init(goalIndex, spawnSelection.Group, voiceList, 0, buttons);
                    goalsList.Add(comblock);
                    break;
                }
            case LandmarkGoals.Ritual:
                {
                    // The ritual mirrors the lock: items take ids 1 and up, and the pentagram
                    // takes id 0 and receives the item list.
                    var buttonRes = Resources.Load<GameObject>(Ritual_ItemPath);
                    var lockRes = Resources.Load<GameObject>(Ritual_PentagramPath);
                    List<RitualItemInstance> buttons = new List<RitualItemInstance>();
                    for (byte i = 1; i < spawns.Count; i++)
                    {
                        GoalSpawnDefinition spawn = spawns[i];
                        GameObject buttonNew = GameObject.Instantiate(buttonRes) as GameObject;
                        buttonNew.transform.position = spawn.transform.position;
                        buttonNew.transform.rotation = spawn.transform.rotation;
                        buttonNew.transform.parent = goalParent.transform;
                        buttonNew.name = spawn.name;
                        var button = NGUITools.AddMissingComponent<RitualItemInstance>(buttonNew);
                        button.Init(goalIndex, spawnSelection.Group, voiceList, i);
                        buttons.Add(button);
                        goalsList.Add(button);
                    }
                    GoalSpawnDefinition spawn2 = spawns[0];
                    GameObject lockNew = GameObject.Instantiate(lockRes) as GameObject;
                    lockNew.transform.position = spawn2.transform.position;
                    lockNew.transform.rotation = spawn2.transform.rotation;
                    lockNew.transform.parent = goalParent.transform;
                    var comblock = NGUITools.AddMissingComponent<RitualPentagramInstance>(lockNew);
                    comblock.Init(goalIndex, spawnSelection.Group, voiceList, 0, buttons);
                    goalsList.Add(comblock);
                    break;
                }
        }
        return goalsList;
    }

    #region Finale
    /// <summary>
    /// Spawns the finale portal and its keys from one FinaleGroupDefinition chosen by index, and
    /// returns the portal through the out parameter. On a bad group index both the portal and the
    /// return value are null.
    /// </summary>
    public List<FinaleKeyInstance> CreateFinale(FinaleSpawnSelection finale, out GameObject portal)
    {
        var keyRes = Resources.Load<GameObject>(FinaleKeyPath);
        var portalRes = Resources.Load<GameObject>(FinalePortalPath);
        GameObject finaleRoot = new GameObject("Finale");
        finaleRoot.transform.parent = transform;
        FinaleGroupDefinition[] finaleGroups = GetComponentsInChildren<FinaleGroupDefinition>();
        if (!GameMath.Between(0, finaleGroups.Length - 1, finale.FinaleGroup))
        {
            Debug.LogError("Invalid finaleGroups group index!");
            portal = null;
            return null;
        }
        FinaleGroupDefinition finaleGroup = finaleGroups[finale.FinaleGroup];
        // The portal goes on the first FinalePortalSpawnDefinition found under the group.
        FinalePortalSpawnDefinition portalSpawn = finaleGroup.gameObject.GetComponentInChildren<FinalePortalSpawnDefinition>();
        var portalNew = GameObject.Instantiate(portalRes) as GameObject;
        portalNew.transform.position = portalSpawn.transform.position;
        portalNew.transform.rotation = portalSpawn.transform.rotation;
        portalNew.transform.parent = finaleRoot.transform;
        portalNew.name = portalSpawn.name;
        portal = portalNew;
        List<FinaleKeyInstance> keysList = new List<FinaleKeyInstance>();
        FinaleKeySpawnDefinition[] keySpawns = finaleGroup.gameObject.GetComponentsInChildren<FinaleKeySpawnDefinition>();
        // Key ids count only keys that are actually spawned. With KeyIndices [4, 9, 1] and five
        // key markers, index 9 is dropped, and markers 4 and 1 get ids 0 and 1.
        byte id = 0;
        for (int i = 0; i < finale.KeyIndices.Length; i++)
        {
            byte keyIndex = finale.KeyIndices[i];
            if (!GameMath.Between(0, keySpawns.Length - 1, keyIndex))
            {
                Debug.LogError("Invalid finale key spawn index! (Remember to update the tape definitions on WN2Utils)");
                continue;
            }
            FinaleKeySpawnDefinition spawn = keySpawns[keyIndex];            
            GameObject keyNew = GameObject.Instantiate(keyRes) as GameObject;
            keyNew.transform.position = spawn.transform.position;
            keyNew.transform.rotation = spawn.transform.rotation;
            keyNew.transform.parent = finaleRoot.transform;
            keyNew.name = spawn.name;
            var key = keyNew.AddComponent<FinaleKeyInstance>();
            key.Init(id++);
            keysList.Add(key);
        }
        return keysList;
    }
    #endregion

    #region Batteries
    /// <summary>
    /// Spawns a battery at each listed BatterySpawnDefinition index, in list order, under a
    /// "Batteries" root. Each battery's Init receives its position in the returned list and the
    /// marker index it came from. With input [7, 99, 2] and 10 markers, 99 is skipped, and the
    /// results are (0, 7) and (1, 2).
    /// </summary>
    public List<PickableBattery> CreateBatteries(List<short> batteries)
    {
        GameObject batteryRes = Resources.Load<GameObject>(BatteryPath);
        GameObject batterysRoot = new GameObject("Batteries");
        batterysRoot.transform.parent = transform;
        var sceneBatteries = GetComponentsInChildren<BatterySpawnDefinition>();
        List<PickableBattery> pickableBatteries = new List<PickableBattery>();
        foreach (short item in batteries)
        {
            if (!GameMath.Between(0, sceneBatteries.Length - 1, item))
            {
                Debug.LogWarning("Battery spawn not found!");
                continue;
            }

            var spawn = sceneBatteries[item];
            GameObject t1 = GameObject.Instantiate(batteryRes) as GameObject;
            t1.transform.position = spawn.transform.position;
            t1.transform.rotation = spawn.transform.rotation;
            t1.transform.parent = batterysRoot.transform;
            t1.name = spawn.name;
            var battery = t1.AddComponent<PickableBattery>();            
            battery.Init((byte)pickableBatteries.Count, item);
            pickableBatteries.Add(battery);
        }
        return pickableBatteries;
    }
    #endregion

    #region Consumibles
    /// <summary>
    /// Places the level's starting consumables. Each key is an index into the
    /// BatterySpawnDefinition markers, so consumables use the same positions as batteries. Each
    /// item's index is its position in the returned list, counting only entries that passed the
    /// check, and every item is flagged as initial.
    /// </summary>
    public List<PickableConsumible> CreateConsumibles(List<KeyValuePair<short, ConsumibleItems>> consumibles)
    {
        var spawns = GetComponentsInChildren<BatterySpawnDefinition>();
        List<PickableConsumible> pickableConsumible = new List<PickableConsumible>();
        foreach (KeyValuePair<short, ConsumibleItems> item in consumibles)
        {
            if (!GameMath.Between(0, spawns.Length - 1, item.Key))
            {
                Debug.LogWarning("Consumible spawn not found!");
                continue;
            }

            var spawn = spawns[item.Key];
            pickableConsumible.Add(CreateConsumible(item.Value, (byte)pickableConsumible.Count, true, spawn.transform.position, spawn.transform.rotation));
        }
        return pickableConsumible;
    }

    /// <summary>
    /// Creates one consumable pickup at the given pose under the shared ConsumiblesRoot, not under
    /// this level. It is named after its enum value, and its index and initial flag are passed on
    /// to Init. A type with no path in the switch is logged and returns null without instantiating
    /// anything.
    /// </summary>
    public PickableConsumible CreateConsumible(ConsumibleItems itemType, short index, bool isInitial, Vector3 position, Quaternion rotation)
    {
        GameObject consumibleRoot = ConsumiblesRoot.Instance;
        string resourcePath = null;
        switch (itemType)
        {
            case ConsumibleItems.Medkit:
                resourcePath = MedkitResourcePath;
                break;
            case ConsumibleItems.Bait:
                resourcePath = BaitResourcePath;
                break;
            case ConsumibleItems.Incense:
                resourcePath = IncenseResourcePath;
                break;
            case ConsumibleItems.Flashbang:
                resourcePath = FlashbangResourcePath;
                break;
            case ConsumibleItems.EnergyBar:
                resourcePath = EnergyBarResourcePath;
                break;
            case ConsumibleItems.Painkillers:
                resourcePath = PainkillersResourcePath;
                break;
            case ConsumibleItems.Transmitter:
                resourcePath = TransmitterResourcePath;
                break;
        }
        if (string.IsNullOrEmpty(resourcePath))
        {
            Debug.LogError("Consumible Resource path not found!");
            return null;
        }
        var consumibleRes = Resources.Load<GameObject>(resourcePath);
        GameObject consumibleNew = GameObject.Instantiate(consumibleRes) as GameObject;
        consumibleNew.transform.position = position;
        consumibleNew.transform.rotation = rotation;
        consumibleNew.transform.parent = consumibleRoot.transform;
        consumibleNew.name = itemType.ToString();
        var consumibleComponent = consumibleNew.AddComponent<PickableConsumible>();        
        consumibleComponent.Init(index, itemType, isInitial);
        return consumibleComponent;
    }
    #endregion

    /// <summary>
    /// Returns a spawn pose. Monsters ignore spawnGroup and index into every
    /// MonsterSpawnPointDefinition under the level. Other teams first pick a
    /// PlayerSpawnPointGroupDefinition by spawnGroup, then a SpawnPointDefinition inside it. Any
    /// out-of-range index logs an error and returns the world origin with identity rotation.
    /// </summary>
    public void GetSpawnpoint(Teams team, int spawnGroup, int spawnPointIndex, out Vector3 position, out Quaternion rotation)
    {
        if (team == Teams.Monster)
        {
            var spawns = GetComponentsInChildren<MonsterSpawnPointDefinition>();
            if (!GameMath.Between(0, spawns.Length - 1, spawnPointIndex))
            {
                Debug.LogError("Monster spawn point not found!");
                position = Vector3.zero;
                rotation = Quaternion.identity;
                return;
            }
            var spawn = spawns[spawnPointIndex];
            position = spawn.transform.position;
            rotation = spawn.transform.rotation;
        }
        else
        {
            var spawnGroups = GetComponentsInChildren<PlayerSpawnPointGroupDefinition>();
            if (!GameMath.Between(0, spawnGroups.Length - 1, spawnGroup))
            {
                Debug.LogError("Player spawn group not found!");
                position = Vector3.zero;
                rotation = Quaternion.identity;
                return;
            }
            var spawnGroupObj = spawnGroups[spawnGroup];
            var spawns = spawnGroupObj.GetComponentsInChildren<SpawnPointDefinition>();
            if (!GameMath.Between(0, spawns.Length - 1, spawnPointIndex))
            {
                Debug.LogError("Player spawn point not found!");
                position = Vector3.zero;
                rotation = Quaternion.identity;
                return;
            }
            var spawn = spawns[spawnPointIndex];
            position = spawn.transform.position;
            rotation = spawn.transform.rotation;
        }
    }

    /// <summary>
    /// Picks a random direct child of the level's "PlayerSpawns" node and returns it as the spawn
    /// object. Unlike the marker lookups above, this counts every child transform, whether active
    /// or not. Returns null with a warning if the node is missing.
    /// </summary>
    public GameObject GetSpawnpoint()
    {
        GameObject survivorSpawnsGO = SceneUtils.GetChild(gameObject, PlayerSpawnsNodeName, false, false);
        if (survivorSpawnsGO == null)
        {
            Debug.LogWarning("No '" + PlayerSpawnsNodeName + "' node found!");
            return null;
        }
        List<GameObject> spawns = new List<GameObject>(survivorSpawnsGO.transform.childCount);
        for (int i = 0; i < survivorSpawnsGO.transform.childCount; i++)
        {
            spawns.Add(survivorSpawnsGO.transform.GetChild(i).gameObject);
        }
        return GameMath.PickOne(spawns);
    }
}
