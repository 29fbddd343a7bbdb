/*
 * Keeps the setup for the next round across rounds and hands it to a new WhiteNoiseGameData
 * whenever a round is prepared. Level, mode, goals, audio seed, batteries, consumibles, spawn
 * group and spawn list are filled by one of three paths. InitSinglePlayerGame draws them locally
 * for one player against AI, InitDebugGame draws them from explicit debug choices, and
 * SetupNextLevel stores values supplied by the caller and marks the game online. The single-player
 * setters come before InitSinglePlayerGame, which reads the level, team and clothing they store.
 * SetOnline and StopOnline manage the network logic, and Dispose stops online play before the base
 * cleanup.
 */
using System;
using System.Collections.Generic;
using Lorrevia;
using Lorrevia.GameUtils;
using Lorrevia.GameUtils.Mode;
using UnityEngine;
using Lorrevia.Game;
using Lorrevia.Utils;

namespace Logic.Mode {
    class WhiteNoisePersistentGameData : PersistentGameData<WhiteNoiseGameSetup> {
        private LevelDefinition nextLevel;
        private AIDifficulties difficulty;

        // For single player
        private Teams singlePlayerTeam;
        /// <summary>
        /// Single-player choices persist between rounds. A flashlight or totem left null is
        /// replaced by a random pick in InitSinglePlayerGame, and that pick is written back here
        /// for later rounds.
        /// </summary>
        private ClothingDefinition singlePlayerCharacter;
        private ClothingDefinition singlePlayerMonster;
        private FlashlightDefinition singlePlayerFlashlight;
        private int singlePlayerFlashlightSkin;
        private TotemDefinition singlePlayerTotem;
        private int singlePlayerTotemSkin;

        private GameModes gameMode;

        private List<GoalSpawnSelection> goals;

        private long audioRandSeed;
        private List<short> batteries;
        private List<KeyValuePair<short, ConsumibleItems>> consumibles;
        private int spawnGroupIndex;
        /// <summary>
        /// Rebuilt by each init call. In the lists built here, the local player's entry takes slot
        /// 0 and the remaining entries take slots from 100 upward.
        /// </summary>
        private List<PlayerSpawnData> spawnList;

        // Online Data
        private bool isOnline;
        private WhiteNoiseNetworkLogic networkLogic;
        private bool onlineStopped;

        public WhiteNoisePersistentGameData(WhiteNoiseGameSetup setup)
            : base(setup) { }

        /// <summary>
        /// Each round gets a new game data object built from this instance, so whichever init or
        /// setup call ran last decides what the round uses.
        /// </summary>
        protected override IGameData DoPrepareNextRound() {
            return new WhiteNoiseGameData(this);
        }

        public LevelDefinition NextLevel {
            get { return nextLevel; }
        }

        public AIDifficulties Difficulty {
            get { return difficulty; }
        }

        public Teams SinglePlayerTeam {
            get { return singlePlayerTeam; }
        }
        public ClothingDefinition SinglePlayerCharacter {
            get { return singlePlayerCharacter; }
        }
        public ClothingDefinition SinglePlayerMonster {
            get { return singlePlayerMonster; }
        }

        public GameModes GameMode {
            get { return gameMode; }
        }

        public List<GoalSpawnSelection> Goals {
            get { return goals; }
        }

        public long AudioRandSeed {
            get { return audioRandSeed; }
        }

        public List<short> Batteries {
            get { return batteries; }
        }

        public List<KeyValuePair<short, ConsumibleItems>> Consumibles {
            get { return consumibles; }
        }

        public int SpawnGroupIndex {
            get { return spawnGroupIndex; }
        }

        public List<PlayerSpawnData> SpawnList {
            get { return spawnList; }
        }

        public bool IsOnline {
            get { return isOnline; }
        }

        public WhiteNoiseNetworkLogic NetworkLogic {
            get { return networkLogic; }
        }
        public bool OnlineStopped {
            get { return onlineStopped; }
        }

        /// <summary>
        /// Replaces any existing network logic with a new one on the given manager. It also clears
        /// the stopped flag so the new session does not report itself stopped.
        /// </summary>
        public void SetOnline(MilkNetworkManager networkManager) {
            this.isOnline = true;
            this.onlineStopped = false;

            this.networkLogic = new WhiteNoiseNetworkLogic(networkManager);
        }

        /// <summary>
        /// Acts only when a network manager singleton exists. In that case it marks the session
        /// stopped, stops the manager, drops the network logic, clears the online flag and returns
        /// true. Without a singleton it changes nothing and returns false, so IsOnline stays as it
        /// was.
        /// </summary>
        public bool StopOnline() {
            if(MilkNetworkManager.singleton != null) {
                this.onlineStopped = true;

                MilkNetworkManager.singleton.Stop();
                this.networkLogic = null;
                this.isOnline = false;

                return true;
            }

            return false;
        }

        /// <summary>
        /// A null level is replaced by a random one, so this setter never leaves nextLevel null.
        /// </summary>
        public void SetSinglePlayerLevel(LevelDefinition level) {
            if (level == null)
                level = LevelDefinitionManager.RandomLevel;

            nextLevel = level;
        }
        /// <summary>
        /// Null picks a random survivor clothing. SetSinglePlayerMonster below does the same with a
        /// random monster clothing.
        /// </summary>
        public void SetSinglePlayerCharacter(ClothingDefinition clothing) {
            if (clothing == null)
                clothing = CharacterManager.RandomSurvivorClothing();

            singlePlayerCharacter = clothing;
        }
        public void SetSinglePlayerMonster(ClothingDefinition clothing) {
            if (clothing == null)
                clothing = CharacterManager.RandomMonsterClothing();

            singlePlayerMonster = clothing;
        }
        /// <summary>
        /// Null is stored as given. If the flashlight is still null, InitSinglePlayerGame draws a
        /// random flashlight and a random skin, so the skin passed here is replaced.
        /// </summary>
        public void SetSinglePlayerFlashlight(FlashlightDefinition flashlight, int skin = 0) {
            singlePlayerFlashlight = flashlight;
            singlePlayerFlashlightSkin = skin;
        }
        /// <summary>
        /// Works like the flashlight setter: a totem still null at InitSinglePlayerGame is replaced
        /// by a random totem with a random skin.
        /// </summary>
        public void SetSinglePlayerTotem(TotemDefinition totem, int skin = 0) {
            singlePlayerTotem = totem;
            singlePlayerTotemSkin = skin;
        }

        public void SetSinglePlayerTeam(Teams team) {
            singlePlayerTeam = team;
        }

        /// <summary>
        /// Always uses the Standard mode and one goal. It builds two spawn entries when the player
        /// is a survivor and five when the player is the monster, reading nextLevel and the
        /// clothing stored by the setters.
        /// </summary>
        public void InitSinglePlayerGame() {
            this.isOnline = false;

            gameMode = GameModes.Standard;
            goals = nextLevel.GetRandomGoals(1, gameMode);

            // Do not call the random before this point
            GameMath.Random.Randomize(20);
            // The seed current right after the first Randomize call is kept as the audio seed. A
            // second Randomize call then runs before the battery, skin, colour and spawn draws
            // that follow.
            audioRandSeed = GameMath.Random.CurrentSeed;
            GameMath.Random.Randomize(1);

            // Batteries and consumibles depend on the goals, so this call must follow the goal
            // draw. Both lists are replaced through the out parameters.
            nextLevel.GetRandomBatteriesAndConsumibles(goals, gameMode, out batteries, out consumibles);

            // This has to be after AudioRandSeed
            difficulty = AIDifficulties.Normal;

            // The spawn group is chosen from the goals, and each monster spawn point below is
            // drawn inside this group.
            spawnGroupIndex = nextLevel.GetRandomSpawnGroup(goals);
            spawnList = new List<PlayerSpawnData>();
            // Player as survivor: the local survivor takes slot 0 and spawn point 0 with the
            // lightstick colour from the game config, and the monster takes slot 100.
            if (singlePlayerTeam == Teams.Survivors) {
                ClothingDefinition clothing = singlePlayerCharacter;

                // The random flashlight and skin are stored in the fields, not in locals, so the
                // next round reuses them unless a setter changes them.
                if (singlePlayerFlashlight == null) {
                    singlePlayerFlashlight = CharacterManager.RandomFlashlight();
                    singlePlayerFlashlightSkin = GameMath.Random.Next(singlePlayerFlashlight.ColorVariations);
                }

                spawnList.Add(new PlayerSpawnData((byte)0, 1000, clothing,
                    singlePlayerFlashlight, singlePlayerFlashlightSkin, Teams.Survivors, Config.GameConfig.GameConfigSection.LightstickColor, 0));

                clothing = singlePlayerMonster;

                if(singlePlayerTotem == null) {
                    singlePlayerTotem = CharacterManager.RandomTotem();
                    singlePlayerTotemSkin = GameMath.Random.Next(singlePlayerTotem.ColorVariations);
                }

                spawnList.Add(new PlayerSpawnData((byte)100, 1000, clothing, 
                    singlePlayerTotem, singlePlayerTotemSkin, Teams.Monster, nextLevel.GetRandomMonsterSpawn(spawnGroupIndex)));
            } else {
                // Player as monster: four survivors take slots 100 to 103 and spawn points 0 to 3,
                // and the local monster takes slot 0. For example, the third survivor has x = 2,
                // slot 102 and spawn point 2.
                List<CharacterDefinition> usedCharacters = new List<CharacterDefinition>();
                for (int x = 0; x < 4; x++) {
                    // The growing usedCharacters list is passed to each pick along with the
                    // player's level, so earlier picks can be excluded from later ones.
                    CharacterDefinition character = CharacterManager.GetRandomCharacter(Teams.Survivors, usedCharacters, PlayerProgressManager.Instance.PlayerLevel);
                    ClothingDefinition clothing = CharacterManager.GetRandomClothing(character);

                    // Do not add for the first player to be the same character
                    usedCharacters.Add(character);

                    FlashlightDefinition flashlight = CharacterManager.RandomFlashlight();
                    int flashlightSkin = GameMath.Random.Next(flashlight.ColorVariations);

                    // Each of these survivors gets its own random flashlight, skin and lightstick
                    // colour. The colour is cast from GameMath.Random.Next(10).
                    spawnList.Add(new PlayerSpawnData((byte)(100 + x), 1000, clothing, 
                        flashlight, flashlightSkin, Teams.Survivors, (LightstickColors)GameMath.Random.Next(10), x));
                }

                ClothingDefinition monsterClothing = singlePlayerMonster;

                if (singlePlayerTotem == null) {
                    singlePlayerTotem = CharacterManager.RandomTotem();
                    singlePlayerTotemSkin = GameMath.Random.Next(singlePlayerTotem.ColorVariations);
                }

                spawnList.Add(new PlayerSpawnData((byte)0, 1000, monsterClothing, 
                    singlePlayerTotem, singlePlayerTotemSkin, Teams.Monster, nextLevel.GetRandomMonsterSpawn(spawnGroupIndex)));
            }
        }        

        /// <summary>
        /// Unlike single-player setup, this method does not reseed. The audio seed is the
        /// generator's current seed after goals, batteries and consumibles are drawn. Every null
        /// argument is replaced by a random pick, the goal count follows DebugSurvivorCount, and
        /// isOnline is left unchanged.
        /// </summary>
        public void InitDebugGame(GameModes gameMode, LevelDefinition debugLevel, ClothingDefinition localCharacter,
            ClothingDefinition localCharacter2, ClothingDefinition localCharacter3, ClothingDefinition localCharacter4,
            ClothingDefinition monsterCharacter, 
            FlashlightDefinition debugFlashlight, TotemDefinition debugTotem, Teams DebugTeam, int DebugSurvivorCount, AIDifficulties difficulty) 
        {
            if (debugLevel == null)
                debugLevel = LevelDefinitionManager.RandomLevel;

            nextLevel = debugLevel;
            this.gameMode = gameMode;
            this.difficulty = difficulty;

            goals = nextLevel.GetRandomGoals(DebugSurvivorCount, gameMode);
            nextLevel.GetRandomBatteriesAndConsumibles(goals, gameMode, out batteries, out consumibles);

            audioRandSeed = GameMath.Random.CurrentSeed;

            spawnGroupIndex = nextLevel.GetRandomSpawnGroup(goals);
            spawnList = new List<PlayerSpawnData>();

            // As survivor, the local survivor takes slot 0 with the config lightstick colour and
            // the monster takes slot 100. Otherwise the first survivor takes slot 100 with a
            // random colour and the local monster takes slot 0.
            if (DebugTeam == Teams.Survivors) {
                ClothingDefinition clothing = localCharacter ?? CharacterManager.RandomSurvivorClothing();
                FlashlightDefinition flashlight = debugFlashlight ?? CharacterManager.RandomFlashlight();
                spawnList.Add(new PlayerSpawnData((byte)0, 1000, clothing, flashlight, GameMath.Random.Next(flashlight.ColorVariations), 
                    Teams.Survivors, Config.GameConfig.GameConfigSection.LightstickColor, 0));

                clothing = monsterCharacter ?? CharacterManager.RandomMonsterClothing();
                TotemDefinition totem = debugTotem ?? CharacterManager.RandomTotem();

                spawnList.Add(new PlayerSpawnData((byte)100, 1000, clothing, totem, GameMath.Random.Next(totem.ColorVariations),
                    Teams.Monster, nextLevel.GetRandomMonsterSpawn(spawnGroupIndex)));
            } else {
                ClothingDefinition clothing = localCharacter ?? CharacterManager.RandomSurvivorClothing();
                FlashlightDefinition flashlight = debugFlashlight ?? CharacterManager.RandomFlashlight();
                TotemDefinition totem = debugTotem ?? CharacterManager.RandomTotem();

                spawnList.Add(new PlayerSpawnData((byte)100, 1000, clothing, flashlight, GameMath.Random.Next(flashlight.ColorVariations), 
                    Teams.Survivors, (LightstickColors)GameMath.Random.Next(10), 0));

                clothing = monsterCharacter ?? CharacterManager.RandomMonsterClothing();
                spawnList.Add(new PlayerSpawnData((byte)0, 1000, clothing, totem, GameMath.Random.Next(totem.ColorVariations),
                    Teams.Monster, nextLevel.GetRandomMonsterSpawn(spawnGroupIndex)));
            }

            // Bonus survivor characters
            for (int x = 1; x < DebugSurvivorCount; x++) {
                // x runs from 1 to DebugSurvivorCount - 1, adding survivors at slots 101 upward
                // with spawn point x. For example, a count of 3 adds slots 101 and 102, dressed
                // from localCharacter2 and localCharacter3. A count of 1 or less adds none. Values
                // of x above 3 go through default, which shares the localCharacter2 case.
                ClothingDefinition clothing;
                switch (x) {
                    case 1:
                    default:
                        clothing = localCharacter2 ?? CharacterManager.RandomSurvivorClothing();
                        break;
                    case 2:
                        clothing = localCharacter3 ?? CharacterManager.RandomSurvivorClothing();
                        break;
                    case 3:
                        clothing = localCharacter4 ?? CharacterManager.RandomSurvivorClothing();
                        break;
                }

                FlashlightDefinition flashlight = debugFlashlight ?? CharacterManager.RandomFlashlight();

                spawnList.Add(new PlayerSpawnData((byte)(100 + x), 1000, clothing, flashlight, GameMath.Random.Next(flashlight.ColorVariations), 
                    Teams.Survivors, (LightstickColors)GameMath.Random.Next(10), x));
            }
        }

        /// <summary>
        /// Stores the values supplied by the caller instead of drawing them, and marks the game
        /// online without creating network logic, which only SetOnline does. The lists are kept as
        /// references, so later changes the caller makes through them show here.
        /// </summary>
        public void SetupNextLevel(GameModes gameMode, LevelDefinition level, AIDifficulties difficulty, List<GoalSpawnSelection> goals, 
            long audioRandSeed, int spawnGroupIndex, List<PlayerSpawnData> spawnList, 
            List<short> batteries, List<KeyValuePair<short, ConsumibleItems>> consumibles) {

            this.isOnline = true;

            this.gameMode = gameMode;

            nextLevel = level;
            this.difficulty = difficulty;

            this.goals = goals;

            this.audioRandSeed = audioRandSeed;

            this.batteries = batteries;
            this.consumibles = consumibles;

            this.spawnGroupIndex = spawnGroupIndex;

            this.spawnList = spawnList;
        }

        /// <summary>
        /// Online play is stopped before the base cleanup. StopOnline does nothing when no network
        /// manager singleton exists.
        /// </summary>
        public override void Dispose() {
            if (this.IsOnline) {
                this.StopOnline();
            }

            base.Dispose();
        }
    }
}
