/*
 * Relays survivor actions across host and clients using UnityEngine.Networking: rituals, picking,
 * dropping and using consumables, finale keys, pheromones, the finale start and cairn teleports.
 * Most actions follow one shape: a public Send method on the acting machine, a [Command] through
 * which a client reaches the server, a [ClientRpc] received by clients, and an underscore handler
 * that does the work. On the host, Send and the command both run the handler directly and then
 * call the matching CallRpc method. The ClientRpc receivers therefore return early on the host.
 * Handlers turn slots and indices back into StageScript objects, because only bytes, shorts, enums
 * and vectors travel.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

public partial class WhiteNoiseNetworkLogicBehaviour : NetworkBehaviour
{
    #region Hell
    /// <summary>
    /// Applies a ritual start to the survivor in survivorSlot, finding the pentagram by goal index
    /// and pentagram index. Most handlers below use the same guard order: no stage, a slot mismatch
    /// or a survivor that is not remote ends the call with nothing changed.
    /// </summary>
    void _RpcSurvivorStartPerformingRitual(byte survivorSlot, byte goalIndex, byte pentagramIndex)
    {     
        Debug.Log("RpcSurvivorStartPerformingRitual " + survivorSlot + "," + goalIndex + "," + pentagramIndex);

        // Messages can arrive while no stage is loaded, and there is nothing to update then.
        if (!BaseStageScript.HasInstance)
            return;

        var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);

        // The survivor returned for the slot must report that same slot. If slot 3 is requested
        // and the result reports slot 0, the message is dropped rather than applied to the wrong
        // player.
        if (survivor.PlayerSlot != survivorSlot)
            return;

        // Only remote copies are driven by this message; a survivor that is not remote on this
        // machine is left as it is.
        if (!survivor.IsRemote)
            return;

        var pentagram = StageScript.Instance.GetGoalFromIndex<RitualPentagramInstance>(goalIndex, pentagramIndex);

        survivor.StartedPerformingRitual(pentagram);
    }

    /// <summary>
    /// Called on the machine where the ritual finished. The host applies the change itself, then
    /// calls CallRpcSurvivorFinishedRitual with the same slot, goal index and sub index. A client
    /// goes through the command instead.
    /// </summary>
    public void SendSurvivorFinishedRitual(SurvivorController survivor, RitualPentagramInstance pentagram)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcSurvivorFinishedRitual(survivor.PlayerSlot, pentagram.GoalIndex, pentagram.SubIndex);
            CallRpcSurvivorFinishedRitual(survivor.PlayerSlot, pentagram.GoalIndex, pentagram.SubIndex);
        }
        else
        {
            CallCmdSurvivorFinishedRitual(survivor.PlayerSlot, pentagram.GoalIndex, pentagram.SubIndex);
        }
    }

    /// <summary>
    /// Runs on the server for a client's request and mirrors the host branch of the Send method:
    /// apply locally first, then pass on to clients.
    /// </summary>
    [Command]
    private void CmdSurvivorFinishedRitual(byte survivorSlot, byte pentagramIndexIndex, byte subIndex)
    {
        Debug.Log("CmdSurvivorFinishedRitual " + survivorSlot + "," + pentagramIndexIndex + "," + subIndex);

        _RpcSurvivorFinishedRitual(survivorSlot, pentagramIndexIndex, subIndex);
        CallRpcSurvivorFinishedRitual(survivorSlot, pentagramIndexIndex, subIndex);
    }

    [ClientRpc]
    private void RpcSurvivorFinishedRitual(byte survivorSlot, byte pentagramIndexIndex, byte subIndex)
    {
        // The host already ran the handler in Send or in the command, so running it again here
        // would finish the ritual twice on the host.
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSurvivorFinishedRitual(survivorSlot, pentagramIndexIndex, subIndex);
    }

    void _RpcSurvivorFinishedRitual(byte survivorSlot, byte pentagramIndexIndex, byte subIndex)
    {
        Debug.Log("RpcSurvivorFinishedRitual " + survivorSlot + "," + pentagramIndexIndex + "," + subIndex);

        if (!BaseStageScript.HasInstance)
            return;

        var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);

        if (survivor.PlayerSlot != survivorSlot)
            return;

        if (!survivor.IsRemote)
            return;

        // The pentagram is found from two bytes, matching the GoalIndex and SubIndex read in the
        // Send method.
        var pentagram = StageScript.Instance.GetGoalFromIndex<RitualPentagramInstance>(pentagramIndexIndex, subIndex);

        survivor.RitualFinished(pentagram);
    }
    #endregion

    #region Pickables
    /// <summary>
    /// Same host and client split as the ritual messages. The consumable travels as its short
    /// ConsumibleIndex and is looked up again on each receiver.
    /// </summary>
    public void SendSurvivorStartPickingConsumible(SurvivorController survivor, PickableConsumible consumible)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcSurvivorStartPickingConsumible(survivor.PlayerSlot, consumible.ConsumibleIndex);
            CallRpcSurvivorStartPickingConsumible(survivor.PlayerSlot, consumible.ConsumibleIndex);
        }
        else
        {
            CallCmdSurvivorStartPickingConsumible(survivor.PlayerSlot, consumible.ConsumibleIndex);
        }
    }

    [Command]
    private void CmdSurvivorStartPickingConsumible(byte survivorSlot, short consumibleIndex)
    {
        Debug.Log("CmdSurvivorStartPickingConsumible " + survivorSlot + "," + consumibleIndex);

        _RpcSurvivorStartPickingConsumible(survivorSlot, consumibleIndex);
        CallRpcSurvivorStartPickingConsumible(survivorSlot, consumibleIndex);
    }

    [ClientRpc]
    private void RpcSurvivorStartPickingConsumible(byte survivorSlot, short consumibleIndex)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSurvivorStartPickingConsumible(survivorSlot, consumibleIndex);
    }

    void _RpcSurvivorStartPickingConsumible(byte survivorSlot, short consumibleIndex)
    {
        Debug.Log("RpcSurvivorStartPickingConsumible " + survivorSlot + "," + consumibleIndex);

        if (!BaseStageScript.HasInstance)
            return;

        var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);

        if (survivor.PlayerSlot != survivorSlot)
            return;

        if (!survivor.IsRemote)
            return;

        // Each receiver resolves the index against its own stage list before calling
        // StartedPickingConsumible.
        var consumible = StageScript.Instance.GetConsumibleFromIndex(consumibleIndex);

        survivor.StartedPickingConsumible(consumible);
    }

    /// <summary>
    /// Unlike the other Send methods, the host broadcasts only when the handler reports that the
    /// pick happened, so a rejected pick never reaches the clients.
    /// </summary>
    public void SendSurvivorPickedConsumible(SurvivorController survivor, PickableConsumible consumible)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            bool didPick = _RpcSurvivorPickedConsumible(survivor.PlayerSlot, consumible.ConsumibleIndex);

            Debug.Log("SendSurvivorPickedConsumible : " + didPick);

            if (didPick)
                CallRpcSurvivorPickedConsumible(survivor.PlayerSlot, consumible.ConsumibleIndex);
        }
        else
        {
            CallCmdSurvivorPickedConsumible(survivor.PlayerSlot, consumible.ConsumibleIndex);
        }
    }

    /// <summary>
    /// The pick is decided here on the server. The handler's result gates the broadcast exactly as
    /// in the host branch of the Send method.
    /// </summary>
    [Command]
    private void CmdSurvivorPickedConsumible(byte survivorSlot, short consumibleIndex)
    {
        bool didPick = _RpcSurvivorPickedConsumible(survivorSlot, consumibleIndex);

        Debug.Log("CmdSurvivorPickedConsumible "+ survivorSlot +","+ consumibleIndex + " : " + didPick);

        if (didPick)
            CallRpcSurvivorPickedConsumible(survivorSlot, consumibleIndex);
    }

    [ClientRpc]
    private void RpcSurvivorPickedConsumible(byte survivorSlot, short consumibleIndex)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        
        // Clients ignore the returned flag, because CallRpcSurvivorPickedConsumible is only called
        // after the server's handler returned true.
        _RpcSurvivorPickedConsumible(survivorSlot, consumibleIndex);
    }

    /// <summary>
    /// Returns true only when the stage exists, the slot resolves to a matching survivor, the index
    /// resolves to a consumable and that consumable is not yet picked. There is no IsRemote check,
    /// so the picking survivor is updated on every machine, its own included.
    /// </summary>
    bool _RpcSurvivorPickedConsumible(byte survivorSlot, short consumibleIndex)
    {
        Debug.Log("RpcSurvivorPickedConsumible " + survivorSlot + "," + consumibleIndex);

        if (!BaseStageScript.HasInstance)
            return false;

        var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);

        if (survivor == null)
            return false;

        if (survivor.PlayerSlot != survivorSlot)
            return false;

        var consumible = StageScript.Instance.GetConsumibleFromIndex(consumibleIndex);

        if (consumible == null)
            return false;

        // Suppose survivors in slots 1 and 2 both send index 5, and the first call leaves item 5
        // marked IsPicked. The second call then returns false and is never broadcast.
        if (consumible.IsPicked)
            return false;

        survivor.ConsumiblePicked(consumible);

        return true;
    }

    /// <summary>
    /// Drops are handled on the server only, so the drop position and the new item's index are
    /// chosen in one place. The host calls the server-side routine directly; a client sends the
    /// command.
    /// </summary>
    public void SendSurvivorDropConsumible(SurvivorController survivor, ConsumibleItems consumible)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _CmdSurvivorDropConsumible(survivor.PlayerSlot, consumible);
        }
        else
        {
            CallCmdSurvivorDropConsumible(survivor.PlayerSlot, consumible);
        }
    }

    [Command]
    private void CmdSurvivorDropConsumible(byte survivorSlot, ConsumibleItems consumible)
    {
        _CmdSurvivorDropConsumible(survivorSlot, consumible);
    }

    /// <summary>
    /// Chooses a placement point near the survivor and the index for the new item. It then applies
    /// and broadcasts the drop with those exact values, so every machine uses the same position and
    /// index.
    /// </summary>
    void _CmdSurvivorDropConsumible(byte survivorSlot, ConsumibleItems consumible)
    {
        Debug.Log("CmdSurvivorDropConsumible " + survivorSlot + "," + consumible);

        var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
        Vector3 position = StageScript.Instance.EnsurePlaceableDistance(survivor, 1.4f, 0.25f, true);
        // The new item takes the index just past the current list. With 7 consumables it gets
        // index 7. This stays valid only while the count fits in a short, at most 32767.
        short consumibleIndex = (short)StageScript.Instance.Consumibles.Count;

        _RpcSurvivorDropConsumible(survivorSlot, position, consumible, consumibleIndex);
        CallRpcSurvivorDropConsumible(survivorSlot, position, consumible, consumibleIndex);
    }

    [ClientRpc]
    private void RpcSurvivorDropConsumible(byte survivorSlot, Vector3 position, ConsumibleItems consumible, short consumibleIndex)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSurvivorDropConsumible(survivorSlot, position, consumible, consumibleIndex);
    }

    /// <summary>
    /// There is no IsRemote check here, so the dropping survivor's own machine also creates the
    /// item, using the server's position and index.
    /// </summary>
    void _RpcSurvivorDropConsumible(byte survivorSlot, Vector3 position, ConsumibleItems consumible, short consumibleIndex)
    {
        Debug.Log("RpcSurvivorDropConsumible " + survivorSlot + "," + consumible + "," + consumibleIndex);

        if (!BaseStageScript.HasInstance)
            return;

        var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);

        if (survivor.PlayerSlot != survivorSlot)
            return;

        survivor.SurvivorDroppedConsumible(position, consumibleIndex, consumible);
    }
    #endregion

    #region Finale Key
    /// <summary>
    /// The finale key start follows the ritual pattern, with the key named by its single-byte
    /// KeyIndex.
    /// </summary>
    public void SendSurvivorStartOpeningFinaleKey(SurvivorController survivor, FinaleKeyInstance keyInstance)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcSurvivorStartOpeningFinaleKey(survivor.PlayerSlot, keyInstance.KeyIndex);
            CallRpcSurvivorStartOpeningFinaleKey(survivor.PlayerSlot, keyInstance.KeyIndex);
        }
        else
        {
            CallCmdSurvivorStartOpeningFinaleKey(survivor.PlayerSlot, keyInstance.KeyIndex);
        }
    }

    [Command]
    private void CmdSurvivorStartOpeningFinaleKey(byte survivorSlot, byte keyIndex)
    {
        Debug.Log("CmdSurvivorStartOpeningFinaleKey " + survivorSlot + "," + keyIndex);

        _RpcSurvivorStartOpeningFinaleKey(survivorSlot, keyIndex);
        CallRpcSurvivorStartOpeningFinaleKey(survivorSlot, keyIndex);
    }

    [ClientRpc]
    private void RpcSurvivorStartOpeningFinaleKey(byte survivorSlot, byte keyIndex)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSurvivorStartOpeningFinaleKey(survivorSlot, keyIndex);
    }

    void _RpcSurvivorStartOpeningFinaleKey(byte survivorSlot, byte keyIndex)
    {
        Debug.Log("RpcSurvivorStartOpeningFinaleKey " + survivorSlot + "," + keyIndex);

        if (!BaseStageScript.HasInstance)
            return;

        var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);

        if (survivor.PlayerSlot != survivorSlot)
            return;

        if (!survivor.IsRemote)
            return;

        // Each receiver resolves the key from the index; the FinaleKeyInstance object itself is
        // never sent.
        var key = StageScript.Instance.GetFinaleKeyFromIndex(keyIndex);

        survivor.StartedOpeningFinaleKey(key);
    }

    /// <summary>
    /// Completion counterpart of the start message. Receivers call OpenedFinaleKey instead of
    /// StartedOpeningFinaleKey, behind the same guards.
    /// </summary>
    public void SendSurvivorOpenedFinaleKey(SurvivorController survivor, FinaleKeyInstance keyInstance)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcSurvivorOpenedFinaleKey(survivor.PlayerSlot, keyInstance.KeyIndex);
            CallRpcSurvivorOpenedFinaleKey(survivor.PlayerSlot, keyInstance.KeyIndex);
        }
        else
        {
            CallCmdSurvivorOpenedFinaleKey(survivor.PlayerSlot, keyInstance.KeyIndex);
        }
    }

    [Command]
    private void CmdSurvivorOpenedFinaleKey(byte survivorSlot, byte keyIndex)
    {
        Debug.Log("CmdSurvivorOpenedFinaleKey " + survivorSlot + "," + keyIndex);

        _RpcSurvivorOpenedFinaleKey(survivorSlot, keyIndex);
        CallRpcSurvivorOpenedFinaleKey(survivorSlot, keyIndex);
    }

    [ClientRpc]
    private void RpcSurvivorOpenedFinaleKey(byte survivorSlot, byte keyIndex)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSurvivorOpenedFinaleKey(survivorSlot, keyIndex);
    }

    void _RpcSurvivorOpenedFinaleKey(byte survivorSlot, byte keyIndex)
    {
        Debug.Log("RpcSurvivorOpenedFinaleKey " + survivorSlot + "," + keyIndex);

        if (!BaseStageScript.HasInstance)
            return;

        var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);

        if (survivor.PlayerSlot != survivorSlot)
            return;

        if (!survivor.IsRemote)
            return;

        var key = StageScript.Instance.GetFinaleKeyFromIndex(keyIndex);

        survivor.OpenedFinaleKey(key);
    }
    #endregion

    #region Usables
    /// <summary>
    /// Usables carry the ConsumibleItems value itself rather than an index, so receivers need no
    /// StageScript lookup for the item.
    /// </summary>
    public void SendSurvivorStartUsingConsumible(SurvivorController survivor, ConsumibleItems consumible)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcSurvivorStartUsingConsumible(survivor.PlayerSlot, consumible);
            CallRpcSurvivorStartUsingConsumible(survivor.PlayerSlot, consumible);
        }
        else
        {
            CallCmdSurvivorStartUsingConsumible(survivor.PlayerSlot, consumible);
        }
    }

    [Command]
    private void CmdSurvivorStartUsingConsumible(byte survivorSlot, ConsumibleItems consumible)
    {
        Debug.Log("CmdSurvivorStartUsingConsumible " + survivorSlot + "," + consumible);

        _RpcSurvivorStartUsingConsumible(survivorSlot, consumible);
        CallRpcSurvivorStartUsingConsumible(survivorSlot, consumible);
    }

    [ClientRpc]
    private void RpcSurvivorStartUsingConsumible(byte survivorSlot, ConsumibleItems consumible)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSurvivorStartUsingConsumible(survivorSlot, consumible);
    }

    void _RpcSurvivorStartUsingConsumible(byte survivorSlot, ConsumibleItems consumible)
    {
        Debug.Log("RpcSurvivorStartUsingConsumible "+survivorSlot+","+consumible);

        if (!BaseStageScript.HasInstance)
            return;

        var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);

        if (survivor.PlayerSlot != survivorSlot)
            return;

        if (!survivor.IsRemote)
            return;

        survivor.StartedUsingConsumible(consumible);
    }

    /// <summary>
    /// Finished-use counterpart of the start message above. The same slot and IsRemote guards apply
    /// before UsedConsumible runs.
    /// </summary>
    public void SendSurvivorUsedConsumible(SurvivorController survivor, ConsumibleItems consumible)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcSurvivorUsedConsumible(survivor.PlayerSlot, consumible);
            CallRpcSurvivorUsedConsumible(survivor.PlayerSlot, consumible);
        }
        else
        {
            CallCmdSurvivorUsedConsumible(survivor.PlayerSlot, consumible);
        }
    }

    [Command]
    private void CmdSurvivorUsedConsumible(byte survivorSlot, ConsumibleItems consumible)
    {
        Debug.Log("CmdSurvivorUsedConsumible "+survivorSlot+","+consumible);

        _RpcSurvivorUsedConsumible(survivorSlot, consumible);
        CallRpcSurvivorUsedConsumible(survivorSlot, consumible);
    }

    [ClientRpc]
    private void RpcSurvivorUsedConsumible(byte survivorSlot, ConsumibleItems consumible)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        
        _RpcSurvivorUsedConsumible(survivorSlot, consumible);
    }

    void _RpcSurvivorUsedConsumible(byte survivorSlot, ConsumibleItems consumible)
    {
        Debug.Log("RpcSurvivorUsedConsumible " + survivorSlot + "," + consumible);

        if (!BaseStageScript.HasInstance)
            return;

        var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);

        if (survivor.PlayerSlot != survivorSlot)
            return;

        if (!survivor.IsRemote)
            return;

        survivor.UsedConsumible(consumible);
    }
    #endregion

    #region Pheromones
    /// <summary>
    /// Only the slot is sent. The receiving remote survivor reacts through DidEnterPheromones with
    /// no further data.
    /// </summary>
    public void SendSurvivorEnteredPheromones(SurvivorController survivor)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcSurvivorEnteredPheromones(survivor.PlayerSlot);
            CallRpcSurvivorEnteredPheromones(survivor.PlayerSlot);
        }
        else
        {
            CallCmdSurvivorEnteredPheromones(survivor.PlayerSlot);
        }
    }

    [Command]
    private void CmdSurvivorEnteredPheromones(byte survivorSlot)
    {
        Debug.Log("CmdSurvivorEnteredPheromones " + survivorSlot);

        _RpcSurvivorEnteredPheromones(survivorSlot);
        CallRpcSurvivorEnteredPheromones(survivorSlot);
    }

    [ClientRpc]
    private void RpcSurvivorEnteredPheromones(byte survivorSlot)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSurvivorEnteredPheromones(survivorSlot);
    }

    void _RpcSurvivorEnteredPheromones(byte survivorSlot)
    {
        Debug.Log("RpcSurvivorEnteredPheromones " + survivorSlot);

        if (!BaseStageScript.HasInstance)
            return;

        var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);

        if (survivor.PlayerSlot != survivorSlot)
            return;

        if (!survivor.IsRemote)
            return;

        survivor.DidEnterPheromones();
    }
    #endregion

    #region Finale
    /// <summary>
    /// The finale selection is sent as its group byte and its key index array, and each receiver
    /// rebuilds it.
    /// </summary>
    public void SendBeginFinale(SurvivorController survivor, FinaleSpawnSelection finaleSpawn)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcBeginFinale(survivor.PlayerSlot, finaleSpawn.FinaleGroup, finaleSpawn.KeyIndices);
            CallRpcBeginFinale(survivor.PlayerSlot, finaleSpawn.FinaleGroup, finaleSpawn.KeyIndices);
        }
        else
        {
            CallCmdBeginFinale(survivor.PlayerSlot, finaleSpawn.FinaleGroup, finaleSpawn.KeyIndices);
        }
    }

    [Command]
    private void CmdBeginFinale(byte survivorSlot, byte finaleGroup, byte[] finaleIndices)
    {
        Debug.Log("CmdBeginFinale "+finaleGroup);

        _RpcBeginFinale(survivorSlot, finaleGroup, finaleIndices);
        CallRpcBeginFinale(survivorSlot, finaleGroup, finaleIndices);
    }

    [ClientRpc]
    private void RpcBeginFinale(byte survivorSlot, byte finaleGroup, byte[] finaleIndices)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcBeginFinale(survivorSlot, finaleGroup, finaleIndices);
    }

    /// <summary>
    /// This handler neither compares slots nor checks IsRemote. The stage therefore begins the
    /// finale on every machine that runs it, the sender's included.
    /// </summary>
    void _RpcBeginFinale(byte survivorSlot, byte finaleGroup, byte[] finaleIndices)
    {
        Debug.Log("RpcBeginFinale "+finaleGroup);

        if (!BaseStageScript.HasInstance)
            return;

        // A new FinaleSpawnSelection is built from the received group and indices, so
        // DoBeginFinale gets the same group and keys the sender had.
        var finaleSpawn = new FinaleSpawnSelection(finaleGroup, finaleIndices);
        var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);

        StageScript.Instance.DoBeginFinale(survivor, finaleSpawn);
    }
    #endregion

    #region Cairn
    /// <summary>
    /// Position and rotation are passed explicitly, so receivers place the survivor at the exact
    /// pose the sender chose rather than deriving it from the cairn.
    /// </summary>
    public void SendSurvivorCairnTeleport(SurvivorController survivor, Cairn cairn, Vector3 position, Quaternion rotation)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcSurvivorCairnTeleport(survivor.PlayerSlot, cairn.Index, position, rotation);
            CallRpcSurvivorCairnTeleport(survivor.PlayerSlot, cairn.Index, position, rotation);
        }
        else
        {
            CallCmdSurvivorCairnTeleport(survivor.PlayerSlot, cairn.Index, position, rotation);
        }
    }

    [Command]
    private void CmdSurvivorCairnTeleport(byte survivorSlot, int cairnIndex, Vector3 position, Quaternion rotation)
    {
        Debug.Log("CmdSurvivorCairnTeleport " + survivorSlot + "," + position);

        _RpcSurvivorCairnTeleport(survivorSlot, cairnIndex, position, rotation);
        CallRpcSurvivorCairnTeleport(survivorSlot, cairnIndex, position, rotation);
    }

    [ClientRpc]
    private void RpcSurvivorCairnTeleport(byte survivorSlot, int cairnIndex, Vector3 position, Quaternion rotation)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSurvivorCairnTeleport(survivorSlot, cairnIndex, position, rotation);
    }

    /// <summary>
    /// Checks for a null survivor instead of comparing slots, then applies the teleport to remote
    /// copies only.
    /// </summary>
    void _RpcSurvivorCairnTeleport(byte survivorSlot, int cairnIndex, Vector3 position, Quaternion rotation)
    {
        Debug.Log("RpcSurvivorCairnTeleport " + survivorSlot + "," + position);

        if (!BaseStageScript.HasInstance)
            return;

        var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);

        if (survivor == null)
            return;

        if (!survivor.IsRemote)
            return;

        // Cairns are looked up by their int index among the stage's specials of type Cairn.
        var cairn = StageScript.Instance.GetSpecialByIndex<Cairn>(cairnIndex);

        if (cairn == null)
            Debug.LogError("Cairn with index " + cairnIndex + " not found!");

        survivor.CairnTeleported(cairn, position, rotation);
    }
    #endregion
}
