/*
 * Carries one player's spawn loadout and serializes it for the network. The survivor constructor
 * sets a flashlight and lightstick colour and leaves the totem empty. The monster constructor sets
 * a totem and skin, with no flashlight and an Aqua lightstick. Write and Read share one field
 * order, and Read turns the sent ids back into definitions through CharacterManager.
 */
using UnityEngine;
using UnityEngine.Networking;
internal class PlayerSpawnData {
    private byte slot;
    private int rank;
    private ClothingDefinition clothing;
    private FlashlightDefinition flashlight;
    private int flashlightSkin;
    private int totemSkin;
    private TotemDefinition totem;
    private Teams team;
    private int spawnPoint;
    private LightstickColors lightstickColor;

    public PlayerSpawnData(byte slot, int rank, ClothingDefinition clothing, FlashlightDefinition flashlight, int flashlightSkin, Teams team, LightstickColors color, int spawnPoint) {
        this.lightstickColor = color;
        this.slot = slot;
        this.rank = rank;
        this.clothing = clothing;
        this.flashlight = flashlight;
        this.flashlightSkin = flashlightSkin;
        this.totem = null;
        this.totemSkin = 0;
        this.team = team;
        this.spawnPoint = spawnPoint;
    }

    public PlayerSpawnData(byte slot, int rank, ClothingDefinition clothing, TotemDefinition totem, int totemSkin, Teams team, int spawnPoint = 0) {
        this.lightstickColor = LightstickColors.Aqua;
        this.slot = slot;
        this.rank = rank;
        this.clothing = clothing;
        this.flashlight = null;
        this.flashlightSkin = 0;
        this.totem = totem;
        this.totemSkin = totemSkin;
        this.team = team;
        this.spawnPoint = spawnPoint;
    }

    /// <summary>
    /// Parameterless so that Read can create an instance and fill its private fields directly.
    /// </summary>
    public PlayerSpawnData() { }

    public byte Slot {
        get {
            return this.slot;
        }
    }

    public int Rank {
        get {
            return this.rank;
        }
    }

    public ClothingDefinition Clothing {
        get {
            return this.clothing;
        }
    }

    public FlashlightDefinition Flashlight {
        get {
            return this.flashlight;
        }
    }

    public int FlashlightSkin {
        get {
            return this.flashlightSkin;
        }
    }

    public int TotemSkin {
        get {
            return this.totemSkin;
        }
    }

    public TotemDefinition Totem {
        get {
            return this.totem;
        }
    }

    public Teams Team {
        get {
            return this.team;
        }
    }

    public int SpawnPoint {
        get {
            return this.spawnPoint;
        }
        set {
            this.spawnPoint = value;
        }
    }

    public LightstickColors LightstickColor {
        get {
            return this.lightstickColor;
        }
    }

    /// <summary>
    /// Field order here must match Read exactly. Rank is sent as 16 bits, and skins, lightstick
    /// colour and spawn point as single bytes, so only values in those ranges survive the round
    /// trip; a spawnPoint of 300 would arrive as 44.
    /// </summary>
    public void Write(NetworkWriter writer) {
        writer.Write(this.slot);
        writer.Write((short)this.rank);
        writer.Write((byte)this.team);
        writer.Write(this.clothing.Id);
        // Survivors need a non-null flashlight and monsters a non-null totem at this point. A team
        // that is neither sends no loadout item, and Read skips it in the same way.
        if (this.team == Teams.Survivors) {
            writer.Write(this.flashlight.Id);
            writer.Write((byte)this.flashlightSkin);
        } else if (this.team == Teams.Monster) {
            writer.Write(this.totem.Id);
            writer.Write((byte)this.totemSkin);
        }
        writer.Write((byte) this.lightstickColor);
        writer.Write((byte) this.spawnPoint);
    }

    public static PlayerSpawnData Read(NetworkReader reader) {
        PlayerSpawnData psd = new PlayerSpawnData();
        psd.slot = reader.ReadByte();
        psd.rank = reader.ReadInt16();
        psd.team = (Teams)reader.ReadByte();
        psd.clothing = CharacterManager.GetClothing(reader.ReadString());
        if (psd.team == Teams.Survivors) {
            psd.flashlight = CharacterManager.GetFlashlight(reader.ReadString());
            psd.flashlightSkin = reader.ReadByte();
        } else if (psd.team == Teams.Monster) {
            psd.totem = CharacterManager.GetTotem(reader.ReadString());
            psd.totemSkin = reader.ReadByte();
        }
        psd.lightstickColor = (LightstickColors) reader.ReadByte();
        psd.spawnPoint = reader.ReadByte();
        return psd;
    }
}
