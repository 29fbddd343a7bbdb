/*
 * Server-side senders for three finale-related client RPCs. Each one refuses to run unless the
 * server is active. It then writes a header, the RPC's static hash, this object's network id and
 * its arguments in a fixed order. Finally it hands the buffer to UNet on channel 0.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

public partial class WhiteNoiseNetworkLogicBehaviour : NetworkBehaviour
{
    /// <summary>
    /// Hash that identifies RpcSurvivorEnteredPheromones on the wire; receivers dispatch on this
    /// value.
    /// </summary>
    private static int kRpcRpcSurvivorEnteredPheromones;

    public void CallRpcSurvivorEnteredPheromones(byte survivorSlot)
    {
        // Only the server may send RPCs, so a call on a client logs an error and sends nothing.
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcSurvivorEnteredPheromones called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        // Placeholder for the message length, followed by message type 2, the UNet RPC message
        // type.
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcSurvivorEnteredPheromones);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        // The byte is widened and packed, so any slot value below 128 takes a single byte.
        networkWriter.WritePackedUInt32((uint)survivorSlot);
        base.SendRPCInternal(networkWriter, 0, "RpcSurvivorEnteredPheromones");
    }

    private static int kRpcRpcBeginFinale;

    public void CallRpcBeginFinale(byte survivorSlot, byte finaleGroup, byte[] finaleIndices)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcBeginFinale called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcBeginFinale);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)survivorSlot);
        networkWriter.WritePackedUInt32((uint)finaleGroup);
        // WriteBytesFull prefixes the array with its length, so the receiver can read a variable
        // number of indices.
        networkWriter.WriteBytesFull(finaleIndices);
        base.SendRPCInternal(networkWriter, 0, "RpcBeginFinale");
    }

    private static int kRpcRpcSurvivorCairnTeleport;

    public void CallRpcSurvivorCairnTeleport(byte survivorSlot, int cairnIndex, Vector3 position, Quaternion rotation)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcSurvivorCairnTeleport called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcSurvivorCairnTeleport);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)survivorSlot);
        // Arguments follow in parameter order, and the receiving side must read them in the same
        // order.
        networkWriter.WritePackedUInt32((uint)cairnIndex);
        networkWriter.Write(position);
        networkWriter.Write(rotation);
        base.SendRPCInternal(networkWriter, 0, "RpcSurvivorCairnTeleport");
    }
}
