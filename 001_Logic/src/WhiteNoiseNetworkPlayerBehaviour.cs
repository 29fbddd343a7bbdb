/*
 * Keeps one networked player's lobby choices in step between server and clients: team, character,
 * clothing, flashlight and totem with their skins, plus level, two ranks and lightstick color. The
 * local player calls a public Select or Clear method, which sends a command. The server's Cmd
 * method checks team, character and clothing requests against the persistent game data's network
 * logic, applies the result through the shared underscore method, and broadcasts the same result
 * by RPC, which the host ignores because it already applied it. Selecting or clearing a team,
 * character or clothing resets each choice beneath it. Team, character and clothing requests keep
 * a callback that the first result answers, with a ten-second coroutine reporting failure if none
 * comes. OnSerialize and OnDeserialize carry the whole state, and the RPCCode region writes and
 * reads each command and RPC by hand and registers their ids in the static constructor.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.Networking;

using Lorrevia;
using Lorrevia.GameUtils.Mode;
using Logic.Mode;
using Config;

/// <summary>
/// Needs a MilkNetworkPlayerBehaviour on the same GameObject, because server-side commands identify
/// this player to the network logic by that component's slot.
/// </summary>
class WhiteNoiseNetworkPlayerBehaviour : NetworkBehaviour
{
    /// <summary>
    /// The selection fields change only in the underscore apply methods and in OnDeserialize, never
    /// directly in the public Select methods, so they hold results the server has confirmed rather
    /// than pending requests.
    /// </summary>
    CharacterDefinition selectedCharacter;
    ClothingDefinition selectedClothing;
    FlashlightDefinition selectedFlashlight;
    /// <summary>
    /// Commands and RPCs send the skin as a packed uint, but OnSerialize writes it as one byte, so
    /// a full state sync keeps only values 0 to 255; a skin of 300 would arrive as 44.
    /// </summary>
    int selectedFlashlightSkin;
    TotemDefinition selectedTotem;
    int selectedTotemSkin;
    /// <summary>
    /// Null means no team; ClearTeam returns it to null, and OnSerialize writes a presence flag
    /// before the team byte so that null survives a sync.
    /// </summary>
    Teams? selectedTeam;
    /// <summary>
    /// Negative when the config hides the level, e.g. player level 12 with HideLevel set is stored
    /// as -12; OnSerialize sends it as a 16-bit value.
    /// </summary>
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
    /// <summary>
    /// Monster returns the monster rank; any other team value, Survivors included, returns the
    /// survivor rank.
    /// </summary>
    public int GetRank(Teams team) { return team == Teams.Monster ? monsterRank : survivorRank; }
    public LightstickColors LightstickColor { get { return lightstickColor; } }

    /// <summary>
    /// Cached in Awake; the Cmd methods read its slot to tell the network logic which player is
    /// choosing.
    /// </summary>
    MilkNetworkPlayerBehaviour player;

    /// <summary>
    /// Each holds the callback of the latest pending request of its kind; the first matching result
    /// calls it and sets it back to null. A second request made before the first is answered
    /// overwrites the stored callback.
    /// </summary>
    System.Action<Teams, bool> teamCallback;
    System.Action<CharacterDefinition, bool> characterCallback;
    System.Action<ClothingDefinition, bool> clothingCallback;

    /// <summary>
    /// Runs before any command can arrive, so player is set before a Cmd method reads player.slot.
    /// </summary>
    void Awake()
    {
        player = GetComponent<MilkNetworkPlayerBehaviour>();
    }

    void Start()
    {
    }

    /// <summary>
    /// Runs only on the instance its own client owns. It stores level, ranks and color locally
    /// first, so that UpdateLevel later compares against them, and then sends them to the server.
    /// In coop it asks for Survivors straight away without a callback.
    /// </summary>
    public override void OnStartLocalPlayer()
    {
        // Hiding flips the sign: PlayerLevel 7 gives 7 normally and -7 when HideLevel is true.
        level = PlayerProgressManager.Instance.PlayerLevel * (GameConfig.GameConfigSection.HideLevel ? -1 : 1);
        survivorRank = PlayerProgressManager.Instance.SurvivorRank;
        monsterRank = PlayerProgressManager.Instance.MonsterRank;
        lightstickColor = GameConfig.GameConfigSection.LightstickColor;
        CallCmdSetPlayerLevel(level, lightstickColor, survivorRank, monsterRank);

        // The null check skips the coop lookup while no server behaviour exists, and no team is
        // requested then.
        if (MilkNetworkManager.singleton.ServerBehaviour != null && MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().IsCoop)
        {
            CallCmdSelectTeam(Teams.Survivors);
        }
    }

    /// <summary>
    /// The callback and the watchdog are set up before the command goes out. On the host
    /// CallCmdSelectTeam runs CmdSelectTeam directly, so the result can arrive inside that call,
    /// and a callback stored afterwards would miss it. If no result clears teamCallback within ten
    /// seconds, the given callback gets Survivors with false.
    /// </summary>
    public void SelectTeam(Teams newTeam, System.Action<Teams, bool> callback)
    {
        teamCallback = callback;
        StartCoroutine(
            CheckForCallback(
                () => teamCallback != null,
                () => callback(Teams.Survivors, false)
            )
        );

        CallCmdSelectTeam(newTeam);
    }
    /// <summary>
    /// Runs on the server. For the host's own player the fields were already set by
    /// OnStartLocalPlayer or UpdateLevel, so only remote players' copies are written here, and
    /// OnSerialize on the server then carries them. The values are always rebroadcast to clients.
    /// </summary>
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
        CallRpcSetPlayerLevel(level, color, survivorRank, monsterRank);
    }
    /// <summary>
    /// The host returns early because CmdSetPlayerLevel already ran on this same instance. On other
    /// clients the owner's own object keeps its locally read values, and every other copy takes the
    /// broadcast ones.
    /// </summary>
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
    /// <summary>
    /// Runs on the server. With no persistent data it returns without any RPC, so the requester
    /// hears nothing until CheckForCallback times out. Otherwise the network logic decides from the
    /// slot whether the team is allowed.
    /// </summary>
    [Command]
    void CmdSelectTeam(Teams newTeam)
    {
        Debug.Log("CmdSelectTeam " + newTeam);
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data == null)
            return;

        bool allowed = data.NetworkLogic.SelectTeam(player.slot, newTeam);
        // The server copy is updated first and the result is broadcast even when refused, so the
        // requester's callback is answered with false rather than waiting for the timeout.
        _RpcTeamSelected(newTeam, allowed);
        CallRpcTeamSelected(newTeam, allowed);
    }
    /// <summary>
    /// Same request pattern as SelectTeam, but the server chooses the team. A timeout also reports
    /// Survivors with false.
    /// </summary>
    public void AutoSelectTeam(System.Action<Teams, bool> callback)
    {
        teamCallback = callback;
        StartCoroutine(
            CheckForCallback(
                () => teamCallback != null,
                () => callback(Teams.Survivors, false)
            )
        );

        CallCmdAutoSelectTeam();
    }
    /// <summary>
    /// The network logic picks the team for this slot, and the result is always sent with allowed
    /// true. Missing persistent data returns without an answer, as in CmdSelectTeam.
    /// </summary>
    [Command]
    void CmdAutoSelectTeam()
    {
        Debug.Log("CmdAutoSelectTeam");
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data == null)
            return;

        Teams newTeam = data.NetworkLogic.AutoSelectTeam(player.slot);
        _RpcTeamSelected(newTeam, true);
        CallRpcTeamSelected(newTeam, true);
    }
    /// <summary>
    /// On the host the server side already called _RpcTeamSelected on this same object. Running it
    /// again would fire the callback and the slot and level updates twice.
    /// </summary>
    [ClientRpc]
    void RpcTeamSelected(Teams newTeam, bool allowed)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcTeamSelected(newTeam, allowed);
    }
    /// <summary>
    /// Shared apply step for the server copy and every client copy. An allowed team replaces the
    /// old one and resets character, clothing, flashlight, totem and both skins to nothing. A
    /// refused team leaves all of them as they were but still answers the pending callback.
    /// </summary>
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

        // Clearing the field after the call both prevents a second call and lets the
        // CheckForCallback loop see that the request was answered, so it stops on its next frame.
        if (teamCallback != null)
        {
            teamCallback(newTeam, allowed);
            teamCallback = null;
        }

        // Only the host refreshes the server behaviour's free slots and average level. This runs
        // after the fields above changed, so the recount sees the new team.
        if (MilkNetworkManager.singleton.IsHost)
        {
            MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().UpdateFreeSlots();
            // Update game level
            MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().UpdateAverageLevel();
        }
        // Only the owning client's copy writes the team, as its int value, into the session, so
        // other clients' copies of this player never touch the local session.
        if (isLocalPlayer)
        {
            MilkNetworkManager.singleton.Session.SetTeam((int)newTeam);
        }
    }
    /// <summary>
    /// Sends no callback and starts no timeout, so the caller learns of the result only through the
    /// selection fields and the session.
    /// </summary>
    public void ClearTeam()
    {
        CallCmdClearTeam();
    }
    /// <summary>
    /// Clearing is not checked by the network logic. It only requires that persistent data exists;
    /// otherwise it returns and nothing is cleared anywhere.
    /// </summary>
    [Command]
    void CmdClearTeam()
    {
        Debug.Log("CmdClearTeam");
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data == null)
            return;

        _RpcTeamCleared();
        CallRpcTeamCleared();
    }
    [ClientRpc]
    void RpcTeamCleared()
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcTeamCleared();
    }
    /// <summary>
    /// Resets the team and every choice below it. The host then recounts free slots and average
    /// level, and the owner sets the session team to null.
    /// </summary>
    void _RpcTeamCleared()
    {
        // player can be null here, for example if this runs before Awake has found the component,
        // so the log falls back to an empty string instead of reading slot.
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

    /// <summary>
    /// Watchdog for a pending request. Each frame it asks whether the request is still waiting and
    /// stops at the first no. It measures unscaled real time, so a changed time scale does not
    /// stretch the ten seconds. It stops with the object if the GameObject is destroyed or
    /// deactivated, and then no timeout action runs.
    /// </summary>
    IEnumerator CheckForCallback(System.Func<bool> checkCallbackStillWaiting, System.Action actionIfStillWaiting)
    {
        float t = Time.realtimeSinceStartup;
        // For a request at 100.0 s with no answer, the loop ends on the first frame at or after
        // 110.0 s, and the final check below then runs the action once.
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

        // The check is repeated after the loop so that an answer arriving in the last frame does
        // not also trigger the timeout action.
        if (checkCallbackStillWaiting())
        {
            actionIfStillWaiting();
        }
    }

    /// <summary>
    /// Sends the character's id, or an empty string for null, rather than the definition itself;
    /// each side looks the id up again. A timeout reports a null character with false.
    /// </summary>
    public void SelectCharacter(CharacterDefinition character, System.Action<CharacterDefinition, bool> callback)
    {
        characterCallback = callback;
        StartCoroutine(
            CheckForCallback(
                () => characterCallback != null,
                () => callback(null, false)
            )
        );

        CallCmdSelectCharacter(character != null ? character.Id : string.Empty);
    }
    /// <summary>
    /// Runs on the server. The definition is looked up before the persistent-data check, and the
    /// network logic decides for this slot. The id, not the definition, goes to the RPC so that
    /// every machine resolves it from its own CharacterManager.
    /// </summary>
    [Command]
    void CmdSelectCharacter(string id)
    {
        Debug.Log("CmdSelectCharacter " + id);
        CharacterDefinition character = CharacterManager.GetCharacter(id);
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data == null)
            return;

        bool allowed = data.NetworkLogic.SelectCharacter(player.slot, character);

        // The server copy is applied before the broadcast, matching the team path, and a refusal
        // is broadcast too so that the requester's callback fires with false.
        _RpcCharacterSelected(id, allowed);
        CallRpcCharacterSelected(id, allowed);
    }
    [ClientRpc]
    void RpcCharacterSelected(string id, bool allowed)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        _RpcCharacterSelected(id, allowed);
    }
    /// <summary>
    /// Looks the id up locally and, when allowed, takes the character and resets clothing,
    /// flashlight, totem and both skins. The host then recounts free slots only, not the average
    /// level. The callback receives the looked-up character even when the request was refused.
    /// </summary>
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
    /// <summary>
    /// Like ClearTeam, this has no callback or timeout.
    /// </summary>
    public void ClearCharacter()
    {
        CallCmdClearCharacter();
    }
    /// <summary>
    /// Requires only that persistent data exists; there is no network logic check, so clearing a
    /// character is never refused.
    /// </summary>
    [Command]
    void CmdClearCharacter()
    {
        Debug.Log("CmdClearCharacter");
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data == null)
            return;

        _RpcCharacterCleared();
        CallRpcCharacterCleared();
    }
    [ClientRpc]
    void RpcCharacterCleared()
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcCharacterCleared();
    }
    /// <summary>
    /// Keeps the team and resets the character and everything below it. Unlike the team and
    /// character select paths, it triggers no slot recount and no session update.
    /// </summary>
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

    /// <summary>
    /// Sends the clothing's id, or an empty string for null. A timeout reports null with false.
    /// </summary>
    public void SelectClothing(ClothingDefinition clothing, System.Action<ClothingDefinition, bool> callback)
    {
        clothingCallback = callback;
        StartCoroutine(
            CheckForCallback(
                () => clothingCallback != null,
                () => callback(null, false)
            )
        );

        CallCmdSelectClothing(clothing != null ? clothing.Id : string.Empty);
    }
    /// <summary>
    /// Runs on the server. It resolves the id, asks the network logic whether this slot may wear
    /// it, applies the result on the server copy and then broadcasts it, refused results included.
    /// </summary>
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
        CallRpcClothingSelected(id, allowed);
    }
    [ClientRpc]
    void RpcClothingSelected(string id, bool allowed)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        _RpcClothingSelected(id, allowed);
    }
    /// <summary>
    /// When allowed, the clothing is replaced and flashlight, totem and both skins are reset, while
    /// team and character stay. No slot recount happens for clothing.
    /// </summary>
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
    /// <summary>
    /// Like the other Clear methods, this has no callback or timeout.
    /// </summary>
    public void ClearClothing()
    {
        CallCmdClearClothing();
    }
    /// <summary>
    /// Returns without effect when persistent data is missing; otherwise it clears on the server
    /// and broadcasts.
    /// </summary>
    [Command]
    void CmdClearClothing()
    {
        Debug.Log("CmdClearClothing");
        WhiteNoisePersistentGameData data = GameManager.GetPersistentData<WhiteNoisePersistentGameData>();
        if (data == null)
            return;

        _RpcClothingCleared();
        CallRpcClothingCleared();
    }
    [ClientRpc]
    void RpcClothingCleared()
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcClothingCleared();
    }
    /// <summary>
    /// Resets the clothing and the flashlight and totem chosen for it, and keeps team and
    /// character.
    /// </summary>
    void _RpcClothingCleared()
    {
        Debug.Log("RpcClothingCleared");
        selectedClothing = null;
        selectedFlashlight = null;
        selectedFlashlightSkin = 0;
        selectedTotem = null;
        selectedTotemSkin = 0;
    }
    /// <summary>
    /// Unlike team, character and clothing, this has no callback and no timeout, and selecting a
    /// flashlight resets nothing else, so the totem choice stays.
    /// </summary>
    public void SelectFlashlight(FlashlightDefinition flashlight, int skin)
    {
        CallCmdSelectFlashlight(flashlight != null ? flashlight.Id : string.Empty, skin);
    }
    /// <summary>
    /// Has no persistent-data check and no network logic call, so every flashlight request is
    /// applied on the server and broadcast as received.
    /// </summary>
    [Command]
    void CmdSelectFlashlight(string id, int skin)
    {
        Debug.Log("CmdSelectFlashlight " + id);

        _RpcFlashlightSelected(id, skin);
        CallRpcFlashlightSelected(id, skin);
    }
    [ClientRpc]
    void RpcFlashlightSelected(string id, int skin)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        _RpcFlashlightSelected(id, skin);
    }
    /// <summary>
    /// The looked-up definition and the skin are assigned directly, with no allowed flag, on every
    /// machine that runs this.
    /// </summary>
    void _RpcFlashlightSelected(string id, int skin)
    {
        Debug.Log("RpcFlashlightSelected " + id);
        FlashlightDefinition flashlight = CharacterManager.GetFlashlight(id);
        selectedFlashlight = flashlight;
        selectedFlashlightSkin = skin;
    }
    /// <summary>
    /// Same pattern as SelectFlashlight: id or an empty string, plus the skin, with no callback.
    /// </summary>
    public void SelectTotem(TotemDefinition totem, int skin)
    {
        CallCmdSelectTotem(totem != null ? totem.Id : string.Empty, skin);
    }
    /// <summary>
    /// Like CmdSelectFlashlight, this applies and broadcasts without any check.
    /// </summary>
    [Command]
    void CmdSelectTotem(string id, int skin)
    {
        Debug.Log("CmdSelectTotem " + id);

        _RpcTotemSelected(id, skin);
        CallRpcTotemSelected(id, skin);
    }
    [ClientRpc]
    void RpcTotemSelected(string id, int skin)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        _RpcTotemSelected(id, skin);
    }
    /// <summary>
    /// Looks the id up locally and stores it with the skin; the flashlight choice is untouched.
    /// </summary>
    void _RpcTotemSelected(string id, int skin)
    {
        Debug.Log("RpcTotemSelected " + id);
        TotemDefinition totem = CharacterManager.GetTotem(id);
        selectedTotem = totem;
        selectedTotemSkin = skin;
    }

    /// <summary>
    /// Only the owning client acts. It rereads progress and config and sends a command only when
    /// any of the four values changed. Example: level goes from 10 to 11, so one command is sent
    /// and the fields become 11; an immediate second call finds everything equal and sends nothing.
    /// </summary>
    public void UpdateLevel()
    {
        if (isLocalPlayer)
        {
            int lvl = PlayerProgressManager.Instance.PlayerLevel * (GameConfig.GameConfigSection.HideLevel ? -1 : 1);
            int sRank = PlayerProgressManager.Instance.GetRank(Teams.Survivors);
            int mRank = PlayerProgressManager.Instance.GetRank(Teams.Monster);
            LightstickColors lsColor = GameConfig.GameConfigSection.LightstickColor;
            // Fields are updated before the command is sent, so on the host CmdSetPlayerLevel sees
            // isLocalPlayer and leaves them as already set.
            if (lvl != this.level || lsColor != this.lightstickColor || sRank != this.survivorRank || mRank != this.monsterRank)
            {
                level = lvl;
                this.lightstickColor = lsColor;
                this.survivorRank = sRank;
                this.monsterRank = mRank;
                CallCmdSetPlayerLevel(lvl, lsColor, sRank, mRank);
            }
        }
    }

    /// <summary>
    /// Writes the whole state each time: a flag word, level and ranks as 16-bit values, then for
    /// each choice a presence bool followed by its id and, for flashlight and totem, a one-byte
    /// skin. The order must match OnDeserialize exactly. Level and ranks keep their values only
    /// within -32768 to 32767. The lightstick color is not written, so other clients get it only
    /// through the level command and RPC.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // OnDeserialize returns early on a zero flag word; this writer always writes 1, so the
        // full state always follows.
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

    /// <summary>
    /// Reads the fields back in the order OnSerialize wrote them. Level and ranks are applied only
    /// to copies of other players, because the owner's values come from its own progress. A missing
    /// team flag sets the team back to null.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        uint flags = reader.ReadPackedUInt32();
        if (flags == 0)
            return;

        // All three values are read even for the local player so that the reader stays aligned
        // with the flags and ids that follow.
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
            // The team was written as one byte, so the enum is cast back from that byte.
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
            // The skin was written as one byte, so it arrives in the range 0 to 255.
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

    #region RPCCode

    /// <summary>
    /// Message id shared by the sender below and the registration in the static constructor; both
    /// must use the same value.
    /// </summary>
    private static int kCmdCmdSetPlayerLevel;

    /// <summary>
    /// Sends the level command from the client. With no active client it logs an error and stops.
    /// On a server instance, which on the host is also a client, it calls CmdSetPlayerLevel
    /// directly without a message.
    /// </summary>
    public void CallCmdSetPlayerLevel(int level, LightstickColors color, int survivorRank, int monsterRank)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetPlayerLevel called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdSetPlayerLevel(level, color, survivorRank, monsterRank);
            return;
        }
        // The message holds a header, the command id, this object's netId and then the arguments
        // in the order the invoker reads them.
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kCmdCmdSetPlayerLevel);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        // Packed uints carry signed values by wrapping. A hidden level -7 is cast to 4294967289,
        // and the invoker casts it back to -7.
        networkWriter.WritePackedUInt32((uint)level);
        networkWriter.Write((int)color);
        networkWriter.WritePackedUInt32((uint)survivorRank);
        networkWriter.WritePackedUInt32((uint)monsterRank);
        base.SendCommandInternal(networkWriter, 0, "CmdSetPlayerLevel");
    }

    /// <summary>
    /// Server-side entry for the level command. It refuses to run when no server is active and
    /// reads the four arguments in the order CallCmdSetPlayerLevel wrote them.
    /// </summary>
    protected static void InvokeCmdCmdSetPlayerLevel(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetPlayerLevel called on client.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).CmdSetPlayerLevel((int)reader.ReadPackedUInt32(), (LightstickColors)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    private static int kCmdCmdSelectTeam;

    /// <summary>
    /// Same pattern as CallCmdSetPlayerLevel: direct call on a server, otherwise a message whose
    /// team travels as an int.
    /// </summary>
    public void CallCmdSelectTeam(Teams newTeam)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSelectTeam called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdSelectTeam(newTeam);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kCmdCmdSelectTeam);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write((int)newTeam);
        base.SendCommandInternal(networkWriter, 0, "CmdSelectTeam");
    }

    /// <summary>
    /// Reads the team int back and passes it to CmdSelectTeam on the server.
    /// </summary>
    protected static void InvokeCmdCmdSelectTeam(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSelectTeam called on client.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).CmdSelectTeam((Teams)reader.ReadInt32());
    }

    private static int kCmdCmdAutoSelectTeam;

    /// <summary>
    /// The command carries no arguments beyond the header, id and netId, since the server picks the
    /// team.
    /// </summary>
    public void CallCmdAutoSelectTeam()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdAutoSelectTeam called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdAutoSelectTeam();
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kCmdCmdAutoSelectTeam);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        base.SendCommandInternal(networkWriter, 0, "CmdAutoSelectTeam");
    }

    protected static void InvokeCmdCmdAutoSelectTeam(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdAutoSelectTeam called on client.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).CmdAutoSelectTeam();
    }

    private static int kCmdCmdClearTeam;

    /// <summary>
    /// No arguments; the server clears whatever this player has.
    /// </summary>
    public void CallCmdClearTeam()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdClearTeam called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdClearTeam();
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kCmdCmdClearTeam);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        base.SendCommandInternal(networkWriter, 0, "CmdClearTeam");
    }

    protected static void InvokeCmdCmdClearTeam(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdClearTeam called on client.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).CmdClearTeam();
    }

    private static int kCmdCmdSelectCharacter;

    /// <summary>
    /// The id string may be empty when SelectCharacter was given null.
    /// </summary>
    public void CallCmdSelectCharacter(string id)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSelectCharacter called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdSelectCharacter(id);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kCmdCmdSelectCharacter);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(id);
        base.SendCommandInternal(networkWriter, 0, "CmdSelectCharacter");
    }

    /// <summary>
    /// Reads the id string back and lets CmdSelectCharacter resolve it on the server.
    /// </summary>
    protected static void InvokeCmdCmdSelectCharacter(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSelectCharacter called on client.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).CmdSelectCharacter(reader.ReadString());
    }

    private static int kCmdCmdClearCharacter;

    public void CallCmdClearCharacter()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdClearCharacter called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdClearCharacter();
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kCmdCmdClearCharacter);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        base.SendCommandInternal(networkWriter, 0, "CmdClearCharacter");
    }

    protected static void InvokeCmdCmdClearCharacter(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdClearCharacter called on client.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).CmdClearCharacter();
    }

    private static int kCmdCmdSelectClothing;

    /// <summary>
    /// Same layout as the character command, with the clothing id as the only argument.
    /// </summary>
    public void CallCmdSelectClothing(string id)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSelectClothing called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdSelectClothing(id);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kCmdCmdSelectClothing);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(id);
        base.SendCommandInternal(networkWriter, 0, "CmdSelectClothing");
    }

    protected static void InvokeCmdCmdSelectClothing(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSelectClothing called on client.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).CmdSelectClothing(reader.ReadString());
    }

    private static int kCmdCmdClearClothing;

    public void CallCmdClearClothing()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdClearClothing called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdClearClothing();
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kCmdCmdClearClothing);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        base.SendCommandInternal(networkWriter, 0, "CmdClearClothing");
    }

    protected static void InvokeCmdCmdClearClothing(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdClearClothing called on client.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).CmdClearClothing();
    }

    private static int kCmdCmdSelectFlashlight;

    /// <summary>
    /// Writes the flashlight id and then the skin as a packed uint, which keeps skins above 255
    /// intact on this path.
    /// </summary>
    public void CallCmdSelectFlashlight(string id, int skin)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSelectFlashlight called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdSelectFlashlight(id, skin);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kCmdCmdSelectFlashlight);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(id);
        networkWriter.WritePackedUInt32((uint)skin);
        base.SendCommandInternal(networkWriter, 0, "CmdSelectFlashlight");
    }

    /// <summary>
    /// Reads id then skin, in the order CallCmdSelectFlashlight wrote them.
    /// </summary>
    protected static void InvokeCmdCmdSelectFlashlight(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSelectFlashlight called on client.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).CmdSelectFlashlight(reader.ReadString(), (int)reader.ReadPackedUInt32());
    }

    private static int kCmdCmdSelectTotem;

    /// <summary>
    /// Same layout as the flashlight command, with the totem id and skin.
    /// </summary>
    public void CallCmdSelectTotem(string id, int skin)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSelectTotem called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdSelectTotem(id, skin);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kCmdCmdSelectTotem);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(id);
        networkWriter.WritePackedUInt32((uint)skin);
        base.SendCommandInternal(networkWriter, 0, "CmdSelectTotem");
    }

    protected static void InvokeCmdCmdSelectTotem(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSelectTotem called on client.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).CmdSelectTotem(reader.ReadString(), (int)reader.ReadPackedUInt32());
    }

    private static int kRpcRpcSetPlayerLevel;

    /// <summary>
    /// Broadcasts the level values from the server; on a non-server instance it logs an error and
    /// sends nothing. There is no direct local call, so the host relies on CmdSetPlayerLevel having
    /// already applied them.
    /// </summary>
    public void CallRpcSetPlayerLevel(int level, LightstickColors color, int survivorRank, int monsterRank)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcSetPlayerLevel called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kRpcRpcSetPlayerLevel);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)level);
        networkWriter.Write((int)color);
        networkWriter.WritePackedUInt32((uint)survivorRank);
        networkWriter.WritePackedUInt32((uint)monsterRank);
        base.SendRPCInternal(networkWriter, 0, "RpcSetPlayerLevel");
    }

    /// <summary>
    /// Client-side entry. It needs an active client and reads the values in the order the broadcast
    /// wrote them before handing them to RpcSetPlayerLevel, which then skips the host.
    /// </summary>
    protected static void InvokeRpcRpcSetPlayerLevel(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcSetPlayerLevel called on server.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).RpcSetPlayerLevel((int)reader.ReadPackedUInt32(), (LightstickColors)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    private static int kRpcRpcTeamSelected;

    /// <summary>
    /// Carries the team as an int and the allowed flag, so clients can tell a refusal from an
    /// accepted team.
    /// </summary>
    public void CallRpcTeamSelected(Teams newTeam, bool allowed)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcTeamSelected called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kRpcRpcTeamSelected);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write((int)newTeam);
        networkWriter.Write(allowed);
        base.SendRPCInternal(networkWriter, 0, "RpcTeamSelected");
    }

    /// <summary>
    /// Reads team then allowed and passes both to RpcTeamSelected.
    /// </summary>
    protected static void InvokeRpcRpcTeamSelected(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcTeamSelected called on server.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).RpcTeamSelected((Teams)reader.ReadInt32(), reader.ReadBoolean());
    }

    private static int kRpcRpcTeamCleared;

    /// <summary>
    /// Has no arguments; each client clears its copy of this player.
    /// </summary>
    public void CallRpcTeamCleared()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcTeamCleared called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kRpcRpcTeamCleared);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        base.SendRPCInternal(networkWriter, 0, "RpcTeamCleared");
    }

    protected static void InvokeRpcRpcTeamCleared(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcTeamCleared called on server.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).RpcTeamCleared();
    }

    private static int kRpcRpcCharacterSelected;

    /// <summary>
    /// Carries the character id and the allowed flag; clients resolve the id themselves.
    /// </summary>
    public void CallRpcCharacterSelected(string id, bool allowed)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcCharacterSelected called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kRpcRpcCharacterSelected);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(id);
        networkWriter.Write(allowed);
        base.SendRPCInternal(networkWriter, 0, "RpcCharacterSelected");
    }

    protected static void InvokeRpcRpcCharacterSelected(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcCharacterSelected called on server.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).RpcCharacterSelected(reader.ReadString(), reader.ReadBoolean());
    }

    private static int kRpcRpcCharacterCleared;

    /// <summary>
    /// Has no arguments; clients clear the character and everything below it.
    /// </summary>
    public void CallRpcCharacterCleared()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcCharacterCleared called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kRpcRpcCharacterCleared);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        base.SendRPCInternal(networkWriter, 0, "RpcCharacterCleared");
    }

    protected static void InvokeRpcRpcCharacterCleared(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcCharacterCleared called on server.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).RpcCharacterCleared();
    }

    private static int kRpcRpcClothingSelected;

    /// <summary>
    /// Carries the clothing id and the allowed flag.
    /// </summary>
    public void CallRpcClothingSelected(string id, bool allowed)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcClothingSelected called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kRpcRpcClothingSelected);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(id);
        networkWriter.Write(allowed);
        base.SendRPCInternal(networkWriter, 0, "RpcClothingSelected");
    }

    protected static void InvokeRpcRpcClothingSelected(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcClothingSelected called on server.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).RpcClothingSelected(reader.ReadString(), reader.ReadBoolean());
    }

    private static int kRpcRpcClothingCleared;

    /// <summary>
    /// Has no arguments; clients clear clothing, flashlight and totem.
    /// </summary>
    public void CallRpcClothingCleared()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcClothingCleared called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kRpcRpcClothingCleared);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        base.SendRPCInternal(networkWriter, 0, "RpcClothingCleared");
    }

    protected static void InvokeRpcRpcClothingCleared(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcClothingCleared called on server.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).RpcClothingCleared();
    }

    private static int kRpcRpcFlashlightSelected;

    /// <summary>
    /// Carries the flashlight id and the skin as a packed uint, with no allowed flag because
    /// flashlight requests are never refused.
    /// </summary>
    public void CallRpcFlashlightSelected(string id, int skin)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcFlashlightSelected called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kRpcRpcFlashlightSelected);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(id);
        networkWriter.WritePackedUInt32((uint)skin);
        base.SendRPCInternal(networkWriter, 0, "RpcFlashlightSelected");
    }

    protected static void InvokeRpcRpcFlashlightSelected(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcFlashlightSelected called on server.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).RpcFlashlightSelected(reader.ReadString(), (int)reader.ReadPackedUInt32());
    }

    private static int kRpcRpcTotemSelected;

    /// <summary>
    /// Carries the totem id and the skin, like the flashlight broadcast.
    /// </summary>
    public void CallRpcTotemSelected(string id, int skin)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcTotemSelected called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkPlayerBehaviour.kRpcRpcTotemSelected);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(id);
        networkWriter.WritePackedUInt32((uint)skin);
        base.SendRPCInternal(networkWriter, 0, "RpcTotemSelected");
    }

    /// <summary>
    /// Reads id then skin and passes them to RpcTotemSelected, which the host skips.
    /// </summary>
    protected static void InvokeRpcRpcTotemSelected(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcTotemSelected called on server.");
            return;
        }
        ((WhiteNoiseNetworkPlayerBehaviour)obj).RpcTotemSelected(reader.ReadString(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Links the commands and RPCs to their invokers. Each id is the hash of its method's name,
    /// set before it is registered.
    /// </summary>
    static WhiteNoiseNetworkPlayerBehaviour()
    {
        kCmdCmdSetPlayerLevel = 114556377;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kCmdCmdSetPlayerLevel, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeCmdCmdSetPlayerLevel));

        kCmdCmdSelectTeam = -1108014969;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kCmdCmdSelectTeam, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeCmdCmdSelectTeam));

        kCmdCmdAutoSelectTeam = 1381256214;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kCmdCmdAutoSelectTeam, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeCmdCmdAutoSelectTeam));

        kCmdCmdClearTeam = 118027971;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kCmdCmdClearTeam, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeCmdCmdClearTeam));

        kCmdCmdSelectCharacter = -733327254;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kCmdCmdSelectCharacter, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeCmdCmdSelectCharacter));

        kCmdCmdClearCharacter = 1884389607;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kCmdCmdClearCharacter, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeCmdCmdClearCharacter));

        kCmdCmdSelectClothing = 2095397294;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kCmdCmdSelectClothing, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeCmdCmdSelectClothing));

        kCmdCmdClearClothing = 1274030779;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kCmdCmdClearClothing, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeCmdCmdClearClothing));

        kCmdCmdSelectFlashlight = -1500118787;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kCmdCmdSelectFlashlight, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeCmdCmdSelectFlashlight));

        kCmdCmdSelectTotem = 1771013427;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kCmdCmdSelectTotem, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeCmdCmdSelectTotem));

        kRpcRpcSetPlayerLevel = -328019556;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kRpcRpcSetPlayerLevel, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeRpcRpcSetPlayerLevel));

        kRpcRpcTeamSelected = -523295929;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kRpcRpcTeamSelected, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeRpcRpcTeamSelected));

        kRpcRpcTeamCleared = 1333577486;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kRpcRpcTeamCleared, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeRpcRpcTeamCleared));

        kRpcRpcCharacterSelected = -1865061362;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kRpcRpcCharacterSelected, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeRpcRpcCharacterSelected));

        kRpcRpcCharacterCleared = 1559009373;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kRpcRpcCharacterCleared, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeRpcRpcCharacterCleared));

        kRpcRpcClothingSelected = 2064688787;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kRpcRpcClothingSelected, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeRpcRpcClothingSelected));

        kRpcRpcClothingCleared = -1370722338;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kRpcRpcClothingCleared, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeRpcRpcClothingCleared));

        kRpcRpcFlashlightSelected = -15505339;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kRpcRpcFlashlightSelected, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeRpcRpcFlashlightSelected));

        kRpcRpcTotemSelected = 1298150515;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkPlayerBehaviour), kRpcRpcTotemSelected, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkPlayerBehaviour.InvokeRpcRpcTotemSelected));

        // Adds this behaviour by name to the script list that NetworkCRC compares between client
        // and server.
        NetworkCRC.RegisterBehaviour("WhiteNoiseNetworkPlayerBehaviour", 0);
    }

    #endregion
}
