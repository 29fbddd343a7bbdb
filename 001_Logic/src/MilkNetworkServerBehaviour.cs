using System.Runtime.InteropServices;
using UnityEngine.Networking;

/// <summary>
/// The server object every session spawns once (MilkNetworkManager.ServerObjectPrefab): it holds
/// the slot of the host's player, synced to every client, and hands itself to the manager on each
/// machine. Game-specific state lives in other behaviours on the same object.
/// </summary>
public class MilkNetworkServerBehaviour : NetworkBehaviour
{
    [SyncVar]
    private byte hostSlot = byte.MaxValue;

    /// <summary>Slot of the host's player; byte.MaxValue until the host's player is known.</summary>
    public byte HostSlot { get { return hostSlot; } }

    /// <summary>Sets the host's slot on the server (also after a host migration).</summary>
    public void SetHostSlot(byte slot)
    {
        NetworkhostSlot = slot;
    }

    public override void OnStartServer()
    {
        DontDestroyOnLoad(gameObject);
    }

    public override void OnStartClient()
    {
        DontDestroyOnLoad(gameObject);
        // On the host this also gives the host slot when the local player came first.
        MilkNetworkManager.singleton.SetServerBehaviour(this);
    }

#pragma warning disable 114
    public byte NetworkhostSlot
    {
        get { return hostSlot; }
        [param: In] set { SetSyncVar(value, ref hostSlot, 1u); }
    }
#pragma warning restore 114

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            writer.WritePackedUInt32((uint)hostSlot);
            return true;
        }

        // The dirty mask always goes first, as OnDeserialize always reads it.
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        if ((base.syncVarDirtyBits & 1u) != 0u)
        {
            writer.WritePackedUInt32((uint)hostSlot);
            return true;
        }
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            hostSlot = (byte)reader.ReadPackedUInt32();
            return;
        }
        int dirtyBits = (int)reader.ReadPackedUInt32();
        if ((dirtyBits & 1) != 0)
        {
            hostSlot = (byte)reader.ReadPackedUInt32();
        }
    }
}
