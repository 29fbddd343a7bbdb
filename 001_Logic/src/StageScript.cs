/*
 * Runs one match as a singleton that survives scene loads: Awake starts a coroutine that loads the
 * level prefab, combines LOD meshes, creates goals, batteries, consumibles and one controller per
 * player selection, then plays an intro before StartGame switches to Playing. Gameplay code
 * reports progress through calls such as FindTape, ReadBook or FinaleKeyOpened, which mark the
 * object, raise the matching event and feed ClearGoal or the finale key count, which decide
 * whether the stage ends or the finale starts. The state field moves Created, Loaded, Intro,
 * Playing, Ending, Finishing, Finished, with MultiplayerPause as an online side state; EndStage,
 * the ending timer in Update, FinishStage1 and FinishStage2 run the last steps in that order,
 * while ExitGame leaves directly. Many nearest-item queries scan the shared goal, key, battery,
 * consumible, totem and special lists by squared distance. Online matches leave the finale layout
 * and final scoring to the host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Utils;
using Pathfinding;
using UnityEngine;
using Lorrevia.GameUtils.Mode;
using Lorrevia;

public class StageScript : BaseStageScript
{
	/// <summary>
	/// Length of the closing slowdown for win endings: in Update the time scale eases to zero
	/// during the last part of the ending period, starting this many seconds before it ends, e.g.
	/// at 12 s elapsed of a 17.5 s classic survivor win.
	/// </summary>
	public const float EndingSurvivors_SlowdownTime = 5.5f;
	/// <summary>
	/// Extra seconds added to both the ending time and the HUD time when survivors win outside
	/// classic mode, e.g. 17.5 + 2.5 = 20 s.
	/// </summary>
	public const float EndingMonster_DelayTime = 2.5f;
	/// <summary>
	/// Assigned in Awake and cleared in OnDestroy only while it still points at the object being
	/// destroyed, so a newer stage keeps its reference.
	/// </summary>
	private static StageScript instance;
	/// <summary>
	/// Starts at Created, the enum's default; while it is Created, EndStage ignores calls and
	/// RemovePlayer queues slots instead of removing them.
	/// </summary>
	private StageScript.StageState state;
	/// <summary>
	/// Unscaled time when EndStage ran; Update measures ending progress from it with
	/// Time.unscaledTime, so the slowdown it applies does not slow its own timer.
	/// </summary>
	private float endTime;
	/// <summary>
	/// Scaled Time.time at StartGame; the auto-balance checks in Update compare elapsed play time
	/// against it.
	/// </summary>
	private float startTime;
	/// <summary>
	/// FindGoals until DoBeginFinale sets Finale; nothing in this class sets it back.
	/// </summary>
	private StageScript.GameStates gameState;
	private LevelScript currentLevel;
	private LevelDefinition currentLevelDefinition;
	private LevelResources currentLevelResources;
	private AIDifficulties difficulty;
	private List<SurvivorController> survivorList;
	/// <summary>
	/// Counted from the player selections before any controller exists or any player leaves, so it
	/// stays fixed while survivorList shrinks; finale key totals, finale spawn counts, disconnect
	/// scoring and the single-survivor catch rule all use it.
	/// </summary>
	private int initialSurvivorCount;
	/// <summary>
	/// Null for observers or players joining a match in progress; intro, HUD, pause and totem
	/// preview code branch on it.
	/// </summary>
	private EntityController localCharacter;
	/// <summary>
	/// Parent for the totem spawn previews built in AddTotemSpawnPreviews.
	/// </summary>
	private GameObject totemSpawnsGO;
	/// <summary>
	/// Created during loading and used as the parent of totems, specials and pheromones, so those
	/// placement calls rely on loading having reached that point.
	/// </summary>
	private GameObject totemsGO;
    private GameObject specialsGO;
	private MonsterController monster;
	private List<GoalInstance> goals;
	private GameObject finalePortal;
	private List<FinaleKeyInstance> finaleKeys;
	private List<PickableBattery> batteries;
	private List<PickableConsumible> consumibles;
	private List<Totem> totems = new List<Totem>();
	private List<Special> specials = new List<Special>();
    /// <summary>
    /// Incremented once per PlaceSpecial and never reset here, so each special gets an index that
    /// GetSpecialByIndex and contextual chat can look up later.
    /// </summary>
    private int nextSpecialIndex;
	private int clearedGoalsCount;
	private int openedFinaleKeysCount;
	/// <summary>
	/// Both start at -1 so the first boost, for a count of zero, can fire; each then stores the
	/// count it fired for, limiting boosts to one per value of the cleared-goal or grab count.
	/// </summary>
	private int lastSurvivorAutoBalanceBoost = -1;
	private int lastMonsterAutoBalanceBoost = -1;
	private Scoring stageScore;
	private GameModes gameMode;
	private bool isOnline;
	private WhiteNoiseNetworkLogicBehaviour networkLogic;
	/// <summary>
	/// Stays Disconnected until EndStage records the real reason.
	/// </summary>
	private StageScript.EndStageReasons endReason = StageScript.EndStageReasons.Disconnected;
	private bool loaded;
	/// <summary>
	/// Real time of the last frame yielded during LOD batching; BatchLOD yields another frame once
	/// more than BatchFrameInterval seconds have passed since then.
	/// </summary>
	private float lastBatchFrameTime;
	private const float BatchFrameInterval = 0.1f;
	private GameObject introGO;
	/// <summary>
	/// Incremented by SurvivorCaught; the monster auto-balance boost in Update is timed from it.
	/// </summary>
	private int totalSurvivorGrabs;
	private GameAnalytics analytics;
	/// <summary>
	/// Only one input to AllowInput, which also requires the stage not to be paused or in the
	/// intro.
	/// </summary>
	private bool allowInput = true;
	private List<Lightstick> lightsticks = new List<Lightstick>();
	/// <summary>
	/// Kept in spawn order, so a list position equals the Index given to each preview, which lets
	/// DisableTotemSpawn and EnableTotemSpawn index the list directly.
	/// </summary>
	private List<TotemSpawn> totemSpawnPreviews = new List<TotemSpawn>();
    private int lastStatShown = -1;
    /// <summary>
    /// Slots that RemovePlayer was asked to remove while the stage was still Created; SetGameStage
    /// replays them once loading is done.
    /// </summary>
    private List<byte> pendingRemovePlayers = new List<byte>(); 

    /// <summary>
    /// Seconds from EndStage until Update calls FinishStage1, by reason: classic survivor win 17.5,
    /// other survivor wins 20, monster win 15.5, any disconnect reason 8.
    /// </summary>
    public static float EndingTime(GameModes gameMode, EndStageReasons reason)
	{
		switch (reason)
		{
		case EndStageReasons.SurvivorsWon:
			if (gameMode.IsClassic())
			{
				return 17.5f;
			}
			else
			{
				return 17.5f + EndingMonster_DelayTime;
			}
		case EndStageReasons.MonsterWon:
			return 15.5f;
		default:
			return 8f;
		}
	}

	/// <summary>
	/// Mirrors EndingTime with shorter values: 4.5 s less for wins (13 against 17.5, 11 against
	/// 15.5) and 4 s less for other reasons.
	/// </summary>
	public static float EndingHUDTime(GameModes gameMode, EndStageReasons reason)
	{
		switch (reason)
		{
		case EndStageReasons.SurvivorsWon:
			if (gameMode.IsClassic())
			{
				return 13f;
			}
			else
			{
				return 13f + EndingMonster_DelayTime;
			}
		case EndStageReasons.MonsterWon:
			return 11f;
		default:
			return 4f;
		}
	}

	public bool AllowInput
	{
		get
		{
			// False during MultiplayerPause, the intro or a base-class pause whatever allowInput
			// holds; the setter only controls the flag.
			return allowInput && state != StageState.MultiplayerPause && !IsPaused && state != StageState.Intro;
		}
		set
		{
			allowInput = value;
		}
	}

	public event Action<bool, bool> OnStageFinished;
	public event Action OnStageAbandoned;
	public event Action OnGameStarted;
	public event Action<SurvivorController> OnSurvivorCaught;
	public event Action<SurvivorController> OnBeginFinale;
	public event Action<StageScript.EndStageReasons> OnStageEnded;
	public event Action<EntityController> OnPlayerRemoved;
	public event Action<SurvivorController> OnSurvivorRespawnAsGhost;
	public event Action<SurvivorController> OnSurvivorDead;
	public event Action<Special> OnSpecialSpawned;
	public event Action<SurvivorController, TapeInstance> OnFindTape;
	public event Action<Totem> OnTotemRemoved;
	public event Action<Totem> OnTotemPlaced;
	public event Action<SurvivorController, BookInstance, bool> OnReadBook;
	public event Action<SurvivorController, RitualPentagramInstance> OnRitualFinished;
	public event Action<SurvivorController, RitualItemInstance, RitualPentagramInstance> OnRitualItemPicked;
	public event Action<SurvivorController, EggInstance> OnEggBroken;
	public event Action<SurvivorController, bool, CombinationLockButtonInstance, CombinationLockInstance> OnLockButtonPushed;
	public event Action<SurvivorController, CombinationLockInstance> OnLockOpen;
	public event Action<SurvivorController, GoalInstance, bool> OnClearGoal;
	public event Action<SurvivorController, FinaleKeyInstance> OnOpenFinaleKey;
	public event Action<EntityController, int> OnQuickChatReceived;
	public event Action<EntityController, ContextualTypes, MonoBehaviour> OnContextualChatReceived;

	public static StageScript Instance
	{
		get
		{
			return instance;
		}
	}

	public StageScript.StageState State
	{
		get
		{
			return state;
		}
	}

	public bool IsPlayState
	{
		get
		{
			// MultiplayerPause still counts as play, since online pausing does not stop the match
			// for others.
			return state == StageScript.StageState.Playing || state == StageScript.StageState.MultiplayerPause;
		}
	}

	public float StartTime
	{
		get
		{
			return startTime;
		}
	}

	public float EndTime
	{
		get
		{
			return endTime;
		}
	}

	public StageScript.GameStates GameState
	{
		get
		{
			return gameState;
		}
	}

	public bool IsFinale
	{
		get
		{
			return gameState == StageScript.GameStates.Finale;
		}
	}

	public LevelScript CurrentLevel
	{
		get
		{
			return currentLevel;
		}
	}

	public LevelDefinition CurrentLevelDefinition
	{
		get
		{
			return currentLevelDefinition;
		}
	}

	public LevelResources CurrentLevelResources
	{
		get
		{
			return currentLevelResources;
		}
	}

	public AIDifficulties Difficulty
	{
		get
		{
			return difficulty;
		}
	}

	public List<SurvivorController> Survivors
	{
		get
		{
			return survivorList;
		}
	}

	/// <summary>
	/// Yields survivors in list order and then the monster field as it stands.
	/// </summary>
	public IEnumerable<EntityController> Entities
	{
		get
		{
			foreach (SurvivorController sc in survivorList)
				yield return sc;
			yield return monster;
		}
	}

	public int AliveSurvivorsCount
	{
		get
		{
			int count = 0;
			foreach (SurvivorController controller in this.survivorList)
			{
					if (controller.Data.IsAlive)
						count++;
			}
			return count;
		}
	}

	/// <summary>
	/// Unlike AliveSurvivorsCount, it tolerates a null list and null entries, and counts survivors
	/// whose data reports IsFree rather than IsAlive.
	/// </summary>
	public int AliveAndFreeSurvivorCount
	{
		get
		{
			int count = 0;
			if (survivorList != null) {
				foreach (var survivor in survivorList) {
                    if (survivor == null) continue;
                    if (survivor.Data.IsFree) count++;
				}
			}
			return count;
		}
	}

	public int InitialSurvivorCount
	{
		get
		{
			return initialSurvivorCount;
		}
	}

	public int CurrentSurvivorCount
	{
		get
		{
			// Shrinks as RemovePlayer drops survivors; the auto-balance in Update only runs while
			// it is exactly 4.
			return survivorList.Count;
		}
	}

	public EntityController LocalCharacter
	{
		get
		{
			return localCharacter;
		}
	}

	public bool HasLocalCharacter
	{
		get
		{
			return localCharacter != null;
		}
	}

	public LocalEntityMovement LocalCharacterMovement
	{
		get
		{
			// The cast yields null when the local character's movement is not a
			// LocalEntityMovement.
			return localCharacter.Movement as LocalEntityMovement;
		}
	}

	public List<Totem> Totems
	{
		get
		{
			return totems;
		}
	}

	public List<Special> Specials
	{
		get
		{
			return specials;
		}
	}

	public EntityController GetCharacterFromSlot(byte slot)
	{
		// Returns null on a missing survivor list before the monster is checked; otherwise
		// survivors are searched first, then the monster.
		if (survivorList == null)
			return null;
		foreach (var controller in survivorList) { 
		if (controller != null && controller.PlayerSlot == slot)
				return controller;
		}
		if (monster != null && monster.PlayerSlot == slot)
			return monster;
		return null;
	}

	public SurvivorController GetSurvivorFromSlot(byte slot)
	{
		foreach (SurvivorController controller in survivorList) {
			if (controller.PlayerSlot == slot)
				return controller;
		}
		return null;
	}

	public MonsterController Monster
	{
		get
		{
			return monster;
		}
	}

	public List<GoalInstance> Goals
	{
		get
		{
			return goals;
		}
	}

	/// <summary>
	/// Returns the first goal with that index; several goals can share a GoalIndex (ReadBook and
	/// CombinationLockOpened disable the others), and a goal of another type than T comes back as
	/// null.
	/// </summary>
	public T GetGoalFromIndex<T>(byte goalIndex) where T : GoalInstance
	{
		foreach (GoalInstance input in goals)
		{
			if (input.GoalIndex == goalIndex)
				return input as T;
		}
		return default(T);
	}

    /// <summary>
    /// Picks one goal among those sharing a GoalIndex by also matching SubIndex, as contextual chat
    /// needs.
    /// </summary>
    public T GetGoalFromIndex<T>(byte goalIndex, byte subIndex) where T : GoalInstance
    {
        foreach (GoalInstance input in goals)
        {
            if (input.GoalIndex == goalIndex && input.SubIndex == subIndex)
                return input as T;
        }
        return default(T);
    }

	public GameObject FinalePortal
	{
		get
		{
			return this.finalePortal;
		}
	}

	public List<FinaleKeyInstance> FinaleKeys
	{
		get
		{
			return finaleKeys;
		}
	}

	public FinaleKeyInstance GetFinaleKeyFromIndex(byte keyIndex)
	{
		// The key list stays null until DoBeginFinale creates it.
		if (finaleKeys == null)
			return null;
		foreach (FinaleKeyInstance input in finaleKeys)
		{
			if (input.KeyIndex == keyIndex)
				return input;
		}
		return null;
	}

	public List<PickableBattery> Batteries
	{
		get
		{
			return batteries;
		}
	}

	public PickableBattery GetBatteryFromIndex(byte batteryIndex)
	{
		foreach (PickableBattery battery in batteries)
		{
			if (battery.BatteryIndex == batteryIndex)
				return battery;
		}
		return null;
	}

	public List<PickableConsumible> Consumibles
	{
		get
		{
			return consumibles;
		}
	}

	public PickableConsumible GetConsumibleFromIndex(short consumibleIndex)
	{
		foreach (PickableConsumible consumiblesInfo in consumibles)
		{
			if (consumiblesInfo.ConsumibleIndex == consumibleIndex)
				return consumiblesInfo;
		}
		return null;
	}

	public List<Lightstick> Lightsticks
	{
		get
		{
			return lightsticks;
		}
	}

    public int NextSpecialIndex {
        get { return nextSpecialIndex; }
    }

	/// <summary>
	/// Matches the index handed out by PlaceSpecial; the search stops at the first index match, so
	/// a special of another type than T gives null.
	/// </summary>
	public T GetSpecialByIndex<T>(int index) where T : Special
	{
		foreach (Special special in specials) {
			if (special.Index != index)
				continue;

			return special as T;
		}
		return default(T);
		}

	public int ClearedGoals
	{
		get
		{
			return clearedGoalsCount;
		}
	}

	public int OpenedFinaleKeys
	{
		get
		{
			return openedFinaleKeysCount;
		}
	}

	public Scoring StageScore
	{
		get
		{
			return stageScore;
		}
	}

	public GameModes GameMode
	{
		get
		{
			return gameMode;
		}
	}

	public bool IsOnline
	{
		get
		{
			return isOnline;
		}
	}

	public bool IsHost
	{
		get
		{
            // An offline game counts as host, so host-only logic also runs in single player.
            return !isOnline || MilkNetworkManager.singleton.IsHost;
		}
	}

	public WhiteNoiseNetworkLogicBehaviour NetworkLogic
	{
		get
		{
			return networkLogic;
		}
	}

	public void SetNetworkLogic(WhiteNoiseNetworkLogicBehaviour value)
	{
		networkLogic = value;
	}

	/// <summary>
	/// The stage object is kept across scene loads before the loading coroutine starts, so loading
	/// continues through the level scene change.
	/// </summary>
	protected override void Awake()
	{
        base.Awake();
        
		instance = this;
		DontDestroyOnLoad(this.gameObject);

		StartCoroutine (SetGameStage ());
	}

	public bool Loaded
	{
		get
		{
			return this.loaded;
		}
		set
		{
			this.loaded = value;
		}
	}

	IEnumerator SetGameStage()
	{
		// When true, the nested coroutines below are run to completion with MoveNext loops in the
		// same frame instead of being yielded.
		bool dontWait = false; // For debugging purposes

        WhiteNoiseGameData gameData;
        if (!GameManager.TryGetCurrentGame(out gameData))
        {
            Debug.LogError("Game not properly set up!");
        }

        // Registers this stage with the current game data before reading the stage parameters
        // chosen for the match.
        gameData.SetStage(this);
        StageParameters parameters = gameData.StageParameters;

        isOnline = gameData.PersistentData.IsOnline;
		gameMode = parameters.GameMode;
		currentLevelDefinition = parameters.Level;

		Debug.Log(Time.realtimeSinceStartup + " - " + "Load Level" + " - Frame: " + Time.frameCount);

		// The Pathfinding child is kept inactive until the level, goals, batteries, consumibles
		// and tombs exist, then enabled and updated.
		GameObject pathfinding = transform.Find ("Pathfinding").gameObject;
		pathfinding.SetActive(false);

		if (!dontWait )yield return null;

		currentLevelResources = currentLevelDefinition.GetResources();
		Debug.Log (Time.realtimeSinceStartup+ " - " +"GetResourcesAsync" + " - Frame: " + Time.frameCount);

		// The instantiate coroutine fills this future, and result.Value is read only after the
		// coroutine has finished.
		Lorrevia.Utils.Future<GameObject> result = new Future<GameObject> ();
		var coroutine = PrefabProxy.InstantiateCoroutine (currentLevelResources.Prefab.gameObject, result);
		if (!dontWait) yield return coroutine;
		else while(coroutine.MoveNext());

		Debug.Log (Time.realtimeSinceStartup + " - " + "Level Loaded" + " - Frame: " + Time.frameCount);

		GameObject levelGO = result.Value;

		// Combines level meshes per LOD group before anything else is placed, spreading the work
		// over frames.
		coroutine = BatchLOD(levelGO);
		if (!dontWait)
			yield return coroutine;
		else 
			while (coroutine.MoveNext());
		
		// Created here, so PlaceSpecial, PlaceTotem and PlacePheromones must not run before this
		// point of loading.
		totemsGO = new GameObject("Totems");

		Debug.Log (Time.realtimeSinceStartup + " - " +"LODs batched" + " - Frame: " + Time.frameCount);

		if (currentLevelResources.SoundAmbience != null) 
		{
			GameObject amb = Instantiate(currentLevelResources.SoundAmbience.gameObject) as GameObject;
			amb.transform.parent = transform;
			amb.name = currentLevelResources.SoundAmbience.gameObject.name;
		}

		currentLevel = levelGO.GetComponent<LevelScript> ();
		difficulty = parameters.Difficulty;

		clearedGoalsCount = 0;

		// The audio seed from the stage parameters goes into goal creation with the goal setup.
		goals = currentLevel.CreateGoals(parameters.Goals, parameters.AudioRandSeed);
		batteries = currentLevel.CreateBatteries (parameters.Batteries);
		consumibles = currentLevel.CreateConsumibles (parameters.Consumibles);
		currentLevel.CreateTombs (currentLevelDefinition);
		pathfinding.SetActive(true);
		currentLevelResources.updatePathfinding();

		Debug.Log (Time.realtimeSinceStartup + " - " +"Load players");

		survivorList = new List<SurvivorController> (4);
		// The scene's main camera is turned off; the characters or the EmptyCamera prefab supply
		// the view instead.
		if (Camera.main != null)
			Camera.main.gameObject.SetActive (false);

		initialSurvivorCount = 0;

		// Survivors are counted in a separate pass before any character is spawned, so the count
		// covers every survivor selection.
		foreach (PlayerSelection selection in parameters.Players)
		{
			if(selection.Team == Teams.Survivors)
				initialSurvivorCount++;
		}
		
		foreach (PlayerSelection selection in parameters.Players)
		{
			Vector3 position;
			Quaternion rotation;
			// Spawn position and rotation come from the team, the match's spawn point group and
			// the selection's own spawn point.
			currentLevel.GetSpawnpoint(selection.Team, parameters.SpawnPointGroup, selection.SpawnPoint, out position, out rotation);

			if (selection.Team == Teams.Monster)
			{
				GameObject src;
			
				// The prefab depends on who controls the character: Local, Network, or a bot for
				// any other type.
				if(selection.Type == PlayerSelection.PlayerType.Local)
					src = Resources.Load<GameObject>("Characters/MonsterLocal");
				else if(selection.Type == PlayerSelection.PlayerType.Network)
					src = Resources.Load<GameObject>("Characters/MonsterRemote");
				else
					src = Resources.Load<GameObject>("Characters/MonsterBot");
				GameObject gameObject = UnityEngine.Object.Instantiate(src) as GameObject;
				// Characters are kept across scene loads like the stage itself; Dispose destroys
				// them explicitly.
				UnityEngine.Object.DontDestroyOnLoad (gameObject);
				gameObject.transform.rotation = rotation;
				gameObject.transform.position = position;
				monster = gameObject.GetComponent<MonsterController> ();
				monster.SetSelection (selection);

				if(selection.Type == PlayerSelection.PlayerType.Local)
					localCharacter = monster;
			}
			else
			{
				GameObject src;
				if(selection.Type == PlayerSelection.PlayerType.Local)
					src = Resources.Load<GameObject>("Characters/PlayerLocal");
				else if(selection.Type == PlayerSelection.PlayerType.Network)
					src = Resources.Load<GameObject>("Characters/PlayerRemote");
				else
					src = Resources.Load<GameObject>("Characters/PlayerBot");
				GameObject gameObject = UnityEngine.Object.Instantiate(src) as GameObject;
				UnityEngine.Object.DontDestroyOnLoad (gameObject);
				gameObject.transform.rotation = rotation;
				gameObject.transform.position = position;
				SurvivorController controller = gameObject.GetComponent<SurvivorController> ();
				controller.SetSelection (selection);
				survivorList.Add (controller);

				if(selection.Type == PlayerSelection.PlayerType.Local)
				{
					localCharacter = controller;

					// Insanity sound and skybox are attached only to the local survivor, reset to
					// its local origin so they follow it.
					if (currentLevelResources.InsanitySfx != null)
					{
						GameObject sfx = Instantiate(currentLevelResources.InsanitySfx.gameObject) as GameObject;
						sfx.transform.parent = localCharacter.transform;
						sfx.transform.Reset ();
					}

					if (currentLevelResources.Skybox != null) {
						GameObject skybox = Instantiate(currentLevelResources.Skybox.gameObject) as GameObject;
						skybox.transform.parent = localCharacter.transform;
						skybox.transform.Reset ();
					}
				}
			}
		}

		// No local character means an observer or a player joining late; an empty camera gives
		// them a view.
		if (localCharacter == null)
		{
			// Observer or Joining in progress game
			GameObject go = Resources.Load<GameObject>("Characters/EmptyCamera");
			UnityEngine.Object.Instantiate(go);
		}
		
		// Init runs only after every controller has been created and added, so survivorList and
		// monster are complete when it runs.
		foreach(SurvivorController survivor in survivorList)
			survivor.Init();

		monster.Init();
        // Previews are built for everyone but start visible only when the local player is the
        // monster.
        AddTotemSpawnPreviews (localCharacter is MonsterController);
		// Time is frozen from here until GameIntro sets the scale back to 1 a few lines later.
		Time.timeScale = 0f;

		state = StageScript.StageState.Loaded;

		GameObject uiRootPrefab = Resources.Load<GameObject>("UI/HUD/UI Root");
		GameObject uiRootInstance = Instantiate(uiRootPrefab);
		uiRootInstance.name = uiRootPrefab.name;

		MixerGame.TransitionTo(0.4f);

		// Audio loops in the level update their listener now that the character cameras exist.
		AudioLoopHelper[] audioLoops = result.Value.GetComponentsInChildren<AudioLoopHelper> ();

		for (int i = 0; i < audioLoops.Length; i++) {
			audioLoops[i].UpdateListener ();
		}

		GameIntro ();
		Debug.Log (Time.realtimeSinceStartup + " - " +"Stage Loaded" + " - Frame: " + Time.frameCount);

		// Marks loading done, then waits one frame before setting echo and reverb and handling
		// queued removals.
		loaded = true;
		yield return null;

		JukeboxScript.SetParamVolume("Echo", currentLevelResources.SoundEcho*0.5f);
		JukeboxScript.SetParamVolume("Reverb", currentLevelResources.SoundReverb);


	    // Removals queued while the state was Created are applied now; an online monster removal
	    // swaps in a bot, which is reported over the network.
	    foreach (var character in pendingRemovePlayers) {
            bool unused;
            RemovePlayer(character, out unused);
            if (unused && isOnline) {
                gameData.PersistentData.NetworkLogic.MonsterReplacedWithBot();
            }
	    }

	    // With no monster and no free survivor left after those removals, the match cannot go on
	    // and ends as Disconnected.
	    if (monster == null && AliveAndFreeSurvivorCount == 0) {
	        EndStage(EndStageReasons.Disconnected);
	    }
	}

	/// <summary>
	/// Walks every LOD component in the level and relays each frame yielded by the recursive
	/// overload, adding a frame whenever more than 0.1 s of real time has passed since the last
	/// yield.
	/// </summary>
	IEnumerator BatchLOD(GameObject levelGO)
	{
		List<MilkLODAuto> processedLods = new List<MilkLODAuto> ();

		var lodAuto = levelGO.GetComponentsInChildren<MilkLODAuto> ();
		lastBatchFrameTime = Time.realtimeSinceStartup;
		foreach (var mla in lodAuto) {
			var c = BatchLOD (mla, processedLods);
			while (c.MoveNext())
				yield return null;

			if (Time.realtimeSinceStartup - lastBatchFrameTime > BatchFrameInterval) {
				yield return null;
				lastBatchFrameTime = Time.realtimeSinceStartup;
			}
		}
	}

	/// <summary>
	/// Depth first: nested LOD groups are combined before their parent, and processedLods stops a
	/// group from being combined twice, since the outer loop also meets nested groups that were
	/// already handled here.
	/// </summary>
	IEnumerator BatchLOD(MilkLODAuto mla, List<MilkLODAuto> processedLods) 
	{
		if (processedLods.Contains (mla))
			yield break;
		if (mla == null)
			yield break;

		var children = mla.GetComponentsInChildren<MilkLODAuto> ();
		foreach (var child in children) {
			if (child == mla)
				continue;
			if (processedLods.Contains (child))
				continue;
			var c = BatchLOD (child, processedLods);

			while (c.MoveNext())
				yield return null;
		}
		// Checked again because the component can be destroyed during the frames yielded while
		// children were processed.
		if (mla == null)
			yield break;
			

		// A new Root child, reset to the group's local origin, receives the meshes combined by
		// material.
		GameObject lodRoot = new GameObject ("Root");
		lodRoot.transform.parent = mla.transform;
		lodRoot.transform.Reset ();

		SceneUtils.SmartCombineByMaterial (mla.gameObject, lodRoot);

		processedLods.Add (mla);

		// The time stamp is taken both before and after the yield, so the next budget counts from
		// the frame that resumed.
		if (Time.realtimeSinceStartup - lastBatchFrameTime > StageScript.BatchFrameInterval) {
			lastBatchFrameTime = Time.realtimeSinceStartup;
			yield return null;
			lastBatchFrameTime = Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// Empty override, so the base class Start logic does not run for this stage.
	/// </summary>
	protected override void Start()
	{
	}

	/// <summary>
	/// Sets Intro and restores normal time; observers skip the camera and finish the intro at once,
	/// while players get an intro camera at their character and FinishIntro after its
	/// TotalDuration.
	/// </summary>
	private void GameIntro()
	{
		state = StageState.Intro;
		Time.timeScale = 1f;

		if (localCharacter == null)
		{
			// If we don't have a local character it means we are an observer
			// In this case we can skip the intro if the game is already in progress
			FinishIntro();
		}
		else
		{
			GameObject introPrefab = Resources.Load<GameObject>("LevelIntroCamera");
			introGO = Instantiate(introPrefab, localCharacter.transform.position, localCharacter.transform.rotation) as GameObject;
			LevelIntroCamera levelIntroCam = introGO.GetComponent<LevelIntroCamera>();
			StartCoroutine(Coroutines.DelayTask(levelIntroCam.TotalDuration, () => FinishIntro()));
		}
	}

	private void FinishIntro()
	{
		// Guard so only the first call while in Intro proceeds; the delayed call does nothing if
		// the stage has already moved on, for example after EndStage.
		if(state != StageScript.StageState.Intro)
			return;

		Destroy(introGO);

		PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);

        WhiteNoiseGameData gameData = GameManager.GetCurrentGame<WhiteNoiseGameData>();

        // Online, the client shows a waiting panel to players and reports that it has loaded;
        // StartGame is not called here in that case. Offline, the game starts at once.
        if (gameData.PersistentData.IsOnline)
		{
			// Waiting for other players to load
			if (localCharacter != null)
				PanelManager.Instance.Switch("UI/HUD/WaitingForPlayers", true, false);

            gameData.PersistentData.NetworkLogic.SendGameLoaded();
		}
		else
			StartGame();
	}

	/// <summary>
	/// Valid only from Intro; it records the start time, switches both this state and the base
	/// state to Playing, creates fresh analytics and tells each controller the game has started.
	/// </summary>
	public void StartGame()
	{
		if(state != StageScript.StageState.Intro)
		{
			Debug.LogError("Invalid state for StartGame call: " + state);
			return;
		}

		if(localCharacter != null)
			PanelManager.Instance.Switch("UI/HUD/Game", true, false);

		startTime = Time.time;
		state = StageScript.StageState.Playing;
		BaseState = BaseStageState.Playing;
		analytics = new GameAnalytics();

		foreach(SurvivorController controller in this.survivorList)
		{
			if(controller != null)
				controller.GameStarted();
		}
		if(monster != null)
			monster.GameStarted();

		if(OnGameStarted != null)
			OnGameStarted();
	}

	/// <summary>
	/// Returns false for a null or already cleared tape, so a tape is counted once; otherwise it is
	/// picked, announced and passed to ClearGoal.
	/// </summary>
	public bool FindTape(SurvivorController survivor, TapeInstance tape)
	{
		if(tape == null)
		{
			Debug.LogError("Tape is null!");
			return false;
		}

		if(tape.IsCleared)
			return false;
		
		tape.Picked();

		if(OnFindTape != null)
			OnFindTape(survivor, tape);

		ClearGoal(survivor, tape);
		return true;
	}

	/// <summary>
	/// Read reports whether the book counts as new; the event fires either way, but only a new book
	/// clears a goal, and it disables every other uncleared book sharing its GoalIndex so that
	/// index counts once. Returns true even when the book was not new.
	/// </summary>
	public bool ReadBook(SurvivorController survivor, BookInstance book)
	{
		if(book == null)
		{
			Debug.LogError("Book is null!");
			return false;
		}

		if(book.IsCleared)
			return false;
		
		bool newBook = book.Read();

		if(OnReadBook != null)
			OnReadBook(survivor, book, newBook);

		if(newBook)
		{
			survivor.Data.SpecialGoalAccomplished();

			foreach (GoalInstance goal in goals)
			{
				BookInstance otherBook = goal as BookInstance;

				if(otherBook == null)
					continue;

				if(otherBook.GoalIndex != book.GoalIndex)
					continue;

				if(otherBook.IsCleared)
					continue;

				otherBook.Disable();
			}
			
			ClearGoal(survivor, book);
		}

		return true;
	}

	/// <summary>
	/// Same pattern as FindTape, with the survivor also credited for a special goal before
	/// ClearGoal.
	/// </summary>
	public bool RitualFinished(SurvivorController survivor, RitualPentagramInstance pentagram)
	{
		if(pentagram == null)
		{
			Debug.LogError("Pentagram is null!");
			return false;
		}

		if(pentagram.IsCleared)
			return false;
		
		pentagram.RitualFinished();

		if(OnRitualFinished != null)
			OnRitualFinished(survivor, pentagram);

		survivor.Data.SpecialGoalAccomplished();
		
		ClearGoal(survivor, pentagram);
		return true;
	}

	public void RitualItemPicked(SurvivorController survivor, RitualItemInstance item)
	{
		if(OnRitualItemPicked != null)
			OnRitualItemPicked(survivor, item, item.Pentagram);
	}

	/// <summary>
	/// Unlike RitualFinished, the survivor is credited before the event is raised.
	/// </summary>
	public bool BrokenEgg(SurvivorController survivor, EggInstance egg)
	{
		if(egg == null)
		{
			Debug.LogError("Egg is null!");
			return false;
		}

		if(egg.IsCleared)
			return false;

		egg.Break();

		survivor.Data.SpecialGoalAccomplished();

		if(OnEggBroken != null)
			OnEggBroken(survivor, egg);

		ClearGoal(survivor, egg);
		return true;
	}

	public void CombinationLockButtonPushed(SurvivorController survivor, CombinationLockButtonInstance button, bool correct)
	{
		if(OnLockButtonPushed != null)
			OnLockButtonPushed(survivor, correct, button, button.CombinationLock);
	}

	/// <summary>
	/// After opening, every uncleared goal sharing the lock's GoalIndex is disabled, whatever its
	/// type, before the lock is cleared.
	/// </summary>
	public bool CombinationLockOpened(SurvivorController survivor, CombinationLockInstance combinationLock)
	{
		Debug.Log("Combination lock opened");

		if(combinationLock == null)
		{
			Debug.LogError("Lock is null!");
			return false;
		}

		if(combinationLock.IsCleared)
			return false;

		combinationLock.Open();

		survivor.Data.SpecialGoalAccomplished();

		if(OnLockOpen != null)
			OnLockOpen(survivor, combinationLock);
		
		foreach(GoalInstance goal in goals)
		{
			if(goal == null)
				continue;

			if(goal.GoalIndex != combinationLock.GoalIndex)
				continue;

			if(goal.IsCleared)
				continue;

			goal.Disable();
		}
		
		ClearGoal(survivor, combinationLock);
		return true;
	}

	/// <summary>
	/// Central bookkeeping for every cleared goal: counts it, teleports the monster away when it is
	/// within 10 units of the goal (a goal 7 units away gives teleport true), reports that flag
	/// with the event, cancels survivor auto-balance boosts, and at eight cleared goals ends a
	/// classic game or starts the finale.
	/// </summary>
	private void ClearGoal(SurvivorController survivor, GoalInstance goal)
	{
		clearedGoalsCount++;

		bool teleport = false;
		if(monster != null && Vector3.Distance(goal.transform.position, monster.transform.position) <= 10f)
		{
			teleport = true;
			monster.ForceTeleport(MonsterData.TeleportReason.Goal);
		}

		if(OnClearGoal != null)
			OnClearGoal(survivor, goal, teleport);

		foreach(SurvivorController controller in survivorList)
		{
			if(controller == null)
				continue;

			controller.Data.SetAutoBalanceBoost(false);
		}

		if(ClearedGoals >= 8)
		{
			if(gameMode.IsClassic())
				EndStage(EndStageReasons.SurvivorsWon);
			else
				BeginFinale(survivor);
		}
	}

	/// <summary>
	/// Chooses a finale spawn group by how far its portal is from the nearest alive survivor. The
	/// first pass takes groups at 50 to 80 units, the second any group at 50 or more, and if both
	/// are empty a random group. Example: 65 units qualifies in the first pass, 95 only in the
	/// second, 40 only through the random fallback. With no alive survivors the nearest distance
	/// stays at float.MaxValue, so every group qualifies in the second pass.
	/// </summary>
	private byte GetFinaleGroupIndex()
	{
		List<byte> spawnGroupsToChooseFrom = new List<byte>();

		const float minDistRange = 50f;
		const float incrementalMinDistRange = 30f; // maxDist = minDist + incrementalMinDistRange

		for(int iterationNum = 0; iterationNum < 2; ++iterationNum)  // We do 2 iterations: one trying to find a valid spawn closer and then if nothing is found a 30m further one
		{
			spawnGroupsToChooseFrom.Clear();

			for(byte i = 0; i < currentLevelDefinition.FinaleSpawnGroups.Length; ++i)
			{
				var spawnGroup = currentLevelDefinition.FinaleSpawnGroups[i];
				var spawnPoint = spawnGroup.PortalSpawn;

				float nearestDistToLiveSurvivors = float.MaxValue;
				foreach(SurvivorController survivor in survivorList)
				{
					if(survivor == null) continue;
					if(!survivor.Data.IsAlive) continue;

					nearestDistToLiveSurvivors = Math.Min(nearestDistToLiveSurvivors, Vector3.Distance(survivor.transform.position, spawnPoint));
				}

				// Check if it's close enough to some alive survivor
				if(nearestDistToLiveSurvivors < minDistRange)
					continue;

				if(iterationNum == 0 && nearestDistToLiveSurvivors > minDistRange + incrementalMinDistRange)
					continue;

				spawnGroupsToChooseFrom.Add(i);
			}

			if(spawnGroupsToChooseFrom.Count > 0)
				return GameMath.PickOne(spawnGroupsToChooseFrom);
		}

		return (byte)GameMath.Random.Next(currentLevelDefinition.FinaleSpawnGroups.Length);
	}

	public void BeginFinale(SurvivorController survivor)
	{
		// Online, only the host picks the spawn group and finale spawns and sends them; clients do
		// nothing here and run DoBeginFinale when the message arrives. Offline, the same choice
		// feeds DoBeginFinale directly.
		if(isOnline)
		{
			if(MilkNetworkManager.singleton.IsHost)
			{
				// Let's beginFinale in the end of the frame so all other RPCs can be processed (like break lock events for example) So not to confuse the monster)
				StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
				{
					byte finaleGroupSpawnIndex = GetFinaleGroupIndex();
					var fss = currentLevelDefinition.GetRandomFinaleSpawns(finaleGroupSpawnIndex, initialSurvivorCount);

					networkLogic.SendBeginFinale(survivor, fss);
				}));
			}
		}
		else
		{
			byte finaleGroupSpawnIndex = GetFinaleGroupIndex();
			var fss = currentLevelDefinition.GetRandomFinaleSpawns(finaleGroupSpawnIndex, initialSurvivorCount);
			DoBeginFinale(survivor, fss);
		}
	}

	/// <summary>
	/// Shared second half of the finale start: disables every uncleared goal, builds the keys and
	/// the portal through the level, switches gameState and raises the event.
	/// </summary>
	public void DoBeginFinale(SurvivorController survivor, FinaleSpawnSelection fss)
	{
		foreach (GoalInstance goal in goals)
		{
			if(goal.IsCleared)
				continue;

			goal.Disable();
		}

		finaleKeys = currentLevel.CreateFinale(fss, out finalePortal);
		gameState = GameStates.Finale;
		if(OnBeginFinale != null)
			OnBeginFinale(survivor);
	}

	/// <summary>
	/// The IsPicked guard keeps a key from counting twice; survivors win once the opened count
	/// reaches GameGlobals.FinalePickCount for the initial survivor count.
	/// </summary>
	public bool FinaleKeyOpened(SurvivorController survivor, FinaleKeyInstance key)
	{
		if(key == null)
		{
			Debug.LogError("Key is null!");
			return false;
		}

		if(key.IsPicked)
			return false;

		openedFinaleKeysCount++;
		key.Picked();

		if(OnOpenFinaleKey != null)
			OnOpenFinaleKey(survivor, key);

		if(OpenedFinaleKeys >= GameGlobals.FinalePickCount(initialSurvivorCount))
		{
			EndStage(EndStageReasons.SurvivorsWon);
		}

		return true;
	}

	public bool PickBattery(PickableBattery battery)
	{
		if(battery == null)
			return false;
		
		if(battery.IsPicked)
			return false;
		
		battery.Picked();

		return true;
	}

	/// <summary>
	/// When the picker was carrying an item, that item is dropped at the picked consumible's pose
	/// as a new consumible whose index is the current list count, e.g. 12 when the list holds 12
	/// entries; this class only appends to the list.
	/// </summary>
	public bool PickConsumible(PickableConsumible consumible, ConsumibleItems? previous)
	{
		if(consumible == null)
			return false;
		
		if(consumible.IsPicked)
			return false;

		consumible.Picked();

		if(previous != null)
			consumibles.Add(currentLevel.CreateConsumible(previous.Value, (short)consumibles.Count, false, consumible.transform.position, consumible.transform.rotation));

		return true;
	}

	public bool PlaceConsumible(ConsumibleItems item, Vector3 position, Quaternion rotation, short index = -1)
	{
		// An index of -1 means the next free list position, as in PickConsumible.
		if(index == -1)
			index = (short)consumibles.Count;
		consumibles.Add(currentLevel.CreateConsumible(item, index, false, position, rotation));
		return true;
	}

	public StageScript.EndStageReasons EndReason
	{
		get
		{
			return endReason;
		}
	}

	/// <summary>
	/// Ignored while Created or already Ending, so the first reason wins; Intro is allowed and
	/// switches the HUD in. Base pause states are forced back to Playing so the ending runs in
	/// Update.
	/// </summary>
	public void EndStage(StageScript.EndStageReasons endReason)
	{
		if (state == StageState.Created) 
			return;
		if (state == StageState.Ending)
			return; // Already ending

		if (state == StageState.Intro && localCharacter != null)
			PanelManager.Instance.Switch("UI/HUD/Game", true, false);

		if (BaseState == BaseStageState.Loading ||
				BaseState == BaseStageState.Paused ||
				BaseState == BaseStageState.GuidePaused)
			BaseState = BaseStageState.Playing; // To enable normal controls

		// The reason and unscaled end time drive the ending timer in Update and later scoring.
		this.endReason = endReason;
		state = StageState.Ending;
		endTime = Time.unscaledTime;

		foreach(SurvivorController controller in survivorList)
			controller.GameEnded(endReason);
		if(monster != null)
			monster.GameEnded(endReason);

		if(OnStageEnded != null)
			OnStageEnded(endReason);

		if (HasLocalCharacter)
			(LocalCharacter.Movement as LocalEntityMovement).InputGroup.Enabled = false;


		// The score built here stands for FinishStage1; ExitGame replaces it through
		// CheckDisconnectionResult.
		stageScore = Scoring.CreateScoring (endReason);
		if (endReason == EndStageReasons.SurvivorsWon || endReason == EndStageReasons.MonsterWon)
		{
			// Wins restore normal time before the ending slowdown in Update; other reasons keep
			// the current scale.
			Time.timeScale = 1f;

			if(this.HasLocalCharacter)
			{
				GameObject introPrefab = Resources.Load<GameObject>("GameOverCamera");

				if (endReason == EndStageReasons.SurvivorsWon) 
				{
					// A classic survivor win frames the monster; other survivor wins frame the
					// portal, play the portal cutscene there and hide the portal; a monster win
					// uses the camera prefab's own placement.
					if (gameMode.IsClassic())
						introGO = Instantiate (introPrefab, monster.transform.position, monster.transform.rotation) as GameObject;
					else {
						introGO = Instantiate(introPrefab, finalePortal.transform.position, finalePortal.transform.rotation) as GameObject;
						GameObject cutscene = Resources.Load<GameObject>(LevelScript.FinalePortalPath + "Cutscene");
						Instantiate(cutscene, finalePortal.transform.position, finalePortal.transform.rotation);
						finalePortal.SetActive (false);
					}
				} else
					introGO = Instantiate(introPrefab) as GameObject;
			}
		}
	}

	/// <summary>
	/// Leaves a match early, straight to Finished without the ending period; a second call returns
	/// at once. The abandon event fires only when the player left on purpose.
	/// </summary>
	public void ExitGame(bool disconnected = false)
	{
		if (state == StageState.Finished)
			return;
		Time.timeScale = 1f;
		state = StageState.Finished;
		if(!disconnected && OnStageAbandoned != null)
			OnStageAbandoned ();

	    WhiteNoisePersistentGameData persistentGameData;
        // Online play is stopped before scoring and before the stage is disabled.
        if (IsOnline && GameManager.TryGetPersistentData<WhiteNoisePersistentGameData>(out persistentGameData))
        {
            persistentGameData.StopOnline();
        }

		CheckDisconnectionResult (disconnected);

	    WhiteNoiseGameData gameData;
	    if (GameManager.TryGetCurrentGame(out gameData))
	    {
	        gameData.SetLastRoundScore(stageScore);
	    }

		if(OnStageFinished != null)
			OnStageFinished(false, disconnected);

		// Characters are only deactivated here; a bare object with an AudioListener is added while
		// the loading panel takes over for the main menu.
		Disable ();
		MenuScreenScript.StartPanel = disconnected ? MenuScreenScript.MainMenuStartPanels.Disconnected 
			: MenuScreenScript.MainMenuStartPanels.MainMenu;

		StageLoader.LoadSection = StageLoader.Sections.MainMenu;
		GameObject gameObj = new GameObject();
		gameObj.AddComponent<AudioListener>();
		PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
		PanelManager.Instance.Push("UI/Menu/Loading", true);

	}

	/// <summary>
	/// A voluntary exit is always scored as Disconnected. After a disconnection a survivor is
	/// credited with a win in the finale or with six or more goals cleared, and the monster when
	/// free survivors are at most half the initial count, using integer division: with 4 initial, 2
	/// or fewer free; with 3 initial, 1 or fewer.
	/// </summary>
	void CheckDisconnectionResult(bool disconnected)
	{
	    if (!disconnected) {
	        stageScore = Scoring.CreateScoring(EndStageReasons.Disconnected);
	        return;
	    }

	    var team = localCharacter.Data.Team;

		if (team == Teams.Survivors) 
		{
			if (IsFinale || (clearedGoalsCount >= 6))
				stageScore = Scoring.CreateScoring (EndStageReasons.Disconnected_SurvivorWon);
			else
				stageScore = Scoring.CreateScoring (EndStageReasons.Disconnected);
		} 
		else 
		{
			if (AliveAndFreeSurvivorCount <= initialSurvivorCount / 2)
				stageScore = Scoring.CreateScoring (EndStageReasons.Disconnected_MonsterWon);
			else
				stageScore = Scoring.CreateScoring (EndStageReasons.Disconnected);
		}
	}

	/// <summary>
	/// Finds a spot about distance ahead of source for placing an object: a forward ray at 0.4
	/// height stops at walls, a short downward ray finds the floor, and then either the point is
	/// snapped onto the navmesh or a sphere cast makes sure an object of the given radius fits
	/// before the nearest obstacle.
	/// </summary>
	public Vector3 EnsurePlaceableDistance(EntityController source, float distance, float radius, bool usePathfinding = false)
	{
		float halfHeight = 0.4f;
		
		// Get target point with raycast down
		Vector3 forwardVector = source.transform.forward;
		// Only the horizontal part of forward is used, so looking up or down does not change the
		// placement distance. Example: distance 2 with no walls gives a point 2 units ahead.
		Vector3 baseTargetPosition = source.transform.position + new Vector3(forwardVector.x, 0, forwardVector.z) * distance + new Vector3 (0, halfHeight, 0);

		Vector3 rayOrigin = source.transform.position + new Vector3 (0, halfHeight, 0);
		Vector3 dir = baseTargetPosition - rayOrigin;
		float actualDistance = dir.magnitude;
		dir = dir.normalized;

		RaycastHit rh;
		Vector3 raycastPosition;
		// The mask combines the occluder and collider layers, so only those layers stop the
		// forward ray.
		if (Physics.Raycast(rayOrigin, dir, out rh, actualDistance, 1 << GameGlobals.LayerOccluder | 1 << GameGlobals.LayerCollider ))
		{
			raycastPosition = rh.point;
			actualDistance = (raycastPosition - rayOrigin).magnitude;
		}
		else
		{
			raycastPosition = rayOrigin + dir*actualDistance;
		}
		
		// Starting 0.01 above the raised point, the 0.8 ray reaches about 0.39 below the source's
		// base height; a floor lower than that is missed and the source's own position is used
		// instead.
		if (Physics.Raycast (raycastPosition + new Vector3 (0, 0.01f, 0), new Vector3 (0, -1f, 0), out rh, 0.8f, 1 << GameGlobals.LayerOccluder | 1 << GameGlobals.LayerCollider | 1 << GameGlobals.LayerIK))
		{
			raycastPosition = rh.point;
		}
		else
		{
			raycastPosition = source.transform.position;
		}

		Vector3 targetPosition;
		if (usePathfinding)		
		{
			// The nearest node on the A* recast graph, under a RaycastConstraint built from the
			// source position, supplies the snapped point.
			NNInfo nearest = AstarPath.active.astarData.recastGraph.GetNearestForce(raycastPosition, new RaycastConstraint(source.transform.position));
			if (nearest.node != null)
			{
				// Lifted 0.25 above the clamped navmesh point before casting down again, so the
				// final point rests on the collision floor.
				raycastPosition = nearest.clampedPosition + new Vector3(0f, 0.25f, 0f);
				if (Physics.Raycast(raycastPosition + new Vector3 (0, 0.01f, 0), new Vector3 (0, -1f, 0), out rh, 0.8f, 1 << GameGlobals.LayerOccluder | 1 << GameGlobals.LayerCollider | 1 << GameGlobals.LayerIK))
				{
					raycastPosition = rh.point;
				}

				targetPosition = raycastPosition;
			}
			else
			{	
				// Out of Navmesh
				targetPosition = raycastPosition; // We failed, we just let this place be						
			}
		}
		else {
	
			// The sphere cast aims at a point raised by radius and stops radius short of it, at
			// least 0.01 so the cast length stays positive.
			Vector3 potentialCollision = (raycastPosition + new Vector3(0,radius,0));
		
			// Check we need to be able to place a Totem there. Offset height of halfHeight
			Vector3 dirpot = potentialCollision - rayOrigin;
			actualDistance = dirpot.magnitude;
			actualDistance = Math.Max (0.01f, actualDistance - radius);
			dirpot.Normalize ();
			if (Physics.SphereCast (rayOrigin, 0.1f, dirpot, out rh, actualDistance, 1 << GameGlobals.LayerOccluder | 1 << GameGlobals.LayerCollider | 1 << GameGlobals.LayerIK)) {
				// On a hit the point is pulled back by radius along the cast direction, leaving
				// room for an object of that radius before the obstacle.
				raycastPosition = rh.point - dirpot * radius;
				if (Physics.Raycast (raycastPosition + new Vector3 (0, 0.01f, 0), new Vector3 (0, -1f, 0), out rh, 0.8f, 1 << GameGlobals.LayerOccluder | 1 << GameGlobals.LayerCollider | 1 << GameGlobals.LayerIK)) {
					targetPosition = rh.point;
				} else {
					targetPosition = source.transform.position;
				}
			} else
				targetPosition = raycastPosition;
		}
		return targetPosition;
	}

	/// <summary>
	/// Moves target along the source-to-target direction until it is about distance away
	/// horizontally; within 10% either way (1.8 to 2.2 for distance 2) nothing changes. The new
	/// point stops at walls, and target moves only if a downward ray finds the floor there.
	/// </summary>
	public void EnsureCharacterDistance(EntityController source, EntityController target, float distance)
	{
		Vector2 dir = (target.transform.position - source.transform.position)._XZ();

		Debug.Log ("Ensuring character distance: " + dir.magnitude);
		if(GameMath.Between(distance * 0.9f , distance * 1.1f, dir.magnitude)) 
			return;

		dir.Normalize();

		Vector3 halfHeigth = new Vector3(0, 0.4f);
		Vector3 rayOrigin = source.transform.position + halfHeigth;
		Vector3 baseTargetPosition = rayOrigin + new Vector3(dir.x, 0, dir.y) * distance;

		{
			Vector3 dir2 = baseTargetPosition - rayOrigin;
			float actualDistance = distance;
			dir2 = dir2.normalized;

			RaycastHit rh;
			Vector3 raycastPosition;
			if (Physics.Raycast(rayOrigin, dir2, out rh, actualDistance, 1 << GameGlobals.LayerOccluder | 1 << GameGlobals.LayerCollider))
			{
				raycastPosition = rh.point;
			}
			else
			{
				raycastPosition = rayOrigin + dir2 * actualDistance;
			}

			if (Physics.Raycast(raycastPosition, new Vector3(0, -1, 0), out rh, 0.8f, 1 << GameGlobals.LayerOccluder | 1 << GameGlobals.LayerCollider))
			{
				Debug.Log ("Repositioning character to " + rh.point + " Distance: " + Vector3.Distance (rh.point, source.transform.position)
					+ " - Source: " + source.transform.position);
				target.transform.position = rh.point;
				return;
			}
		}
	}
	
	/// <summary>
	/// The stage ends with MonsterWon when no survivor is free, except in a one-survivor match
	/// where that survivor still has lives left. Otherwise alive survivors lose forced flashlight
	/// and run effects and the monster's boost is cancelled. Example: one initial survivor with 2
	/// lives left keeps playing.
	/// </summary>
	public void SurvivorCaught(SurvivorData survivor)
	{
		totalSurvivorGrabs++;

		int count = AliveAndFreeSurvivorCount;
		if(count == 0 && (initialSurvivorCount != 1 || survivor.LivesLeft == 0))
			EndStage(EndStageReasons.MonsterWon);
		else
		{
			foreach(SurvivorController controller in Survivors)
			{
				if(controller.Data.IsAlive == false)
					continue;
				controller.Data.StopDisableFlashlight();
				controller.Data.StopForceRunForward();
			}

			monster.Data.SetAutoBalanceBoost(false);
		}

		if(OnSurvivorCaught != null)
			OnSurvivorCaught(survivor.Controller);
	}
        
	public void SurvivorDead(SurvivorController survivor)
	{
		if(OnSurvivorDead != null)
			OnSurvivorDead(survivor);
	}

	/// <summary>
	/// The corpse is spawned before the event, so handlers already find it in the scene.
	/// </summary>
	public void SurvivorRespawnAsGhost(SurvivorController survivor)
	{
		SpawnCorpse (survivor);
		if(OnSurvivorRespawnAsGhost != null)
			OnSurvivorRespawnAsGhost(survivor);
	}

	/// <summary>
	/// Builds a copy of the survivor's clothing prefab at the body's position, rotation and scale
	/// and hands its animation the live body's animation.
	/// </summary>
	private void SpawnCorpse(SurvivorController survivor)
	{
		GameObject corpse = Instantiate(survivor.Body.ClothingResources.Prefab) as GameObject;
		corpse.transform.position = survivor.Body.BodyInstance.transform.position;
		corpse.transform.rotation = survivor.Body.BodyInstance.transform.rotation;
		corpse.transform.localScale = survivor.Body.transform.localScale;
		corpse.name = "Corpse";			

		SurvivorAnimation anim = corpse.GetComponent<SurvivorAnimation>();
		anim.SetCorpse(survivor.Body.BodyInstance.GetComponent<SurvivorAnimation>());
	}

	/// <summary>
	/// Compares squared distances and takes the square root once for the winner; with no match it
	/// returns null and a distance of 0.
	/// </summary>
	public SurvivorController GetNearestSurvivor(Vector3 position, bool alive, out float distance)
	{
		float closest = float.MaxValue;
		SurvivorController closestSurvivor = null;
		
		foreach(SurvivorController controller in survivorList)
		{
			if(controller == null)
				continue;

			if(alive && !controller.Data.IsAlive)
				continue;

			GameObject go = controller.gameObject;
			float dist = (go.transform.position - position).sqrMagnitude;
			if(dist < closest)
			{
				closest = dist;
				closestSurvivor = controller;
			}
		}

		if(closestSurvivor)
			distance = Mathf.Sqrt(closest);
		else
			distance = 0f;

		return closestSurvivor;
	}

	/// <summary>
	/// Survivors are pointed at the nearest uncleared goal, or unpicked key during the finale, but
	/// a nearer decoy wins. The monster is pointed at the nearest catchable survivor from the
	/// monster's own query, whose distance is squared to compare with the bait specials.
	/// </summary>
	public GameObject GetNearestCompassItem(Vector3 position, Teams team)
	{
		GameObject nearestItem = null;
		float sqrClosest = float.MaxValue;

		if(team == Teams.Survivors)
		{
			if (!IsFinale)
			{
				foreach(GoalInstance goal in goals)
				{
					if(goal == null)
						continue;
					if(goal.IsCleared)
						continue;
					
					GameObject go = goal.gameObject;
					
					float distance = Vector3.SqrMagnitude(go.transform.position - position);
					if(distance < sqrClosest)
					{
						sqrClosest = distance;
						nearestItem = go;
					}
				}
			}
			else
			{
				foreach(FinaleKeyInstance key in finaleKeys)
				{
					if(key == null)
						continue;
					if(key.IsPicked)
						continue;
					
					GameObject go = key.gameObject;
					
					float distance = Vector3.SqrMagnitude(go.transform.position - position);
					if(distance < sqrClosest)
					{
						sqrClosest = distance;
						nearestItem = go;
					}
				}
			}
				
			// Offer decoys as lure
			foreach(Special special in specials)
			{
				if(special == null)
					continue;
				if (!(special is Decoy))
					continue;
				
				GameObject go = special.gameObject;
				
				float distance = Vector3.SqrMagnitude(go.transform.position - position);
				if(distance < sqrClosest)
				{
					sqrClosest = distance;
					nearestItem = go;
				}
			}
		}
		else
		{
			// Monster			
			float monsterTargNearVal; // To compare against specials, beware this is squared and the ones in the list are not...
			SurvivorController monsterTarget = Monster.GetNearestCatchableSurvivor (true, out monsterTargNearVal);
			monsterTargNearVal *= monsterTargNearVal;
			if (monsterTargNearVal < sqrClosest) 
			{
				nearestItem = monsterTarget.gameObject;
				sqrClosest = monsterTargNearVal;
			}

			// Offer beacons as attachments for monster
			foreach(Special special in specials)
			{
				if(special == null)
					continue;
                if (!(special is Bait))
					continue;
				
				GameObject go = special.gameObject;
				
				float distance = Vector3.SqrMagnitude(go.transform.position - position);
				if(distance < sqrClosest)
				{
					sqrClosest = distance;
					nearestItem = go;
				}
			}
		}

		return nearestItem;
	}

	public GoalInstance GetNearestGoal(Vector3 position)
	{
		float closest = float.MaxValue;
		GoalInstance closestItem = null;

		foreach (GoalInstance goal in goals)
		{
			if(goal == null)
				continue;
			if(goal.IsCleared)
				continue;

			GameObject go = goal.gameObject;

			float distance = (go.transform.position - position).sqrMagnitude;
			if(distance < closest)
			{
				closest = distance;
				closestItem = goal;
			}
		}

		return closestItem;
	}

	/// <summary>
	/// Like GetNearestGoal but also skips goals not flagged IsValidBotGoal, and uses unpicked
	/// finale keys instead during the finale.
	/// </summary>
	public GameObject GetNearestBotGoal(Vector3 position)
	{
		float closest = float.MaxValue;
		GameObject closestItem = null;
		
		if (!IsFinale)
		{
			foreach(GoalInstance goal in goals)
			{
				if(goal == null)
					continue;
				if(goal.IsCleared)
					continue;
				if(goal.IsValidBotGoal == false)
					continue;
				
				GameObject go = goal.gameObject;
				
				float distance = (go.transform.position - position).sqrMagnitude;
				if(distance < closest)
				{
					closest = distance;
					closestItem = go;
				}
			}
		}
		else
		{
			foreach(FinaleKeyInstance key in finaleKeys)
			{
				if(key == null)
					continue;
				if(key.IsPicked)
					continue;
				
				GameObject go = key.gameObject;
				
				float distance = (go.transform.position - position).sqrMagnitude;
				if(distance < closest)
				{
					closest = distance;
					closestItem = go;
				}
			}
		}
		
		return closestItem;
	}
	
	public T GetNearestSpecial<T>(Vector3 position) where T : Special
	{
		float closest = float.MaxValue;
		T closestItem = null;

		foreach (Special special in specials)
		{
			if(special == null)
				continue;

			if(!(special is T))
				continue;

			GameObject go = special.gameObject;
			
			float distance = (go.transform.position - position).sqrMagnitude;
			
			if(distance < closest)
			{
				closest = distance;
				closestItem = special as T;
			}
		}
		return closestItem;
	}

	/// <summary>
	/// The nearest totem spawn from the monster's own query competes with monster-interactable
	/// specials; with nothing found the distance is the square root of float.MaxValue.
	/// </summary>
	public GameObject GetNearestMonsterInteractable(Vector3 position, out float distance)
	{
		float closest = float.MaxValue;
		GameObject closestItem = null;

		float totemDist;
        TotemSpawn closestTotem = Monster.GetNearestTotemSpawn(out totemDist);
		totemDist *= totemDist;
		if(closestTotem != null && totemDist < closest)
		{
			closestItem = closestTotem.gameObject;
			closest = totemDist;
		}

		foreach (Special special in specials)
		{
			if(special == null)
				continue;

			if(!special.IsMonsterInteractable)
				continue;
			
			GameObject go = special.gameObject;
			
			float distancesqr = (go.transform.position - position).sqrMagnitude;
			
			if(distancesqr < closest)
			{
				closest = distancesqr;
				closestItem = go;
			}
		}

		distance = Mathf.Sqrt(closest);
		return closestItem;
	}

	/// <summary>
	/// Uncleared interactable goals (or unpicked keys in the finale), batteries, consumibles and
	/// survivor-interactable specials share one minimum, so a battery 3 units away wins over a goal
	/// 4 units away.
	/// </summary>
	public GameObject GetNearestSurvivorInteractable(Vector3 position, out float distance)
	{
		float closest = float.MaxValue;
		GameObject closestItem = null;

		if (!IsFinale)
		{
			foreach(GoalInstance goal in goals)
			{
				if(goal == null)
					continue;
				if(goal.IsCleared)
					continue;
				if(!goal.IsInteractable)
					continue;
				
				GameObject go = goal.gameObject;
				
				float dist = (go.transform.position - position).sqrMagnitude;
				if(dist < closest)
				{
					closest = dist;
					closestItem = go;
				}
			}
		}
		else
		{
			foreach(FinaleKeyInstance key in finaleKeys)
			{
				if(key == null)
					continue;
				if(key.IsPicked)
					continue;
				
				GameObject go = key.gameObject;
				
				float dist = (go.transform.position - position).sqrMagnitude;
				if(dist < closest)
				{
					closest = dist;
					closestItem = go;
				}
			}
		}

		foreach(PickableBattery battery in batteries)
		{
			if(battery == null)
				continue;
			if(battery.IsPicked)
				continue;
			
			GameObject go = battery.gameObject;
			
			float dist = (go.transform.position - position).sqrMagnitude;
			if(dist < closest)
			{
				closest = dist;
				closestItem = go;
			}
		}

		foreach(PickableConsumible consumible in consumibles)
		{
			if(consumible == null)
				continue;
			if(consumible.IsPicked)
				continue;
			
			GameObject go = consumible.gameObject;
			
			float dist = (go.transform.position - position).sqrMagnitude;
			if(dist < closest)
			{
				closest = dist;
				closestItem = go;
			}
		}
		
		foreach (Special special in specials)
		{
			if (special == null)
				continue;

			if (!special.IsSurvivorInteractable)
				continue;

			GameObject go = special.gameObject;

			float dist = (go.transform.position - position).sqrMagnitude;
			if (dist < closest)
			{
				closest = dist;
				closestItem = go;
			}
		}
		
		distance = Mathf.Sqrt(closest);
		return closestItem;
	}

	/// <summary>
	/// Finale keys count only during the finale; every totem and ghost-interactable special counts
	/// at any time.
	/// </summary>
	public GameObject GetNearestGhostInteractable(Vector3 position, out float distance)
	{
		float closest = float.MaxValue;
		GameObject closestItem = null;

		if(IsFinale)
		{
			foreach(FinaleKeyInstance key in finaleKeys)
			{
				if(key == null)
					continue;
				if(key.IsPicked)
					continue;
				
				GameObject go = key.gameObject;
				
				float dist = (go.transform.position - position).sqrMagnitude;
				if(dist < closest)
				{
					closest = dist;
					closestItem = go;
				}
			}
		}
		
		foreach(Totem totem in totems)
		{
			if(totem == null)
				continue;

			GameObject go = totem.gameObject;
			
			float dist = (go.transform.position - position).sqrMagnitude;
			if(dist < closest)
			{
				closest = dist;
				closestItem = go;
			}
		}
		
		foreach(Special special in specials)
		{
			if(special == null)
				continue;
			
			if(!special.IsGhostInteractable)
				continue;

			GameObject go = special.gameObject;
			
			float dist = (go.transform.position - position).sqrMagnitude;
			if(dist < closest)
			{
				closest = dist;
				closestItem = go;
			}
		}

		distance = Mathf.Sqrt(closest);
		return closestItem;
	}

	public Totem GetNearestTotem(Vector3 position)
	{
		float closest = float.MaxValue;
		Totem closestItem = null;

		foreach(Totem totem in totems)
		{
			if(totem == null)
				continue;
			
			GameObject go = totem.gameObject;
			
			float distance = (go.transform.position - position).sqrMagnitude;
			if(distance < closest)
			{
				closest = distance;
				closestItem = totem;
			}
		}
		
		return closestItem;
	}

	public PickableBattery GetNearestBattery(Vector3 position)
	{
		float closest = float.MaxValue;
		PickableBattery closestItem = null;
		
		foreach(PickableBattery battery in batteries)
		{
			if(battery == null)
				continue;
			if(battery.IsPicked)
				continue;
			
			GameObject go = battery.gameObject;
			
			float distance = (go.transform.position - position).sqrMagnitude;
			if(distance < closest)
			{
				closest = distance;
				closestItem = battery;
			}
		}
		
		return closestItem;
	}

	public PickableConsumible GetNearestConsumible(Vector3 position)
	{
		float closest = float.MaxValue;
		PickableConsumible closestItem = null;
		
		foreach(PickableConsumible consumible in consumibles)
		{
			if(consumible == null)
				continue;
			if(consumible.IsPicked)
				continue;
			
			GameObject go = consumible.gameObject;
			
			float distance = (go.transform.position - position).sqrMagnitude;
			if(distance < closest)
			{
				closest = distance;
				closestItem = consumible;
			}
		}
		
		return closestItem;
	}

	public GameAnalytics Analytics
	{
		get{ return analytics; }
	}

	/// <summary>
	/// Online pausing goes through MultiplayerPause, which changes only this stage's state; offline
	/// uses the base pause. Local input is disabled when either succeeds.
	/// </summary>
	public override bool Pause()
	{
		bool result;
		if (IsOnline)
			result = MultiplayerPause ();
		else
			result = base.Pause();



		if (result) {
			(LocalCharacter.Movement as LocalEntityMovement).InputGroup.Enabled = false;
		}

		return result;
	}

	private bool MultiplayerPause()
	{
		// Only possible from the base Playing state; the menu mixer snapshot switches immediately.
		if (BaseState != BaseStageState.Playing)
			return false;

		MixerMenu.TransitionTo(0f);

		state = StageState.MultiplayerPause;
		(LocalCharacter.Movement as LocalEntityMovement).InputGroup.Enabled = false;
		return true;
	}

	private bool MultiplayerResume()
	{
		// The game mixer snapshot fades in even when the stage was already Playing and the call
		// returns false.
		GameSnapshot.TransitionTo(1f);

		if(state == StageState.Playing) // Paranoid condition, just in case of race conditions
			return false;

		state = StageState.Playing;
		return true;
	}


	public override bool Resume()
	{
		bool result;
		if (IsOnline)
			result = MultiplayerResume ();
		else
			result = base.Resume();


		if (result) {
			(LocalCharacter.Movement as LocalEntityMovement).InputGroup.Enabled = true;
		}
		return result;
	}
  
	public List<TotemSpawn> TotemSpawnPreviews
    {
        get { return totemSpawnPreviews; }
    }

    /// <summary>
    /// Linear search by Index; it gives the same preview as list indexing because
    /// AddTotemSpawnPreviews assigns Index in list order.
    /// </summary>
    public TotemSpawn GetTotemSpawn(int index)
    {
        foreach (var totemSpawn in totemSpawnPreviews) {
            if (totemSpawn.Index == index)
                return totemSpawn;
        }
        return null;
    }


	public Totem GetTotem(int index)
	{
		foreach (var totem in totems) {
			if (totem.Index == index)
				return totem;
		}
		return null;
	}

    /// <summary>
    /// One preview per totem spawn of the level, made from the monster's selected totem, parented
    /// under TotemPreviews and active only when enable is true.
    /// </summary>
    private void AddTotemSpawnPreviews(bool enable)
    {
        TotemResources totemResources = CharacterManager.LoadTotemResources(monster.Selection.Totem);
		totemSpawnsGO = new GameObject("TotemPreviews");
        for (int i = 0; i < currentLevelDefinition.TotemSpawns.Length; i++) {
            LevelDefinition.SpawnPoint totemSpawn = currentLevelDefinition.TotemSpawns[i];
            var instance = (GameObject) Instantiate(totemResources.PreviewPrefab, totemSpawn.Point, totemSpawn.Rotation);
            var totemSpawnPreview = NGUITools.AddMissingComponent<TotemSpawn>(instance);
            totemSpawnPreview.Index = i;
            instance.SetActive(enable);
	        instance.transform.parent = totemSpawnsGO.transform;
            totemSpawnPreviews.Add(totemSpawnPreview);
        }
    }

    /// <summary>
    /// Hides the preview and turns off its component, for example while a totem stands on that
    /// spawn.
    /// </summary>
    public void DisableTotemSpawn(int spawnIndex)
    {
        totemSpawnPreviews[spawnIndex].gameObject.SetActive(false);
        totemSpawnPreviews[spawnIndex].enabled = false;
    }

    /// <summary>
    /// The component is re-enabled for everyone, but the preview becomes visible only on the local
    /// monster's side.
    /// </summary>
    public void EnableTotemSpawn(int spawnIndex)
    {
        totemSpawnPreviews[spawnIndex].enabled = true;
        if (localCharacter is MonsterController) {
            totemSpawnPreviews[spawnIndex].gameObject.SetActive(true);
        }
    }


    /// <summary>
    /// Does nothing when the level has no spawn for that index. Otherwise it builds the skinned
    /// totem and removes decoys and cairns within 1.2 units of the spawn point, walking the list
    /// backwards so removals do not skip entries.
    /// </summary>
    public void PlaceTotem(int totemIndex)
    {
        var totemSpawn = currentLevelDefinition.GetTotemSpawn(totemIndex);
        if (totemSpawn != null) {
			TotemResources totemResources = CharacterManager.LoadTotemResources(Monster.Selection.Totem);
			GameObject go = (GameObject) Instantiate(totemResources.Prefab, totemSpawn.Point, totemSpawn.Rotation);
            var totem = go.GetComponent<Totem>();
            totem.Index = totemIndex;
            totem.transform.parent = totemsGO.transform;
			totem.SetSkin(totemResources.ColorVariations[Monster.Selection.TotemSkin]);
            totems.Add(totem);
            var specialCount = specials.Count;
            for (var index = specialCount - 1; index >= 0; index--) {
                var special = specials[index];
                var removableSpecial = special is Decoy || special is Cairn;
                if (removableSpecial) {
                    if (Vector3.Distance(special.transform.position, totemSpawn.Point) < 1.2f) {
                        Debug.Log("Removing special too close to totem");
                        RemoveSpecial(special);
                    }
                }
            }
            if (OnTotemPlaced != null) {
                OnTotemPlaced(totem);
            }
        }
    }

    /// <summary>
    /// Destroy in Unity is deferred to the end of the frame, so event handlers can still read the
    /// totem.
    /// </summary>
    public void RemoveTotem(Totem totem)
    {
        if (totem != null) {
            totems.Remove(totem);
            Destroy(totem.gameObject);
            if (OnTotemRemoved != null) {
                OnTotemRemoved(totem);
            }
        }
    }

    public void DisableTotem(Totem totem)
    {
        // The index is read before removal so the spawn preview can be reopened; that happens only
        // on the local monster's side.
        var removeTotem = totem.Index;
        RemoveTotem(totem);
        if (localCharacter is MonsterController) {
            EnableTotemSpawn(removeTotem);
        }
    }
	
	public void PlaceDecoy(Vector3 position)
	{
		PlaceSpecial(position, LevelScript.DecoyPath);
	}

    public Beacon PlaceBeacon(Vector3 position)
    {
        return PlaceSpecial(position, LevelScript.BeaconPath) as Beacon;
    }

    public Bait PlaceBait(Vector3 position)
    {
        return PlaceSpecial(position, LevelScript.BaitDecoyPath) as Bait;
    }

    /// <summary>
    /// Removes every scarecrow within 10 units before placing the new one; i-- re-checks the
    /// position that the next entry shifted into.
    /// </summary>
    public void PlaceScarecrow(Vector3 position)
    {
        for (int i = 0; i < specials.Count; i++) {
            if (specials[i].SpecialType == Special.SpecialTypes.Scarecrow) {
                if (Vector3.Distance(specials[i].transform.position, position) < 10) {
                    RemoveSpecial(specials[i]);
                    i--;
                }
            }
        }
        PlaceSpecial(position, LevelScript.ScarecrowPath);
    }

    /// <summary>
    /// Pheromones go under the same parent with a random yaw but are not added to specials and
    /// receive no index.
    /// </summary>
    public void PlacePheromones(Vector3 position)
    {
        GameObject prefab = Resources.Load<GameObject>(LevelScript.PheromonesPath);
        var instance = GameObject.Instantiate(prefab, position,
            Quaternion.AngleAxis(GameMath.RandomAngle() * Mathf.Rad2Deg, Vector3.up)) as GameObject;
        instance.transform.parent = totemsGO.transform;
    }

    public void PlaceWisp(Vector3 position)
    {
		PlaceSpecial(position, LevelScript.WispPath);
    }

    /// <summary>
    /// Loads the prefab, places it with a random yaw (the angle is converted from radians) and
    /// gives it the next special index, e.g. 0 for the first special and 1 for the second, before
    /// registering it and raising the spawn event.
    /// </summary>
    public Special PlaceSpecial(Vector3 position, string resource)
    {
        GameObject prefab = Resources.Load<GameObject>(resource);
        var instance = Instantiate(prefab, position,
            Quaternion.AngleAxis(GameMath.RandomAngle() * Mathf.Rad2Deg, Vector3.up)) as GameObject;

		instance.transform.parent = totemsGO.transform;
        
        Special special = instance.GetComponent<Special>();
        special.Init(nextSpecialIndex++);
        specials.Add(special);

        if(OnSpecialSpawned != null)
            OnSpecialSpawned(special);

        return special;
    }

    public void PlaceEMP(Vector3 position)
    {
        PlaceSpecial(position, LevelScript.EMPPath);
    }

	public void PlaceMandrake(Vector3 position)
	{
		PlaceSpecial(position, LevelScript.MandrakePath);
	}

	public void PlaceCairn(Vector3 position)
	{
		PlaceSpecial(position, LevelScript.CairnPath);
	}

    public void PlaceSpikes(Vector3 position)
	{
		PlaceSpecial(position, LevelScript.SpikesPath);
	}

    public bool RemoveSpecial(Special special)
    {
        // Only a special that was in the list is destroyed, so an unknown special returns false
        // and is left alone.
        if (specials.Remove(special)) {
            if (special != null)
                Destroy(special.gameObject);
            return true;
        }
        return false;
    }

	public void SpawnLightstick(Vector3 position, Quaternion rotation, bool dropInPlace, Color color)
	{
		var go = Instantiate(Resources.Load<GameObject>(LevelScript.LightstickPath), position, rotation) as GameObject;
        
        GameObject parent = LightstickRoot.Instance;
        
        go.transform.parent = parent.transform;
		
		var lightstick = go.GetComponent<Lightstick>();
		// A light stick dropped in place gets a fifth of the throw force.
		lightstick.ForceMultiplier = dropInPlace ? 0.2f : 1f;
		lightstick.Color = color;
		lightsticks.Add(lightstick);
	}

    /// <summary>
    /// Flashbangs share the light stick parent but are not added to any list here.
    /// </summary>
    public void SpawnFlashbang(Vector3 position, Quaternion rotation, SurvivorController survivor)
    {
		var go = Instantiate(Resources.Load<GameObject>(LevelScript.FlashbangPath), position, rotation) as GameObject;
        
        GameObject parent = LightstickRoot.Instance;
        
        go.transform.parent = parent.transform;

        Flashbang bang = go.GetComponent<Flashbang>();

        bang.Init(survivor);
    }

	public void SpawnGhostLight(Vector3 position, Quaternion rotation)
	{
		var go = Instantiate(Resources.Load<GameObject>(LevelScript.GhostLightPath), position, rotation) as GameObject;
		
		GameObject parent = LightstickRoot.Instance;
		
		go.transform.parent = parent.transform;
		
		lightsticks.Add(go.GetComponent<Lightstick>());
	}

	/// <summary>
	/// Only removes the entry; the object is not destroyed here.
	/// </summary>
	public void RemoveLightstick(Lightstick ls)
	{
		lightsticks.Remove(ls);
	}

	public void QuickChatReceived(byte slot, byte category, byte msg)
	{
		EntityController controller = this.GetCharacterFromSlot(slot);
		if(controller != null && OnQuickChatReceived != null)
			OnQuickChatReceived(controller, category*4 + msg);
	}

	/// <summary>
	/// Resolves the object a contextual message refers to; the index is narrowed to the width each
	/// lookup expects, and an unmatched type or missing object leaves obj null while the event
	/// still fires.
	/// </summary>
	public void ContextualChatReceived(byte slot, ContextualTypes type, byte subType, int index, byte subIndex)
	{
		EntityController controller = this.GetCharacterFromSlot(slot);
		if(controller == null)
			return;
		
		MonoBehaviour obj = null;
		switch(type)
		{
		case ContextualTypes.Battery:
			obj = this.GetBatteryFromIndex((byte)index);
			break;
		case ContextualTypes.Consumible:
			obj = this.GetConsumibleFromIndex((short)index);
			break;
		case ContextualTypes.Goal:
			obj = this.GetGoalFromIndex<GoalInstance>((byte)index, subIndex);
			break;
		case ContextualTypes.Special:
			obj = this.GetSpecialByIndex<Special>(index);
			break;
		case ContextualTypes.Totem:
			obj = this.GetTotem(index);
			break;
		case ContextualTypes.FinaleKey:
			obj = this.GetFinaleKeyFromIndex((byte)index);
			break;
		}

		if(OnContextualChatReceived != null)
			OnContextualChatReceived(controller, type, obj);
	}

	/// <summary>
	/// Before loading completes the slot is only queued. An online monster leaving during Intro,
	/// Loaded or Playing is swapped for AI, reported through the out flag, and the method returns
	/// without the removal event or destruction; MultiplayerPause is not in that list, so a leave
	/// then ends the stage.
	/// </summary>
	public void RemovePlayer(byte slot, out bool monsterReplacedWithBot)
	{
	    monsterReplacedWithBot = false;

		Debug.Log("Removing player with slot: " + slot);
		if(state == StageState.Created)
		{
			pendingRemovePlayers.Add(slot);
			return;
		}
	
		EntityController controller = GetCharacterFromSlot(slot);

		if (controller == null)
			return;

	    if (controller is MonsterController) {
	        if (IsOnline && (state == StageState.Intro || state == StageState.Loaded || state == StageState.Playing)) {
	            monster.SwitchWithAI(MilkNetworkManager.singleton.IsHost);
	            monsterReplacedWithBot = true;
	            return;
	        } else {
	            switch (state) {
	                case StageState.Ending:
	                case StageState.Finishing:
	                case StageState.Finished:
	                    break;
	                default:
	                    // With the finale reached or six goals cleared the survivors are credited
	                    // with the win, the same rule CheckDisconnectionResult uses.
	                    if (IsFinale || (clearedGoalsCount >= 6)) {
	                        EndStage(EndStageReasons.Disconnected_SurvivorWon);
	                    } else {
	                        EndStage(EndStageReasons.Disconnected);
	                    }
	                    break;
	            }
	        }
	    } else {
	        var survivor = controller as SurvivorController;
	        survivorList.Remove(survivor);
	        // If no free survivor remains, MonsterWon is credited while other survivors are still
	        // in the list, Disconnected otherwise; a stage already ending is left alone.
	        if (AliveAndFreeSurvivorCount == 0) {
	            switch (state) {
	                case StageState.Ending:
	                case StageState.Finishing:
	                case StageState.Finished:
	                    break;
	                default:
	                    if (survivorList.Count > 0) {
	                        EndStage(EndStageReasons.Disconnected_MonsterWon);
	                    } else {
	                        EndStage(EndStageReasons.Disconnected);
	                    }

	                    break;
	            }
	        } else if (survivor != null && monster != null) {
	            // When the leaving survivor was the one the monster is holding, the monster is
	            // told its victim is dead so it leaves the catch.
	            if (survivor.Data.State == SurvivorData.SurvivorStates.Caught &&
	                monster.Data.State == MonsterData.MonsterStates.Catch &&
	                monster.Data.CaughtSurvivor == survivor.Data) {
	                monster.Data.VictimDead();
	            }
	        }
	    }

		if(OnPlayerRemoved != null)
			OnPlayerRemoved(controller);

		// Also reached for a monster removal that did not swap to AI, which destroys the monster
		// object.
		if(controller != null)
			Destroy(controller.gameObject);
	}

	void Update()
	{       
        // The cursor stays visible unless the base state is Playing, where only MultiplayerPause
        // shows it.
        bool showCursor = true;
		switch(BaseState)  // BaseState == Base classes states
		{
        case BaseStageState.Paused:
		{
            break;
		}
            
        case BaseStageState.GuidePaused:
		{
			// Normal time and play resume once the platform guide overlay closes.
			if(!PlatformInterface.Instance.IsGuideVisible)
			{
				Time.timeScale = 1f;
				BaseState = BaseStageState.Playing;
			}
			break;
		}

        case BaseStageState.Playing:
		{
            showCursor = false;
            if (gameMode.IsStandard())
            {
                if ((state == StageState.Playing || state == StageState.MultiplayerPause) && CurrentSurvivorCount == 4)
                {
                    // Survivor boost in standard mode with four survivors, once per cleared-goal
                    // count, after (1 + cleared) × 120 s: with 0 goals after 120 s, with 2 goals
                    // after 360 s. ClearGoal cancels the boost.
                    if (gameState == GameStates.FindGoals && (Time.time - startTime > ((1 + clearedGoalsCount) * 120) && lastSurvivorAutoBalanceBoost != clearedGoalsCount))
                    {
                          lastSurvivorAutoBalanceBoost = clearedGoalsCount;
                          Debug.Log("AutoBalance - Boosting Survivors");
                        foreach (SurvivorController survivor in survivorList)
                        {
                            if (survivor == null)
                                continue;
                            survivor.Data.SetAutoBalanceBoost(true);
                        }
                    }

                    // Monster boost after more than one cleared goal, once per grab count, after
                    // (1 + grabs) × 100 s: with 1 grab after 200 s. SurvivorCaught cancels it.
                    if (clearedGoalsCount > 1 && Time.time - startTime > ((1 + totalSurvivorGrabs)*100) && lastMonsterAutoBalanceBoost != totalSurvivorGrabs)
                    {
                        lastMonsterAutoBalanceBoost = totalSurvivorGrabs;
                        Debug.Log("AutoBalance - Boosting Creature");
                        if (monster != null)
                        {
                            monster.Data.SetAutoBalanceBoost(true);
                        }
                    }
                }
            }

            switch (state)
			{
            case StageState.MultiplayerPause:
                showCursor = true;
                break;
			case StageState.Playing:
                SetRichPresence();
				break;
			case StageState.Ending:
			{
				float elapsed = Time.unscaledTime - endTime;
				float endingTime = EndingTime(gameMode, endReason);
				if(endReason != StageScript.EndStageReasons.SurvivorsWon && endReason != StageScript.EndStageReasons.MonsterWon)
				{
					// Non-win endings slow time over the first half of the ending: with 8 s it
					// reaches zero at 4 s, and the unscaled clock still ends the stage at 8 s.
					Time.timeScale = Mathf.SmoothStep(1f, 0f, elapsed * 2f / endingTime);
				}
				else if (endingTime - elapsed <= EndingSurvivors_SlowdownTime)
				{
					// Wins slow only from endingTime − 5.5 and reach zero 2.75 s later: a monster
					// win of 15.5 s starts slowing at 10 s and stops at 12.75 s.
					float timeSlowdownDt = elapsed - (endingTime - EndingSurvivors_SlowdownTime);
					Time.timeScale = Mathf.SmoothStep(1f, 0f, timeSlowdownDt * 2f / EndingSurvivors_SlowdownTime);
				}
	
				// FinishStage1 switches the state to Finishing, so this fires once.
				if(elapsed > EndingTime(gameMode, endReason))
					FinishStage1();
				break;
			}
			}
                
			break;
		}
		}

        GameInit.Instance.ShowCursor = showCursor;
	}

    /// <summary>
    /// Alternates presence text each minute; RoundToInt moves the switch to the half minute: t = 89
    /// gives 1 (role), t = 91 gives 2 % 2 = 0 (clue count). The platform is called only when the
    /// value changes.
    /// </summary>
    void SetRichPresence()
    {
        if (!GameManager.MainPlayerIndex.HasValue)
            return;
        
        if (localCharacter == null)
            return;
        
        float t = Time.realtimeSinceStartup;
        int stat = Mathf.RoundToInt(t / 60) % 2;
        if (lastStatShown != stat) {
            lastStatShown = stat;
            switch (stat) {
                case 0:
                    PlatformInterface.Instance.SetPresence(GameManager.MainPlayerIndex.Value, "CurrentClues", "PresenceCurrentClues", clearedGoalsCount);
                    break;
                case 1:
                    if (localCharacter.IsMonster) {
                        PlatformInterface.Instance.SetPresence(GameManager.MainPlayerIndex.Value, "PlayingAsCreature", "PresencePlaying");
                    } else {
                        PlatformInterface.Instance.SetPresence(GameManager.MainPlayerIndex.Value, "PlayingAsSurvivor", "PresencePlaying");
                    }
                    break;
            }
        }
    }

	public void FinishStage1()
	{
	    state = StageState.Finishing;

	    // On a monster win the survivor still held by the monster dies before scoring is sent.
	    if (endReason == EndStageReasons.MonsterWon || endReason == EndStageReasons.Disconnected_MonsterWon)
	    {
	        if(monster.Data.State == MonsterData.MonsterStates.Catch && monster.Data.CaughtSurvivor != null && monster.Data.CaughtSurvivor.Controller != null)
				monster.Data.CaughtSurvivor.Die();
	    }
		
		WhiteNoiseGameData gameData;
        if (GameManager.TryGetCurrentGame(out gameData))
        {
            // Online, only the host passes the score to the server behaviour and clients wait;
            // offline the score is stored and FinishStage2 runs at once. Nothing happens when
            // there is no current game.
            if (gameData.PersistentData.IsOnline)
            {
                if (MilkNetworkManager.singleton.IsHost)
                {
                    WhiteNoiseNetworkServerBehaviour snb = MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>();
                    snb.EndGame(stageScore);
                }
            }
            else
            {
                gameData.SetLastRoundScore(stageScore);
                FinishStage2();
            }
        }
    }

    /// <summary>
    /// Final teardown after a completed match: the finished event reports a normal end, characters
    /// are deactivated and the end-game section loads behind the loading panel with a temporary
    /// AudioListener.
    /// </summary>
    public void FinishStage2()
    {
        state = StageState.Finished;
        if (OnStageFinished != null)
            OnStageFinished(true, false);
        
        MixerMenu.TransitionTo(1f);
        
        Disable ();
        StageLoader.LoadSection = StageLoader.Sections.EndGame;
        GameObject gameObj = new GameObject();
        gameObj.AddComponent<AudioListener>();
        PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
        PanelManager.Instance.Push("UI/Menu/Loading", true);
    }

	/// <summary>
	/// Deactivates characters rather than destroying them; Dispose destroys them.
	/// </summary>
	public override void Disable ()
	{
		base.Disable();

		if (Survivors != null) {
			foreach (var s in Survivors)
				s.gameObject.SetActive (false);
		}
		if (monster != null && monster.gameObject != null)
			monster.gameObject.SetActive (false);
	}

	protected override void OnDestroy()
	{
        base.OnDestroy();
        
		if(instance == this)
			instance = null;
	}
	
	public override void Dispose()
	{
		// Characters live outside the scene because of DontDestroyOnLoad, so they are destroyed
		// explicitly here.
		if (Survivors != null) 
		{
			foreach (var s in Survivors) 
			{
				if (s != null)
				{
					s.gameObject.SetActive (false);
					Destroy (s.gameObject);
				}
			}
		}

		if (monster != null) 
		{
			monster.gameObject.SetActive (false);
			Destroy (monster.gameObject);
		}
		
		base.Dispose ();
	}

    /// <summary>
    /// Explicit values fix each reason's numeric form; EndingTime and EndingHUDTime treat every
    /// reason but the two wins the same.
    /// </summary>
    public enum EndStageReasons
    {
       
        MonsterWon = 0,
        SurvivorsWon = 1,
        Disconnected = 2,
        Disconnected_MonsterWon = 3,
        Disconnected_SurvivorWon = 4,
        Disconnected_LostConnection = 5,
    }
	
    public enum GameStates
	{
		FindGoals,
		Finale
	}
	
	/// <summary>
	/// MultiplayerPause is declared last, so the numeric order does not follow the stage flow.
	/// </summary>
	public enum StageState
	{
		Created,
		Loaded,
		Intro,
		Playing,
		Ending,
		Finishing,
		Finished,
        MultiplayerPause
	}
}
