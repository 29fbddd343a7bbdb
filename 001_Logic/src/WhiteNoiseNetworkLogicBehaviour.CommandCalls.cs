/*
 * Sends gameplay requests from a client to the Cmd handlers of this behaviour, and unpacks some of
 * them on the server. Each Call method first refuses to run without an active client. When the
 * same process is also the server, it calls its Cmd method directly. Otherwise it writes a fixed
 * header, its static command hash, this object's network id and its arguments into a
 * NetworkWriter, then hands that to SendCommandInternal. Each Invoke method runs only while a
 * server is active, casts the target back to this class and reads the arguments in exactly the
 * order the matching Call method wrote them, so both sides must change together.
 */
using UnityEngine;
using UnityEngine.Networking;

public partial class WhiteNoiseNetworkLogicBehaviour : NetworkBehaviour
{
    /// <summary>
    /// Server-side entry for CmdSurvivorCrazy. obj is the behaviour the message targets, and reader
    /// sits just past the header, hash and net id, so the next value is the packed player slot
    /// written by CallCmdSurvivorCrazy and cast back to byte.
    /// </summary>
    protected static void InvokeCmdCmdSurvivorCrazy(NetworkBehaviour obj, NetworkReader reader)
    {
        // When no server is active in this process, the message is logged and dropped rather than
        // running the handler. The handler is only reached through the cast below.
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorCrazy called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorCrazy((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Hash that tags CmdSurvivorCrazy messages. It is written as a packed uint, so a negative int
    /// value still keeps its bit pattern. The receiving side must use the same value to pick
    /// InvokeCmdCmdSurvivorCrazy.
    /// </summary>
    private static int kCmdCmdSurvivorCrazy;

    /// <summary>
    /// Client-side trigger for CmdSurvivorCrazy; the player slot is the whole payload.
    /// </summary>
    public void CallCmdSurvivorCrazy(byte playerSlot)
    {
        // The client check comes before the server check. A host, with client and server in one
        // process, passes this test and takes the direct call below. A process with only a server
        // active logs and sends nothing.
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdSurvivorCrazy called on server.");
            return;
        }
        // On a host the command runs at once in this process with the caller's own arguments, with
        // no serialization and no network round trip.
        if (this.isServer)
        {
            this.CmdSurvivorCrazy(playerSlot);
            return;
        }
        // A new writer on every call; the values below form the payload that
        // InvokeCmdCmdSurvivorCrazy reads back field by field.
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        // Two-short header, the same in every Call method of this class, written ahead of the
        // command hash.
        writer.Write((short)0);
        writer.Write((short)5);
        // Casting the int hash to uint keeps its bits; the packed form lets small values take
        // fewer bytes.
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorCrazy);
        // The net id of this object's NetworkIdentity tells the server which instance should run
        // the command. GetComponent is looked up again on each call.
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        // The byte is widened to uint for packing. The reader casts back to byte, so every slot
        // from 0 to 255 arrives unchanged.
        writer.WritePackedUInt32((uint)playerSlot);
        // Sends the finished writer on channel 0.
        base.SendCommandInternal(writer, 0, "CmdSurvivorCrazy");
    }

    /// <summary>
    /// Reads the slot first and then the shout flag, matching the write order in
    /// CallCmdSurvivorScare. Swapping either side would misread the payload.
    /// </summary>
    protected static void InvokeCmdCmdSurvivorScare(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorScare called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorScare((byte)reader.ReadPackedUInt32(), reader.ReadBoolean());
    }

    /// <summary>
    /// Hash for CmdSurvivorScare, written first in its payload.
    /// </summary>
    private static int kCmdCmdSurvivorScare;

    /// <summary>
    /// Same guard-then-send flow as CallCmdSurvivorCrazy, with the shout flag added after the slot.
    /// </summary>
    public void CallCmdSurvivorScare(byte playerSlot, bool shout)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdSurvivorScare called on server.");
            return;
        }
        // On a host both the slot and the flag go straight to CmdSurvivorScare without passing
        // through the writer.
        if (this.isServer)
        {
            this.CmdSurvivorScare(playerSlot, shout);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorScare);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)playerSlot);
        // The flag follows the slot, and InvokeCmdCmdSurvivorScare reads a boolean at this same
        // position.
        writer.Write(shout);
        base.SendCommandInternal(writer, 0, "CmdSurvivorScare");
    }

    /// <summary>
    /// Reads two packed slots and then two vectors in the order CallCmdSurvivorCaught writes them:
    /// monster slot, player slot, monster position, survivor position.
    /// </summary>
    protected static void InvokeCmdCmdSurvivorCaught(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorCaught called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorCaught((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadVector3());
    }

    /// <summary>
    /// Hash for CmdSurvivorCaught.
    /// </summary>
    private static int kCmdCmdSurvivorCaught;

    /// <summary>
    /// Reports a catch along with both positions as the calling side sees them. On the remote path
    /// those positions reach the server as written values.
    /// </summary>
    public void CallCmdSurvivorCaught(byte monsterSlot, byte playerSlot, Vector3 monsterPos, Vector3 survivorPos)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdSurvivorCaught called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdSurvivorCaught(monsterSlot, playerSlot, monsterPos, survivorPos);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorCaught);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        // The monster slot comes before the player slot. Both are bytes, so swapping them would
        // still parse but would silently exchange the roles.
        writer.WritePackedUInt32((uint)monsterSlot);
        writer.WritePackedUInt32((uint)playerSlot);
        // Monster position, then survivor position, each written as a full Vector3. The reader
        // takes them in this same order.
        writer.Write(monsterPos);
        writer.Write(survivorPos);
        base.SendCommandInternal(writer, 0, "CmdSurvivorCaught");
    }

    /// <summary>
    /// Reads only the packed player slot, as written by CallCmdSurvivorShout.
    /// </summary>
    protected static void InvokeCmdCmdSurvivorShout(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorShout called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorShout((byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Hash for CmdSurvivorShout.
    /// </summary>
    private static int kCmdCmdSurvivorShout;

    /// <summary>
    /// Shares the one-slot layout of CallCmdSurvivorCrazy. Only the hash tells the two messages
    /// apart on the wire.
    /// </summary>
    public void CallCmdSurvivorShout(byte playerSlot)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdSurvivorShout called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdSurvivorShout(playerSlot);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorShout);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)playerSlot);
        base.SendCommandInternal(writer, 0, "CmdSurvivorShout");
    }

    /// <summary>
    /// Reads slot, position, rotation and the drop-in-place flag, mirroring the write sequence in
    /// CallCmdSurvivorDropLightstick.
    /// </summary>
    protected static void InvokeCmdCmdSurvivorDropLightstick(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorDropLightstick called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorDropLightstick((byte)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadQuaternion(), reader.ReadBoolean());
    }

    /// <summary>
    /// Hash for CmdSurvivorDropLightstick.
    /// </summary>
    private static int kCmdCmdSurvivorDropLightstick;

    /// <summary>
    /// Drops a lightstick with an explicit pose chosen by the caller. dropInPlace travels as the
    /// last field.
    /// </summary>
    public void CallCmdSurvivorDropLightstick(byte playerSlot, Vector3 position, Quaternion rotation, bool dropInPlace)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdSurvivorDropLightstick called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdSurvivorDropLightstick(playerSlot, position, rotation, dropInPlace);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorDropLightstick);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)playerSlot);
        writer.Write(position);
        // Rotation follows position, and the reader calls ReadQuaternion at this same point before
        // reading the final boolean.
        writer.Write(rotation);
        writer.Write(dropInPlace);
        base.SendCommandInternal(writer, 0, "CmdSurvivorDropLightstick");
    }

    /// <summary>
    /// Reads slot, position and rotation, the same layout as the lightstick drop but without the
    /// trailing flag.
    /// </summary>
    protected static void InvokeCmdCmdSurvivorDropGhostLight(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSurvivorDropGhostLight called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdSurvivorDropGhostLight((byte)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadQuaternion());
    }

    /// <summary>
    /// Hash for CmdSurvivorDropGhostLight.
    /// </summary>
    private static int kCmdCmdSurvivorDropGhostLight;

    /// <summary>
    /// Sends the survivor slot plus the pose for the ghost light.
    /// </summary>
    public void CallCmdSurvivorDropGhostLight(byte playerSlot, Vector3 position, Quaternion rotation)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdSurvivorDropGhostLight called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdSurvivorDropGhostLight(playerSlot, position, rotation);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorDropGhostLight);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)playerSlot);
        // Position and rotation are written in the same order as in CallCmdSurvivorDropLightstick,
        // so both readers share a field sequence up to the flag.
        writer.Write(position);
        writer.Write(rotation);
        base.SendCommandInternal(writer, 0, "CmdSurvivorDropGhostLight");
    }

    /// <summary>
    /// Reads the monster slot and then the slot of the source of the flash, each cast back from a
    /// packed uint to byte.
    /// </summary>
    protected static void InvokeCmdCmdMonsterFlashed(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdMonsterFlashed called on client.");
            return;
        }
        ((WhiteNoiseNetworkLogicBehaviour)obj).CmdMonsterFlashed((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Hash for CmdMonsterFlashed.
    /// </summary>
    private static int kCmdCmdMonsterFlashed;

    /// <summary>
    /// Reports that a monster was flashed and which slot caused it.
    /// </summary>
    public void CallCmdMonsterFlashed(byte monsterSlot, byte flashSourceSlot)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdMonsterFlashed called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdMonsterFlashed(monsterSlot, flashSourceSlot);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterFlashed);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        // The monster slot comes first. The reader treats the second packed value as the flash
        // source, so the argument order here must match.
        writer.WritePackedUInt32((uint)monsterSlot);
        writer.WritePackedUInt32((uint)flashSourceSlot);
        base.SendCommandInternal(writer, 0, "CmdMonsterFlashed");
    }

    /// <summary>
    /// Hash for CmdMonsterStartTeleport.
    /// </summary>
    private static int kCmdCmdMonsterStartTeleport;

    /// <summary>
    /// Asks the server to begin a monster teleport for the given reason. It carries no destination;
    /// the pose travels with CallCmdMonsterTeleport.
    /// </summary>
    public void CallCmdMonsterStartTeleport(byte monsterSlot, MonsterData.TeleportReason reason)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdMonsterStartTeleport called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdMonsterStartTeleport(monsterSlot, reason);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterStartTeleport);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)monsterSlot);
        // The enum is written as a plain int rather than packed, so its reader must read an int
        // here. Casting through int keeps the wire form tied to the underlying values, so renaming
        // members changes nothing but renumbering them does.
        writer.Write((int)reason);
        base.SendCommandInternal(writer, 0, "CmdMonsterStartTeleport");
    }

    /// <summary>
    /// Hash for CmdMonsterTeleport.
    /// </summary>
    private static int kCmdCmdMonsterTeleport;

    /// <summary>
    /// Moves the monster to the given pose, with the reason carried along.
    /// </summary>
    public void CallCmdMonsterTeleport(byte monsterSlot, Vector3 position, Quaternion rotation, MonsterData.TeleportReason reason)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdMonsterTeleport called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdMonsterTeleport(monsterSlot, position, rotation, reason);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterTeleport);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)monsterSlot);
        writer.Write(position);
        writer.Write(rotation);
        // Here the reason comes last, after the pose, while in CallCmdMonsterStartTeleport it
        // follows the slot directly. Each reader must follow its own layout.
        writer.Write((int)reason);
        base.SendCommandInternal(writer, 0, "CmdMonsterTeleport");
    }

    /// <summary>
    /// Hash for CmdMonsterTeleportSwitchPlaces.
    /// </summary>
    private static int kCmdCmdMonsterTeleportSwitchPlaces;

    /// <summary>
    /// Moves a monster and a survivor to new poses in a single command, so both moves reach the
    /// server in one message.
    /// </summary>
    public void CallCmdMonsterTeleportSwitchPlaces(byte monsterSlot, Vector3 position, Quaternion rotation, byte survivorSlot, Vector3 survivorPosition, Quaternion survivorRotation, MonsterData.TeleportReason reason)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdMonsterTeleportSwitchPlaces called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdMonsterTeleportSwitchPlaces(monsterSlot, position, rotation, survivorSlot, survivorPosition, survivorRotation, reason);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterTeleportSwitchPlaces);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        // Field order is monster slot, monster pose, survivor slot, survivor pose, then the
        // reason. The two slot-and-pose groups share a layout, so only their position tells
        // monster from survivor.
        writer.WritePackedUInt32((uint)monsterSlot);
        writer.Write(position);
        writer.Write(rotation);
        writer.WritePackedUInt32((uint)survivorSlot);
        writer.Write(survivorPosition);
        writer.Write(survivorRotation);
        writer.Write((int)reason);
        base.SendCommandInternal(writer, 0, "CmdMonsterTeleportSwitchPlaces");
    }

    /// <summary>
    /// Hash for CmdMonsterStartPlaceTotem.
    /// </summary>
    private static int kCmdCmdMonsterStartPlaceTotem;

    /// <summary>
    /// Starts a totem placement for the monster slot at the given totem index.
    /// </summary>
    public void CallCmdMonsterStartPlaceTotem(byte monsterSlot, int totemIndex)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdMonsterStartPlaceTotem called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdMonsterStartPlaceTotem(monsterSlot, totemIndex);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterStartPlaceTotem);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)monsterSlot);
        // The index is an int sent as a packed uint. A non-negative index stays as it is, while -1
        // would go out as 4294967295, and casting back to int on the reading side restores -1.
        writer.WritePackedUInt32((uint)totemIndex);
        base.SendCommandInternal(writer, 0, "CmdMonsterStartPlaceTotem");
    }

    /// <summary>
    /// Hash for CmdMonsterPlaceTotem.
    /// </summary>
    private static int kCmdCmdMonsterPlaceTotem;

    /// <summary>
    /// Same slot-and-index layout as CallCmdMonsterStartPlaceTotem. Only the hash distinguishes
    /// starting a placement from completing it.
    /// </summary>
    public void CallCmdMonsterPlaceTotem(byte monsterSlot, int totemIndex)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdMonsterPlaceTotem called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdMonsterPlaceTotem(monsterSlot, totemIndex);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterPlaceTotem);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)monsterSlot);
        writer.WritePackedUInt32((uint)totemIndex);
        base.SendCommandInternal(writer, 0, "CmdMonsterPlaceTotem");
    }

    /// <summary>
    /// Hash for CmdMonsterStartUsePower.
    /// </summary>
    private static int kCmdCmdMonsterStartUsePower;

    /// <summary>
    /// Starts using the power identified by index for the given monster slot.
    /// </summary>
    public void CallCmdMonsterStartUsePower(byte monsterSlot, MonsterPowerIndices index)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdMonsterStartUsePower called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdMonsterStartUsePower(monsterSlot, index);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterStartUsePower);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)monsterSlot);
        // The power index enum is sent as a plain int after the slot, in the same way as the
        // teleport reason.
        writer.Write((int)index);
        base.SendCommandInternal(writer, 0, "CmdMonsterStartUsePower");
    }

    /// <summary>
    /// Hash for CmdMonsterUsePower.
    /// </summary>
    private static int kCmdCmdMonsterUsePower;

    /// <summary>
    /// Same layout as CallCmdMonsterStartUsePower; the hash marks this as the follow-up step.
    /// </summary>
    public void CallCmdMonsterUsePower(byte monsterSlot, MonsterPowerIndices index)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdMonsterUsePower called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdMonsterUsePower(monsterSlot, index);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterUsePower);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)monsterSlot);
        writer.Write((int)index);
        base.SendCommandInternal(writer, 0, "CmdMonsterUsePower");
    }

    /// <summary>
    /// Hash for CmdMonsterStopInvisible.
    /// </summary>
    private static int kCmdCmdMonsterStopInvisible;

    /// <summary>
    /// Carries only the monster slot, so the payload after the net id is a single packed value.
    /// </summary>
    public void CallCmdMonsterStopInvisible(byte monsterSlot)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdMonsterStopInvisible called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdMonsterStopInvisible(monsterSlot);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterStopInvisible);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)monsterSlot);
        base.SendCommandInternal(writer, 0, "CmdMonsterStopInvisible");
    }

    /// <summary>
    /// Hash for CmdMonsterTrack.
    /// </summary>
    private static int kCmdCmdMonsterTrack;

    /// <summary>
    /// Sends the monster slot and the player slot it tracks.
    /// </summary>
    public void CallCmdMonsterTrack(byte monsterSlot, byte playerSlot)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdMonsterTrack called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdMonsterTrack(monsterSlot, playerSlot);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterTrack);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)monsterSlot);
        // The target player slot comes second, after the monster slot, both as packed values.
        writer.WritePackedUInt32((uint)playerSlot);
        base.SendCommandInternal(writer, 0, "CmdMonsterTrack");
    }

    /// <summary>
    /// Hash for CmdMonsterExplodeTotem.
    /// </summary>
    private static int kCmdCmdMonsterExplodeTotem;

    /// <summary>
    /// Explodes a totem and lists the slots it affected. The calling side decides that list and
    /// sends it as given.
    /// </summary>
    public void CallCmdMonsterExplodeTotem(byte monsterSlot, int totemIndex, byte[] affectedSlots)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdMonsterExplodeTotem called on server.");
            return;
        }
        if (this.isServer)
        {
            // On a host, CmdMonsterExplodeTotem receives the caller's own array object, so changes
            // made through either reference are visible to the other.
            this.CmdMonsterExplodeTotem(monsterSlot, totemIndex, affectedSlots);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterExplodeTotem);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)monsterSlot);
        writer.WritePackedUInt32((uint)totemIndex);
        // WriteBytesFull writes the length before the bytes, so the reader knows how many slot
        // bytes follow. The cast to byte[] changes nothing for an argument already of that type.
        writer.WriteBytesFull((byte[])affectedSlots);
        base.SendCommandInternal(writer, 0, "CmdMonsterExplodeTotem");
    }

    /// <summary>
    /// Hash for CmdMonsterSurge.
    /// </summary>
    private static int kCmdCmdMonsterSurge;

    /// <summary>
    /// Sends the monster slot and the array of slots the surge affected, with no totem index.
    /// </summary>
    public void CallCmdMonsterSurge(byte monsterSlot, byte[] affectedSlots)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdMonsterSurge called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdMonsterSurge(monsterSlot, affectedSlots);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterSurge);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)monsterSlot);
        // The slot array comes right after the monster slot and is length-prefixed like the one in
        // CallCmdMonsterExplodeTotem.
        writer.WriteBytesFull((byte[])affectedSlots);
        base.SendCommandInternal(writer, 0, "CmdMonsterSurge");
    }

    /// <summary>
    /// Hash for CmdGhostStartDisableTotem.
    /// </summary>
    private static int kCmdCmdGhostStartDisableTotem;

    /// <summary>
    /// Starts disabling a totem. The first value is a survivor slot, where the placement commands
    /// send a monster slot.
    /// </summary>
    public void CallCmdGhostStartDisableTotem(byte survivorSlot, int totemIndex)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdGhostStartDisableTotem called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdGhostStartDisableTotem(survivorSlot, totemIndex);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdGhostStartDisableTotem);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        // Survivor slot, then totem index, both packed; a negative index follows the same uint
        // round trip as the totem placement commands.
        writer.WritePackedUInt32((uint)survivorSlot);
        writer.WritePackedUInt32((uint)totemIndex);
        base.SendCommandInternal(writer, 0, "CmdGhostStartDisableTotem");
    }

    /// <summary>
    /// Hash for CmdGhostDisableTotem.
    /// </summary>
    private static int kCmdCmdGhostDisableTotem;

    /// <summary>
    /// Same slot-and-index layout as CallCmdGhostStartDisableTotem, told apart by the hash.
    /// </summary>
    public void CallCmdGhostDisableTotem(byte survivorSlot, int totemIndex)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdGhostDisableTotem called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdGhostDisableTotem(survivorSlot, totemIndex);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdGhostDisableTotem);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)survivorSlot);
        writer.WritePackedUInt32((uint)totemIndex);
        base.SendCommandInternal(writer, 0, "CmdGhostDisableTotem");
    }

    /// <summary>
    /// Hash for CmdRemoveDecoy.
    /// </summary>
    private static int kCmdCmdRemoveDecoy;

    /// <summary>
    /// Removes the decoy at decoyIndex on behalf of the survivor slot. The removal commands for
    /// cairn, spikes, scarecrow, EMP and mandrake below use the same two-field layout.
    /// </summary>
    public void CallCmdRemoveDecoy(byte survivorSlot, int decoyIndex)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdRemoveDecoy called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdRemoveDecoy(survivorSlot, decoyIndex);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdRemoveDecoy);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)survivorSlot);
        writer.WritePackedUInt32((uint)decoyIndex);
        base.SendCommandInternal(writer, 0, "CmdRemoveDecoy");
    }

    /// <summary>
    /// Hash for CmdRemoveCairn.
    /// </summary>
    private static int kCmdCmdRemoveCairn;

    /// <summary>
    /// Survivor slot, then cairn index, as packed values.
    /// </summary>
    public void CallCmdRemoveCairn(byte survivorSlot, int cairnIndex)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdRemoveCairn called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdRemoveCairn(survivorSlot, cairnIndex);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdRemoveCairn);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)survivorSlot);
        writer.WritePackedUInt32((uint)cairnIndex);
        base.SendCommandInternal(writer, 0, "CmdRemoveCairn");
    }

    /// <summary>
    /// Hash for CmdRemoveSpikes.
    /// </summary>
    private static int kCmdCmdRemoveSpikes;

    /// <summary>
    /// Survivor slot, then spikes index, as packed values.
    /// </summary>
    public void CallCmdRemoveSpikes(byte survivorSlot, int spikesIndex)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdRemoveSpikes called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdRemoveSpikes(survivorSlot, spikesIndex);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdRemoveSpikes);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)survivorSlot);
        writer.WritePackedUInt32((uint)spikesIndex);
        base.SendCommandInternal(writer, 0, "CmdRemoveSpikes");
    }

    /// <summary>
    /// Hash for CmdRemoveScarecrow.
    /// </summary>
    private static int kCmdCmdRemoveScarecrow;

    /// <summary>
    /// Survivor slot, then scarecrow index, as packed values.
    /// </summary>
    public void CallCmdRemoveScarecrow(byte survivorSlot, int scarecrowIndex)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdRemoveScarecrow called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdRemoveScarecrow(survivorSlot, scarecrowIndex);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdRemoveScarecrow);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)survivorSlot);
        writer.WritePackedUInt32((uint)scarecrowIndex);
        base.SendCommandInternal(writer, 0, "CmdRemoveScarecrow");
    }

    /// <summary>
    /// Hash for CmdRemoveEMP.
    /// </summary>
    private static int kCmdCmdRemoveEMP;

    /// <summary>
    /// Survivor slot, then EMP index, as packed values.
    /// </summary>
    public void CallCmdRemoveEMP(byte survivorSlot, int empIndex)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdRemoveEMP called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdRemoveEMP(survivorSlot, empIndex);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdRemoveEMP);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)survivorSlot);
        writer.WritePackedUInt32((uint)empIndex);
        base.SendCommandInternal(writer, 0, "CmdRemoveEMP");
    }

    /// <summary>
    /// Hash for CmdRemoveMandrake.
    /// </summary>
    private static int kCmdCmdRemoveMandrake;

    /// <summary>
    /// Survivor slot, then mandrake index, as packed values.
    /// </summary>
    public void CallCmdRemoveMandrake(byte survivorSlot, int mandrakeIndex)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdRemoveMandrake called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdRemoveMandrake(survivorSlot, mandrakeIndex);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdRemoveMandrake);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)survivorSlot);
        writer.WritePackedUInt32((uint)mandrakeIndex);
        base.SendCommandInternal(writer, 0, "CmdRemoveMandrake");
    }

    /// <summary>
    /// Hash for CmdRemoveBait.
    /// </summary>
    private static int kCmdCmdRemoveBait;

    /// <summary>
    /// Uses the same slot-and-index layout as the survivor removals, but the first value is a
    /// monster slot.
    /// </summary>
    public void CallCmdRemoveBait(byte monsterSlot, int baitIndex)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdRemoveBait called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdRemoveBait(monsterSlot, baitIndex);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdRemoveBait);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)monsterSlot);
        writer.WritePackedUInt32((uint)baitIndex);
        base.SendCommandInternal(writer, 0, "CmdRemoveBait");
    }

    /// <summary>
    /// Hash for CmdRemoveBeacon.
    /// </summary>
    private static int kCmdCmdRemoveBeacon;

    /// <summary>
    /// Carries only the monster slot and no beacon index, so the payload is a single packed value.
    /// </summary>
    public void CallCmdRemoveBeacon(byte monsterSlot)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdRemoveBeacon called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdRemoveBeacon(monsterSlot);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdRemoveBeacon);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)monsterSlot);
        base.SendCommandInternal(writer, 0, "CmdRemoveBeacon");
    }

    /// <summary>
    /// Hash for CmdTriggerEMP.
    /// </summary>
    private static int kCmdCmdTriggerEMP;

    /// <summary>
    /// Triggers the EMP at empIndex for the survivor slot and sends the slots it reached.
    /// </summary>
    public void CallCmdTriggerEMP(byte survivorSlot, int empIndex, byte[] slots)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdTriggerEMP called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdTriggerEMP(survivorSlot, empIndex, slots);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdTriggerEMP);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)survivorSlot);
        writer.WritePackedUInt32((uint)empIndex);
        // Slots are written without the redundant cast used elsewhere; the bytes on the wire are
        // the same length-prefixed array.
        writer.WriteBytesFull(slots);
        base.SendCommandInternal(writer, 0, "CmdTriggerEMP");
    }

    /// <summary>
    /// Hash for CmdTriggerMandrake.
    /// </summary>
    private static int kCmdCmdTriggerMandrake;

    /// <summary>
    /// Survivor slot, then mandrake index. No affected slots are sent here; those travel with
    /// CallCmdExplodeMandrake.
    /// </summary>
    public void CallCmdTriggerMandrake(byte survivorSlot, int mandrakeIndex)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdTriggerMandrake called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdTriggerMandrake(survivorSlot, mandrakeIndex);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdTriggerMandrake);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)survivorSlot);
        writer.WritePackedUInt32((uint)mandrakeIndex);
        base.SendCommandInternal(writer, 0, "CmdTriggerMandrake");
    }

    /// <summary>
    /// Hash for CmdExplodeMandrake.
    /// </summary>
    private static int kCmdCmdExplodeMandrake;

    /// <summary>
    /// Explodes a mandrake and lists the slots it hit. No caller slot is sent, so the index is the
    /// first payload field after the net id.
    /// </summary>
    public void CallCmdExplodeMandrake(int mandrakeIndex, byte[] slots)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdExplodeMandrake called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdExplodeMandrake(mandrakeIndex, slots);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdExplodeMandrake);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        // The index is written as a packed uint, followed by the length-prefixed slot array.
        writer.WritePackedUInt32((uint)mandrakeIndex);
        writer.WriteBytesFull((byte[])slots);
        base.SendCommandInternal(writer, 0, "CmdExplodeMandrake");
    }

    /// <summary>
    /// Hash for CmdTriggerSpikes.
    /// </summary>
    private static int kCmdCmdTriggerSpikes;

    /// <summary>
    /// Survivor slot, then spikes index; no affected slots are sent.
    /// </summary>
    public void CallCmdTriggerSpikes(byte survivorSlot, int spikesIndex)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdTriggerSpikes called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdTriggerSpikes(survivorSlot, spikesIndex);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdTriggerSpikes);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)survivorSlot);
        writer.WritePackedUInt32((uint)spikesIndex);
        base.SendCommandInternal(writer, 0, "CmdTriggerSpikes");
    }

    /// <summary>
    /// Hash for CmdTriggerScarecrow.
    /// </summary>
    private static int kCmdCmdTriggerScarecrow;

    /// <summary>
    /// Survivor slot, scarecrow index and the affected slots, the same three-field layout as
    /// CallCmdTriggerEMP.
    /// </summary>
    public void CallCmdTriggerScarecrow(byte survivorSlot, int scarecrowIndex, byte[] slots)
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogError((object)"Command function CmdTriggerScarecrow called on server.");
            return;
        }
        if (this.isServer)
        {
            this.CmdTriggerScarecrow(survivorSlot, scarecrowIndex, slots);
            return;
        }
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdTriggerScarecrow);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)survivorSlot);
        writer.WritePackedUInt32((uint)scarecrowIndex);
        // The slot array goes last with its length prefix, so a reader takes the two packed values
        // before it.
        writer.WriteBytesFull((byte[])slots);
        base.SendCommandInternal(writer, 0, "CmdTriggerScarecrow");
    }
}
