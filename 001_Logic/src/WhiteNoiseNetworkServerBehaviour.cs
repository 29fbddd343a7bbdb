/*
 * Keeps the match setup that all peers share on one networked object: game mode, AI difficulty,
 * the chosen level, the co-op monster's clothing and totem, and a small stage summary of clues and
 * investigators. Server-side methods change these fields and then push them to clients through Rpc
 * calls. Clients ask for co-op monster changes through Commands, which the server applies to
 * itself before broadcasting them. StartGame turns the lobby slots into per-player spawn data,
 * picks level, goals and a seed, and hands a StartGameMessage to the network manager. The host
 * also packs lobby and stage figures into session properties, and the full state travels in
 * OnSerialize/OnDeserialize.
 */
using System;
using System.Collections.Generic;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using Logic.Mode;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Syncs game mode, level, co-op monster selection and stage state.
/// </summary>
class WhiteNoiseNetworkServerBehaviour : NetworkBehaviour
{
    /// <summary>
    /// Null means no level is pinned, so StartGame draws the next level from levelList; clients
    /// learn of changes through RpcSetLevel.
    /// </summary>
    private LevelDefinition levelDefinition;
    private AIDifficulties difficulty = AIDifficulties.Normal;
    private GameModes gameMode;
    /// <summary>
    /// Co-op monster look chosen in the lobby; StartGame uses it only when the game is co-op and no
    /// player took the monster team.
    /// </summary>
    private ClothingDefinition coopMonsterClothing;
    /// <summary>
    /// Reset to null whenever new monster clothing is selected or cleared, so a totem must be
    /// picked after the clothing to survive.
    /// </summary>
    private TotemDefinition coopTotem;
    private int coopTotemSkin;

    /// <summary>
    /// These three counters hold the last figures published by UpdateStageState; on clients they
    /// are filled by RpcUpdateStageState and OnDeserialize.
    /// </summary>
    private int foundClues = 0;
    private int aliveInvestigators = 0;
    private int totalInvestigators = 0;

    /// <summary>
    /// Deck of levels kept across games: it is refilled and shuffled only when empty, and StartGame
    /// takes from the front, so every level comes up once before any repeats.
    /// </summary>
    private List<LevelDefinition> levelList = new List<LevelDefinition>();

    public LevelDefinition LevelDefinition { get { return this.levelDefinition; } }

    public GameModes GameMode
    {
        get
        {
            return gameMode;
        }
        set
        {
            this.gameMode = value;
        }
    }

    public AIDifficulties Difficulty { get { return this.difficulty; } }
    /// <summary>
    /// Derived from gameMode on each read, so it follows whatever RpcSetMode or OnDeserialize last
    /// wrote.
    /// </summary>
    public bool IsCoop { get { return GameModesHelper.IsCoop(this.gameMode); } }

    public ClothingDefinition CoopMonsterClothing { get { return this.coopMonsterClothing; } }
    public int CoopTotemSkin { get { return this.coopTotemSkin; } }
    public TotemDefinition CoopTotem { get { return this.coopTotem; } }

    public int FoundClues { get { return this.foundClues; } }
    public int AliveInvestigators { get { return this.aliveInvestigators; } }
    public int TotalInvestigators { get { return this.totalInvestigators; } }

    /// <summary>
    /// Does nothing on non-host peers; clients get mode and difficulty only through the Rpc sent
    /// here or through serialized state.
    /// </summary>
    public void Init(GameModes gameMode, AIDifficulties difficulty)
    {
        if (MilkNetworkManager.singleton.Session.IsHost)
        {
            this.gameMode = gameMode;
            this.difficulty = difficulty;
            // Free slots are recomputed here because co-op mode forces the free monster slot count
            // to zero.
            this.UpdateFreeSlots();

            CallRpcSetMode(gameMode, difficulty);
        }
    }

    [ClientRpc]
    private void RpcSetMode(GameModes mode, AIDifficulties difficulty)
    {
        this.gameMode = mode;
        this.difficulty = difficulty;
    }



    /// <summary>
    /// Sets the level locally first and then sends only its Id; each client resolves the Id back to
    /// a definition in RpcSetLevel.
    /// </summary>
    public void SetLevel(LevelDefinition level)
    {
        this.levelDefinition = level;

        CallRpcSetLevel(level.Id);
    }

    /// <summary>
    /// An empty id is the wire form of no pinned level, which RpcSetLevel turns back into null.
    /// </summary>
    public void SetRandomLevel()
    {
        this.levelDefinition = null;

        CallRpcSetLevel(String.Empty);
    }

    /// <summary>
    /// Builds a PlayerSpawnData for every occupied slot, adds an AI monster when no player ends up
    /// as monster, then derives goals, items, spawn group and seed from the level. A first pass
    /// over the slots gathers team choices and used characters, and a second pass fills in random
    /// picks for anything left unset. forceStart is passed straight to the network manager.
    /// </summary>
    public void StartGame(bool forceStart)
    {
        // Map
        LevelDefinition level = this.LevelDefinition;
        // With no pinned level the next one is drawn from the shuffled deck; if
        // LevelDefinitionManager.Levels is empty the deck stays empty and a single RandomLevel is
        // used.
        if (level == null)
        {
            // Next level from the list
            if (this.levelList.Count == 0)
            {
                this.levelList.AddRange(LevelDefinitionManager.Levels);
                this.levelList.Shuffle();
            }

            if (this.levelList.Count > 0)
            {
                level = this.levelList[0];
                this.levelList.RemoveAt(0);
            }
            else
            {
                level = LevelDefinitionManager.RandomLevel;
            }
        }
        else
        {
            // A pinned level is used once: the selection is reset to random on every peer, so the
            // next StartGame draws from the deck unless a level is set again.
            this.SetRandomLevel();
        }

        List<PlayerSpawnData> spawnDataList = new List<PlayerSpawnData>();

        // First pass: note whether any player picked the monster team, count players with no team,
        // and gather every picked character so random picks in the second pass skip them.
        bool hasSelectedMonster = false;
        int unselectedCount = 0;

        List<CharacterDefinition> usedCharacters = new List<CharacterDefinition>();
        foreach (MilkNetworkPlayerBehaviour playerBehaviour in MilkNetworkManager.singleton.Slots)
        {
            if (playerBehaviour == null)
                continue;

            WhiteNoiseNetworkPlayerBehaviour networkPlayerBehaviour = playerBehaviour.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
            if (networkPlayerBehaviour.SelectedTeam != null)
            {
                if (networkPlayerBehaviour.SelectedTeam.Value == Teams.Monster)
                {
                    hasSelectedMonster = true;
                }
            }
            else
            {
                unselectedCount++;
            }

            // Don't reuse any selected character
            var selectedCharacter = networkPlayerBehaviour.SelectedCharacter;
            if (selectedCharacter != null)
            {
                usedCharacters.Add(selectedCharacter);
            }
        }

        int randomValue = 0;
        // Chooses which of the unselected players will become the monster, as an index among them
        // only. For example, with 3 unselected players Next(3) gives 0, 1 or 2. It is drawn only
        // when nobody picked the monster.
        if (!hasSelectedMonster && unselectedCount > 0)
        {
            randomValue = GameMath.Random.Next(unselectedCount);
        }

        int currentValue = 0;
        // Stays true until a player is given the monster team; true later means an AI monster is
        // added.
        bool isMonsterAI = true;
        int currentSpawnPoint = 0;
        int spawnedSurvivors = 0;
        // Starts at 1 and rises to the largest absolute player Level in the lobby; the AI
        // monster's clothing and totem are drawn for this rank.
        int survivorRank = 1;

        PlayerSpawnData monsterSpawnData = null;
        foreach (MilkNetworkPlayerBehaviour playerBehaviour in MilkNetworkManager.singleton.Slots)
        {
            if (playerBehaviour == null)
                continue;

            WhiteNoiseNetworkPlayerBehaviour networkPlayerBehaviour = playerBehaviour.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();

            survivorRank = Math.Max(survivorRank, Math.Abs(networkPlayerBehaviour.Level));

            // Defaults
            Teams team = Teams.Survivors;
            var character = networkPlayerBehaviour.SelectedCharacter;
            var clothing = networkPlayerBehaviour.SelectedClothing;
            var flashlight = networkPlayerBehaviour.SelectedFlashlight;
            int flashlightSkin = networkPlayerBehaviour.SelectedFlashlightSkin;
            var totem = networkPlayerBehaviour.SelectedTotem;
            int totemSkin = networkPlayerBehaviour.SelectedTotemSkin;
            // Players with a team keep it and their own picks; players without one default to
            // Survivors and always get a random character.
            if (networkPlayerBehaviour.SelectedTeam != null)
            {
                team = networkPlayerBehaviour.SelectedTeam.Value;
            }
            else
            {
                // Counts unselected players in slot order until the drawn index is reached. With
                // randomValue 1, the first unselected player leaves currentValue at 1 and stays a
                // survivor, and the second one matches and becomes the monster. hasSelectedMonster
                // then stops further picks, and co-op never assigns a player monster here.
                if (!hasSelectedMonster && !this.IsCoop)
                {
                    if (randomValue == currentValue)
                    {
                        team = Teams.Monster;
                        hasSelectedMonster = true;
                    }
                    else
                    {
                        currentValue++;
                    }
                }
                // If a monster was selected from the AI, or if it wasn't
                // selected, but monsters are included into the game, just pick
                // one at random
                character = null;
            }

            // A fresh random character also drops any picked clothing, since that clothing
            // belonged to the old character; the new character is added to usedCharacters so later
            // players don't get it too.
            if (character == null)
            {
                character = CharacterManager.GetRandomCharacter(team, usedCharacters, Math.Abs(networkPlayerBehaviour.Level));
                usedCharacters.Add(character);
                clothing = null;
            }

            if (clothing == null)
            {
                clothing = CharacterManager.GetRandomClothing(character, Math.Abs(networkPlayerBehaviour.Level));
            }

            // Survivors need a flashlight and monsters a totem; the skin index is drawn in the
            // range [0, ColorVariations).
            if (team == Teams.Survivors && flashlight == null)
            {
                flashlight = CharacterManager.RandomFlashlight(Math.Abs(networkPlayerBehaviour.Level));
                flashlightSkin = GameMath.Random.Next(flashlight.ColorVariations);
            }

            if (team == Teams.Monster && totem == null)
            {
                totem = CharacterManager.RandomTotem(Math.Abs(networkPlayerBehaviour.Level));
                totemSkin = GameMath.Random.Next(totem.ColorVariations);
            }

            PlayerSpawnData spawnData;
            if (team == Teams.Monster)
            {
                // A player monster's spawn point is given as 0 here and replaced after the loop,
                // once the spawn group is known.
                isMonsterAI = false;

                monsterSpawnData = new PlayerSpawnData(playerBehaviour.slot,
                    networkPlayerBehaviour.GetRank(team),
                    clothing,
                    totem, totemSkin,
                    team,
                    0);

                spawnData = monsterSpawnData;
            }
            else
            {
                spawnedSurvivors++;
                // Survivors get spawn points in slot order: 0, 1, 2 and so on.
                int spawnPoint = currentSpawnPoint++;
                spawnData = new PlayerSpawnData(playerBehaviour.slot,
                    networkPlayerBehaviour.GetRank(team),
                    clothing,
                    flashlight, flashlightSkin,
                    team,
                    networkPlayerBehaviour.LightstickColor,
                    spawnPoint);
            }

            spawnDataList.Add(spawnData);
        }

        // Spawnpoints
        List<GoalSpawnSelection> goalSelection = level.GetRandomGoals(spawnedSurvivors, this.gameMode);
        List<short> liveBateriesSpawns;
        List<KeyValuePair<short, ConsumibleItems>> consumiblesSpawns;
        level.GetRandomBatteriesAndConsumibles(goalSelection, this.gameMode, out liveBateriesSpawns, out consumiblesSpawns);
        int spawnGroupIndex = level.GetRandomSpawnGroup(goalSelection);

        // No player became monster, so an AI monster is added. In co-op it uses the lobby's co-op
        // clothing and totem, and anything left null is drawn at random for survivorRank.
        if (isMonsterAI)
        {
            ClothingDefinition clothing = null;
            TotemDefinition totem = null;
            int totemSkin = 0;
            if (GameModesHelper.IsCoop(gameMode))
            {
                clothing = this.coopMonsterClothing;
                totem = this.coopTotem;
                totemSkin = this.coopTotemSkin;
            }

            if (clothing == null)
            {
                clothing = CharacterManager.RandomMonsterClothing(survivorRank);
            }

            if (totem == null)
            {
                totem = CharacterManager.RandomTotem(survivorRank);
                totemSkin = GameMath.Random.Next(totem.ColorVariations);
            }

            // Slot 100 and rank 1000 mark the AI monster's entry in the spawn list.
            var spawnData = new PlayerSpawnData((byte)100,
                1000,
                clothing,
                totem, totemSkin,
                Teams.Monster,
                level.GetRandomMonsterSpawn(spawnGroupIndex));

            monsterSpawnData = spawnData;

            spawnDataList.Add(spawnData);
        }

        // monsterSpawnData is set on both paths above, either by the player monster or by the AI
        // block, so it is never null here; its spawn point is drawn from the chosen spawn group.
        monsterSpawnData.SpawnPoint = level.GetRandomMonsterSpawn(spawnGroupIndex);
        GameMath.Random.Randomize(20);
        // The seed sent to all peers is read right after Randomize(20), so every peer starts from
        // the same value; the host's own generator is then moved on by Randomize(1).
        long seed = GameMath.Random.CurrentSeed;

        //Another shuffle to fake the randomization of the clients
        GameMath.Random.Randomize(1);

        //Start the game
        StartGameMessage message = new StartGameMessage(
            this.gameMode,
            level,
            difficulty,
            goalSelection,
            seed,
            spawnGroupIndex,
            spawnDataList,
            liveBateriesSpawns,
            consumiblesSpawns);

        MilkNetworkManager.singleton.StartGame(message, forceStart);

        // Publishes the reset stage figures; BaseStageScript may not exist yet at this point, in
        // which case zeros are sent.
        this.UpdateStageState();
    }

    public void EndGame(Scoring scoring)
    {
        MilkNetworkManager.singleton.EndGame(new EndGameMessage(scoring));
    }

    /// <summary>
    /// Host only. Counts team choices in PlayerList and publishes free slots as session properties.
    /// The investigator value packs free slots in the low 16 bits and the number of women survivors
    /// above them. For example, 3 survivors with 2 women gives 1 + (2 &lt;&lt; 16) = 131073. The
    /// free monster slot count is 1 minus the number of monsters, or 0 in co-op.
    /// </summary>
    public void UpdateFreeSlots()
    {
        if (MilkNetworkManager.singleton.Session.IsHost)
        {
            int monsters = 0;
            int survivors = 0;
            int women = 0;

            foreach (MilkNetworkPlayerBehaviour networkPlayerBehaviour in MilkNetworkManager.singleton.PlayerList)
            {
                var player = networkPlayerBehaviour.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
                if (player.SelectedTeam != null)
                {
                    switch (player.SelectedTeam.Value)
                    {
                        case Teams.Monster:
                            monsters++;
                            break;
                        case Teams.Survivors:
                            survivors++;
                            var survivor = player.SelectedCharacter as SurvivorDefinition;
                            if (survivor != null && survivor.IsWoman) women++;
                            break;
                    }
                }
            }

            int freeMonsterSlot = 1 - monsters;
            if (GameModesHelper.IsCoop(this.gameMode))
            {
                freeMonsterSlot = 0;
            }

            int freeInvestigatorSlots = 4 - survivors;

            MilkNetworkManager.singleton.Session.SessionProperties[(int)SessionProperties.FreeInvestigatorSlots] = freeInvestigatorSlots + (women << 16);
            MilkNetworkManager.singleton.Session.SessionProperties[(int)SessionProperties.FreeMonsterSlots] = freeMonsterSlot;
        }
    }

    /// <summary>
    /// Host only. Players with no team count as survivors, and a rank of 0 counts as 1000. Survivor
    /// ranks are averaged with rounding. For example, ranks 1200 and 0 give (1200 + 1000) / 2 =
    /// 1100. The monster rank is taken from the last monster in the list, or 1000 if there is none.
    /// The result puts the survivor average in the low 16 bits and the monster rank in the high 16
    /// bits.
    /// </summary>
    public void UpdateAverageLevel()
    {
        if (MilkNetworkManager.singleton.Session.IsHost)
        {
            int survivorLevel = 0;
            int monsterLevel = 1000;
            int survivorCount = 0;

            foreach (MilkNetworkPlayerBehaviour networkPlayerBehaviour in MilkNetworkManager.singleton.PlayerList)
            {
                var player = networkPlayerBehaviour.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
                var team = player.SelectedTeam ?? Teams.Survivors;
                int rank = player.GetRank(team);
                if (team == Teams.Monster)
                {
                    monsterLevel = rank != 0 ? rank : 1000;
                }
                else
                {
                    survivorLevel += rank != 0 ? rank : 1000;
                    survivorCount++;
                }
            }

            // Math.Max keeps the divisor at least 1; with no survivors the sum is 0, and the check
            // below turns that 0 into 1000.
            survivorLevel = Mathf.RoundToInt(survivorLevel / (float)Math.Max(survivorCount, 1));
            if (survivorLevel == 0)
            {
                survivorLevel = 1000;
            }
            int value = ((short)survivorLevel + (((short)monsterLevel) << 16));
            Debug.Log("Value: " + value);
            MilkNetworkManager.singleton.Session.SessionProperties[(int)SessionProperties.AverageRank] = value;
        }
    }

    /// <summary>
    /// Host only. Reads figures from the running stage, or zeros when there is no stage, then
    /// stores them locally, in session properties and on clients through the Rpc.
    /// </summary>
    public void UpdateStageState()
    {
        if (MilkNetworkManager.singleton.Session.IsHost)
        {
            this.foundClues = 0;
            this.aliveInvestigators = 0;
            this.totalInvestigators = 0;
            if (BaseStageScript.HasInstance)
            {
                this.foundClues = StageScript.Instance.ClearedGoals;
                this.aliveInvestigators = StageScript.Instance.AliveAndFreeSurvivorCount;
                this.totalInvestigators = StageScript.Instance.Survivors.Count;
            }

            // Packs clues found plus 100 times live investigators; for example, 3 clues and 2
            // alive investigators give 203.
            MilkNetworkManager.singleton.Session.SessionProperties[(int)SessionProperties.StageState] = (foundClues + 100 * aliveInvestigators);
            if (MilkNetworkManager.singleton.InvisibleSession != null)
            {
                MilkNetworkManager.singleton.InvisibleSession.SessionProperties[(int)SessionProperties.StageState] = (foundClues + 100 * aliveInvestigators);
            }
            CallRpcUpdateStageState(this.foundClues, this.aliveInvestigators, this.totalInvestigators);
        }
    }

    [ClientRpc]
    private void RpcUpdateStageState(int cluesFound, int aliveInvestigators, int totalInvestigators)
    {
        this.foundClues = cluesFound;
        this.aliveInvestigators = aliveInvestigators;
        this.totalInvestigators = totalInvestigators;
    }

    [ClientRpc]
    private void RpcSetLevel(string levelId)
    {
        if (string.IsNullOrEmpty(levelId))
        {
            this.levelDefinition = null;
        }
        else
        {
            var level = LevelDefinitionManager.GetLevel(levelId);
            this.levelDefinition = level;
        }
    }

    /// <summary>
    /// Callable on any client. The clothing travels as its Id, with empty standing for null, and
    /// the server resolves it again in CmdSelectCoopMonsterClothing.
    /// </summary>
    public void SelectCoopMonsterClothing(ClothingDefinition clothing)
    {
        CallCmdSelectCoopMonsterClothing(clothing != null ? clothing.Id : String.Empty);
    }

    /// <summary>
    /// Runs on the server. When persistent game data is missing the request is dropped and no peer
    /// changes. Otherwise the server applies the change to itself and then broadcasts it.
    /// </summary>
    [Command]
    private void CmdSelectCoopMonsterClothing(string id)
    {
        Debug.Log("CmdSelectCoopMonsterClothing " + id);
        var clothing = CharacterManager.GetClothing(id);
        var data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data == null)
            return;

        _RpcCoopMonsterClothingSelected(id);
        CallRpcCoopMonsterClothingSelected(id);
    }

    /// <summary>
    /// The host already applied the change inside the Command, so it returns here and the change is
    /// applied once per peer.
    /// </summary>
    [ClientRpc]
    private void RpcCoopMonsterClothingSelected(string id)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        this._RpcCoopMonsterClothingSelected(id);
    }

    /// <summary>
    /// Shared apply step for server and clients. Choosing clothing clears the co-op totem and skin,
    /// so a totem must be selected after its clothing.
    /// </summary>
    private void _RpcCoopMonsterClothingSelected(string id)
    {
        Debug.Log("RpcCoopMonsterClothingSelected " + id);
        var clothing = CharacterManager.GetClothing(id);

        this.coopMonsterClothing = clothing;
        this.coopTotem = null;
        this.coopTotemSkin = 0;
    }

    /// <summary>
    /// Same Command-then-Rpc path as the selection; it clears clothing, totem and skin together.
    /// </summary>
    public void ClearCoopMonsterClothing()
    {
        CallCmdClearCoopMonsterClothing();
    }

    [Command]
    private void CmdClearCoopMonsterClothing()
    {
        Debug.Log("CmdClearCoopMonsterClothing");
        var data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data == null)
            return;

        _RpcClearCoopMonsterClothing();
        CallRpcClearCoopMonsterClothing();
    }

    [ClientRpc]
    private void RpcClearCoopMonsterClothing()
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        this._RpcClearCoopMonsterClothing();
    }

    private void _RpcClearCoopMonsterClothing()
    {
        Debug.Log("RpcClearCoopMonsterClothing");

        this.coopMonsterClothing = null;
        this.coopTotem = null;
        this.coopTotemSkin = 0;
    }

    /// <summary>
    /// The totem travels as its Id, with empty standing for null, plus the skin index; unlike the
    /// clothing Command, this one has no persistent-data check.
    /// </summary>
    public void SelectCoopTotem(TotemDefinition totem, int skin)
    {
        CallCmdSelectCoopTotem(totem != null ? totem.Id : String.Empty, skin);
    }

    [Command]
    private void CmdSelectCoopTotem(string id, int skin)
    {
        Debug.Log("CmdSelectCoopTotem " + id);
        _RpcCoopTotemSelected(id, skin);
        CallRpcCoopTotemSelected(id, skin);
    }

    [ClientRpc]
    private void RpcCoopTotemSelected(string id, int skin)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        this._RpcCoopTotemSelected(id, skin);
    }

    private void _RpcCoopTotemSelected(string id, int skin)
    {
        Debug.Log("RpcCoopTotemSelected " + id);
        var totem = CharacterManager.GetTotem(id);

        this.coopTotem = totem;
        this.coopTotemSkin = skin;
    }

    // ###################################
    // #######      SERIALIZE      #######
    // ###################################

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WritePackedUInt32(1); // Version

        writer.Write(this.levelDefinition != null);
        if (this.levelDefinition != null)
        {
            writer.Write(this.levelDefinition.Id);
        }
        writer.Write((short)this.gameMode);
        writer.Write((short)this.difficulty);
        writer.Write(this.coopMonsterClothing != null);
        if (this.coopMonsterClothing != null)
        {
            writer.Write(this.coopMonsterClothing.Id);
        }
        writer.Write(this.coopTotem != null);
        if (this.coopTotem != null)
        {
            writer.Write(this.coopTotem.Id);
            writer.Write((byte)this.coopTotemSkin);
        }

        writer.Write((byte)this.foundClues);
        writer.Write((byte)this.aliveInvestigators);
        writer.Write((byte)this.totalInvestigators);

        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        uint version = reader.ReadPackedUInt32();
        // A version of 0 leaves all current state as it is; the writer always sends 1.
        if (version == 0)
            return;

        var hasLevel = reader.ReadBoolean();
        if (hasLevel)
        {
            this.levelDefinition = LevelDefinitionManager.GetLevel(reader.ReadString());
        }
        else
        {
            this.levelDefinition = null;
        }
        // Mode and difficulty are read as Int16 to match the short casts in OnSerialize.
        this.gameMode = (GameModes)reader.ReadInt16();
        this.difficulty = (AIDifficulties)reader.ReadInt16();
        // When a flag is false the matching field is left as it was, not set to null; only the
        // level is set back to null.
        var hasCoop = reader.ReadBoolean();
        if (hasCoop)
        {
            this.coopMonsterClothing = CharacterManager.GetClothing(reader.ReadString());
        }
        var hasTotem = reader.ReadBoolean();
        if (hasTotem)
        {
            this.coopTotem = CharacterManager.GetTotem(reader.ReadString());
            this.coopTotemSkin = reader.ReadByte();
        }

        // Read as unsigned bytes, so each counter arrives in the range 0 to 255.
        this.foundClues = reader.ReadByte();
        this.aliveInvestigators = reader.ReadByte();
        this.totalInvestigators = reader.ReadByte();

        Debug.Log("WhiteNoiseNetworkServerBehaviour::OnDeserialize " + this.levelDefinition);
    }

    private void UNetVersion()
    {
    }

#region RPCCode
    static int kRpcRpcSetMode;
    /// <summary>
    /// Runs on receiving peers. It rejects calls when no client is active and reads the arguments
    /// in the order and width CallRpcSetMode wrote them: two Int32 values.
    /// </summary>
    protected static void InvokeRpcRpcSetMode(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcSetMode called on server.");
            return;
        }
        ((WhiteNoiseNetworkServerBehaviour)obj).RpcSetMode((GameModes)reader.ReadInt32(), (AIDifficulties)reader.ReadInt32());
    }

    static int kRpcRpcUpdateStageState;
    /// <summary>
    /// Reads the three counters as packed unsigned ints, matching CallRpcUpdateStageState.
    /// </summary>
    protected static void InvokeRpcRpcUpdateStageState(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcUpdateStageState called on server.");
            return;
        }
        ((WhiteNoiseNetworkServerBehaviour)obj).RpcUpdateStageState((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    static int kRpcRpcSetLevel;
    protected static void InvokeRpcRpcSetLevel(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcSetLevel called on server.");
            return;
        }
        ((WhiteNoiseNetworkServerBehaviour)obj).RpcSetLevel(reader.ReadString());
    }

    static int kCmdCmdSelectCoopMonsterClothing;
    /// <summary>
    /// Server-side entry for the Command. It is refused when no server is active, and it reads the
    /// single id string written by CallCmdSelectCoopMonsterClothing.
    /// </summary>
    protected static void InvokeCmdCmdSelectCoopMonsterClothing(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSelectCoopMonsterClothing called on client.");
            return;
        }
        ((WhiteNoiseNetworkServerBehaviour)obj).CmdSelectCoopMonsterClothing(reader.ReadString());
    }

    static int kRpcRpcCoopMonsterClothingSelected;
    protected static void InvokeRpcRpcCoopMonsterClothingSelected(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcCoopMonsterClothingSelected called on server.");
            return;
        }
        ((WhiteNoiseNetworkServerBehaviour)obj).RpcCoopMonsterClothingSelected(reader.ReadString());
    }

    static int kCmdCmdClearCoopMonsterClothing;
    protected static void InvokeCmdCmdClearCoopMonsterClothing(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdClearCoopMonsterClothing called on client.");
            return;
        }
        ((WhiteNoiseNetworkServerBehaviour)obj).CmdClearCoopMonsterClothing();
    }

    static int kRpcRpcClearCoopMonsterClothing;
    protected static void InvokeRpcRpcClearCoopMonsterClothing(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcClearCoopMonsterClothing called on server.");
            return;
        }
        ((WhiteNoiseNetworkServerBehaviour)obj).RpcClearCoopMonsterClothing();
    }

    static int kCmdCmdSelectCoopTotem;
    /// <summary>
    /// Reads the id string and then the packed skin, in the same order CallCmdSelectCoopTotem
    /// writes them.
    /// </summary>
    protected static void InvokeCmdCmdSelectCoopTotem(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSelectCoopTotem called on client.");
            return;
        }
        ((WhiteNoiseNetworkServerBehaviour)obj).CmdSelectCoopTotem(reader.ReadString(), (int)reader.ReadPackedUInt32());
    }

    static int kRpcRpcCoopTotemSelected;
    protected static void InvokeRpcRpcCoopTotemSelected(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcCoopTotemSelected called on server.");
            return;
        }
        ((WhiteNoiseNetworkServerBehaviour)obj).RpcCoopTotemSelected(reader.ReadString(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// On a peer that is also the server the Command body runs directly, with no message. Otherwise
    /// a message is built: a header, this Command's registered id, the object's netId, then the id
    /// string.
    /// </summary>
    public void CallCmdSelectCoopMonsterClothing(string id)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSelectCoopMonsterClothing called on server.");
            return;
        }


        // Host path: calls the Command body in place, which in turn broadcasts the Rpc to the
        // other clients.
        if (isServer)
        {
            CmdSelectCoopMonsterClothing(id);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSelectCoopMonsterClothing);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(id);
        SendCommandInternal(networkWriter, 0, "CmdSelectCoopMonsterClothing");
    }

    public void CallCmdClearCoopMonsterClothing()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdClearCoopMonsterClothing called on server.");
            return;
        }


        if (isServer)
        {
            CmdClearCoopMonsterClothing();
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdClearCoopMonsterClothing);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendCommandInternal(networkWriter, 0, "CmdClearCoopMonsterClothing");
    }

    /// <summary>
    /// The skin is written as a packed unsigned int; InvokeCmdCmdSelectCoopTotem casts it back to
    /// int.
    /// </summary>
    public void CallCmdSelectCoopTotem(string id, int skin)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSelectCoopTotem called on server.");
            return;
        }


        if (isServer)
        {
            CmdSelectCoopTotem(id, skin);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSelectCoopTotem);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(id);
        networkWriter.WritePackedUInt32((uint)skin);
        SendCommandInternal(networkWriter, 0, "CmdSelectCoopTotem");
    }

    /// <summary>
    /// Server only. The message holds a header, this Rpc's registered id, the netId, then the
    /// arguments. Mode and difficulty go as Int32 values, which must match the reads in
    /// InvokeRpcRpcSetMode.
    /// </summary>
    public void CallRpcSetMode(GameModes mode, AIDifficulties difficulty)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcSetMode called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcSetMode);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        
        networkWriter.Write((int)mode);
        networkWriter.Write((int)difficulty);
        SendRPCInternal(networkWriter, 0, "RpcSetMode");
    }

    /// <summary>
    /// The counters are sent as packed unsigned ints, so negative values are not expected here.
    /// </summary>
    public void CallRpcUpdateStageState(int cluesFound, int aliveInvestigators, int totalInvestigators)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcUpdateStageState called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcUpdateStageState);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        
        networkWriter.WritePackedUInt32((uint)cluesFound);
        networkWriter.WritePackedUInt32((uint)aliveInvestigators);
        networkWriter.WritePackedUInt32((uint)totalInvestigators);
        SendRPCInternal(networkWriter, 0, "RpcUpdateStageState");
    }

    /// <summary>
    /// An empty levelId is sent by SetRandomLevel and clears the level on every client.
    /// </summary>
    public void CallRpcSetLevel(string levelId)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcSetLevel called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcSetLevel);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(levelId);

        SendRPCInternal(networkWriter, 0, "RpcSetLevel");
    }

    public void CallRpcCoopMonsterClothingSelected(string id)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcCoopMonsterClothingSelected called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcCoopMonsterClothingSelected);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(id);

        SendRPCInternal(networkWriter, 0, "RpcCoopMonsterClothingSelected");
    }

    public void CallRpcClearCoopMonsterClothing()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcClearCoopMonsterClothing called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcClearCoopMonsterClothing);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);

        SendRPCInternal(networkWriter, 0, "RpcClearCoopMonsterClothing");
    }

    public void CallRpcCoopTotemSelected(string id, int skin)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcCoopTotemSelected called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcCoopTotemSelected);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(id);
        networkWriter.WritePackedUInt32((uint)skin);

        SendRPCInternal(networkWriter, 0, "RpcCoopTotemSelected");
    }

    /// <summary>
    /// Binds each Command and Rpc id to its Invoke handler for this type, so incoming messages
    /// carrying that id reach the right method. These ids must stay equal to the ones the Call
    /// methods write.
    /// </summary>
    static WhiteNoiseNetworkServerBehaviour()
    {
        kCmdCmdSelectCoopMonsterClothing = 265608060;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkServerBehaviour), kCmdCmdSelectCoopMonsterClothing, InvokeCmdCmdSelectCoopMonsterClothing);

        kCmdCmdClearCoopMonsterClothing = -2040148251;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkServerBehaviour), kCmdCmdClearCoopMonsterClothing, InvokeCmdCmdClearCoopMonsterClothing);

        kCmdCmdSelectCoopTotem = 658377275;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkServerBehaviour), kCmdCmdSelectCoopTotem, InvokeCmdCmdSelectCoopTotem);

        kRpcRpcSetMode = -262276366;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkServerBehaviour), kRpcRpcSetMode, InvokeRpcRpcSetMode);

        kRpcRpcUpdateStageState = 90428079;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkServerBehaviour), kRpcRpcUpdateStageState, InvokeRpcRpcUpdateStageState);

        kRpcRpcSetLevel = 458163221;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkServerBehaviour), kRpcRpcSetLevel, InvokeRpcRpcSetLevel);

        kRpcRpcCoopMonsterClothingSelected = -339632771;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkServerBehaviour), kRpcRpcCoopMonsterClothingSelected, InvokeRpcRpcCoopMonsterClothingSelected);

        kRpcRpcClearCoopMonsterClothing = 1977307323;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkServerBehaviour), kRpcRpcClearCoopMonsterClothing, InvokeRpcRpcClearCoopMonsterClothing);

        kRpcRpcCoopTotemSelected = -1892623172;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkServerBehaviour), kRpcRpcCoopTotemSelected, InvokeRpcRpcCoopTotemSelected);

        NetworkCRC.RegisterBehaviour("WhiteNoiseNetworkServerBehaviour", 0);
    }

#endregion
}
