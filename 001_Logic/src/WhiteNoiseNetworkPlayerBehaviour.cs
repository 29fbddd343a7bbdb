using System.Collections;

using UnityEngine;
using UnityEngine.Networking;

using Lorrevia;
using Lorrevia.GameUtils.Mode;
using Logic.Mode;
using Config;

class WhiteNoiseNetworkPlayerBehaviour : NetworkBehaviour
{
    CharacterDefinition selectedCharacter;
    ClothingDefinition selectedClothing;
    FlashlightDefinition selectedFlashlight;
    int selectedFlashlightSkin;
    TotemDefinition selectedTotem;
    int selectedTotemSkin;
    Teams? selectedTeam;
    int level;
    int survivorRank;
    int monsterRank;
    LightstickColors lightstickColor;

    public Teams? SelectedTeam { get { return selectedTeam; } }
    public CharacterDefinition SelectedCharacter { get { return selectedCharacter; } }
    public ClothingDefinition SelectedClothing { get { return selectedClothing; } }
    public FlashlightDefinition SelectedFlashlight { get { return selectedFlashlight; } }
    public int SelectedFlashlightSkin { get { return selectedFlashlightSkin; } }
    public int SelectedTotemSkin { get { return selectedTotemSkin; } }
    public TotemDefinition SelectedTotem { get { return selectedTotem; } }
    public int Level { get { return level; } }
    public int SurvivorRank { get { return survivorRank; } }
    public int MonsterRank { get { return monsterRank; } }
    public int GetRank(Teams team) { return team == Teams.Monster ? monsterRank : survivorRank; }
    public LightstickColors LightstickColor { get { return lightstickColor; } }

    MilkNetworkPlayerBehaviour player;

    System.Action<Teams, bool> teamCallback;
    System.Action<CharacterDefinition, bool> characterCallback;
    System.Action<ClothingDefinition, bool> clothingCallback;

    void Awake()
    {
        player = GetComponent<MilkNetworkPlayerBehaviour>();
    }

    void Start()
    {
    }

    public override void OnStartLocalPlayer()
    {
        level = PlayerProgressManager.Instance.PlayerLevel * (GameConfig.GameConfigSection.HideLevel ? -1 : 1);
        survivorRank = PlayerProgressManager.Instance.SurvivorRank;
        monsterRank = PlayerProgressManager.Instance.MonsterRank;
        lightstickColor = GameConfig.GameConfigSection.LightstickColor;
        CmdSetPlayerLevel(level, lightstickColor, survivorRank, monsterRank);

        if (MilkNetworkManager.singleton.ServerBehaviour != null && MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().IsCoop)
        {
            CmdSelectTeam(Teams.Survivors);
        }
    }

    public void SelectTeam(Teams newTeam, System.Action<Teams, bool> callback)
    {
        teamCallback = callback;
        StartCoroutine(
            CheckForCallback(
                () => teamCallback != null,
                () => callback(Teams.Survivors, false)
            )
        );

        CmdSelectTeam(newTeam);
    }
    [Command]
    void CmdSetPlayerLevel(int level, LightstickColors color, int survivorRank, int monsterRank)
    {
        Debug.Log("CmdSetPlayerLevel " + level);
        if (!isLocalPlayer)
        {
            this.level = level;
            this.lightstickColor = color;
            this.survivorRank = survivorRank;
            this.monsterRank = monsterRank;
        }
        RpcSetPlayerLevel(level, color, survivorRank, monsterRank);
    }
    [ClientRpc]
    void RpcSetPlayerLevel(int level, LightstickColors color, int survivorRank, int monsterRank)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        Debug.Log("RpcSetPlayerLevel " + level);
        if (!isLocalPlayer)
        {
            this.level = level;
            this.lightstickColor = color;
            this.survivorRank = survivorRank;
            this.monsterRank = monsterRank;
        }
    }
    [Command]
    void CmdSelectTeam(Teams newTeam)
    {
        Debug.Log("CmdSelectTeam " + newTeam);
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data == null)
            return;

        bool allowed = data.NetworkLogic.SelectTeam(player.slot, newTeam);
        _RpcTeamSelected(newTeam, allowed);
        RpcTeamSelected(newTeam, allowed);
    }
    public void AutoSelectTeam(System.Action<Teams, bool> callback)
    {
        teamCallback = callback;
        StartCoroutine(
            CheckForCallback(
                () => teamCallback != null,
                () => callback(Teams.Survivors, false)
            )
        );

        CmdAutoSelectTeam();
    }
    [Command]
    void CmdAutoSelectTeam()
    {
        Debug.Log("CmdAutoSelectTeam");
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data == null)
            return;

        Teams newTeam = data.NetworkLogic.AutoSelectTeam(player.slot);
        _RpcTeamSelected(newTeam, true);
        RpcTeamSelected(newTeam, true);
    }
    [ClientRpc]
    void RpcTeamSelected(Teams newTeam, bool allowed)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcTeamSelected(newTeam, allowed);
    }
    void _RpcTeamSelected(Teams newTeam, bool allowed)
    {
        Debug.Log("RpcTeamSelected " + newTeam + " " + allowed);
        if (allowed)
        {
            selectedTeam = newTeam;
            selectedCharacter = null;
            selectedClothing = null;
            selectedFlashlight = null;
            selectedFlashlightSkin = 0;
            selectedTotem = null;
            selectedTotemSkin = 0;
        }

        if (teamCallback != null)
        {
            teamCallback(newTeam, allowed);
            teamCallback = null;
        }

        if (MilkNetworkManager.singleton.IsHost)
        {
            MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().UpdateFreeSlots();
            // Update game level
            MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().UpdateAverageLevel();
        }
        if (isLocalPlayer)
        {
            MilkNetworkManager.singleton.Session.SetTeam((int)newTeam);
        }
    }
    public void ClearTeam()
    {
        CmdClearTeam();
    }
    [Command]
    void CmdClearTeam()
    {
        Debug.Log("CmdClearTeam");
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data == null)
            return;

        _RpcTeamCleared();
        RpcTeamCleared();
    }
    [ClientRpc]
    void RpcTeamCleared()
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcTeamCleared();
    }
    void _RpcTeamCleared()
    {
        Debug.Log("RpcTeamCleared " + (player != null ? player.slot.ToString() : string.Empty));
        selectedTeam = null;
        selectedCharacter = null;
        selectedClothing = null;
        selectedFlashlight = null;
        selectedFlashlightSkin = 0;
        selectedTotem = null;
        selectedTotemSkin = 0;

        if (MilkNetworkManager.singleton.IsHost)
        {
            MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().UpdateFreeSlots();
            // Update game level
            MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().UpdateAverageLevel();
        }

        if (isLocalPlayer)
        {
            MilkNetworkManager.singleton.Session.SetTeam(null);
        }
    }

    IEnumerator CheckForCallback(System.Func<bool> checkCallbackStillWaiting, System.Action actionIfStillWaiting)
    {
        float t = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - t < 10)
        {
            if (!checkCallbackStillWaiting())
            {
                yield break;
            }
            else
            {
                yield return null;
            }
        }

        if (checkCallbackStillWaiting())
        {
            actionIfStillWaiting();
        }
    }

    public void SelectCharacter(CharacterDefinition character, System.Action<CharacterDefinition, bool> callback)
    {
        characterCallback = callback;
        StartCoroutine(
            CheckForCallback(
                () => characterCallback != null,
                () => callback(null, false)
            )
        );

        CmdSelectCharacter(character != null ? character.Id : string.Empty);
    }
    [Command]
    void CmdSelectCharacter(string id)
    {
        Debug.Log("CmdSelectCharacter " + id);
        CharacterDefinition character = CharacterManager.GetCharacter(id);
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data == null)
            return;

        bool allowed = data.NetworkLogic.SelectCharacter(player.slot, character);

        _RpcCharacterSelected(id, allowed);
        RpcCharacterSelected(id, allowed);
    }
    [ClientRpc]
    void RpcCharacterSelected(string id, bool allowed)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        _RpcCharacterSelected(id, allowed);
    }
    void _RpcCharacterSelected(string id, bool allowed)
    {
        Debug.Log("RpcCharacterSelected " + id);
        CharacterDefinition character = CharacterManager.GetCharacter(id);

        if (allowed)
        {
            selectedCharacter = character;
            selectedClothing = null;
            selectedFlashlight = null;
            selectedTotem = null;
            selectedFlashlightSkin = 0;
            selectedTotemSkin = 0;
        }

        if (MilkNetworkManager.singleton.IsHost)
        {
            MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().UpdateFreeSlots();
        }

        if (characterCallback != null)
        {
            characterCallback(character, allowed);
            characterCallback = null;
        }
    }
    public void ClearCharacter()
    {
        CmdClearCharacter();
    }
    [Command]
    void CmdClearCharacter()
    {
        Debug.Log("CmdClearCharacter");
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data == null)
            return;

        _RpcCharacterCleared();
        RpcCharacterCleared();
    }
    [ClientRpc]
    void RpcCharacterCleared()
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcCharacterCleared();
    }
    void _RpcCharacterCleared()
    {
        Debug.Log("RpcCharacterCleared");
        selectedCharacter = null;
        selectedClothing = null;
        selectedFlashlight = null;
        selectedTotem = null;
        selectedFlashlightSkin = 0;
        selectedTotemSkin = 0;
    }

    public void SelectClothing(ClothingDefinition clothing, System.Action<ClothingDefinition, bool> callback)
    {
        clothingCallback = callback;
        StartCoroutine(
            CheckForCallback(
                () => clothingCallback != null,
                () => callback(null, false)
            )
        );

        CmdSelectClothing(clothing != null ? clothing.Id : string.Empty);
    }
    [Command]
    void CmdSelectClothing(string id)
    {
        Debug.Log("CmdSelectClothing " + id);
        ClothingDefinition clothing = CharacterManager.GetClothing(id);
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data == null)
            return;

        bool allowed = data.NetworkLogic.SelectClothing(player.slot, clothing);

        _RpcClothingSelected(id, allowed);
        RpcClothingSelected(id, allowed);
    }
    [ClientRpc]
    void RpcClothingSelected(string id, bool allowed)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        _RpcClothingSelected(id, allowed);
    }
    void _RpcClothingSelected(string id, bool allowed)
    {
        Debug.Log("RpcClothingSelected " + id);
        ClothingDefinition clothing = CharacterManager.GetClothing(id);
        if (allowed)
        {
            selectedClothing = clothing;
            selectedFlashlight = null;
            selectedTotem = null;
            selectedFlashlightSkin = 0;
            selectedTotemSkin = 0;
        }

        if (clothingCallback != null)
        {
            clothingCallback(clothing, allowed);
            clothingCallback = null;
        }
    }
    public void ClearClothing()
    {
        CmdClearClothing();
    }
    [Command]
    void CmdClearClothing()
    {
        Debug.Log("CmdClearClothing");
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data == null)
            return;

        _RpcClothingCleared();
        RpcClothingCleared();
    }
    [ClientRpc]
    void RpcClothingCleared()
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcClothingCleared();
    }
    void _RpcClothingCleared()
    {
        Debug.Log("RpcClothingCleared");
        selectedClothing = null;
        selectedFlashlight = null;
        selectedFlashlightSkin = 0;
        selectedTotem = null;
        selectedTotemSkin = 0;
    }
    public void SelectFlashlight(FlashlightDefinition flashlight, int skin)
    {
        CmdSelectFlashlight(flashlight != null ? flashlight.Id : string.Empty, skin);
    }
    [Command]
    void CmdSelectFlashlight(string id, int skin)
    {
        Debug.Log("CmdSelectFlashlight " + id);

        _RpcFlashlightSelected(id, skin);
        RpcFlashlightSelected(id, skin);
    }
    [ClientRpc]
    void RpcFlashlightSelected(string id, int skin)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        _RpcFlashlightSelected(id, skin);
    }
    void _RpcFlashlightSelected(string id, int skin)
    {
        Debug.Log("RpcFlashlightSelected " + id);
        FlashlightDefinition flashlight = CharacterManager.GetFlashlight(id);
        selectedFlashlight = flashlight;
        selectedFlashlightSkin = skin;
    }
    public void SelectTotem(TotemDefinition totem, int skin)
    {
        CmdSelectTotem(totem != null ? totem.Id : string.Empty, skin);
    }
    [Command]
    void CmdSelectTotem(string id, int skin)
    {
        Debug.Log("CmdSelectTotem " + id);

        _RpcTotemSelected(id, skin);
        RpcTotemSelected(id, skin);
    }
    [ClientRpc]
    void RpcTotemSelected(string id, int skin)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        _RpcTotemSelected(id, skin);
    }
    void _RpcTotemSelected(string id, int skin)
    {
        Debug.Log("RpcTotemSelected " + id);
        TotemDefinition totem = CharacterManager.GetTotem(id);
        selectedTotem = totem;
        selectedTotemSkin = skin;
    }

    public void UpdateLevel()
    {
        if (isLocalPlayer)
        {
            int lvl = PlayerProgressManager.Instance.PlayerLevel * (GameConfig.GameConfigSection.HideLevel ? -1 : 1);
            int sRank = PlayerProgressManager.Instance.GetRank(Teams.Survivors);
            int mRank = PlayerProgressManager.Instance.GetRank(Teams.Monster);
            LightstickColors lsColor = GameConfig.GameConfigSection.LightstickColor;
            if (lvl != this.level || lsColor != this.lightstickColor || sRank != this.survivorRank || mRank != this.monsterRank)
            {
                level = lvl;
                this.lightstickColor = lsColor;
                this.survivorRank = sRank;
                this.monsterRank = mRank;
                CmdSetPlayerLevel(lvl, lsColor, sRank, mRank);
            }
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WritePackedUInt32(1);
        writer.Write((short)level);
        writer.Write((short)survivorRank);
        writer.Write((short)monsterRank);
        writer.Write(selectedTeam.HasValue);
        if (selectedTeam.HasValue)
        {
            writer.Write((byte)selectedTeam.Value);
        }
        writer.Write(selectedCharacter != null);
        if (selectedCharacter != null)
        {
            writer.Write(selectedCharacter.Id);
        }
        writer.Write(selectedClothing != null);
        if (selectedClothing != null)
        {
            writer.Write(selectedClothing.Id);
        }
        writer.Write(selectedFlashlight != null);
        if (selectedFlashlight != null)
        {
            writer.Write(selectedFlashlight.Id);
            writer.Write((byte)selectedFlashlightSkin);
        }
        writer.Write(selectedTotem != null);
        if (selectedTotem != null)
        {
            writer.Write(selectedTotem.Id);
            writer.Write((byte)selectedTotemSkin);
        }
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        uint flags = reader.ReadPackedUInt32();
        if (flags == 0)
            return;

        short l = reader.ReadInt16();
        short sR = reader.ReadInt16();
        short mR = reader.ReadInt16();
        if (!isLocalPlayer)
        {
            level = l;
            survivorRank = sR;
            monsterRank = mR;
        }
        bool hasTeam = reader.ReadBoolean();
        if (hasTeam)
        {
            selectedTeam = (Teams)reader.ReadByte();
        }
        else
        {
            selectedTeam = null;
        }
        bool hasCharacter = reader.ReadBoolean();
        if (hasCharacter)
        {
            selectedCharacter = CharacterManager.GetCharacter(reader.ReadString());
        }
        bool hasClothing = reader.ReadBoolean();
        if (hasClothing)
        {
            selectedClothing = CharacterManager.GetClothing(reader.ReadString());
        }
        bool hasFlashlight = reader.ReadBoolean();
        if (hasFlashlight)
        {
            selectedFlashlight = CharacterManager.GetFlashlight(reader.ReadString());
            selectedFlashlightSkin = reader.ReadByte();
        }
        bool hasTotem = reader.ReadBoolean();
        if (hasTotem)
        {
            selectedTotem = CharacterManager.GetTotem(reader.ReadString());
            selectedTotemSkin = reader.ReadByte();
        }
        Debug.Log("WhiteNoiseNetworkPlayerBehaviour::OnDeserialize " + l + " " + selectedTeam + " " + selectedCharacter + " " + selectedFlashlight + " " + selectedTotem);
    }
}
