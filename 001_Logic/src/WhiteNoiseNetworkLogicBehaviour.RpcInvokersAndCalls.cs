/*
 * Moves game events from the server to clients over Unity's UnityEngine.Networking layer, in two
 * matching halves. The static Invoke handlers run on a client when an RPC message for this
 * behaviour arrives. Each one checks that a client is active, casts the target to this class,
 * reads the arguments from the NetworkReader and calls the matching Rpc method. The Call methods
 * run on the server. Each builds a NetworkWriter with a header (size slot, message type, a per-RPC
 * id and this object's netId), appends its arguments and passes the writer to SendRPCInternal on
 * channel 0. For each RPC, writer and reader must agree on argument order and encoding, because
 * any mismatch shifts every read that follows.
 */
using UnityEngine;
using UnityEngine.Networking;

public partial class WhiteNoiseNetworkLogicBehaviour : NetworkBehaviour {
    //
    // ---------   RPC RPCs  ---------
    //
    #region RpcRpcCall

    protected static void InvokeRpcRpcGhostDisableTotem(NetworkBehaviour obj, NetworkReader reader) {
        // Every handler opens with this guard: the body runs only while a client is active, and
        // otherwise it logs an error and returns, leaving the payload unread and the Rpc method
        // uncalled. After the guard, the cast to this class throws InvalidCastException if obj is
        // some other behaviour. The reader calls sit in an argument list, which C# evaluates left
        // to right, so their order in the source is the order in which they consume bytes.
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcGhostDisableTotem called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcGhostDisableTotem((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads a packed value narrowed to byte, then one narrowed to int. The byte cast keeps only
    /// the low eight bits, so a sent 300 would arrive as 44. The int cast reinterprets the unsigned
    /// bits, so 4294967295 arrives as -1, which is how a negative int written as its uint bit
    /// pattern gets its sign back.
    /// </summary>
    protected static void InvokeRpcRpcRemoveDecoy(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcRemoveDecoy called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcRemoveDecoy((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcRemoveCairn(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcRemoveCairn called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcRemoveCairn((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcRemoveSpikes(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcRemoveSpikes called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcRemoveSpikes((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcRemoveScarecrow(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcRemoveScarecrow called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcRemoveScarecrow((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcRemoveEMP(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcRemoveEMP called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcRemoveEMP((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcRemoveMandrake(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcRemoveMandrake called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcRemoveMandrake((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcRemoveBait(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcRemoveBait called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcRemoveBait((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Unlike the other removal handlers above, this one reads a single packed value, so its
    /// message carries only one argument after the header.
    /// </summary>
    protected static void InvokeRpcRpcRemoveBeacon(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcRemoveBeacon called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcRemoveBeacon((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// After the byte and the int, reads a length-prefixed byte array; the prefix tells the reader
    /// how many bytes belong to the array, and because the array is the last field, nothing after
    /// it depends on that length.
    /// </summary>
    protected static void InvokeRpcRpcTriggerEMP(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcTriggerEMP called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcTriggerEMP((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBytesAndSize());
    }

    /// <summary>
    /// Reads only the byte and int pair, with no byte array, unlike the EMP and scarecrow triggers.
    /// </summary>
    protected static void InvokeRpcRpcTriggerMandrake(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcTriggerMandrake called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcTriggerMandrake((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// The field order differs from its neighbours: the first packed value goes straight to int
    /// with no byte before it, and a length-prefixed byte array follows.
    /// </summary>
    protected static void InvokeRpcRpcExplodeMandrake(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcExplodeMandrake called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcExplodeMandrake((int)reader.ReadPackedUInt32(), reader.ReadBytesAndSize());
    }

    protected static void InvokeRpcRpcTriggerSpikes(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcTriggerSpikes called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcTriggerSpikes((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Uses the same byte, int and byte-array layout as the EMP trigger handler; the array is read
    /// after both packed values.
    /// </summary>
    protected static void InvokeRpcRpcTriggerScarecrow(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcTriggerScarecrow called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcTriggerScarecrow((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBytesAndSize());
    }

    /// <summary>
    /// Both packed values are narrowed to byte, so a value of 256 or more on either would lose its
    /// high bits; for example, 257 reads as 1.
    /// </summary>
    protected static void InvokeRpcRpcSurvivorStartChargeBattery(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcSurvivorStartChargeBattery called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorStartChargeBattery((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcSurvivorChargedBattery(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcSurvivorChargedBattery called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorChargedBattery((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads three packed values, each narrowed to byte, in order; the book-reading and ritual
    /// handlers below use the same layout.
    /// </summary>
    protected static void InvokeRpcRpcSurvivorStartReadingBook(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcSurvivorStartReadingBook called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorStartReadingBook((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcSurvivorReadBook(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcSurvivorReadBook called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorReadBook((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcSurvivorStartPerformingRitual(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcSurvivorStartPerformingRitual called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorStartPerformingRitual((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcSurvivorFinishedRitual(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcSurvivorFinishedRitual called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorFinishedRitual((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// The second value is narrowed to short: a sent 40000 arrives as -25536, while a negative
    /// short written as its uint pattern, such as -5 sent as 4294967291, comes back as -5.
    /// </summary>
    protected static void InvokeRpcRpcSurvivorStartPickingConsumible(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcSurvivorStartPickingConsumible called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorStartPickingConsumible((byte)reader.ReadPackedUInt32(), (short)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Shares its byte-then-short layout with the start-picking handler, so the same truncation
    /// rules apply to both fields.
    /// </summary>
    protected static void InvokeRpcRpcSurvivorPickedConsumible(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcSurvivorPickedConsumible called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorPickedConsumible((byte)reader.ReadPackedUInt32(), (short)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Mixes encodings: a packed slot, a Vector3 read as three floats, the item as a fixed
    /// four-byte Int32 rather than a packed value, and then a packed value narrowed to short. The
    /// enum cast does not check the number, so an integer outside the defined members of
    /// ConsumibleItems still produces a value of that type.
    /// </summary>
    protected static void InvokeRpcRpcSurvivorDropConsumible(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcSurvivorDropConsumible called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorDropConsumible((byte)reader.ReadPackedUInt32(), reader.ReadVector3(), (ConsumibleItems)reader.ReadInt32(), (short)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads two packed values, both narrowed to byte, in the order the server writes them.
    /// </summary>
    protected static void InvokeRpcRpcSurvivorStartOpeningFinaleKey(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcSurvivorStartOpeningFinaleKey called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorStartOpeningFinaleKey((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcSurvivorOpenedFinaleKey(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcSurvivorOpenedFinaleKey called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorOpenedFinaleKey((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// The item is read with ReadInt32, so the sender must write it as a plain four-byte int; a
    /// packed write in its place would throw off this read and any after it.
    /// </summary>
    protected static void InvokeRpcRpcSurvivorStartUsingConsumible(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcSurvivorStartUsingConsumible called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorStartUsingConsumible((byte)reader.ReadPackedUInt32(), (ConsumibleItems)reader.ReadInt32());
    }

    /// <summary>
    /// Shares the slot-then-Int32 layout of the start-using handler.
    /// </summary>
    protected static void InvokeRpcRpcSurvivorUsedConsumible(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcSurvivorUsedConsumible called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorUsedConsumible((byte)reader.ReadPackedUInt32(), (ConsumibleItems)reader.ReadInt32());
    }

    /// <summary>
    /// Carries only the slot: one packed value narrowed to byte.
    /// </summary>
    protected static void InvokeRpcRpcSurvivorEnteredPheromones(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcSurvivorEnteredPheromones called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorEnteredPheromones((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads two byte-narrowed packed values followed by a length-prefixed byte array, the same
    /// tail as the EMP and scarecrow triggers.
    /// </summary>
    protected static void InvokeRpcRpcBeginFinale(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcBeginFinale called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcBeginFinale((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), reader.ReadBytesAndSize());
    }

    /// <summary>
    /// Reads a byte slot, a packed int, a Vector3 of three floats and a Quaternion of four floats,
    /// in exactly that order.
    /// </summary>
    protected static void InvokeRpcRpcSurvivorCairnTeleport(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("RPC RpcSurvivorCairnTeleport called on server.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorCairnTeleport((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadQuaternion());
    }

    #endregion       //RPCs Called from server to run on clients
    //
    // ---------   RPC Call Functions  ---------
    //
    #region RpcCalls

    private static int kRpcRpcTapeFound;

    /// <summary>
    /// Server-side sender: when no server is active it logs and returns, so a client that calls it
    /// sends nothing and gets no exception.
    /// </summary>
    public void CallRpcTapeFound(byte playerSlot, byte tapeIndex) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcTapeFound called on client.");
            return;
        }
        // A new writer is made for each call, so no buffer is shared between sends or instances.
        NetworkWriter networkWriter = new NetworkWriter();
        // Reserves a two-byte slot at the very start for the message size, which is filled in once
        // the message is complete, so it must be written before anything else.
        networkWriter.Write((short)0);
        // Marks the message as an RPC so that the receiving connection routes it to RPC handling
        // rather than to another message type.
        networkWriter.Write(MsgType.Rpc);
        // This RPC's numeric id, written packed; the receiver uses it to pick the Invoke handler,
        // so it has to equal the id that handler is registered under.
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcTapeFound);
        // The netId tells each client which spawned object should run the call; the
        // NetworkIdentity is looked up on this GameObject on every send.
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        // Packed encoding keeps small numbers short: slot 3, or any value up to 240, takes one
        // byte, while values from 241 to 255 take two.
        networkWriter.WritePackedUInt32((uint)playerSlot);
        networkWriter.WritePackedUInt32((uint)tapeIndex);
        // Hands the finished writer to the base class with channel id 0 and the RPC's name;
        // nothing more is written after this.
        SendRPCInternal(networkWriter, 0, "RpcTapeFound");
    }

    /// <summary>
    /// The id is static, so one value is shared by every instance of this behaviour; each RPC needs
    /// its own value so that receivers can tell the messages apart.
    /// </summary>
    private static int kRpcRpcCombinationButtonPushed;

    /// <summary>
    /// The arguments go out as three packed values in slot, goal, sub-index order, and the receiver
    /// must read them back in that same order.
    /// </summary>
    public void CallRpcCombinationButtonPushed(byte playerSlot, byte goalIndex, byte subIndex) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcCombinationButtonPushed called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcCombinationButtonPushed);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        networkWriter.WritePackedUInt32((uint)goalIndex);
        networkWriter.WritePackedUInt32((uint)subIndex);
        SendRPCInternal(networkWriter, 0, "RpcCombinationButtonPushed");
    }

    private static int kRpcRpcCombinationLockOpened;

    /// <summary>
    /// Writes the same slot, goal and sub-index payload as the button push, so the two messages
    /// differ in their RPC id.
    /// </summary>
    public void CallRpcCombinationLockOpened(byte playerSlot, byte goalIndex, byte subIndex) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcCombinationLockOpened called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcCombinationLockOpened);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        networkWriter.WritePackedUInt32((uint)goalIndex);
        networkWriter.WritePackedUInt32((uint)subIndex);
        SendRPCInternal(networkWriter, 0, "RpcCombinationLockOpened");
    }

    private static int kRpcRpcRitualItemPicked;

    /// <summary>
    /// A third sender with the slot, goal and sub-index payload; all three send each index as its
    /// own packed value rather than as one combined number.
    /// </summary>
    public void CallRpcRitualItemPicked(byte playerSlot, byte goalIndex, byte subIndex) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcRitualItemPicked called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcRitualItemPicked);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        networkWriter.WritePackedUInt32((uint)goalIndex);
        networkWriter.WritePackedUInt32((uint)subIndex);
        SendRPCInternal(networkWriter, 0, "RpcRitualItemPicked");
    }

    private static int kRpcRpcEggBroken;

    /// <summary>
    /// Writes two packed bytes: the player slot, then the egg index.
    /// </summary>
    public void CallRpcEggBroken(byte playerSlot, byte eggIndex) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcEggBroken called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcEggBroken);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        networkWriter.WritePackedUInt32((uint)eggIndex);
        SendRPCInternal(networkWriter, 0, "RpcEggBroken");
    }

    private static int kRpcRpcSurvivorUseCompass;

    /// <summary>
    /// The payload is just the player slot, so the message is the header plus one packed value; the
    /// cancel, dead, crazy and shout senders share this shape.
    /// </summary>
    public void CallRpcSurvivorUseCompass(byte playerSlot) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcSurvivorUseCompass called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorUseCompass);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        SendRPCInternal(networkWriter, 0, "RpcSurvivorUseCompass");
    }

    private static int kRpcRpcSurvivorCancelAction;

    public void CallRpcSurvivorCancelAction(byte playerSlot) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcSurvivorCancelAction called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorCancelAction);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        SendRPCInternal(networkWriter, 0, "RpcSurvivorCancelAction");
    }

    private static int kRpcRpcMonsterCancelAction;

    /// <summary>
    /// Writes monsterSlot where the survivor cancel writes playerSlot; the payload shape is
    /// otherwise the same.
    /// </summary>
    public void CallRpcMonsterCancelAction(byte monsterSlot) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcMonsterCancelAction called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterCancelAction);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)monsterSlot);
        SendRPCInternal(networkWriter, 0, "RpcMonsterCancelAction");
    }

    private static int kRpcRpcSurvivorDead;

    public void CallRpcSurvivorDead(byte playerSlot) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcSurvivorDead called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorDead);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        SendRPCInternal(networkWriter, 0, "RpcSurvivorDead");
    }

    private static int kRpcRpcSurvivorCrazy;

    public void CallRpcSurvivorCrazy(byte playerSlot) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcSurvivorCrazy called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorCrazy);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        SendRPCInternal(networkWriter, 0, "RpcSurvivorCrazy");
    }

    private static int kRpcRpcSurvivorScare;

    public void CallRpcSurvivorScare(byte playerSlot, bool shout) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcSurvivorScare called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorScare);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        // A bool is written as a single byte after the packed slot.
        networkWriter.Write(shout);
        SendRPCInternal(networkWriter, 0, "RpcSurvivorScare");
    }

    private static int kRpcRpcSurvivorCaught;

    /// <summary>
    /// The order is monster slot, then player slot, then the two positions; swapping the slot
    /// arguments at a call site would not be caught, because both are bytes.
    /// </summary>
    public void CallRpcSurvivorCaught(byte monsterSlot, byte playerSlot, Vector3 monsterPos, Vector3 survivorPos) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcSurvivorCaught called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorCaught);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)monsterSlot);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        // Each Vector3 is three floats, so the two positions add 24 bytes after the packed slots.
        networkWriter.Write(monsterPos);
        networkWriter.Write(survivorPos);
        SendRPCInternal(networkWriter, 0, "RpcSurvivorCaught");
    }

    private static int kRpcRpcSurvivorShout;

    public void CallRpcSurvivorShout(byte playerSlot) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcSurvivorShout called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorShout);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        SendRPCInternal(networkWriter, 0, "RpcSurvivorShout");
    }

    private static int kRpcRpcSurvivorDropLightstick;

    public void CallRpcSurvivorDropLightstick(byte playerSlot, Vector3 position, Quaternion rotation, bool dropInPlace) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcSurvivorDropLightstick called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorDropLightstick);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        networkWriter.Write(position);
        // A Quaternion is written as four floats (16 bytes), and the trailing bool takes one byte.
        networkWriter.Write(rotation);
        networkWriter.Write(dropInPlace);
        SendRPCInternal(networkWriter, 0, "RpcSurvivorDropLightstick");
    }

    private static int kRpcRpcSurvivorDropGhostLight;

    /// <summary>
    /// Same layout as the lightstick drop, minus the trailing bool.
    /// </summary>
    public void CallRpcSurvivorDropGhostLight(byte playerSlot, Vector3 position, Quaternion rotation) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcSurvivorDropGhostLight called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorDropGhostLight);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        networkWriter.Write(position);
        networkWriter.Write(rotation);
        SendRPCInternal(networkWriter, 0, "RpcSurvivorDropGhostLight");
    }

    private static int kRpcRpcMonsterFlashed;

    /// <summary>
    /// Writes the monster slot first, then flashSourceSlot, both as packed values.
    /// </summary>
    public void CallRpcMonsterFlashed(byte monsterSlot, byte flashSourceSlot) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcMonsterFlashed called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterFlashed);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)monsterSlot);
        networkWriter.WritePackedUInt32((uint)flashSourceSlot);
        SendRPCInternal(networkWriter, 0, "RpcMonsterFlashed");
    }

    private static int kRpcRpcMonsterStartTeleport;

    /// <summary>
    /// Sends only the slot and the reason; position and rotation travel in the separate teleport
    /// RPC below.
    /// </summary>
    public void CallRpcMonsterStartTeleport(byte monsterSlot, MonsterData.TeleportReason reason) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcMonsterStartTeleport called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterStartTeleport);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)monsterSlot);
        // The reason is cast to int and written as a fixed four bytes, not packed, so the receiver
        // must read it with ReadInt32.
        networkWriter.Write((int)reason);
        SendRPCInternal(networkWriter, 0, "RpcMonsterStartTeleport");
    }

    private static int kRpcRpcMonsterTeleport;

    public void CallRpcMonsterTeleport(byte monsterSlot, Vector3 position, Quaternion rotation, MonsterData.TeleportReason reason) {
        if (!NetworkServer.active) {
            Debug.LogError("RPC Function RpcMonsterTeleport called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterTeleport);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)monsterSlot);
        networkWriter.Write(position);
        networkWriter.Write(rotation);
        // After the packed slot come 12 bytes of position, 16 of rotation and 4 of reason, a fixed
        // 32 bytes whose order the receiving handler must follow.
        networkWriter.Write((int)reason);
        SendRPCInternal(networkWriter, 0, "RpcMonsterTeleport");
    }

    #endregion      //RPCs Called from server to run on clients
}
