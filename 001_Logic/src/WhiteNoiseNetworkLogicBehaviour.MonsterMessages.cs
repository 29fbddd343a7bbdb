/*
 * Relays monster and survivor game events between host and clients, one chain of methods per
 * event. Each public Send method turns controllers and objects into byte slots and integer
 * indices. On the host it applies the event through the matching underscore method and then passes
 * the same values to CallRpc; on a client it passes them to CallCmd only. The Command handler
 * repeats the host path, and the ClientRpc handler returns early on the host so the event is
 * applied there once. Each underscore method resolves slots and indices back through
 * StageScript.Instance and acts only on a remote character whose slot matches.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;

public partial class WhiteNoiseNetworkLogicBehaviour : NetworkBehaviour
{
    /// <summary>
    /// The host returns early, so only non-host clients forward the ghost light drop to the shared
    /// handler.
    /// </summary>
    [ClientRpc]
    void RpcSurvivorDropGhostLight(byte playerSlot, Vector3 position, Quaternion rotation)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcSurvivorDropGhostLight(playerSlot, position, rotation);
    }

    /// <summary>
    /// Applies a ghost light drop on this machine. It needs a running stage, a survivor in the
    /// given slot, and that survivor being remote; if any check fails, the call ends with no
    /// effect. Position and rotation are passed through unchanged.
    /// </summary>
    void _RpcSurvivorDropGhostLight(byte playerSlot, Vector3 position, Quaternion rotation)
    {
        Debug.Log("RpcSurvivorDropGhostLight " + playerSlot);
        if (!BaseStageScript.HasInstance) { return; }
        SurvivorController survivor = StageScript.Instance.GetSurvivorFromSlot(playerSlot);
        if (survivor == null) { return; }
        if (!survivor.IsRemote) { return; }
        survivor.DropGhostLight(position, rotation);
    }


    /// <summary>
    /// Entry point for a monster being flashed. The flash source is optional: a null mainSource is
    /// sent as slot 255, so the byte-only message can still carry "no source". The host applies the
    /// event and relays it; a client only calls CallCmdMonsterFlashed and leaves applying and
    /// relaying to the server.
    /// </summary>
    public void SendMonsterFlashed(MonsterController monster, SurvivorController mainSource)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            // The host applies the event itself before relaying it, because RpcMonsterFlashed
            // returns early on the host and would not apply it there.
            _RpcMonsterFlashed(monster.PlayerSlot, mainSource != null ? mainSource.PlayerSlot : (byte)255);
            CallRpcMonsterFlashed(monster.PlayerSlot, mainSource != null ? mainSource.PlayerSlot : (byte)255);
        }
        else
        {
            CallCmdMonsterFlashed(monster.PlayerSlot, mainSource != null ? mainSource.PlayerSlot : (byte)255);
        }
    }

    /// <summary>
    /// Runs on the server for a client's request and follows the same two steps as the host path of
    /// SendMonsterFlashed: apply locally, then relay.
    /// </summary>
    [Command]
    void CmdMonsterFlashed(byte monsterSlot, byte flashSourceSlot)
    {
        Debug.Log("CmdMonsterFlashed " + monsterSlot + "," + flashSourceSlot);
        _RpcMonsterFlashed(monsterSlot, flashSourceSlot);
        CallRpcMonsterFlashed(monsterSlot, flashSourceSlot);
    }

    /// <summary>
    /// Returning on the host prevents a second application of an event the host already ran in
    /// SendMonsterFlashed or CmdMonsterFlashed.
    /// </summary>
    [ClientRpc]
    void RpcMonsterFlashed(byte monsterSlot, byte flashSourceSlot)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcMonsterFlashed(monsterSlot, flashSourceSlot);
    }

    /// <summary>
    /// Shared handler for the host path, the command and the client RPC. It drops the event when no
    /// stage exists, when the stage's Monster has a different slot, or when that monster is not
    /// remote.
    /// </summary>
    void _RpcMonsterFlashed(byte monsterSlot, byte flashSourceSlot)
    {
        Debug.Log("RpcMonsterFlashed " + monsterSlot + "," + flashSourceSlot);
        if (!BaseStageScript.HasInstance) { return; }
        // StageScript.Instance.Monster is the only monster consulted, so a message naming any
        // other slot is ignored.
        MonsterController monster = StageScript.Instance.Monster;
        if (monster.PlayerSlot != monsterSlot) { return; }
        if (!monster.IsRemote) { return; }

        // Slot 255 from a null source is looked up like any other slot, and Flashed receives
        // whatever GetSurvivorFromSlot returns for it. Example: a monster in slot 4 flashed with
        // no survivor arrives here as (4, 255).
        SurvivorController flashSource = StageScript.Instance.GetSurvivorFromSlot(flashSourceSlot);
        monster.Flashed(flashSource);
    }


    /// <summary>
    /// Announces the start of a monster teleport and its reason; the enum value reaches every
    /// handler unchanged. The host/client split is the same as in SendMonsterFlashed.
    /// </summary>
    public void SendMonsterStartTeleport(MonsterController monster, MonsterData.TeleportReason reason)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcMonsterStartTeleport(monster.PlayerSlot, reason);
            CallRpcMonsterStartTeleport(monster.PlayerSlot, reason);
        }
        else
        {
            CallCmdMonsterStartTeleport(monster.PlayerSlot, reason);
        }
    }

    [Command]
    void CmdMonsterStartTeleport(byte monsterSlot, MonsterData.TeleportReason reason)
    {
        Debug.Log("CmdMonsterStartTeleport " + monsterSlot);
        _RpcMonsterStartTeleport(monsterSlot, reason);
        CallRpcMonsterStartTeleport(monsterSlot, reason);
    }

    [ClientRpc]
    void RpcMonsterStartTeleport(byte monsterSlot, MonsterData.TeleportReason reason)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcMonsterStartTeleport(monsterSlot, reason);
    }

    /// <summary>
    /// Calls StartedTeleport on the remote monster only. The position change itself travels
    /// separately, through SendMonsterTeleport.
    /// </summary>
    void _RpcMonsterStartTeleport(byte monsterSlot, MonsterData.TeleportReason reason)
    {
        Debug.Log("RpcMonsterStartTeleport " + monsterSlot);
        if (!BaseStageScript.HasInstance) { return; }
        MonsterController monster = StageScript.Instance.Monster;
        if (monster.PlayerSlot != monsterSlot) { return; }
        if (!monster.IsRemote) { return; }
        monster.StartedTeleport(reason);
    }


    /// <summary>
    /// Carries the target position and rotation along with the reason. Receivers apply them through
    /// Teleported as sent, without recomputing them.
    /// </summary>
    public void SendMonsterTeleport(MonsterController monster, Vector3 position, Quaternion rotation, MonsterData.TeleportReason reason)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcMonsterTeleport(monster.PlayerSlot, position, rotation, reason);
            CallRpcMonsterTeleport(monster.PlayerSlot, position, rotation, reason);
        }
        else
        {
            CallCmdMonsterTeleport(monster.PlayerSlot, position, rotation, reason);
        }
    }

    [Command]
    void CmdMonsterTeleport(byte monsterSlot, Vector3 position, Quaternion rotation, MonsterData.TeleportReason reason)
    {
        Debug.Log("CmdMonsterTeleport " + monsterSlot + "," + position);
        _RpcMonsterTeleport(monsterSlot, position, rotation, reason);
        CallRpcMonsterTeleport(monsterSlot, position, rotation, reason);
    }

    [ClientRpc]
    void RpcMonsterTeleport(byte monsterSlot, Vector3 position, Quaternion rotation, MonsterData.TeleportReason reason)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcMonsterTeleport(monsterSlot, position, rotation, reason);
    }

    void _RpcMonsterTeleport(byte monsterSlot, Vector3 position, Quaternion rotation, MonsterData.TeleportReason reason)
    {
        Debug.Log("RpcMonsterTeleport " + monsterSlot + "," + position);
        if (!BaseStageScript.HasInstance) { return; }
        MonsterController monster = StageScript.Instance.Monster;
        if (monster.PlayerSlot != monsterSlot) { return; }
        if (!monster.IsRemote) { return; }
        monster.Teleported(position, rotation, reason);
    }

    /// <summary>
    /// A teleport that also moves one survivor. Both the monster's and the survivor's target
    /// transforms travel in one message, and sc is dereferenced for its PlayerSlot on both paths.
    /// </summary>
    public void SendMonsterTeleportSwitchPlaces(MonsterController monster, Vector3 position, Quaternion rotation, SurvivorController sc, Vector3 survivorPosition, Quaternion survivorRotation, MonsterData.TeleportReason reason)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcMonsterTeleportSwitchPlaces(monster.PlayerSlot, position, rotation, sc.PlayerSlot, survivorPosition, survivorRotation, reason);
            CallRpcMonsterTeleportSwitchPlaces(monster.PlayerSlot, position, rotation, sc.PlayerSlot, survivorPosition, survivorRotation, reason);
        }
        else
        {
            CallCmdMonsterTeleportSwitchPlaces(monster.PlayerSlot, position, rotation, sc.PlayerSlot, survivorPosition, survivorRotation, reason);
        }
    }

    [Command]
    void CmdMonsterTeleportSwitchPlaces(byte monsterSlot, Vector3 position, Quaternion rotation, byte survivorSlot, Vector3 survivorPosition, Quaternion survivorRotation, MonsterData.TeleportReason reason)
    {
        Debug.Log("CmdMonsterTeleportSwitchPlaces " + monsterSlot + "," + position);
        _RpcMonsterTeleportSwitchPlaces(monsterSlot, position, rotation, survivorSlot, survivorPosition, survivorRotation, reason);
        CallRpcMonsterTeleportSwitchPlaces(monsterSlot, position, rotation, survivorSlot, survivorPosition, survivorRotation, reason);
    }

    [ClientRpc]
    void RpcMonsterTeleportSwitchPlaces(byte monsterSlot, Vector3 position, Quaternion rotation, byte survivorSlot, Vector3 survivorPosition, Quaternion survivorRotation, MonsterData.TeleportReason reason)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcMonsterTeleportSwitchPlaces(monsterSlot, position, rotation, survivorSlot, survivorPosition, survivorRotation, reason);
    }

    /// <summary>
    /// The checks cover only the monster. The survivor slot is resolved after they pass.
    /// </summary>
    void _RpcMonsterTeleportSwitchPlaces(byte monsterSlot, Vector3 position, Quaternion rotation, byte survivorSlot, Vector3 survivorPosition, Quaternion survivorRotation, MonsterData.TeleportReason reason)
    {
        Debug.Log("RpcMonsterTeleportSwitchPlaces " + monsterSlot + "," + position);
        if (!BaseStageScript.HasInstance) { return; }
        MonsterController monster = StageScript.Instance.Monster;
        if (monster.PlayerSlot != monsterSlot) { return; }
        if (!monster.IsRemote) { return; }

        SurvivorController sc = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
        // The monster is moved first; then the survivor is placed at its own target transform.
        monster.Teleported(position, rotation, reason);
        sc.SwitchPlacesTeleported(survivorPosition, survivorRotation);
    }


    /// <summary>
    /// A totem spawn point travels as its integer Index, so the message carries no object
    /// reference. Each receiver resolves the index back with GetTotemSpawn.
    /// </summary>
    public void SendMonsterStartPlaceTotem(MonsterController monster, TotemSpawn spawn)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcMonsterStartPlaceTotem(monster.PlayerSlot, spawn.Index);
            CallRpcMonsterStartPlaceTotem(monster.PlayerSlot, spawn.Index);
        }
        else
        {
            CallCmdMonsterStartPlaceTotem(monster.PlayerSlot, spawn.Index);
        }
    }

    /// <summary>
    /// The totem index is an int, while character slots are bytes.
    /// </summary>
    [Command]
    void CmdMonsterStartPlaceTotem(byte monsterSlot, int totemIndex)
    {
        Debug.Log("CmdMonsterStartPlaceTotem " + monsterSlot + " " + totemIndex);
        _RpcMonsterStartPlaceTotem(monsterSlot, totemIndex);
        CallRpcMonsterStartPlaceTotem(monsterSlot, totemIndex);
    }

    [ClientRpc]
    void RpcMonsterStartPlaceTotem(byte monsterSlot, int totemIndex)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcMonsterStartPlaceTotem(monsterSlot, totemIndex);
    }

    /// <summary>
    /// A TotemSpawn is resolved from the index only after the monster checks pass.
    /// </summary>
    void _RpcMonsterStartPlaceTotem(byte monsterSlot, int totemIndex)
    {
        Debug.Log("RpcMonsterStartPlaceTotem " + monsterSlot);
        if (!BaseStageScript.HasInstance) { return; }
        MonsterController monster = StageScript.Instance.Monster;
        if (monster.PlayerSlot != monsterSlot) { return; }
        if (!monster.IsRemote) { return; }

        TotemSpawn spawn = StageScript.Instance.GetTotemSpawn(totemIndex);
        monster.StartedPlaceTotem(spawn);
    }


    /// <summary>
    /// Completes a totem placement begun with SendMonsterStartPlaceTotem. Only the spawn's Index is
    /// sent.
    /// </summary>
    public void SendMonsterPlaceTotem(MonsterController monster, TotemSpawn totemSpawn)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcMonsterPlaceTotem(monster.PlayerSlot, totemSpawn.Index);
            CallRpcMonsterPlaceTotem(monster.PlayerSlot, totemSpawn.Index);

        }
        else
        {
            CallCmdMonsterPlaceTotem(monster.PlayerSlot, totemSpawn.Index);
        }
    }

    [Command]
    void CmdMonsterPlaceTotem(byte monsterSlot, int totemIndex)
    {
        Debug.Log("CmdMonsterPlaceTotem " + monsterSlot + "," + totemIndex);
        _RpcMonsterPlaceTotem(monsterSlot, totemIndex);
        CallRpcMonsterPlaceTotem(monsterSlot, totemIndex);
    }

    [ClientRpc]
    void RpcMonsterPlaceTotem(byte monsterSlot, int totemIndex)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcMonsterPlaceTotem(monsterSlot, totemIndex);
    }

    void _RpcMonsterPlaceTotem(byte monsterSlot, int totemIndex)
    {
        Debug.Log("RpcMonsterPlaceTotem " + monsterSlot + "," + totemIndex);
        if (!BaseStageScript.HasInstance) { return; }
        MonsterController monster = StageScript.Instance.Monster;
        if (monster.PlayerSlot != monsterSlot) { return; }
        if (!monster.IsRemote) { return; }

        // Unlike the start message, the raw index goes straight to PlacedTotem; no TotemSpawn is
        // resolved here.
        monster.PlacedTotem(totemIndex);

    }


    /// <summary>
    /// Power use is split into a start message and a completion message (SendMonsterUsePower). Each
    /// carries the MonsterPowerIndices value unchanged.
    /// </summary>
    public void SendMonsterStartUsePower(MonsterController monster, MonsterPowerIndices index)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcMonsterStartUsePower(monster.PlayerSlot, index);
            CallRpcMonsterStartUsePower(monster.PlayerSlot, index);
        }
        else
        {
            CallCmdMonsterStartUsePower(monster.PlayerSlot, index);
        }
    }

    /// <summary>
    /// Server handler with the same apply-then-relay order as the others, but without a log line.
    /// </summary>
    [Command]
    void CmdMonsterStartUsePower(byte monsterSlot, MonsterPowerIndices index)
    {
        _RpcMonsterStartUsePower(monsterSlot, index);
        CallRpcMonsterStartUsePower(monsterSlot, index);
    }

    [ClientRpc]
    void RpcMonsterStartUsePower(byte monsterSlot, MonsterPowerIndices index)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcMonsterStartUsePower(monsterSlot, index);
    }

    void _RpcMonsterStartUsePower(byte monsterSlot, MonsterPowerIndices index)
    {
        if (!BaseStageScript.HasInstance) { return; }
        MonsterController monster = StageScript.Instance.Monster;
        if (monster.PlayerSlot != monsterSlot) { return; }
        if (!monster.IsRemote) { return; }

        monster.StartedUsePower(index);
    }


    /// <summary>
    /// Second half of the power pair begun by SendMonsterStartUsePower. Receivers apply it through
    /// UsedPower.
    /// </summary>
    public void SendMonsterUsePower(MonsterController monster, MonsterPowerIndices index)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcMonsterUsePower(monster.PlayerSlot, index);
            CallRpcMonsterUsePower(monster.PlayerSlot, index);

        }
        else
        {
            CallCmdMonsterUsePower(monster.PlayerSlot, index);
        }
    }

    [Command]
    void CmdMonsterUsePower(byte monsterSlot, MonsterPowerIndices index)
    {
        Debug.Log("CmdMonsterUsePower " + monsterSlot + " " + index);
        _RpcMonsterUsePower(monsterSlot, index);
        CallRpcMonsterUsePower(monsterSlot, index);
    }

    [ClientRpc]
    void RpcMonsterUsePower(byte monsterSlot, MonsterPowerIndices index)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcMonsterUsePower(monsterSlot, index);
    }

    void _RpcMonsterUsePower(byte monsterSlot, MonsterPowerIndices index)
    {
        Debug.Log("RpcMonsterUsePower " + monsterSlot + " " + index);
        if (!BaseStageScript.HasInstance) { return; }
        MonsterController monster = StageScript.Instance.Monster;
        if (monster.PlayerSlot != monsterSlot) { return; }
        if (!monster.IsRemote) { return; }

        monster.UsedPower(index);
    }


    /// <summary>
    /// Carries only the monster slot. Receivers call StopInvisible on the matching remote monster.
    /// </summary>
    public void SendMonsterStopInvisible(MonsterController monster)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcMonsterStopInvisible(monster.PlayerSlot);
            CallRpcMonsterStopInvisible(monster.PlayerSlot);
        }
        else
        {
            CallCmdMonsterStopInvisible(monster.PlayerSlot);
        }
    }

    [Command]
    void CmdMonsterStopInvisible(byte monsterSlot)
    {
        Debug.Log("CmdMonsterStopInvisible " + monsterSlot);
        _RpcMonsterStopInvisible(monsterSlot);
        CallRpcMonsterStopInvisible(monsterSlot);
    }

    [ClientRpc]
    void RpcMonsterStopInvisible(byte monsterSlot)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcMonsterStopInvisible(monsterSlot);
    }

    void _RpcMonsterStopInvisible(byte monsterSlot)
    {
        Debug.Log("RpcMonsterStopInvisible " + monsterSlot);
        if (!BaseStageScript.HasInstance) { return; }
        MonsterController monster = StageScript.Instance.Monster;
        if (monster.PlayerSlot != monsterSlot) { return; }
        if (!monster.IsRemote) { return; }

        monster.StopInvisible();
    }


    /// <summary>
    /// Tracking names a survivor. The survivor's slot is sent, and each receiver resolves it back.
    /// </summary>
    public void SendMonsterTrack(MonsterController monster, SurvivorController survivor)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcMonsterTrack(monster.PlayerSlot, survivor.PlayerSlot);
            CallRpcMonsterTrack(monster.PlayerSlot, survivor.PlayerSlot);
        }
        else
        {
            CallCmdMonsterTrack(monster.PlayerSlot, survivor.PlayerSlot);
        }
    }

    [Command]
    void CmdMonsterTrack(byte monsterSlot, byte playerSlot)
    {
        Debug.Log("CmdMonsterTrack " + monsterSlot + " " + playerSlot);
        _RpcMonsterTrack(monsterSlot, playerSlot);
        CallRpcMonsterTrack(monsterSlot, playerSlot);
    }

    [ClientRpc]
    void RpcMonsterTrack(byte monsterSlot, byte playerSlot)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcMonsterTrack(monsterSlot, playerSlot);
    }

    /// <summary>
    /// Looks up the survivor before the monster checks, but acts only if the monster matches and is
    /// remote and the survivor was found. Tracked receives the survivor's Data, not the controller.
    /// </summary>
    void _RpcMonsterTrack(byte monsterSlot, byte playerSlot)
    {
        Debug.Log("RpcMonsterTrack " + monsterSlot + " " + playerSlot);
        if (!BaseStageScript.HasInstance) { return; }
        MonsterController monster = StageScript.Instance.Monster;
        SurvivorController survivor = StageScript.Instance.GetSurvivorFromSlot(playerSlot);
        if (monster.PlayerSlot != monsterSlot) { return; }
        if (!monster.IsRemote) { return; }
        if (survivor == null) { return; }

        monster.Tracked(survivor.Data);
    }

    /// <summary>
    /// Converts the affected survivors into a byte array of their slots, one entry each, in the
    /// same order. Example: survivors in slots 0, 2 and 3 become {0, 2, 3}; an empty list becomes
    /// an empty array.
    /// </summary>
    public void SendMonsterExplodeTotem(MonsterController monster, Totem totem, List<SurvivorController> affected)
    {
        byte[] affectedSlots = new byte[affected.Count];
        for (int i = 0; i < affected.Count; i++)
        {
            affectedSlots[i] = affected[i].PlayerSlot;
        }

        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcMonsterExplodeTotem(monster.PlayerSlot, totem.Index, affectedSlots);
            CallRpcMonsterExplodeTotem(monster.PlayerSlot, totem.Index, affectedSlots);
        }
        else
        {
            CallCmdMonsterExplodeTotem(monster.PlayerSlot, totem.Index, affectedSlots);
        }
    }

    /// <summary>
    /// The slot array is passed on to the local handler and the relay as received; the server does
    /// not filter it.
    /// </summary>
    [Command]
    void CmdMonsterExplodeTotem(byte monsterSlot, int totemIndex, byte[] affectedSlots)
    {
        Debug.Log("CmdMonsterExplodeTotem " + monsterSlot);
        _RpcMonsterExplodeTotem(monsterSlot, totemIndex, affectedSlots);
        CallRpcMonsterExplodeTotem(monsterSlot, totemIndex, affectedSlots);
    }

    [ClientRpc]
    void RpcMonsterExplodeTotem(byte monsterSlot, int totemIndex, byte[] affectedSlots)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcMonsterExplodeTotem(monsterSlot, totemIndex, affectedSlots);
    }

    /// <summary>
    /// The totem is resolved first, and a missing totem ends the call before the monster checks
    /// run.
    /// </summary>
    void _RpcMonsterExplodeTotem(byte monsterSlot, int totemIndex, byte[] slots)
    {
        Debug.Log("RpcMonsterExplodeTotem " + monsterSlot);
        if (!BaseStageScript.HasInstance) { return; }
        MonsterController monster = StageScript.Instance.Monster;
        Totem totem = StageScript.Instance.GetTotem(totemIndex);
        if (totem == null) { return; }
        if (monster.PlayerSlot != monsterSlot) { return; }
        if (!monster.IsRemote) { return; }

        // A null slot array and an empty one both end up as an empty survivor list, so
        // TotemExploded always receives a non-null list.
        if (slots != null)
        {
            List<SurvivorController> survivors = new List<SurvivorController>(slots.Length);
            // Slots that no longer resolve to a survivor are skipped, so the list can be shorter
            // than the array. Example: {0, 2, 3} with slot 2 unresolved gives two survivors, in
            // the order 0, 3.
            for (int i = 0; i < slots.Length; i++)
            {
                SurvivorController sc = StageScript.Instance.GetSurvivorFromSlot(slots[i]);
                if (sc != null)
                {
                    survivors.Add(sc);
                }
            }
            monster.TotemExploded(totem, survivors);
        }
        else
        {
            monster.TotemExploded(totem, new List<SurvivorController>());
        }
    }

    /// <summary>
    /// Packs the affected survivors into a slot array the same way as SendMonsterExplodeTotem, but
    /// without a totem. The caller decides the affected set; receivers only replay it.
    /// </summary>
    public void SendMonsterSurge(MonsterController monster, List<SurvivorController> affected)
    {
        byte[] affectedSlots = new byte[affected.Count];
        for (int i = 0; i < affected.Count; i++)
        {
            affectedSlots[i] = affected[i].PlayerSlot;
        }

        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcMonsterSurge(monster.PlayerSlot, affectedSlots);
            CallRpcMonsterSurge(monster.PlayerSlot, affectedSlots);
        }
        else
        {
            CallCmdMonsterSurge(monster.PlayerSlot, affectedSlots);
        }
    }

    [Command]
    void CmdMonsterSurge(byte monsterSlot, byte[] affectedSlots)
    {
        Debug.Log("CmdMonsterSurge " + monsterSlot);

        _RpcMonsterSurge(monsterSlot, affectedSlots);
        CallRpcMonsterSurge(monsterSlot, affectedSlots);
    }

    [ClientRpc]
    void RpcMonsterSurge(byte monsterSlot, byte[] affectedSlots)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcMonsterSurge(monsterSlot, affectedSlots);
    }

    /// <summary>
    /// Rebuilds the affected list the same way as _RpcMonsterExplodeTotem: unresolved slots are
    /// dropped, and a null array becomes an empty list before Surge is called.
    /// </summary>
    void _RpcMonsterSurge(byte monsterSlot, byte[] slots)
    {
        Debug.Log("RpcMonsterExplodeTotem " + monsterSlot);
        if (!BaseStageScript.HasInstance) { return; }
        MonsterController monster = StageScript.Instance.Monster;
        if (monster.PlayerSlot != monsterSlot) { return; }
        if (!monster.IsRemote) { return; }

        if (slots != null)
        {
            List<SurvivorController> survivors = new List<SurvivorController>(slots.Length);
            for (int i = 0; i < slots.Length; i++)
            {
                SurvivorController sc = StageScript.Instance.GetSurvivorFromSlot(slots[i]);
                if (sc != null)
                {
                    survivors.Add(sc);
                }

            }
            monster.Surge(survivors);
        }
        else
        {
            monster.Surge(new List<SurvivorController>());
        }
    }

    /// <summary>
    /// Survivor-side event. The survivor's slot and the totem's Index are sent, and receivers look
    /// both up again.
    /// </summary>
    public void SendGhostStartDisableTotem(SurvivorController survivor, Totem totem)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcGhostStartDisableTotem(survivor.PlayerSlot, totem.Index);
            CallRpcGhostStartDisableTotem(survivor.PlayerSlot, totem.Index);
        }
        else
        {
            CallCmdGhostStartDisableTotem(survivor.PlayerSlot, totem.Index);
        }
    }

    [Command]
    void CmdGhostStartDisableTotem(byte survivorSlot, int totemIndex)
    {
        Debug.Log("CmdGhostStartDisableTotem " + survivorSlot + "," + totemIndex);
        _RpcGhostStartDisableTotem(survivorSlot, totemIndex);
        CallRpcGhostStartDisableTotem(survivorSlot, totemIndex);
    }

    [ClientRpc]
    void RpcGhostStartDisableTotem(byte survivorSlot, int totemIndex)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcGhostStartDisableTotem(survivorSlot, totemIndex);
    }

    /// <summary>
    /// The guard differs from the monster handlers: the survivor is found by slot, its own
    /// PlayerSlot is compared with the received one, and then the remote check runs. The totem is
    /// fetched only after these checks and passed to StartedDisableTotem as returned.
    /// </summary>
    void _RpcGhostStartDisableTotem(byte survivorSlot, int totemIndex)
    {
        Debug.Log("RpcGhostStartDisableTotem " + survivorSlot + "," + totemIndex);
        if (!BaseStageScript.HasInstance) { return; }
        SurvivorController survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
        if (survivor.PlayerSlot != survivorSlot) { return; }
        if (!survivor.IsRemote) { return; }
        Totem totem = StageScript.Instance.GetTotem(totemIndex);
        survivor.StartedDisableTotem(totem);
    }

    /// <summary>
    /// Completes the disable begun by SendGhostStartDisableTotem. Receivers apply it through
    /// DisabledTotem.
    /// </summary>
    public void SendGhostDisableTotem(SurvivorController survivor, Totem totem)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcGhostDisableTotem(survivor.PlayerSlot, totem.Index);
            CallRpcGhostDisableTotem(survivor.PlayerSlot, totem.Index);
        }
        else
        {
            CallCmdGhostDisableTotem(survivor.PlayerSlot, totem.Index);
        }
    }

    [Command]
    void CmdGhostDisableTotem(byte survivorSlot, int totemIndex)
    {
        Debug.Log("CmdGhostDisableTotem " + survivorSlot + "," + totemIndex);
        _RpcGhostDisableTotem(survivorSlot, totemIndex);
        CallRpcGhostDisableTotem(survivorSlot, totemIndex);
    }

    [ClientRpc]
    void RpcGhostDisableTotem(byte survivorSlot, int totemIndex)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcGhostDisableTotem(survivorSlot, totemIndex);
    }

    /// <summary>
    /// Uses the same slot-and-remote guard as _RpcGhostStartDisableTotem. The totem lookup happens
    /// only after the guard passes.
    /// </summary>
    void _RpcGhostDisableTotem(byte survivorSlot, int totemIndex)
    {
        Debug.Log("RpcGhostDisableTotem " + survivorSlot + "," + totemIndex);
        if (!BaseStageScript.HasInstance) { return; }
        SurvivorController survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
        if (survivor.PlayerSlot != survivorSlot) { return; }
        if (!survivor.IsRemote) { return; }
        Totem totem = StageScript.Instance.GetTotem(totemIndex);
        survivor.DisabledTotem(totem);
    }

    /// <summary>
    /// A decoy is identified by its Index. Receivers resolve it through
    /// GetSpecialByIndex&lt;Decoy&gt;.
    /// </summary>
    public void SendRemoveDecoy(SurvivorController survivor, Decoy decoy)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcRemoveDecoy(survivor.PlayerSlot, decoy.Index);
            CallRpcRemoveDecoy(survivor.PlayerSlot, decoy.Index);
        }
        else
        {
            CallCmdRemoveDecoy(survivor.PlayerSlot, decoy.Index);
        }
    }

    [Command]
    void CmdRemoveDecoy(byte survivorSlot, int decoyIndex)
    {
        Debug.Log("CmdRemoveDecoy " + survivorSlot + "," + decoyIndex);
        _RpcRemoveDecoy(survivorSlot, decoyIndex);
        CallRpcRemoveDecoy(survivorSlot, decoyIndex);
    }

    [ClientRpc]
    void RpcRemoveDecoy(byte survivorSlot, int decoyIndex)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcRemoveDecoy(survivorSlot, decoyIndex);
    }

    void _RpcRemoveDecoy(byte survivorSlot, int decoyIndex)
    {
        Debug.Log("RpcRemoveDecoy " + survivorSlot + "," + decoyIndex);
        if (!BaseStageScript.HasInstance) { return; }
        SurvivorController survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
        if (survivor.PlayerSlot != survivorSlot) { return; }
        if (!survivor.IsRemote) { return; }

        // An index that does not resolve is logged as an error. RemoveDecoy is then called with
        // that lookup result.
        Decoy decoy = StageScript.Instance.GetSpecialByIndex<Decoy>(decoyIndex);
        if (decoy == null)
        {
            Debug.LogError("Decoy with index " + decoyIndex + " not found!");
        }
        survivor.RemoveDecoy(decoy);
    }

    /// <summary>
    /// Follows the same chain as decoy removal, with the cairn's Index as the identifier.
    /// </summary>
    public void SendRemoveCairn(SurvivorController survivor, Cairn cairn)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcRemoveCairn(survivor.PlayerSlot, cairn.Index);
            CallRpcRemoveCairn(survivor.PlayerSlot, cairn.Index);
        }
        else
        {
            CallCmdRemoveCairn(survivor.PlayerSlot, cairn.Index);
        }
    }

    [Command]
    void CmdRemoveCairn(byte survivorSlot, int cairnIndex)
    {
        Debug.Log("CmdRemoveCairn " + survivorSlot + "," + cairnIndex);
        _RpcRemoveCairn(survivorSlot, cairnIndex);
        CallRpcRemoveCairn(survivorSlot, cairnIndex);
    }

    [ClientRpc]
    void RpcRemoveCairn(byte survivorSlot, int cairnIndex)
    {
        if (MilkNetworkManager.singleton.IsHost) { return; }
        _RpcRemoveCairn(survivorSlot, cairnIndex);
    }

    void _RpcRemoveCairn(byte survivorSlot, int cairnIndex)
    {
        Debug.Log("RpcRemoveCairn " + survivorSlot + "," + cairnIndex);
        if (!BaseStageScript.HasInstance) { return; }
        SurvivorController survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
        if (survivor.PlayerSlot != survivorSlot) { return; }
        if (!survivor.IsRemote) { return; }

        // Resolves the cairn the same way as the decoy. An unresolved index is logged, and
        // RemoveCairn receives the lookup result.
        Cairn cairn = StageScript.Instance.GetSpecialByIndex<Cairn>(cairnIndex);
        if (cairn == null)
        {
            Debug.LogError("Cairn with index " + cairnIndex + " not found!");
        }
        survivor.RemoveCairn(cairn);
    }

    /// <summary>
    /// Sends the spikes' Index together with the survivor slot. The host runs _RpcRemoveSpikes and
    /// then CallRpcRemoveSpikes; a client calls only CallCmdRemoveSpikes.
    /// </summary>
    public void SendRemoveSpikes(SurvivorController survivor, Spikes spikes)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcRemoveSpikes(survivor.PlayerSlot, spikes.Index);
            CallRpcRemoveSpikes(survivor.PlayerSlot, spikes.Index);
        }
        else
        {
            CallCmdRemoveSpikes(survivor.PlayerSlot, spikes.Index);
        }
    }
}
