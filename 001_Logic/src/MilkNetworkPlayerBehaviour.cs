using System.Runtime.InteropServices;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.GameUtils.Mode;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

/// <summary>
/// The network object of one player, as the lobby player of UNET: the slot the server gives it, its
/// ready flag, the gamer its owner sends, the local mute level and voice state, and the leave and
/// kick calls. It tells MilkNetworkManager when it appears, gets its gamer and goes away.
/// </summary>
public class MilkNetworkPlayerBehaviour : NetworkBehaviour
{
    /// <summary>
    /// What this machine no longer hears from the player; each level also mutes the ones before it.
    /// </summary>
    public enum MuteLevels
    {
        None,
        Voice,
        Quick,
        All,
    }

    /// <summary>Seconds IsTalking stays true after voice data.</summary>
    public const float TalkingTime = 0.25f;

    /// <summary>Seconds between the server's measures of the round trip.</summary>
    public const float RTTInterval = 1f;

    [SyncVar]
    private byte m_Slot = byte.MaxValue;

    // What PlatformInterface.WriteGamer made of the owner's gamer; empty until the owner sent it.
    [SyncVar]
    private string m_GamerData = string.Empty;

    [SyncVar]
    private float m_ServerRTT;

    private IGamer gamer;
    private MuteLevels muted = MuteLevels.None;
    private float lastTalkingTime = float.MinValue;
    private float lastRTTTime = float.MinValue;
    private bool registered;

    /// <summary>The slot the server gave this player; index in MilkNetworkManager.Slots.</summary>
    public byte slot
    {
        get { return m_Slot; }
        set { NetworkSlot = value; }
    }

    public bool readyToBegin { get; set; }

    public IGamer Gamer { get { return gamer; } }

    public bool HasGamer { get { return gamer != null; } }

    /// <summary>Whether this player is the session host.</summary>
    public bool IsHost
    {
        get
        {
            MilkNetworkManager manager = MilkNetworkManager.singleton;
            return manager != null && manager.ServerBehaviour != null && manager.ServerBehaviour.HostSlot == m_Slot;
        }
    }

    public MuteLevels Muted { get { return muted; } }

    /// <summary>Mutes the player on this machine only.</summary>
    public void SetMute(MuteLevels level)
    {
        muted = level;
    }

    public bool IsTalking { get { return Time.realtimeSinceStartup - lastTalkingTime < TalkingTime; } }

    public void SetTalking()
    {
        lastTalkingTime = Time.realtimeSinceStartup;
    }

    /// <summary>Round trip between this player and the server, in seconds, as the server measured it.</summary>
    public float ServerRTT { get { return m_ServerRTT; } }

    /// <summary>
    /// Asks the server to set this player's ready flag; the server tells every client.
    /// </summary>
    public void SendReadyToBeginMessage(bool readyState)
    {
        MilkNetworkManager manager = MilkNetworkManager.singleton;
        if (manager == null || manager.client == null)
        {
            return;
        }

        LobbyReadyToBeginMessage msg = new LobbyReadyToBeginMessage();
        msg.slotId = m_Slot;
        msg.readyState = readyState;
        manager.client.Send(MsgType.LobbyReadyToBegin, msg);
    }

    /// <summary>
    /// Plays voice data the player sent, unless voice is off or the player is muted here.
    /// </summary>
    public void PlayVoice(byte[] data, int length)
    {
        if (data == null || length <= 0)
        {
            return;
        }
        if (muted >= MuteLevels.Voice)
        {
            return;
        }
        if (NetworkInterface.Instance != null && !NetworkInterface.Instance.VoiceEnabled)
        {
            return;
        }

        SetTalking();

        MilkNetworkManager manager = MilkNetworkManager.singleton;
        if (manager != null && manager.Session != null && gamer != null)
        {
            manager.Session.PlayVoice(gamer, data, length);
        }
    }

    #region Lifecycle

    public override void OnStartServer()
    {
        DontDestroyOnLoad(gameObject);
        // A dedicated server has no client to start the object, so it registers the player here.
        if (!NetworkClient.active)
        {
            Register();
        }
    }

    public override void OnStartClient()
    {
        DontDestroyOnLoad(gameObject);
        readyToBegin = false;
        Register();
    }

    public override void OnStartLocalPlayer()
    {
        MilkNetworkManager manager = MilkNetworkManager.singleton;
        manager.SetLocalPlayer(this);

        if (isServer && manager.ServerBehaviour != null)
        {
            manager.ServerBehaviour.SetHostSlot(m_Slot);
        }

        ISignedInGamer localGamer = null;
        if (PlatformInterface.Instance != null && GameManager.MainPlayerIndex.HasValue)
        {
            localGamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
        }
        if (localGamer != null)
        {
            gamer = localGamer;
            CallCmdSetGamer(PlatformInterface.Instance.WriteGamer(localGamer));
        }
    }

    private void Update()
    {
        if (isServer && connectionToClient != null && Time.realtimeSinceStartup - lastRTTTime >= RTTInterval)
        {
            lastRTTTime = Time.realtimeSinceStartup;
            NetworkServerRTT = MilkNetworkManager.singleton.GetRTT(connectionToClient);
        }
    }

    private void OnDestroy()
    {
        MilkNetworkManager manager = MilkNetworkManager.singleton;
        if (manager == null)
        {
            return;
        }
        if (manager.LocalPlayer == this)
        {
            manager.SetLocalPlayer(null);
        }
        if (registered)
        {
            registered = false;
            manager.PlayerDisconnected(this);
        }
    }

    private void Register()
    {
        if (registered)
        {
            return;
        }
        registered = true;

        MilkNetworkManager manager = MilkNetworkManager.singleton;
        manager.AddPlayer(this);
        manager.PlayerConnected(this);

        // The gamer may have come with the spawn, before the player was known.
        if (gamer != null)
        {
            manager.PlayerGamerInfoReceived(this, gamer);
        }
    }

    /// <summary>
    /// Turns the gamer text into the gamer; the local player keeps its signed-in gamer.
    /// </summary>
    private void ApplyGamerData()
    {
        if (!isLocalPlayer || gamer == null)
        {
            gamer = null;
            if (!string.IsNullOrEmpty(m_GamerData) && PlatformInterface.Instance != null)
            {
                PlayerIndex reader = GameManager.MainPlayerIndex.HasValue ? GameManager.MainPlayerIndex.Value : PlayerIndex.One;
                gamer = PlatformInterface.Instance.ReadGamer(reader, m_GamerData);
            }
        }

        if (registered && gamer != null)
        {
            MilkNetworkManager.singleton.PlayerGamerInfoReceived(this, gamer);
        }
    }

    #endregion

    #region Commands

    /// <summary>The owner's gamer, as WriteGamer wrote it; kept and synced to every client.</summary>
    [Command]
    private void CmdSetGamer(string gamerData)
    {
        NetworkGamerData = gamerData ?? string.Empty;
        ApplyGamerData();
    }

    /// <summary>The owner leaves the session: the server drops its connection.</summary>
    [Command]
    private void CmdLeave()
    {
        Debug.Log("CmdLeave " + m_Slot);
        MilkNetworkManager.singleton.PlayerLeaving(this);
    }

    /// <summary>The host kicked this player: its client stops.</summary>
    [TargetRpc]
    private void TargetKicked(NetworkConnection target)
    {
        MilkNetworkManager.singleton.Kicked(this);
    }

    #endregion

    #region SyncVars

#pragma warning disable 114
    public byte NetworkSlot
    {
        get { return m_Slot; }
        [param: In] set { SetSyncVar(value, ref m_Slot, 1u); }
    }

    public string NetworkGamerData
    {
        get { return m_GamerData; }
        [param: In] set { SetSyncVar(value, ref m_GamerData, 2u); }
    }

    public float NetworkServerRTT
    {
        get { return m_ServerRTT; }
        [param: In] set { SetSyncVar(value, ref m_ServerRTT, 4u); }
    }
#pragma warning restore 114

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            writer.WritePackedUInt32((uint)m_Slot);
            writer.Write(m_GamerData);
            writer.Write(m_ServerRTT);
            return true;
        }

        // The dirty mask always goes first, as OnDeserialize always reads it.
        uint dirty = base.syncVarDirtyBits;
        writer.WritePackedUInt32(dirty);
        if ((dirty & 1u) != 0u)
        {
            writer.WritePackedUInt32((uint)m_Slot);
        }
        if ((dirty & 2u) != 0u)
        {
            writer.Write(m_GamerData);
        }
        if ((dirty & 4u) != 0u)
        {
            writer.Write(m_ServerRTT);
        }
        return dirty != 0u;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        bool gamerChanged;
        if (initialState)
        {
            m_Slot = (byte)reader.ReadPackedUInt32();
            m_GamerData = reader.ReadString();
            m_ServerRTT = reader.ReadSingle();
            gamerChanged = true;
        }
        else
        {
            uint dirty = reader.ReadPackedUInt32();
            if ((dirty & 1u) != 0u)
            {
                m_Slot = (byte)reader.ReadPackedUInt32();
            }
            gamerChanged = (dirty & 2u) != 0u;
            if (gamerChanged)
            {
                m_GamerData = reader.ReadString();
            }
            if ((dirty & 4u) != 0u)
            {
                m_ServerRTT = reader.ReadSingle();
            }
        }

        // On the host the object is the server's; its gamer is already applied.
        if (gamerChanged && !isServer)
        {
            ApplyGamerData();
        }
    }

    #endregion

    #region RPCCode

    private static int kCmdCmdSetGamer;

    public void CallCmdSetGamer(string gamerData)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetGamer called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdSetGamer(gamerData);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)MilkNetworkPlayerBehaviour.kCmdCmdSetGamer);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(gamerData);
        base.SendCommandInternal(networkWriter, 0, "CmdSetGamer");
    }

    protected static void InvokeCmdCmdSetGamer(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetGamer called on client.");
            return;
        }
        ((MilkNetworkPlayerBehaviour)obj).CmdSetGamer(reader.ReadString());
    }

    private static int kCmdCmdLeave;

    public void CallCmdLeave()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdLeave called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdLeave();
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)MilkNetworkPlayerBehaviour.kCmdCmdLeave);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        base.SendCommandInternal(networkWriter, 0, "CmdLeave");
    }

    protected static void InvokeCmdCmdLeave(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdLeave called on client.");
            return;
        }
        ((MilkNetworkPlayerBehaviour)obj).CmdLeave();
    }

    private static int kTargetRpcTargetKicked;

    public void CallTargetKicked(NetworkConnection target)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("TargetRPC Function TargetKicked called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        // A target RPC goes as an RPC message (type 2), to the one connection only.
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)MilkNetworkPlayerBehaviour.kTargetRpcTargetKicked);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        base.SendTargetRPCInternal(target, networkWriter, 0, "TargetKicked");
    }

    protected static void InvokeRpcTargetKicked(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("TargetRPC TargetKicked called on server.");
            return;
        }
        ((MilkNetworkPlayerBehaviour)obj).TargetKicked(ClientScene.readyConnection);
    }

    /// <summary>
    /// Links the commands and the target RPC to their invokers. Each id is the hash of its
    /// method's name, set before it is registered.
    /// </summary>
    static MilkNetworkPlayerBehaviour()
    {
        kCmdCmdSetGamer = 989489137;
        NetworkBehaviour.RegisterCommandDelegate(typeof(MilkNetworkPlayerBehaviour), kCmdCmdSetGamer, new NetworkBehaviour.CmdDelegate(MilkNetworkPlayerBehaviour.InvokeCmdCmdSetGamer));

        kCmdCmdLeave = 377657280;
        NetworkBehaviour.RegisterCommandDelegate(typeof(MilkNetworkPlayerBehaviour), kCmdCmdLeave, new NetworkBehaviour.CmdDelegate(MilkNetworkPlayerBehaviour.InvokeCmdCmdLeave));

        kTargetRpcTargetKicked = 404539968;
        NetworkBehaviour.RegisterRpcDelegate(typeof(MilkNetworkPlayerBehaviour), kTargetRpcTargetKicked, new NetworkBehaviour.CmdDelegate(MilkNetworkPlayerBehaviour.InvokeRpcTargetKicked));

        NetworkCRC.RegisterBehaviour("MilkNetworkPlayerBehaviour", 0);
    }

    #endregion
}
