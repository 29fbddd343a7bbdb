/*
 * Carries a match's starting setup from sender to receivers: mode, level, difficulty, tape spawns,
 * seed, spawn group, player spawns, battery ids and consumable items. Serialize writes the fields
 * in a fixed order and Deserialize reads them back in that same order. Any field added or moved
 * must be changed in both methods. The level travels as its Id string and is looked up again on
 * the receiving side. Every list is prefixed by a one-byte count, so each list must hold at most
 * 255 entries for the reader to stay aligned.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

internal class StartGameMessage : MessageBase {
    private LevelDefinition level;
    private GameModes gameMode;
    private AIDifficulties difficulty;
    private List<GoalSpawnSelection> tapes;
    private int spawnPointGroup;
    private List<short> batteries;
    private List<KeyValuePair<short, ConsumibleItems>> consumibles;
    private List<PlayerSpawnData> spawnList;
    private long audioRandSeed;

    /// <summary>
    /// The goalRandSeed argument is stored as audioRandSeed, and that is the value serialized.
    /// </summary>
    public StartGameMessage(GameModes gameMode, LevelDefinition level, AIDifficulties difficulty, List<GoalSpawnSelection> tapes, long goalRandSeed, int spawnPointGroup, List<PlayerSpawnData> spawnList, List<short> batteries, List<KeyValuePair<short, ConsumibleItems>> consumibles) {
        this.gameMode = gameMode;
        this.difficulty = difficulty;
        this.level = level;
        this.tapes = tapes;
        audioRandSeed = goalRandSeed;
        this.batteries = batteries;
        this.consumibles = consumibles;
        this.spawnPointGroup = spawnPointGroup;
        this.spawnList = spawnList;
    }

    public StartGameMessage() {
    }

    public LevelDefinition Level { get { return level; } }

    public GameModes GameMode { get { return gameMode; } }

    public AIDifficulties Difficulty { get { return difficulty; } }

    public List<GoalSpawnSelection> Tapes { get { return tapes; } }

    public int SpawnPointGroup { get { return spawnPointGroup; } }

    public List<short> Batteries { get { return batteries; } }

    public List<KeyValuePair<short, ConsumibleItems>> Consumibles { get { return consumibles; } }

    public List<PlayerSpawnData> SpawnList { get { return spawnList; } }

    public long AudioRandSeed { get { return audioRandSeed; } }

    /// <summary>
    /// All four lists must be non-null here, since their Count is read directly.
    /// </summary>
    public override void Serialize(NetworkWriter writer) {
        // Enums are sent as single bytes, so every mode, difficulty and consumable value must fit
        // in 0 to 255.
        writer.Write((byte)gameMode);
        writer.Write(level.Id);
        writer.Write((byte)difficulty);

        // The byte cast keeps only the low eight bits. A list of 256 tapes would send a count of 0
        // while all 256 entries are still written.
        writer.Write((byte)tapes.Count);

        foreach (var tape in tapes) {
            tape.Write(writer);
        }

        // The seed is written before the spawn group, as a long then an int, and Deserialize reads
        // them in that order.
        writer.Write(audioRandSeed);
        writer.Write(spawnPointGroup);

        writer.Write((byte)spawnList.Count);
        foreach (var spawn in spawnList) {
            spawn.Write(writer);
        }

        writer.Write((byte)batteries.Count);
        foreach (var bat in batteries) {
            writer.Write(bat);
        }

        writer.Write((byte)consumibles.Count);
        foreach (var kvp in consumibles) {
            // Each consumable is a short id followed by its item as a byte, three bytes per entry.
            writer.Write(kvp.Key);
            writer.Write((byte)kvp.Value);
        }
    }

    public override void Deserialize(NetworkReader reader) {
        gameMode = (GameModes)reader.ReadByte();
        // The level is rebuilt from the Id string through LevelDefinitionManager rather than sent
        // in full. Sender and receiver must therefore know the same level ids.
        level = LevelDefinitionManager.GetLevel(reader.ReadString());
        difficulty = (AIDifficulties)reader.ReadByte();

        var tapeCount = reader.ReadByte();
        tapes = new List<GoalSpawnSelection>(tapeCount);
        for (int i = 0; i < tapeCount; i++) {
            tapes.Add(GoalSpawnSelection.Read(reader));
        }

        audioRandSeed = reader.ReadInt64();
        spawnPointGroup = reader.ReadInt32();

        var spawnCount = reader.ReadByte();
        // Unlike the other lists, this one is created without an initial capacity, but it still
        // receives exactly spawnCount entries.
        spawnList = new List<PlayerSpawnData>();
        for (int i = 0; i < spawnCount; i++) {
            spawnList.Add(PlayerSpawnData.Read(reader));
        }

        var batteryCount = reader.ReadByte();
        batteries = new List<short>(batteryCount);
        for (int i = 0; i < batteryCount; i++) {
            batteries.Add(reader.ReadInt16());
        }

        var consCount = reader.ReadByte();
        // Pairs are rebuilt in the order they were written, so the list order matches the
        // sender's.
        consumibles = new List<KeyValuePair<short, ConsumibleItems>>(consCount);
        for (int i = 0; i < consCount; i++) {
            var id = reader.ReadInt16();
            var cons = (ConsumibleItems)reader.ReadByte();

            consumibles.Add(new KeyValuePair<short, ConsumibleItems>(id, cons));
        }
    }
}
