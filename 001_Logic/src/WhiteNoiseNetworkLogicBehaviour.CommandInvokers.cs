/*
 * Carries gameplay commands from a client to the server over UNET. Each static InvokeCmd method is
 * a server-side entry point. It refuses to run unless a server is active, casts the target
 * behaviour to WhiteNoiseNetworkLogicBehaviour, reads the arguments from the reader in a fixed
 * order and calls the matching Cmd method. Each CallCmd method is the client-side sender. On a
 * host it calls the Cmd method directly; otherwise it writes a message header, the command's
 * static id, the object's netId and the arguments, then hands the writer to SendCommandInternal. A
 * sender and its invoker must agree on field order and encoding, because the reader has no field
 * names to go by.
 */
using UnityEngine;
using UnityEngine.Networking;

public partial class WhiteNoiseNetworkLogicBehaviour : NetworkBehaviour
{
    /// <summary>
    /// Server entry for a monster starting a teleport. It reads a packed slot narrowed to byte,
    /// then the reason as a fixed four-byte int cast to MonsterData.TeleportReason. The enum cast
    /// does not check that the int names a defined member.
    /// </summary>
    protected static void InvokeCmdCmdMonsterStartTeleport(NetworkBehaviour obj, NetworkReader reader)
    {
        // Checked before any read, so on a non-server the reader is left untouched and the command
        // is dropped after the log entry.
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdMonsterStartTeleport called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdMonsterStartTeleport((byte)reader.ReadPackedUInt32(), (MonsterData.TeleportReason)reader.ReadInt32());
    }

    /// <summary>
    /// Reads slot, target position, target rotation and reason in that order. A sender must write
    /// the Vector3 before the Quaternion, or both values arrive scrambled.
    /// </summary>
    protected static void InvokeCmdCmdMonsterTeleport(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdMonsterTeleport called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdMonsterTeleport((byte)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadQuaternion(), (MonsterData.TeleportReason)reader.ReadInt32());
    }

    /// <summary>
    /// Reads the first slot, position and rotation, then the second slot, position and rotation,
    /// then one shared reason. That is seven reads in a row, so any change to this layout has to be
    /// matched on the sending side.
    /// </summary>
    protected static void InvokeCmdCmdMonsterTeleportSwitchPlaces(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdMonsterTeleportSwitchPlaces called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdMonsterTeleportSwitchPlaces((byte)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadQuaternion(), (byte)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadQuaternion(), (MonsterData.TeleportReason)reader.ReadInt32());
    }

    /// <summary>
    /// The totem index travels as a packed uint narrowed to int. An int cast to uint by the sender
    /// round-trips exactly; for example, -1 is written as 4294967295 and read back as -1.
    /// </summary>
    protected static void InvokeCmdCmdMonsterStartPlaceTotem(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdMonsterStartPlaceTotem called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdMonsterStartPlaceTotem((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Shares the slot-then-index layout of CmdMonsterStartPlaceTotem, so both are sent with the
    /// same sequence of writes.
    /// </summary>
    protected static void InvokeCmdCmdMonsterPlaceTotem(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdMonsterPlaceTotem called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdMonsterPlaceTotem((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// The power is read with ReadInt32, a fixed four bytes, unlike the packed slot before it. The
    /// sender must therefore write this field as a plain int, not a packed one.
    /// </summary>
    protected static void InvokeCmdCmdMonsterStartUsePower(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdMonsterStartUsePower called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdMonsterStartUsePower((byte)reader.ReadPackedUInt32(), (MonsterPowerIndices)reader.ReadInt32());
    }

    protected static void InvokeCmdCmdMonsterUsePower(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdMonsterUsePower called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdMonsterUsePower((byte)reader.ReadPackedUInt32(), (MonsterPowerIndices)reader.ReadInt32());
    }

    protected static void InvokeCmdCmdMonsterStopInvisible(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdMonsterStopInvisible called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdMonsterStopInvisible((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads two packed bytes, the monster's slot first and then a second byte-sized value.
    /// Swapping them on the sending side would not fail; it would just act on the wrong slots.
    /// </summary>
    protected static void InvokeCmdCmdMonsterTrack(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdMonsterTrack called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdMonsterTrack((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Ends with ReadBytesAndSize, which reads a length prefix and then that many bytes. The
    /// array's size therefore rides in the message, and the server learns it without a separate
    /// field.
    /// </summary>
    protected static void InvokeCmdCmdMonsterExplodeTotem(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdMonsterExplodeTotem called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdMonsterExplodeTotem((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBytesAndSize());
    }

    /// <summary>
    /// Reads the slot plus a length-prefixed byte array. The array is passed through unparsed here,
    /// so its format is defined entirely by the Cmd method and by whoever builds it.
    /// </summary>
    protected static void InvokeCmdCmdMonsterSurge(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdMonsterSurge called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdMonsterSurge((byte)reader.ReadPackedUInt32(), reader.ReadBytesAndSize());
    }

    /// <summary>
    /// Uses the same slot-then-index layout as the monster totem commands, but for the ghost-side
    /// totem actions.
    /// </summary>
    protected static void InvokeCmdCmdGhostStartDisableTotem(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdGhostStartDisableTotem called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdGhostStartDisableTotem((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdGhostDisableTotem(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdGhostDisableTotem called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdGhostDisableTotem((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// The Remove commands for decoys, cairns, spikes, scarecrows, EMPs, mandrakes and baits all
    /// read the same two fields, a packed slot and a packed index. They differ only in which Cmd
    /// method they reach.
    /// </summary>
    protected static void InvokeCmdCmdRemoveDecoy(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdRemoveDecoy called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdRemoveDecoy((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdRemoveCairn(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdRemoveCairn called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdRemoveCairn((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdRemoveSpikes(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdRemoveSpikes called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdRemoveSpikes((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdRemoveScarecrow(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdRemoveScarecrow called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdRemoveScarecrow((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdRemoveEMP(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdRemoveEMP called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdRemoveEMP((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdRemoveMandrake(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdRemoveMandrake called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdRemoveMandrake((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdRemoveBait(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdRemoveBait called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdRemoveBait((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Unlike the other Remove commands, this one reads only the slot, with no index after it.
    /// </summary>
    protected static void InvokeCmdCmdRemoveBeacon(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdRemoveBeacon called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdRemoveBeacon((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Carries slot, index and a length-prefixed byte array, the same shape as the scarecrow
    /// trigger.
    /// </summary>
    protected static void InvokeCmdCmdTriggerEMP(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdTriggerEMP called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdTriggerEMP((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBytesAndSize());
    }

    protected static void InvokeCmdCmdTriggerMandrake(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdTriggerMandrake called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdTriggerMandrake((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// The only invoker here whose first field is not a byte slot. It starts with the packed index
    /// read as int and then the byte array, so a sender must not put a slot in front.
    /// </summary>
    protected static void InvokeCmdCmdExplodeMandrake(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdExplodeMandrake called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdExplodeMandrake((int)reader.ReadPackedUInt32(), reader.ReadBytesAndSize());
    }

    protected static void InvokeCmdCmdTriggerSpikes(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdTriggerSpikes called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdTriggerSpikes((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdTriggerScarecrow(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdTriggerScarecrow called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdTriggerScarecrow((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBytesAndSize());
    }

    /// <summary>
    /// Reads two packed bytes, the survivor's slot and then the battery's. A packed value above 255
    /// is cut to its low byte by the cast; for example, 300 arrives as 44.
    /// </summary>
    protected static void InvokeCmdCmdSurvivorStartChargeBattery(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorStartChargeBattery called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorStartChargeBattery((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdSurvivorChargedBattery(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorChargedBattery called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorChargedBattery((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads three packed bytes left to right. C# evaluates arguments in order, so the reads happen
    /// in the order the parameters are listed.
    /// </summary>
    protected static void InvokeCmdCmdSurvivorStartReadingBook(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorStartReadingBook called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorStartReadingBook((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdSurvivorReadBook(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorReadBook called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorReadBook((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdSurvivorStartPerformingRitual(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorStartPerformingRitual called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorStartPerformingRitual((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdSurvivorFinishedRitual(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorFinishedRitual called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorFinishedRitual((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// The consumible id is narrowed to short. A packed 70000 would arrive as 4464, so ids must
    /// stay within the short range to survive the trip.
    /// </summary>
    protected static void InvokeCmdCmdSurvivorStartPickingConsumible(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorStartPickingConsumible called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorStartPickingConsumible((byte)reader.ReadPackedUInt32(), (short)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdSurvivorPickedConsumible(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorPickedConsumible called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorPickedConsumible((byte)reader.ReadPackedUInt32(), (short)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// The item is read as a four-byte int and cast to ConsumibleItems, so it is not packed like
    /// the slot before it.
    /// </summary>
    protected static void InvokeCmdCmdSurvivorDropConsumible(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorDropConsumible called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorDropConsumible((byte)reader.ReadPackedUInt32(), (ConsumibleItems)reader.ReadInt32());
    }

    protected static void InvokeCmdCmdSurvivorStartOpeningFinaleKey(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorStartOpeningFinaleKey called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorStartOpeningFinaleKey((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdSurvivorOpenedFinaleKey(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorOpenedFinaleKey called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorOpenedFinaleKey((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdSurvivorStartUsingConsumible(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorStartUsingConsumible called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorStartUsingConsumible((byte)reader.ReadPackedUInt32(), (ConsumibleItems)reader.ReadInt32());
    }

    protected static void InvokeCmdCmdSurvivorUsedConsumible(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorUsedConsumible called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorUsedConsumible((byte)reader.ReadPackedUInt32(), (ConsumibleItems)reader.ReadInt32());
    }

    protected static void InvokeCmdCmdSurvivorEnteredPheromones(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorEnteredPheromones called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorEnteredPheromones((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads two packed bytes followed by a length-prefixed byte array, which is handed to
    /// CmdBeginFinale as it arrives.
    /// </summary>
    protected static void InvokeCmdCmdBeginFinale(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdBeginFinale called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdBeginFinale((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), reader.ReadBytesAndSize());
    }

    /// <summary>
    /// Reads slot, cairn index, then position and rotation. The index comes before the Vector3, so
    /// a sender that wrote the transform first would shift every field.
    /// </summary>
    protected static void InvokeCmdCmdSurvivorCairnTeleport(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorCairnTeleport called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorCairnTeleport((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadQuaternion());
    }

    /// <summary>
    /// The payload is a slot and then a tape index, both packed. CallCmdTapeFound below writes them
    /// in exactly this order.
    /// </summary>
    protected static void InvokeCmdCmdTapeFound(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdTapeFound called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdTapeFound((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Command id that CallCmdTapeFound writes as a packed uint so the receiving side can pick this
    /// invoker. It is static, so every instance sends the same id.
    /// </summary>
    private static int kCmdCmdTapeFound;

    /// <summary>
    /// Sends CmdTapeFound from a client. A process with no active client, such as a dedicated
    /// server, only logs and drops the call, so server-only code has to call CmdTapeFound directly.
    /// </summary>
    public void CallCmdTapeFound(byte playerSlot, byte tapeIndex)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdTapeFound called on server.");
            return;
        }
        // isServer is true on a host, where client and server run together. Calling the Cmd method
        // directly there skips the argument encoding and the message send.
        if (this.isServer)
        {
            this.CmdTapeFound(playerSlot, tapeIndex);
            return;
        }
        // A new writer is created per call, so no buffer is shared between sends.
        NetworkWriter networkWriter = new NetworkWriter();
        // These two shorts match the framing NetworkWriter.StartMessage writes: a zero placeholder
        // for the length, then the message type.
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        // The packed id comes first and then the netId, so the server can locate the target object
        // and the invoker before reading any argument.
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdTapeFound);
        // The NetworkIdentity on this object names the target that the invoker later casts back to
        // WhiteNoiseNetworkLogicBehaviour.
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        // Each byte is widened to uint and packed. These writes must mirror the reads in
        // InvokeCmdCmdTapeFound one for one.
        networkWriter.WritePackedUInt32((uint)playerSlot);
        networkWriter.WritePackedUInt32((uint)tapeIndex);
        // Passes 0 as the transport channel; the string is the command name handed to
        // SendCommandInternal with the writer.
        base.SendCommandInternal(networkWriter, 0, "CmdTapeFound");
    }

    protected static void InvokeCmdCmdCombinationButtonPushed(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdCombinationButtonPushed called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdCombinationButtonPushed((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    private static int kCmdCmdCombinationButtonPushed;

    /// <summary>
    /// Same pattern for the combination button: three bytes, sent as slot, goal, sub-index, which
    /// InvokeCmdCmdCombinationButtonPushed reads back in the same order.
    /// </summary>
    public void CallCmdCombinationButtonPushed(byte playerSlot, byte goalIndex, byte subIndex)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdCombinationButtonPushed called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdCombinationButtonPushed(playerSlot, goalIndex, subIndex);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdCombinationButtonPushed);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        networkWriter.WritePackedUInt32((uint)goalIndex);
        networkWriter.WritePackedUInt32((uint)subIndex);
        base.SendCommandInternal(networkWriter, 0, "CmdCombinationButtonPushed");
    }

    protected static void InvokeCmdCmdCombinationLockOpened(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdCombinationLockOpened called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdCombinationLockOpened((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Id written ahead of the three-byte payload in CallCmdCombinationLockOpened.
    /// </summary>
    private static int kCmdCmdCombinationLockOpened;

    /// <summary>
    /// Sends CmdCombinationLockOpened. Its byte layout matches the button-pushed and ritual-item
    /// commands, and only the packed id written before the payload differs.
    /// </summary>
    public void CallCmdCombinationLockOpened(byte playerSlot, byte goalIndex, byte subIndex)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdCombinationLockOpened called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdCombinationLockOpened(playerSlot, goalIndex, subIndex);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdCombinationLockOpened);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        networkWriter.WritePackedUInt32((uint)goalIndex);
        networkWriter.WritePackedUInt32((uint)subIndex);
        base.SendCommandInternal(networkWriter, 0, "CmdCombinationLockOpened");
    }

    protected static void InvokeCmdCmdRitualItemPicked(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdRitualItemPicked called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdRitualItemPicked((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    private static int kCmdCmdRitualItemPicked;

    /// <summary>
    /// Sender for CmdRitualItemPicked. Where NetworkClient is not active, it logs and returns
    /// without reaching the server path.
    /// </summary>
    public void CallCmdRitualItemPicked(byte playerSlot, byte goalIndex, byte subIndex)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdRitualItemPicked called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdRitualItemPicked(playerSlot, goalIndex, subIndex);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdRitualItemPicked);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        networkWriter.WritePackedUInt32((uint)goalIndex);
        networkWriter.WritePackedUInt32((uint)subIndex);
        base.SendCommandInternal(networkWriter, 0, "CmdRitualItemPicked");
    }

    protected static void InvokeCmdCmdEggBroken(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdEggBroken called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdEggBroken((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    private static int kCmdCmdEggBroken;

    /// <summary>
    /// Sends two bytes after the header, the slot and the egg index, each packed separately.
    /// </summary>
    public void CallCmdEggBroken(byte playerSlot, byte eggIndex)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdEggBroken called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdEggBroken(playerSlot, eggIndex);
            return;
        }
        // The writer is built only for a remote client, since the host branch above has already
        // returned.
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdEggBroken);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        networkWriter.WritePackedUInt32((uint)eggIndex);
        base.SendCommandInternal(networkWriter, 0, "CmdEggBroken");
    }

    protected static void InvokeCmdCmdSurvivorUseCompass(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorUseCompass called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorUseCompass((byte)reader.ReadPackedUInt32());
    }

    private static int kCmdCmdSurvivorUseCompass;

    /// <summary>
    /// One of four senders in this file whose whole payload after the header is a single packed
    /// byte; the others are survivor cancel, monster cancel and survivor dead.
    /// </summary>
    public void CallCmdSurvivorUseCompass(byte playerSlot)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSurvivorUseCompass called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdSurvivorUseCompass(playerSlot);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorUseCompass);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        base.SendCommandInternal(networkWriter, 0, "CmdSurvivorUseCompass");
    }

    protected static void InvokeCmdCmdSurvivorCancelAction(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorCancelAction called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorCancelAction((byte)reader.ReadPackedUInt32());
    }

    private static int kCmdCmdSurvivorCancelAction;

    /// <summary>
    /// Carries no action id, only the slot, so InvokeCmdCmdSurvivorCancelAction reads a single
    /// field.
    /// </summary>
    public void CallCmdSurvivorCancelAction(byte playerSlot)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSurvivorCancelAction called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdSurvivorCancelAction(playerSlot);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorCancelAction);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        base.SendCommandInternal(networkWriter, 0, "CmdSurvivorCancelAction");
    }

    protected static void InvokeCmdCmdMonsterCancelAction(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdMonsterCancelAction called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdMonsterCancelAction((byte)reader.ReadPackedUInt32());
    }

    private static int kCmdCmdMonsterCancelAction;

    /// <summary>
    /// Takes a monster slot rather than a player slot, but encodes it the same way, as a packed
    /// byte.
    /// </summary>
    public void CallCmdMonsterCancelAction(byte monsterSlot)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdMonsterCancelAction called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdMonsterCancelAction(monsterSlot);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterCancelAction);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)monsterSlot);
        base.SendCommandInternal(networkWriter, 0, "CmdMonsterCancelAction");
    }

    protected static void InvokeCmdCmdSurvivorDead(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorDead called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorDead((byte)reader.ReadPackedUInt32());
    }

    private static int kCmdCmdSurvivorDead;

    /// <summary>
    /// Death report in which the slot is the whole payload. On a host, CmdSurvivorDead runs
    /// synchronously before this method returns.
    /// </summary>
    public void CallCmdSurvivorDead(byte playerSlot)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSurvivorDead called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdSurvivorDead(playerSlot);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorDead);
        networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerSlot);
        // Sent on channel 0, like every other command in this file.
        base.SendCommandInternal(networkWriter, 0, "CmdSurvivorDead");
    }
}
