/*
 * Keeps item and goal events in step across the network: removing and triggering spikes,
 * scarecrows, EMPs and mandrakes, removing bait and the beacon, exploding a mandrake, charging
 * batteries, reading books and starting rituals. Most events share one path. A public Send method
 * runs on the acting machine. On the host it applies the event at once through the matching
 * underscore method and then broadcasts the ClientRpc. On a client it only issues the Command. The
 * Command runs on the server, applies the event there and broadcasts the same ClientRpc. Each
 * ClientRpc returns at once on the host, which has already applied the event, so every machine
 * applies each event once. Items travel as integer indices, survivors and the monster as byte
 * slots.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;

public partial class WhiteNoiseNetworkLogicBehaviour : NetworkBehaviour
{
    /// <summary>
    /// Runs on the server for a spikes removal sent up by a client. It applies the removal on the
    /// server first and then broadcasts it to the clients.
    /// </summary>
    [Command]
    void CmdRemoveSpikes(byte survivorSlot, int spikesIndex)
    {
        Debug.Log("CmdRemoveCairn " + survivorSlot + "," + spikesIndex);

        // The server applies the event before broadcasting. When the broadcast comes back to the
        // host, RpcRemoveSpikes returns early, so this call is the host's only application of the
        // event.
        _RpcRemoveSpikes(survivorSlot, spikesIndex);
        CallRpcRemoveSpikes(survivorSlot, spikesIndex);
    }

	/// <summary>
	/// Runs on every client. The host returns early because the Command or Send method has already
	/// applied the event locally.
	/// </summary>
	[ClientRpc]
	void RpcRemoveSpikes(byte survivorSlot, int spikesIndex)
    {
		if (MilkNetworkManager.singleton.IsHost)
			return;
		_RpcRemoveSpikes(survivorSlot, spikesIndex);
	}

	/// <summary>
	/// Applies a spikes removal received over the network. The event is dropped when there is no
	/// stage, when the survivor found for the slot reports another slot, or when that survivor is
	/// not remote on this machine.
	/// </summary>
	void _RpcRemoveSpikes(byte survivorSlot, int spikesIndex)
	{
		Debug.Log("RpcRemoveSpikes " + survivorSlot + "," + spikesIndex);
		// Without a stage instance there are no survivors or specials to look up, so the message
		// is ignored.
		if (!BaseStageScript.HasInstance)
			return;
		var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
		// The lookup result is trusted only when its own PlayerSlot equals the slot that was sent.
		// A mismatch ends the handler without side effects.
		if (survivor.PlayerSlot != survivorSlot)
			return;
		// Only a survivor marked remote on this machine is changed by the message. A survivor that
		// is not remote here is left untouched.
		if (!survivor.IsRemote)
			return;
		// The index is the Index value the sender read from its Spikes object, resolved against
		// this machine's list of specials.
		var spikes = StageScript.Instance.GetSpecialByIndex<Spikes>(spikesIndex);
		if (spikes == null)
		{
			Debug.LogError("Spikes with index " + spikesIndex + " not found!");
		}
		survivor.RemoveSpikes(spikes);
	}

    /// <summary>
    /// Entry point for announcing that a survivor removed a scarecrow. It branches on whether this
    /// machine is the host.
    /// </summary>
    public void SendRemoveScarecrow(SurvivorController survivor, Scarecrow scarecrow)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
            // The host applies the removal locally and then broadcasts it. The host skips its own
            // copy of RpcRemoveScarecrow, so the removal is not applied twice.
            _RpcRemoveScarecrow(survivor.PlayerSlot, scarecrow.Index);
			CallRpcRemoveScarecrow(survivor.PlayerSlot, scarecrow.Index);
        }
        else
        {
			// A client does not apply the removal here. The server runs CmdRemoveScarecrow, which
			// applies it and rebroadcasts, and the client's own copy of the Rpc then passes
			// through the IsRemote check in _RpcRemoveScarecrow.
			CallCmdRemoveScarecrow(survivor.PlayerSlot, scarecrow.Index);
        }
    }

	/// <summary>
	/// Server side of a client's scarecrow removal. It applies the removal on the server, then
	/// broadcasts it to the clients.
	/// </summary>
	[Command]
	void CmdRemoveScarecrow(byte survivorSlot, int scarecrowIndex)
	{
		Debug.Log("CmdRemoveScarecrow " + survivorSlot + "," + scarecrowIndex);

		_RpcRemoveScarecrow(survivorSlot, scarecrowIndex);
		CallRpcRemoveScarecrow(survivorSlot, scarecrowIndex);
	}

	[ClientRpc]
	void RpcRemoveScarecrow(byte survivorSlot, int scarecrowIndex)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;
		_RpcRemoveScarecrow(survivorSlot, scarecrowIndex);
	}

	/// <summary>
	/// Shared apply step for scarecrow removal. It uses the same stage, slot and IsRemote guards as
	/// the spikes handler before calling RemoveScarecrow.
	/// </summary>
	void _RpcRemoveScarecrow(byte survivorSlot, int scarecrowIndex)
	{
		Debug.Log("RpcRemoveDecoy " + survivorSlot + "," + scarecrowIndex);
		if (!BaseStageScript.HasInstance)
			return;
		var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
		if (survivor.PlayerSlot != survivorSlot)
			return;
		if (!survivor.IsRemote)
			return;
		// Resolves the scarecrow by the index the sender took from scarecrow.Index.
		var scarecrow = StageScript.Instance.GetSpecialByIndex<Scarecrow>(scarecrowIndex);
		if (scarecrow == null)
		{
			Debug.LogError("Scarecrow with index " + scarecrowIndex + " not found!");
		}
		survivor.RemoveScarecrow(scarecrow);
	}


	/// <summary>
	/// Announces an EMP removal, using the same host-or-client branching as the other Send methods.
	/// </summary>
	public void SendRemoveEMP(SurvivorController survivor, EMP emp)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
			_RpcRemoveEMP(survivor.PlayerSlot, emp.Index);
			CallRpcRemoveEMP(survivor.PlayerSlot, emp.Index);
        }
        else
        {
			CallCmdRemoveEMP(survivor.PlayerSlot, emp.Index);
        }
    }

	[Command]
	void CmdRemoveEMP(byte survivorSlot, int empIndex)
	{
		Debug.Log("CmdRemoveEMP " + survivorSlot + "," + empIndex);

		_RpcRemoveEMP(survivorSlot, empIndex);
		CallRpcRemoveEMP(survivorSlot, empIndex);
	}

	[ClientRpc]
	void RpcRemoveEMP(byte survivorSlot, int empIndex)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;
		_RpcRemoveEMP(survivorSlot, empIndex);
	}

	/// <summary>
	/// Applies an EMP removal for a remote survivor after the stage, slot and IsRemote guards pass.
	/// </summary>
	void _RpcRemoveEMP(byte survivorSlot, int empIndex)
	{
		Debug.Log("RpcRemoveEMP " + survivorSlot + "," + empIndex);
		if (!BaseStageScript.HasInstance)
			return;
		var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
		if (survivor.PlayerSlot != survivorSlot)
			return;
		if (!survivor.IsRemote)
			return;
		var emp = StageScript.Instance.GetSpecialByIndex<EMP>(empIndex);
		if (emp == null)
		{
			Debug.LogError("EMP with index " + empIndex + " not found!");
		}
		survivor.RemoveEMP(emp);
	}

	/// <summary>
	/// Announces a mandrake removal for a survivor, following the same host-or-client branching.
	/// </summary>
	public void SendRemoveMandrake(SurvivorController survivor, Mandrake mandrake)
	{
		if (MilkNetworkManager.singleton.IsHost)
		{
			_RpcRemoveMandrake(survivor.PlayerSlot, mandrake.Index);
			CallRpcRemoveMandrake(survivor.PlayerSlot, mandrake.Index);
		}
		else
		{
			CallCmdRemoveMandrake(survivor.PlayerSlot, mandrake.Index);
		}
	}

	[Command]
	void CmdRemoveMandrake(byte survivorSlot, int mandrakeIndex)
	{
		Debug.Log("CmdRemoveMandrake " + survivorSlot + "," + mandrakeIndex);

		_RpcRemoveMandrake(survivorSlot, mandrakeIndex);
		CallRpcRemoveMandrake(survivorSlot, mandrakeIndex);
	}

	[ClientRpc]
	void RpcRemoveMandrake(byte survivorSlot, int mandrakeIndex)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;
		_RpcRemoveMandrake(survivorSlot, mandrakeIndex);
	}

	/// <summary>
	/// Applies a mandrake removal to the remote survivor in the given slot.
	/// </summary>
	void _RpcRemoveMandrake(byte survivorSlot, int mandrakeIndex)
	{
		Debug.Log("RpcRemoveMandrake " + survivorSlot + "," + mandrakeIndex);
		if (!BaseStageScript.HasInstance)
			return;
		var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
		if (survivor.PlayerSlot != survivorSlot)
			return;
		if (!survivor.IsRemote)
			return;
		var mandrake = StageScript.Instance.GetSpecialByIndex<Mandrake>(mandrakeIndex);
		if (mandrake == null)
		{
			Debug.LogError("Mandrake with index " + mandrakeIndex + " not found!");
		}
		survivor.RemoveMandrake(mandrake);
	}

	/// <summary>
	/// Bait events are tied to the monster, not to a survivor. The monster's PlayerSlot takes the
	/// place of the survivor slot in the message.
	/// </summary>
	public void SendRemoveBait(MonsterController monster, Bait bait)
	{
		if (MilkNetworkManager.singleton.IsHost)
		{
			_RpcRemoveBait(monster.PlayerSlot, bait.Index);
			CallRpcRemoveBait(monster.PlayerSlot, bait.Index);
		}
		else
		{
			CallCmdRemoveBait(monster.PlayerSlot, bait.Index);
		}
	}

	[Command]
	void CmdRemoveBait(byte monsterSlot, int baitIndex)
	{
		Debug.Log("CmdRemoveBait " + monsterSlot + "," + baitIndex);

		_RpcRemoveBait(monsterSlot, baitIndex);
		CallRpcRemoveBait(monsterSlot, baitIndex);
	}

	[ClientRpc]
	void RpcRemoveBait(byte monsterSlot, int baitIndex)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;
		_RpcRemoveBait(monsterSlot, baitIndex);
	}

	/// <summary>
	/// Applies a bait removal to the stage's monster. It uses the same stage, slot and IsRemote
	/// guards as the survivor handlers.
	/// </summary>
	void _RpcRemoveBait(byte monsterSlot, int baitIndex)
	{
		Debug.Log("RpcRemoveBait " + monsterSlot + "," + baitIndex);
		if (!BaseStageScript.HasInstance)
			return;
		// There is no slot lookup for the monster. The stage's single Monster is taken, and the
		// comparison on the next check drops the message when its slot differs from the one sent.
		var monster = StageScript.Instance.Monster;
		if (monster.PlayerSlot != monsterSlot)
			return;
		if (!monster.IsRemote)
			return;
		var bait = StageScript.Instance.GetSpecialByIndex<Bait>(baitIndex);
		if (bait == null)
		{
			Debug.LogError("Bait with index " + baitIndex + " not found!");
		}
		monster.RemoveBait(bait);
	}

	/// <summary>
	/// Beacon removal carries only the monster's slot. No item index is sent.
	/// </summary>
	public void SendRemoveBeacon(MonsterController monster)
	{
		if (MilkNetworkManager.singleton.IsHost)
		{
			_RpcRemoveBeacon(monster.PlayerSlot);
			CallRpcRemoveBeacon(monster.PlayerSlot);
		}
		else
		{
			CallCmdRemoveBeacon(monster.PlayerSlot);
		}
	}

	[Command]
	void CmdRemoveBeacon(byte monsterSlot)
	{
		Debug.Log("CmdRemoveBait " + monsterSlot);

		_RpcRemoveBeacon(monsterSlot);
		CallRpcRemoveBeacon(monsterSlot);
	}

	[ClientRpc]
	void RpcRemoveBeacon(byte monsterSlot)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;
		_RpcRemoveBeacon(monsterSlot);
	}

	/// <summary>
	/// Applies a beacon removal by calling BeaconRemoved on the stage's monster, but only when that
	/// monster is remote here and its slot matches.
	/// </summary>
	void _RpcRemoveBeacon(byte monsterSlot)
	{
		Debug.Log("RpcRemoveBeacon " + monsterSlot);
		if (!BaseStageScript.HasInstance)
			return;
		var monster = StageScript.Instance.Monster;
		if (monster.PlayerSlot != monsterSlot)
			return;
		if (!monster.IsRemote)
			return;
		monster.BeaconRemoved();
	}

	/// <summary>
	/// Announces that a survivor set off an EMP, together with the survivors it affected. The
	/// affected list is flattened into one byte per survivor so it can be sent in the message.
	/// </summary>
	public void SendTriggerEMP(SurvivorController survivor, EMP emp, List<SurvivorController> affected)
    {
        // For example, if the survivors in slots 0 and 2 are affected, array becomes {0, 2}. An
        // empty list gives a zero-length array.
        var array = new byte[affected.Count];
        for (int i = 0; i < affected.Count; i++)
        {
            array[i] = affected[i].PlayerSlot;
        }

        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcTriggerEMP(survivor.PlayerSlot, emp.Index, array);
			CallRpcTriggerEMP(survivor.PlayerSlot, emp.Index, array);
        }
        else
        {
			CallCmdTriggerEMP(survivor.PlayerSlot, emp.Index, array);
        }
    }

	/// <summary>
	/// Server side of an EMP trigger from a client. The slots array is passed on unchanged to the
	/// local apply step and to the broadcast.
	/// </summary>
	[Command]
	void CmdTriggerEMP(byte survivorSlot, int empIndex, byte[] slots)
	{
		Debug.Log("CmdTriggerEMP " + survivorSlot + "," + empIndex);
		_RpcTriggerEMP(survivorSlot, empIndex, slots);
		CallRpcTriggerEMP(survivorSlot, empIndex, slots);
	}

	[ClientRpc]
	void RpcTriggerEMP(byte survivorSlot, int empIndex, byte[] slots)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;
		_RpcTriggerEMP(survivorSlot, empIndex, slots);
	}

	/// <summary>
	/// Rebuilds the affected survivors from their slots and hands them, with the EMP, to the
	/// triggering survivor's TriggeredEMP.
	/// </summary>
	void _RpcTriggerEMP(byte survivorSlot, int empIndex, byte[] slots)
	{
		Debug.Log("RpcTriggerEMP " + survivorSlot + "," + empIndex);
		if (!BaseStageScript.HasInstance)
			return;
		var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
		if (survivor.PlayerSlot != survivorSlot)
			return;
		if (!survivor.IsRemote)
			return;
		var emp = StageScript.Instance.GetSpecialByIndex<EMP>(empIndex);
		if (emp == null)
		{
			Debug.LogError("EMP with index " + empIndex + " not found!");
		}
		// A null slots array is treated the same as an empty one: TriggeredEMP receives an empty
		// list.
		if (slots != null)
		{
			var list = new List<SurvivorController>(slots.Length);
			for (int i = 0; i < slots.Length; i++)
			{
				// A slot that yields no survivor on this machine is skipped. With slots {0, 5} and
				// no survivor in slot 5, the list holds only the survivor from slot 0.
				var other = StageScript.Instance.GetSurvivorFromSlot(slots[i]);
				if (other != null)
					list.Add(other);
			}
			survivor.TriggeredEMP(emp, list);
		}
		else
		{
			survivor.TriggeredEMP(emp, new List<SurvivorController>());
		}
	}

	/// <summary>
	/// Announces that a survivor set off a mandrake. Only the mandrake's index travels with the
	/// survivor slot; no affected list is sent.
	/// </summary>
	public void SendTriggerMandrake(SurvivorController survivor, Mandrake mandrake)
	{
		if (MilkNetworkManager.singleton.IsHost)
		{
			_RpcTriggerMandrake(survivor.PlayerSlot, mandrake.Index);
			CallRpcTriggerMandrake(survivor.PlayerSlot, mandrake.Index);
		}
		else
		{
			CallCmdTriggerMandrake(survivor.PlayerSlot, mandrake.Index);
		}
	}

	[Command]
	void CmdTriggerMandrake(byte survivorSlot, int mandrakeIndex)
	{
		Debug.Log("CmdTriggerMandrake " + survivorSlot + "," + mandrakeIndex);
		_RpcTriggerMandrake(survivorSlot, mandrakeIndex);
		CallRpcTriggerMandrake(survivorSlot, mandrakeIndex);
	}

	[ClientRpc]
	void RpcTriggerMandrake(byte survivorSlot, int mandrakeIndex)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;
		_RpcTriggerMandrake(survivorSlot, mandrakeIndex);
	}

	/// <summary>
	/// Applies a mandrake trigger to the remote survivor in the given slot through
	/// TriggeredMandrake.
	/// </summary>
	void _RpcTriggerMandrake(byte survivorSlot, int mandrakeIndex)
	{
		Debug.Log("RpcTriggerMandrake " + survivorSlot + "," + mandrakeIndex);
		if (!BaseStageScript.HasInstance)
			return;
		var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
		if (survivor.PlayerSlot != survivorSlot)
			return;
		if (!survivor.IsRemote)
			return;
		var mandrake = StageScript.Instance.GetSpecialByIndex<Mandrake>(mandrakeIndex);
		if (mandrake == null)
		{
			Debug.LogError("Mandrake with index " + mandrakeIndex + " not found!");
		}
		survivor.TriggeredMandrake(mandrake);
	}

	/// <summary>
	/// Announces a mandrake explosion and the survivors it reached. This message carries no
	/// triggering survivor, only the mandrake index and the affected slots.
	/// </summary>
	public void SendExplodeMandrake(Mandrake mandrake, List<SurvivorController> affected)
	{
		var array = new byte[affected.Count];
		for (int i = 0; i < affected.Count; i++)
		{
			array[i] = affected[i].PlayerSlot;
		}

		if (MilkNetworkManager.singleton.IsHost)
		{
			_RpcExplodeMandrake(mandrake.Index, array);
			CallRpcExplodeMandrake(mandrake.Index, array);
		}
		else
		{
			CallCmdExplodeMandrake(mandrake.Index, array);
		}
	}

	/// <summary>
	/// Server side of a mandrake explosion from a client. It applies the explosion locally, then
	/// broadcasts it.
	/// </summary>
	[Command]
	void CmdExplodeMandrake(int mandrakeIndex, byte[] slots)
	{
		Debug.Log("CmdTriggerEMP " + mandrakeIndex);
		_RpcExplodeMandrake(mandrakeIndex, slots);
		CallRpcExplodeMandrake(mandrakeIndex, slots);
	}

	[ClientRpc]
	void RpcExplodeMandrake(int mandrakeIndex, byte[] slots)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;
		_RpcExplodeMandrake(mandrakeIndex, slots);
	}

	/// <summary>
	/// Applies a mandrake explosion by calling Exploded on the mandrake with the survivors rebuilt
	/// from their slots.
	/// </summary>
	void _RpcExplodeMandrake(int mandrakeIndex, byte[] slots)
	{
		Debug.Log("RpcTriggerEMP " + mandrakeIndex);
		if (!BaseStageScript.HasInstance)
			return;
		// This guard reads StageScript.Instance.IsHost rather than the network manager. When it is
		// true, the method returns before Exploded is called, so on such a machine neither the
		// Send method's local call nor the Command applies the explosion through this method.
		if (StageScript.Instance.IsHost)
			return;
		var mandrake = StageScript.Instance.GetSpecialByIndex<Mandrake>(mandrakeIndex);
		if (mandrake == null)
		{
			Debug.LogError("Mandrake with index " + mandrakeIndex + " not found!");
		}
		// A null slots array becomes an empty list, and slots with no survivor on this machine are
		// skipped, as in the EMP handler.
		if (slots != null)
		{
			var list = new List<SurvivorController>(slots.Length);
			for (int i = 0; i < slots.Length; i++)
			{
				var other = StageScript.Instance.GetSurvivorFromSlot(slots[i]);
				if (other != null)
					list.Add(other);
			}
			mandrake.Exploded(list);
		}
		else
		{
			mandrake.Exploded(new List<SurvivorController>());
		}
	}

	/// <summary>
	/// Announces that a survivor set off spikes, using the usual host-or-client branching with the
	/// spikes index.
	/// </summary>
	public void SendTriggerSpikes(SurvivorController survivor, Spikes spikes)
    {
        if (MilkNetworkManager.singleton.IsHost)
        {
			_RpcTriggerSpikes(survivor.PlayerSlot, spikes.Index);
			CallRpcTriggerSpikes(survivor.PlayerSlot, spikes.Index);
        }
        else
        {
			CallCmdTriggerSpikes(survivor.PlayerSlot, spikes.Index);
        }
    }

	[Command]
	void CmdTriggerSpikes(byte survivorSlot, int spikesIndex)
	{
		Debug.Log("CmdTriggerSpikes " + survivorSlot + "," + spikesIndex);

		_RpcTriggerSpikes(survivorSlot, spikesIndex);
		CallRpcTriggerSpikes(survivorSlot, spikesIndex);
	}

	[ClientRpc]
	void RpcTriggerSpikes(byte survivorSlot, int spikesIndex)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;
		_RpcTriggerSpikes(survivorSlot, spikesIndex);
	}

	/// <summary>
	/// Applies a spikes trigger to the remote survivor in the given slot through TriggeredSpikes.
	/// </summary>
	void _RpcTriggerSpikes(byte survivorSlot, int spikesIndex)
	{
		Debug.Log("RpcTriggerSpikes " + survivorSlot + "," + spikesIndex);
		if (!BaseStageScript.HasInstance)
			return;
		var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
		if (survivor.PlayerSlot != survivorSlot)
			return;
		if (!survivor.IsRemote)
			return;
		var spikes = StageScript.Instance.GetSpecialByIndex<Spikes>(spikesIndex);
		if (spikes == null)
		{
			Debug.LogError("Spikes with index " + spikesIndex + " not found!");
		}
		survivor.TriggeredSpikes(spikes);
	}

	/// <summary>
	/// Announces that a survivor set off a scarecrow and which survivors it affected. The affected
	/// survivors are packed into a byte array of slots, as in SendTriggerEMP.
	/// </summary>
	public void SendTriggerScarecrow(SurvivorController survivor, Scarecrow scarecrow, List<SurvivorController> affected)
    {
        var array = new byte[affected.Count];
        for (int i = 0; i < affected.Count; i++)
        {
            array[i] = affected[i].PlayerSlot;
        }

        if (MilkNetworkManager.singleton.IsHost)
        {
            _RpcTriggerScarecrow(survivor.PlayerSlot, scarecrow.Index, array);
			CallRpcTriggerScarecrow(survivor.PlayerSlot, scarecrow.Index, array);
        }
        else
        {
			CallCmdTriggerScarecrow(survivor.PlayerSlot, scarecrow.Index, array);
        }
    }

	[Command]
	void CmdTriggerScarecrow(byte survivorSlot, int scarecrowIndex, byte[] slots)
	{
		Debug.Log("CmdTriggerScarecrow " + survivorSlot + "," + scarecrowIndex);

		_RpcTriggerScarecrow(survivorSlot, scarecrowIndex, slots);
		CallRpcTriggerScarecrow(survivorSlot, scarecrowIndex, slots);
	}

	[ClientRpc]
	void RpcTriggerScarecrow(byte survivorSlot, int scarecrowIndex, byte[] slots)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;
		_RpcTriggerScarecrow(survivorSlot, scarecrowIndex, slots);
	}

	/// <summary>
	/// Applies a scarecrow trigger after the usual guards. It rebuilds the affected list from the
	/// slots, dropping unknown slots and treating a null array as empty, then calls
	/// TriggeredScarecrow.
	/// </summary>
	void _RpcTriggerScarecrow(byte survivorSlot, int scarecrowIndex, byte[] slots)
	{
		Debug.Log("RpcTriggerScarecrow " + survivorSlot + "," + scarecrowIndex);
		if (!BaseStageScript.HasInstance)
			return;
		var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
		if (survivor.PlayerSlot != survivorSlot)
			return;
		if (!survivor.IsRemote)
			return;
		var scarecrow = StageScript.Instance.GetSpecialByIndex<Scarecrow>(scarecrowIndex);
		if (scarecrow == null)
		{
			Debug.LogError("Scarecrow with index " + scarecrowIndex + " not found!");
		}
		if (slots != null)
		{
			var list = new List<SurvivorController>(slots.Length);
			for (int i = 0; i < slots.Length; i++)
			{
				var other = StageScript.Instance.GetSurvivorFromSlot(slots[i]);
				if (other != null)
					list.Add(other);
			}
			survivor.TriggeredScarecrow(scarecrow, list);
		}
		else
		{
			survivor.TriggeredScarecrow(scarecrow, new List<SurvivorController>());
		}
	}

	/// <summary>
	/// Announces that a survivor began charging a battery. The battery travels as its byte
	/// BatteryIndex.
	/// </summary>
	public void SendSurvivorStartChargeBattery(SurvivorController survivor, PickableBattery battery)
	{
		if (MilkNetworkManager.singleton.IsHost)
		{
			_RpcSurvivorStartChargeBattery(survivor.PlayerSlot, battery.BatteryIndex);
			CallRpcSurvivorStartChargeBattery(survivor.PlayerSlot, battery.BatteryIndex);
		}
		else
		{
			CallCmdSurvivorStartChargeBattery(survivor.PlayerSlot, battery.BatteryIndex);
		}
	}

	[Command]
	void CmdSurvivorStartChargeBattery(byte survivorSlot, byte batteryIndex)
	{
		Debug.Log("CmdSurvivorStartChargeBattery " + survivorSlot + "," + batteryIndex);

		_RpcSurvivorStartChargeBattery(survivorSlot, batteryIndex);
		CallRpcSurvivorStartChargeBattery(survivorSlot, batteryIndex);
	}

	[ClientRpc]
	void RpcSurvivorStartChargeBattery(byte survivorSlot, byte batteryIndex)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;
		_RpcSurvivorStartChargeBattery(survivorSlot, batteryIndex);
	}

	/// <summary>
	/// Applies the start of charging to the remote survivor in the given slot. The battery is
	/// looked up by index on this machine's stage.
	/// </summary>
	void _RpcSurvivorStartChargeBattery(byte survivorSlot, byte batteryIndex)
	{
		Debug.Log("RpcSurvivorStartChargeBattery " + survivorSlot + "," + batteryIndex);
		if (!BaseStageScript.HasInstance)
			return;
		var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
		if (survivor.PlayerSlot != survivorSlot)
			return;
		if (!survivor.IsRemote)
			return;
		var battery = StageScript.Instance.GetBatteryFromIndex(batteryIndex);
		survivor.StartedChargeBattery(battery);
	}



	/// <summary>
	/// Announces that a battery finished charging. Unlike the other events, the host broadcasts
	/// only when its local apply step reports success.
	/// </summary>
	public void SendSurvivorChargedBattery(SurvivorController survivor, PickableBattery battery)
	{
		if (MilkNetworkManager.singleton.IsHost)
		{
			// flag is false when the stage is missing, the slot does not match, or the battery
			// already reports IsPicked. In those cases clients are never told of the charge.
			var flag = _RpcSurvivorChargedBattery(survivor.PlayerSlot, battery.BatteryIndex);
			Debug.Log("SendSurvivorChargedBattery : " + flag);
			if (flag)
				CallRpcSurvivorChargedBattery(survivor.PlayerSlot, battery.BatteryIndex);
		}
		else
		{
			CallCmdSurvivorChargedBattery(survivor.PlayerSlot, battery.BatteryIndex);
		}
	}

	/// <summary>
	/// The server decides whether the charge takes effect. The broadcast goes out only when
	/// _RpcSurvivorChargedBattery returned true on the server.
	/// </summary>
	[Command]
	void CmdSurvivorChargedBattery(byte survivorSlot, byte batteryIndex)
	{
		var flag = _RpcSurvivorChargedBattery(survivorSlot, batteryIndex);
		Debug.Log("CmdSurvivorChargedBattery " + survivorSlot + "," + batteryIndex + " : " + flag);
		if (flag)
			CallRpcSurvivorChargedBattery(survivorSlot, batteryIndex);
	}

	[ClientRpc]
	void RpcSurvivorChargedBattery(byte survivorSlot, byte batteryIndex)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;
		// The result is ignored on clients. They apply whatever the server chose to broadcast.
		_RpcSurvivorChargedBattery(survivorSlot, batteryIndex);
	}

	/// <summary>
	/// Returns true only when the charge was applied. There is no IsRemote check here, so the
	/// charge is applied to the survivor in the slot whether it is local or remote on this machine.
	/// </summary>
	bool _RpcSurvivorChargedBattery(byte survivorSlot, byte batteryIndex)
	{
		Debug.Log("RpcSurvivorChargedBattery " + survivorSlot + "," + batteryIndex);
		if (!BaseStageScript.HasInstance)
			return false;
		var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
		if (survivor.PlayerSlot != survivorSlot)
			return false;
		var battery = StageScript.Instance.GetBatteryFromIndex(batteryIndex);
		// A battery that already reports IsPicked is rejected. For example, when two survivors'
		// charges reach the server for the same battery and the first has left it picked, the
		// second returns false and is not broadcast.
		if (battery.IsPicked)
			return false;
		survivor.ChargedBattery(battery);
		return true;
	}

	/// <summary>
	/// Announces that a survivor began reading a book. The book is identified by two bytes: its
	/// GoalIndex and its SubIndex.
	/// </summary>
	public void SendSurvivorStartReadingBook(SurvivorController survivor, BookInstance book)
	{
		if (MilkNetworkManager.singleton.IsHost)
		{
			_RpcSurvivorStartReadingBook(survivor.PlayerSlot, book.GoalIndex, book.SubIndex);
			CallRpcSurvivorStartReadingBook(survivor.PlayerSlot, book.GoalIndex, book.SubIndex);
		}
		else
		{
			CallCmdSurvivorStartReadingBook(survivor.PlayerSlot, book.GoalIndex, book.SubIndex);
		}
	}

	[Command]
	void CmdSurvivorStartReadingBook(byte survivorSlot, byte goalIndex, byte bookIndex)
	{
		Debug.Log("CmdSurvivorStartReadingBook " + survivorSlot + "," + goalIndex + "," + bookIndex);

		_RpcSurvivorStartReadingBook(survivorSlot, goalIndex, bookIndex);
		CallRpcSurvivorStartReadingBook(survivorSlot, goalIndex, bookIndex);
	}

	[ClientRpc]
	void RpcSurvivorStartReadingBook(byte survivorSlot, byte goalIndex, byte bookIndex)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;
		_RpcSurvivorStartReadingBook(survivorSlot, goalIndex, bookIndex);
	}

	/// <summary>
	/// Applies the start of reading to the remote survivor in the given slot. The book is resolved
	/// through GetGoalFromIndex from the goal index and sub index.
	/// </summary>
	void _RpcSurvivorStartReadingBook(byte survivorSlot, byte goalIndex, byte bookIndex)
	{
		Debug.Log("RpcSurvivorStartReadingBook " + survivorSlot + "," + goalIndex + "," + bookIndex);
		if (!BaseStageScript.HasInstance)
			return;
		var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
		if (survivor.PlayerSlot != survivorSlot)
			return;
		if (!survivor.IsRemote)
			return;
		// The two bytes arrive in the order they were sent, GoalIndex then SubIndex. Here they are
		// named goalIndex and bookIndex.
		var book = StageScript.Instance.GetGoalFromIndex<BookInstance>(goalIndex, bookIndex);
		survivor.StartedReadingBook(book);
	}


	/// <summary>
	/// Announces that a survivor finished reading a book, identified by the same GoalIndex and
	/// SubIndex pair.
	/// </summary>
	public void SendSurvivorReadBook(SurvivorController survivor, BookInstance book)
	{
		if (MilkNetworkManager.singleton.IsHost)
		{
			_RpcSurvivorReadBook(survivor.PlayerSlot, book.GoalIndex, book.SubIndex);
			CallRpcSurvivorReadBook(survivor.PlayerSlot, book.GoalIndex, book.SubIndex);
		}
		else
		{
			CallCmdSurvivorReadBook(survivor.PlayerSlot, book.GoalIndex, book.SubIndex);
		}
	}

	/// <summary>
	/// On this path the pair is named bookIndex and subIndex, but the first byte still carries the
	/// book's GoalIndex.
	/// </summary>
	[Command]
	void CmdSurvivorReadBook(byte survivorSlot, byte bookIndex, byte subIndex)
	{
		Debug.Log("CmdSurvivorReadBook " + survivorSlot + "," + bookIndex +"," + subIndex);

		_RpcSurvivorReadBook(survivorSlot, bookIndex, subIndex);
		CallRpcSurvivorReadBook(survivorSlot, bookIndex, subIndex);
	}

	[ClientRpc]
	void RpcSurvivorReadBook(byte survivorSlot, byte bookIndex, byte subIndex)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;
		_RpcSurvivorReadBook(survivorSlot, bookIndex, subIndex);
	}

	/// <summary>
	/// Applies a finished reading to the remote survivor in the slot through BookRead, after the
	/// usual guards.
	/// </summary>
	void _RpcSurvivorReadBook(byte survivorSlot, byte bookIndex, byte subIndex)
	{
		Debug.Log("RpcSurvivorReadBook " + survivorSlot + "," + bookIndex + "," + subIndex);
		if (!BaseStageScript.HasInstance)
			return;
		var survivor = StageScript.Instance.GetSurvivorFromSlot(survivorSlot);
		if (survivor.PlayerSlot != survivorSlot)
			return;
		if (!survivor.IsRemote)
			return;
		// The arguments go in the same position order as in the start-reading handler: the goal
		// index first, then the sub index.
		var book = StageScript.Instance.GetGoalFromIndex<BookInstance>(bookIndex, subIndex);
		survivor.BookRead(book);
	}

	/// <summary>
	/// Announces that a survivor began a ritual at a pentagram, which is identified by its
	/// GoalIndex and SubIndex in the same way as a book.
	/// </summary>
	public void SendSurvivorStartPerformingRitual(SurvivorController survivor, RitualPentagramInstance pentagram)
	{
		if (MilkNetworkManager.singleton.IsHost)
		{
			_RpcSurvivorStartPerformingRitual(survivor.PlayerSlot, pentagram.GoalIndex, pentagram.SubIndex);
			CallRpcSurvivorStartPerformingRitual(survivor.PlayerSlot, pentagram.GoalIndex, pentagram.SubIndex);
		}
		else
		{
			CallCmdSurvivorStartPerformingRitual(survivor.PlayerSlot, pentagram.GoalIndex, pentagram.SubIndex);
		}
	}

	/// <summary>
	/// Server side of a ritual start from a client. It applies the event on the server, then
	/// broadcasts it.
	/// </summary>
	[Command]
	void CmdSurvivorStartPerformingRitual(byte survivorSlot, byte goalIndex, byte pentagramIndex)
	{
		Debug.Log("CmdSurvivorStartPerformingRitual " + survivorSlot + "," + goalIndex + "," + pentagramIndex);

		_RpcSurvivorStartPerformingRitual(survivorSlot, goalIndex, pentagramIndex);
		CallRpcSurvivorStartPerformingRitual(survivorSlot, goalIndex, pentagramIndex);
	}

	/// <summary>
	/// Runs on clients. The host returns early, as it has already applied the ritual start.
	/// </summary>
	[ClientRpc]
	void RpcSurvivorStartPerformingRitual(byte survivorSlot, byte goalIndex, byte pentagramIndex)
	{
		if (MilkNetworkManager.singleton.IsHost)
			return;
		_RpcSurvivorStartPerformingRitual(survivorSlot, goalIndex, pentagramIndex);
	}
}
