/*
 * Defines what each player brings into a stage and the parameter bag that carries those players
 * with the rest of the stage setup. PlayerSelection stores a player's slot, team, rank, clothing,
 * lightstick colour and spawn point, plus either a flashlight or a totem depending on the team.
 * Its three subclasses differ in how the gamer is obtained: local players get theirs from the
 * platform interface, network players from the network manager by slot, and AI players have none.
 * AI also overrides the displayed name. StageParameters is a mutable container whose list fields
 * start as empty lists and hold the players, goals, batteries and consumibles next to mode,
 * difficulty, audio seed and level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lorrevia;
using Lorrevia.GameUtils;
using Lorrevia.Game;
using Lorrevia.Utils;

public abstract class PlayerSelection {
    #region PlayerType enum
    public enum PlayerType {
        Local,
        Network,
        AI
    }
    #endregion

    private PlayerType type;
    private int rank;
    private ClothingDefinition clothingDefinition;
    private FlashlightDefinition flashlightDefinition;
    private int flashlightSkin;
    private TotemDefinition totemDefinition;
    private int totemSkin;
    private byte slot;
    private int spawnPoint;
    private IGamer gamer;
    private Teams team;
    private LightstickColors lightstickColor;

    /// <summary>
    /// Team decides which equipment is kept. Survivors keep the flashlight and its skin, the
    /// monster keeps the totem and its skin, and the other pair stays at its default of null and 0.
    /// Any other team value keeps neither pair. For example, a Monster selection built with a
    /// flashlight still reports Flashlight as null.
    /// </summary>
    protected PlayerSelection(IGamer gamer, PlayerType type, byte slot, Teams team, int rank, 
        ClothingDefinition clothingDefinition, FlashlightDefinition flashlightDefinition, int flashlightSkin, 
        TotemDefinition totemDefinition, int totemSkin, LightstickColors lightstickColor, int spawnPoint) 
    {
        this.gamer = gamer;
        this.lightstickColor = lightstickColor;

        this.team = team;
        this.rank = rank;
        this.type = type;
        this.slot = slot;
        this.clothingDefinition = clothingDefinition;

        if (this.team == Teams.Survivors) {
            this.flashlightDefinition = flashlightDefinition;
            this.flashlightSkin = flashlightSkin;
        } else if(this.team == Teams.Monster) {
            this.totemDefinition = totemDefinition;
            this.totemSkin = totemSkin;
        }

        this.spawnPoint = spawnPoint;
    }

    public PlayerType Type {
        get { return type; }
    }

    public int Rank {
        get { return rank; }
    }

    public ClothingDefinition Clothing {
        get { return clothingDefinition; }
    }
    public FlashlightDefinition Flashlight {
        get { return flashlightDefinition; }
    }
    public int FlashlightSkin {
        get { return flashlightSkin; }
    }
    public TotemDefinition Totem {
        get { return totemDefinition; }
    }
    public int TotemSkin {
        get { return totemSkin; }
    }
    public byte Slot {
        get { return slot; }
    }
    public int SpawnPoint {
        get { return spawnPoint; }
    }
    public IGamer Gamer {
        get { return gamer; }
    }

    /// <summary>
    /// Resolves a display name in a fixed order. It uses the gamer's tag when a gamer is present,
    /// otherwise the localized name of the character the clothing belongs to. It returns an empty
    /// string when there is no clothing or the character lookup returns null.
    /// </summary>
    public virtual string Gamertag {
        get {
            if (gamer != null)
                return gamer.Gamertag;
            else if(clothingDefinition != null) {
                CharacterDefinition character = CharacterManager.GetCharacter(clothingDefinition.CharacterId);
                if (character != null)
                    return Localization.Get(character.Name);
            }

            return string.Empty;
        }
    }

    public Teams Team {
        get { return team; }
        // Team is the only settable property. Assigning it later does not revisit the flashlight
        // and totem choice the constructor made for the original team.
        set { team = value; }
    }

    public LightstickColors LightstickColor {
        get { return lightstickColor; }
    }
}

internal class LocalPlayerSelection : PlayerSelection {
    private PlayerIndex playerIndex;

    /// <summary>
    /// The gamer is fetched from the platform interface for this player index while the base
    /// constructor arguments are evaluated, and the index is kept for later queries.
    /// </summary>
    public LocalPlayerSelection(PlayerIndex pi, byte slot, Teams team, int rank, ClothingDefinition clothingDefinition,
        FlashlightDefinition flashlightDefinition, int flashlightSkin, TotemDefinition totemDefinition, int totemSkin, LightstickColors lightstickColor, int spawnPoint) 
        : base(PlatformInterface.Instance.GetGamer(pi), PlayerType.Local, slot, team, rank, clothingDefinition, flashlightDefinition, flashlightSkin,
        totemDefinition, totemSkin, lightstickColor, spawnPoint) 
    {
        this.playerIndex = pi;
    }

    public PlayerIndex PlayerIndex {
        get { return playerIndex; }
    }
}

internal class NetworkPlayerSelection : PlayerSelection {
    public NetworkPlayerSelection(byte slot, Teams team, int rank, ClothingDefinition clothingDefinition,
        FlashlightDefinition flashlightDefinition, int flashlightSkin, TotemDefinition totem, int totemSkin, LightstickColors lightstickColor, int spawnPoint)
        : base(GetGamer(slot), PlayerType.Network, slot, team, rank, clothingDefinition, flashlightDefinition,
        flashlightSkin, totem, totemSkin, lightstickColor, spawnPoint) { }

    /// <summary>
    /// Static because it is called inside the base constructor call, where instance members cannot
    /// yet be used. Returns null when no network manager singleton exists or no player occupies the
    /// slot. A network selection can therefore have no gamer and fall back to the clothing-based
    /// name.
    /// </summary>
    private static IGamer GetGamer(byte slot) {
        // Just for the sake of textviewer being run in editor mode
        if (MilkNetworkManager.singleton == null)
            return null;

        MilkNetworkPlayerBehaviour player = MilkNetworkManager.singleton.GetPlayerFromSlot(slot);

        if (player == null) return null;

        return player.Gamer;
    }
}

internal class AIPlayerSelection : PlayerSelection {
    public AIPlayerSelection(byte slot, Teams team, int rank, ClothingDefinition clothingDefinition,
        FlashlightDefinition flashlightDefinition, int flashlightSkin, TotemDefinition totem, int totemSkin, LightstickColors lightstickColor, int spawnPoint)
        : base(null, PlayerType.AI, slot, team, rank, clothingDefinition, flashlightDefinition,
        flashlightSkin, totem, totemSkin, lightstickColor, spawnPoint) { }

    /// <summary>
    /// AI players have no gamer, so the name always comes from the localized name of the clothing's
    /// character, with no empty-string fallback.
    /// </summary>
    public override string Gamertag {
        get {
            return Localization.Get(CharacterManager.GetCharacter(this.Clothing.CharacterId).Name);
        }
    }
}


/// <summary>
/// Lists start empty so callers can add to or iterate them right away, unless a setter replaces
/// them. Difficulty defaults to Normal and Level stays null until assigned.
/// </summary>
internal class StageParameters {
    private List<PlayerSelection> players = new List<PlayerSelection>();
    private GameModes gameMode;

    private AIDifficulties difficulty = AIDifficulties.Normal;

    private List<GoalSpawnSelection> goals = new List<GoalSpawnSelection>();

    private long audioRandSeed;
    private int spawnPointGroup;
    private List<short> batteries = new List<short>();
    private List<KeyValuePair<short, ConsumibleItems>> consumibles = new List<KeyValuePair<short, ConsumibleItems>>();

    public List<PlayerSelection> Players {
        get { return players; }
        set { players = value; }
    }

    public GameModes GameMode {
        get { return gameMode; }
        set { gameMode = value; }
    }
    public AIDifficulties Difficulty {
        get { return difficulty; }
        set { difficulty = value; }
    }

    public List<GoalSpawnSelection> Goals {
        get { return goals; }
        set { goals = value; }
    }

    public long AudioRandSeed {
        get { return audioRandSeed; }
        set { audioRandSeed = value; }
    }

    public List<short> Batteries {
        get { return batteries; }
        set { batteries = value; }
    }
    public List<KeyValuePair<short, ConsumibleItems>> Consumibles {
        get { return consumibles; }
        set { consumibles = value; }
    }

    public int SpawnPointGroup {
        get { return spawnPointGroup; }
        set { spawnPointGroup = value; }
    }

    public LevelDefinition Level {
        get;
        set;
    }
}
