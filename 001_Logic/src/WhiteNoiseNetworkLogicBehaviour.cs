/*
 * Relays gameplay events between players over UNET networking. These include tape pickups, lock
 * buttons and locks, ritual items, eggs, compass use, cancelled actions, deaths, madness, scares,
 * catches, shouts and dropped lights. Most events share a four-part pattern: a public Send method,
 * a [Command] run on the server, a [ClientRpc] run on clients, and an underscore-prefixed applier
 * that changes the scene through StageScript. On the host, Send applies the event at once and
 * broadcasts it; on a client, Send forwards a command and the server then applies and broadcasts.
 * Start chooses which instance StageScript uses for sending.
 */
using UnityEngine;
using UnityEngine.Networking;

public partial class WhiteNoiseNetworkLogicBehaviour : NetworkBehaviour {
  /// <summary>
  /// Picks the instance that StageScript will send through. UNET accepts a [Command] only from an
  /// object the local player has authority over, so the chosen object should belong to the local
  /// player.
  /// </summary>
  void Start(){
    // Without a stage there is nothing to register with, so nothing is registered.
    if(!BaseStageScript.HasInstance) return;
    var net = GetComponent<NetworkPlayerTransform>();
    // An object with no NetworkPlayerTransform is registered only when the stage has no local
    // character yet. The early return keeps it from reaching the slot lookup below.
    if(net == null){
      if(!StageScript.Instance.HasLocalCharacter){
        StageScript.Instance.SetNetworkLogic(this);
      }
      return;
    }
    // The owner slot is mapped to a character, and registration happens only when that character
    // is the local one. Objects owned by other players are never registered.
    var charScript = StageScript.Instance.GetCharacterFromSlot(net.OwnerSlot);
    if(charScript == StageScript.Instance.LocalCharacter){
      StageScript.Instance.SetNetworkLogic(this);
    }
  }

  /// <summary>
  /// Objects cannot travel over the network, so the survivor and tape are reduced to a slot byte
  /// and a goal index byte. Every receiver maps these back through StageScript, so each side's
  /// indexes must match.
  /// </summary>
  public void SendTapeFound(SurvivorController survivor, TapeInstance tape){
    // The host applies the event locally before broadcasting because RpcTapeFound returns early on
    // the host.
    if(MilkNetworkManager.singleton.IsHost){
      _RpcTapeFound(survivor.PlayerSlot, tape.GoalIndex);
      this.CallRpcTapeFound(survivor.PlayerSlot, tape.GoalIndex);
      return;
    }
    // A client only asks the server; the event takes effect on the server and the other clients
    // once the server relays it.
    this.CallCmdTapeFound(survivor.PlayerSlot, tape.GoalIndex);
  }

  /// <summary>
  /// Runs on the server, which here is also the host. The server applies the event itself first for
  /// the same reason as in SendTapeFound: its own RPC copy is skipped.
  /// </summary>
  [Command]
  void CmdTapeFound(byte playerSlot, byte tapeIndex){
    Debug.Log("CmdTapeFound " + playerSlot + "," + tapeIndex);
    _RpcTapeFound(playerSlot, tapeIndex);
    this.CallRpcTapeFound(playerSlot, tapeIndex);
  }
  
  [ClientRpc]
  void RpcTapeFound(byte playerSlot, byte tapeIndex){
    // Skipping on the host is what stops the host from applying each event twice.
    if(MilkNetworkManager.singleton.IsHost) return;
    _RpcTapeFound(playerSlot, tapeIndex);
  }

  void _RpcTapeFound(byte playerSlot, byte tapeIndex){
    Debug.Log("RpcTapeFound " + playerSlot + "," + tapeIndex);
    // Events can arrive while no stage is loaded, for example during scene changes, and are then
    // dropped.
    if(!BaseStageScript.HasInstance) return;
    var s = StageScript.Instance.GetSurvivorFromSlot(playerSlot);
    if(s == null) return;
    // Only remote copies of a survivor are updated. For example, a client in slot 2 finds tape 5.
    // The host applies it because survivor 2 is remote there. When the broadcast reaches the
    // sending client, survivor 2 is local there, so the event stops here because that client
    // already ran it.
    if(!s.IsRemote) return;
    var t = StageScript.Instance.GetGoalFromIndex<TapeInstance>(tapeIndex);
    s.TapePicked(t);
  }

  /// <summary>
  /// Lock buttons are identified by a goal index plus a sub index, so several buttons can share one
  /// goal.
  /// </summary>
  public void SendCombinationButtonPushed(SurvivorController survivor, CombinationLockButtonInstance lockInstance){
    if(MilkNetworkManager.singleton.IsHost){
      _RpcCombinationButtonPushed(survivor.PlayerSlot, lockInstance.GoalIndex, lockInstance.SubIndex);
      this.CallRpcCombinationButtonPushed(survivor.PlayerSlot, lockInstance.GoalIndex, lockInstance.SubIndex);
      return;
    }
    this.CallCmdCombinationButtonPushed(survivor.PlayerSlot, lockInstance.GoalIndex, lockInstance.SubIndex);
  }
  
  [Command]
  void CmdCombinationButtonPushed(byte playerSlot, byte goalIndex, byte subIndex){
    // This log line shows only the slot and goal index; the sub index is still passed on.
    Debug.Log("CmdCombinationButtonPushed " + playerSlot + "," + goalIndex);
    _RpcCombinationButtonPushed(playerSlot, goalIndex, subIndex);
    this.CallRpcCombinationButtonPushed(playerSlot, goalIndex, subIndex);
  }
  
  [ClientRpc]
  void RpcCombinationButtonPushed(byte playerSlot, byte goalIndex, byte subIndex){
    if(MilkNetworkManager.singleton.IsHost) return;
    _RpcCombinationButtonPushed(playerSlot, goalIndex, subIndex);
  }
  
  void _RpcCombinationButtonPushed(byte playerSlot, byte goalIndex, byte subIndex){
    Debug.Log("RpcCombinationButtonPushed " + playerSlot + "," + goalIndex);
    if(!BaseStageScript.HasInstance) return;
    var s = StageScript.Instance.GetSurvivorFromSlot(playerSlot);
    if(s == null) return;
    if(!s.IsRemote) return;
    // Both indexes are needed to find the exact button instance on the receiving side.
    var l = StageScript.Instance.GetGoalFromIndex<CombinationLockButtonInstance>(goalIndex, subIndex);
    s.CombinationButtonPushed(l);
  }

  /// <summary>
  /// Carries the same three bytes as the button event, but the receiver resolves them to the lock
  /// itself.
  /// </summary>
  public void SendCombinationLockOpened(SurvivorController survivor, CombinationLockInstance lockInstance){
    if(MilkNetworkManager.singleton.IsHost){
      _RpcCombinationLockOpened(survivor.PlayerSlot, lockInstance.GoalIndex, lockInstance.SubIndex);
      this.CallRpcCombinationLockOpened(survivor.PlayerSlot, lockInstance.GoalIndex, lockInstance.SubIndex);
      return;
    }
    this.CallCmdCombinationLockOpened(survivor.PlayerSlot, lockInstance.GoalIndex, lockInstance.SubIndex);
  }

  [Command]
  void CmdCombinationLockOpened(byte playerSlot, byte goalIndex, byte subIndex){
    Debug.Log("CmdCombinationLockOpened " + playerSlot + "," + goalIndex + "," + subIndex);
    _RpcCombinationLockOpened(playerSlot, goalIndex, subIndex);
    this.CallRpcCombinationLockOpened(playerSlot, goalIndex, subIndex);
  }
  
  [ClientRpc]
  void RpcCombinationLockOpened(byte playerSlot, byte goalIndex, byte subIndex){
    if(MilkNetworkManager.singleton.IsHost) return;
    _RpcCombinationLockOpened(playerSlot, goalIndex, subIndex);
  }

  void _RpcCombinationLockOpened(byte playerSlot, byte goalIndex, byte subIndex){
    Debug.Log("RpcCombinationLockOpened " + playerSlot + "," + goalIndex + "," + subIndex);
    if(!BaseStageScript.HasInstance) return;
    var s = StageScript.Instance.GetSurvivorFromSlot(playerSlot);
    if(s == null) return;
    if(!s.IsRemote) return;
    // The lock is found by the same goal and sub index the sender read from its own instance.
    var l = StageScript.Instance.GetGoalFromIndex<CombinationLockInstance>(goalIndex, subIndex);
    s.CombinationLockOpened(l);
  }

  /// <summary>
  /// Ritual items are addressed by goal and sub index like the lock parts.
  /// </summary>
  public void SendRitualItemPicked(SurvivorController survivor, RitualItemInstance itemInstance){
    if(MilkNetworkManager.singleton.IsHost){
      _RpcRitualItemPicked(survivor.PlayerSlot, itemInstance.GoalIndex, itemInstance.SubIndex);
      this.CallRpcRitualItemPicked(survivor.PlayerSlot, itemInstance.GoalIndex, itemInstance.SubIndex);
      return;
    }
    this.CallCmdRitualItemPicked(survivor.PlayerSlot, itemInstance.GoalIndex, itemInstance.SubIndex);
  }
  
  [Command]
  void CmdRitualItemPicked(byte playerSlot, byte goalIndex, byte subIndex){
    Debug.Log("CmdRitualItemPicked " + playerSlot + "," + goalIndex);
    _RpcRitualItemPicked(playerSlot, goalIndex, subIndex);
    this.CallRpcRitualItemPicked(playerSlot, goalIndex, subIndex);
  }
  
  [ClientRpc]
  void RpcRitualItemPicked(byte playerSlot, byte goalIndex, byte subIndex){
    if(MilkNetworkManager.singleton.IsHost) return;
    _RpcRitualItemPicked(playerSlot, goalIndex, subIndex);
  }
  
  void _RpcRitualItemPicked(byte playerSlot, byte goalIndex, byte subIndex){
    Debug.Log("RpcRitualItemPicked " + playerSlot + "," + goalIndex);
    if(!BaseStageScript.HasInstance) return;
    var s = StageScript.Instance.GetSurvivorFromSlot(playerSlot);
    if(s == null) return;
    if(!s.IsRemote) return;
    // The item is looked up on this machine before the remote survivor is told it was picked.
    var i = StageScript.Instance.GetGoalFromIndex<RitualItemInstance>(goalIndex, subIndex);
    s.RitualItemPicked(i);
  }

  /// <summary>
  /// Eggs need only a single goal index, like tapes.
  /// </summary>
  public void SendEggBroken(SurvivorController survivor, EggInstance egg){
    if(MilkNetworkManager.singleton.IsHost){
      _RpcEggBroken(survivor.PlayerSlot, egg.GoalIndex);
      this.CallRpcEggBroken(survivor.PlayerSlot, egg.GoalIndex);
      return;
    }
    this.CallCmdEggBroken(survivor.PlayerSlot, egg.GoalIndex);
  }
  
  [Command]
  void CmdEggBroken(byte playerSlot, byte eggIndex){
    Debug.Log("CmdEggBroken " + playerSlot + "," + eggIndex);
    _RpcEggBroken(playerSlot, eggIndex);
    this.CallRpcEggBroken(playerSlot, eggIndex);
  }
  
  [ClientRpc]
  void RpcEggBroken(byte playerSlot, byte eggIndex){
    if(MilkNetworkManager.singleton.IsHost) return;
    _RpcEggBroken(playerSlot, eggIndex);
  }
  
  /// <summary>
  /// This applier differs from the others. It returns on the host through StageScript's own IsHost
  /// flag, and it does not check IsRemote.
  /// </summary>
  void _RpcEggBroken(byte playerSlot, byte eggIndex){
    Debug.Log("RpcEggBroken " + playerSlot + "," + eggIndex);
    if(!BaseStageScript.HasInstance) return;
    var s = StageScript.Instance.GetSurvivorFromSlot(playerSlot);
    // The survivor lookup runs before this check, so on the host the lookup result goes unused.
    if(StageScript.Instance.IsHost) return;
    // Because IsRemote is not checked, the client that broke the egg also runs BrokenEggNet when
    // the broadcast returns to it.
    if(s == null) return;
    var e = StageScript.Instance.GetGoalFromIndex<EggInstance>(eggIndex);
    s.BrokenEggNet(e);
  }
  
  /// <summary>
  /// Only the slot is sent; the receiver needs no extra data to replay compass use.
  /// </summary>
  public void SendSurvivorUseCompass(SurvivorController survivor){
    if(MilkNetworkManager.singleton.IsHost){
      _RpcSurvivorUseCompass(survivor.PlayerSlot);
      this.CallRpcSurvivorUseCompass(survivor.PlayerSlot);
      return;
    }
    this.CallCmdSurvivorUseCompass(survivor.PlayerSlot);
  }
  
  [Command]
  void CmdSurvivorUseCompass(byte playerSlot){
    _RpcSurvivorUseCompass(playerSlot);
    this.CallRpcSurvivorUseCompass(playerSlot);
  }
  
  [ClientRpc]
  void RpcSurvivorUseCompass(byte playerSlot){
    if(MilkNetworkManager.singleton.IsHost) return;
    _RpcSurvivorUseCompass(playerSlot);
  }
  
  void _RpcSurvivorUseCompass(byte playerSlot){
    if(!BaseStageScript.HasInstance) return;
    var s = StageScript.Instance.GetSurvivorFromSlot(playerSlot);
    if(s == null) return;
    // Only remote survivors are updated, as in the other survivor events.
    if(!s.IsRemote) return;
    s.UsedCompass();
  }

  /// <summary>
  /// Cancelling sends just the slot; whatever action the remote survivor is running is cancelled on
  /// each receiver.
  /// </summary>
  public void SendSurvivorCancelAction(SurvivorController survivor){
    if(MilkNetworkManager.singleton.IsHost){
      _RpcSurvivorCancelAction(survivor.PlayerSlot);
      this.CallRpcSurvivorCancelAction(survivor.PlayerSlot);
      return;
    }
    this.CallCmdSurvivorCancelAction(survivor.PlayerSlot);
  }
  
  [Command]
  void CmdSurvivorCancelAction(byte playerSlot){
    Debug.Log("CmdSurvivorCancelAction " + playerSlot);
    _RpcSurvivorCancelAction(playerSlot);
    this.CallRpcSurvivorCancelAction(playerSlot);
  }
  
  [ClientRpc]
  void RpcSurvivorCancelAction(byte playerSlot){
    if(MilkNetworkManager.singleton.IsHost) return;
    _RpcSurvivorCancelAction(playerSlot);
  }
  
  void _RpcSurvivorCancelAction(byte playerSlot){
    Debug.Log("RpcSurvivorCancelAction " + playerSlot);
    if(!BaseStageScript.HasInstance) return;
    var s = StageScript.Instance.GetSurvivorFromSlot(playerSlot);
    if(s == null) return;
    if(!s.IsRemote) return;
    s.CancelAction();
  }

  /// <summary>
  /// Monster events use the monster's PlayerSlot. The receiver compares this slot with the one
  /// monster StageScript holds instead of searching slots.
  /// </summary>
  public void SendMonsterCancelAction(MonsterController monster){
    if(MilkNetworkManager.singleton.IsHost){
      _RpcMonsterCancelAction(monster.PlayerSlot);
      this.CallRpcMonsterCancelAction(monster.PlayerSlot);
      return;
    }
    this.CallCmdMonsterCancelAction(monster.PlayerSlot);
  }

  [Command]
  void CmdMonsterCancelAction(byte monsterSlot){
    Debug.Log("CmdMonsterCancelAction " + monsterSlot);
    _RpcMonsterCancelAction(monsterSlot);
    this.CallRpcMonsterCancelAction(monsterSlot);
  }
  
  [ClientRpc]
  void RpcMonsterCancelAction(byte monsterSlot){
    if(MilkNetworkManager.singleton.IsHost) return;
    _RpcMonsterCancelAction(monsterSlot);
  }
  
  void _RpcMonsterCancelAction(byte monsterSlot){
    Debug.Log("RpcMonsterCancelAction " + monsterSlot);
    if(!BaseStageScript.HasInstance) return;
    // The stage holds a single monster, so lookup is a direct read rather than a slot search.
    var m = StageScript.Instance.Monster;
    if(m == null) return;
    // An event naming any other slot is ignored, so a stale or mismatched slot does nothing.
    if(m.PlayerSlot != monsterSlot) return;
    // As with survivors, only the remote copy replays the cancel.
    if(!m.IsRemote) return;
    m.CancelAction();
  }
  

  /// <summary>
  /// Death travels like the other survivor events. It is the only one here whose applier logs an
  /// error for an unknown slot.
  /// </summary>
  public void SendSurvivorDead(SurvivorController survivor){
    if(MilkNetworkManager.singleton.IsHost){
      _RpcSurvivorDead(survivor.PlayerSlot);
      this.CallRpcSurvivorDead(survivor.PlayerSlot);
      return;
    }
    this.CallCmdSurvivorDead(survivor.PlayerSlot);
  }
  
  [Command]
  void CmdSurvivorDead(byte playerSlot){
    Debug.Log("CmdSurvivorDead " + playerSlot);
    _RpcSurvivorDead(playerSlot);
    this.CallRpcSurvivorDead(playerSlot);
  }
  
  [ClientRpc]
  void RpcSurvivorDead(byte playerSlot){
    if(MilkNetworkManager.singleton.IsHost) return;
    _RpcSurvivorDead(playerSlot);
  }
  
  void _RpcSurvivorDead(byte playerSlot){
    Debug.Log("RpcSurvivorDead " + playerSlot);
    if(!BaseStageScript.HasInstance) return;
    var s = StageScript.Instance.GetSurvivorFromSlot(playerSlot);
    // An unknown slot is reported as an error here, while the other appliers return without a
    // message.
    if(s == null) {
      Debug.LogError("Survivor not found!");
      return;
    }

    // The local copy of the dying survivor has already run its death, so only remote copies call
    // Dead.
    if(!s.IsRemote) return;
    s.Dead();
  }
  
  /// <summary>
  /// Madness, Crazy in the code, travels with only the slot, like death and shout.
  /// </summary>
  public void SendSurvivorCrazy(SurvivorController survivor){
    if(MilkNetworkManager.singleton.IsHost){
      _RpcSurvivorCrazy(survivor.PlayerSlot);
      this.CallRpcSurvivorCrazy(survivor.PlayerSlot);
      return;
    }
    this.CallCmdSurvivorCrazy(survivor.PlayerSlot);
  }
  
  [Command]
  void CmdSurvivorCrazy(byte playerSlot){
    Debug.Log("CmdSurvivorCrazy " + playerSlot);
    _RpcSurvivorCrazy(playerSlot);
    this.CallRpcSurvivorCrazy(playerSlot);
  }
  
  [ClientRpc]
  void RpcSurvivorCrazy(byte playerSlot){
    if(MilkNetworkManager.singleton.IsHost) return;
    _RpcSurvivorCrazy(playerSlot);
  }
  
  void _RpcSurvivorCrazy(byte playerSlot){
    Debug.Log("RpcSurvivorCrazy " + playerSlot);
    if(!BaseStageScript.HasInstance) return;
    var s = StageScript.Instance.GetSurvivorFromSlot(playerSlot);
    if(s == null) return;
    if(!s.IsRemote) return;
    s.Crazy();
  }


  /// <summary>
  /// The shout flag is passed unchanged to Scared on each receiving machine.
  /// </summary>
  public void SendSurvivorScare(SurvivorController survivor, bool shout){
    if(MilkNetworkManager.singleton.IsHost){
      _RpcSurvivorScare(survivor.PlayerSlot, shout);
      this.CallRpcSurvivorScare(survivor.PlayerSlot, shout);
      return;
    }
    this.CallCmdSurvivorScare(survivor.PlayerSlot, shout);
  }
  
  [Command]
  void CmdSurvivorScare(byte playerSlot, bool shout){
    Debug.Log("CmdSurvivorScare " + playerSlot);
    _RpcSurvivorScare(playerSlot, shout);
    this.CallRpcSurvivorScare(playerSlot, shout);
  }
  
  [ClientRpc]
  void RpcSurvivorScare(byte playerSlot, bool shout){
    if(MilkNetworkManager.singleton.IsHost) return;
    _RpcSurvivorScare(playerSlot, shout);
  }
  
  void _RpcSurvivorScare(byte playerSlot, bool shout){
    Debug.Log("RpcSurvivorScare " + playerSlot);
    if(!BaseStageScript.HasInstance) return;
    var s = StageScript.Instance.GetSurvivorFromSlot(playerSlot);
    if(s == null) return;
    if(!s.IsRemote) return;
    // The shout flag chosen on the sending machine decides how Scared runs here.
    s.Scared(shout);
  }

  /// <summary>
  /// Both characters' positions are captured from the sender's transforms when the catch happens.
  /// Receivers therefore get the positions the sender saw, not their own copies' positions.
  /// </summary>
  public void SendSurvivorCaught(MonsterController monster, SurvivorController survivor){
    if(MilkNetworkManager.singleton.IsHost){
      _RpcSurvivorCaught(monster.PlayerSlot, survivor.PlayerSlot, monster.transform.position, survivor.transform.position);
      this.CallRpcSurvivorCaught(monster.PlayerSlot, survivor.PlayerSlot, monster.transform.position, survivor.transform.position);
      return;
    }
    this.CallCmdSurvivorCaught(monster.PlayerSlot, survivor.PlayerSlot, monster.transform.position, survivor.transform.position);
  }
  
  [Command]
  void CmdSurvivorCaught(byte monsterSlot, byte playerSlot, Vector3 monsterPos, Vector3 survivorPos){
    Debug.Log("CmdSurvivorCaught " + monsterSlot + "," + playerSlot);
    _RpcSurvivorCaught(monsterSlot, playerSlot, monsterPos, survivorPos);
    this.CallRpcSurvivorCaught(monsterSlot, playerSlot, monsterPos, survivorPos);
  }
  
  [ClientRpc]
  void RpcSurvivorCaught(byte monsterSlot, byte playerSlot, Vector3 monsterPos, Vector3 survivorPos){
    if(MilkNetworkManager.singleton.IsHost) return;
    _RpcSurvivorCaught(monsterSlot, playerSlot, monsterPos, survivorPos);
  }
  
  /// <summary>
  /// The catch is replayed on the monster, not the survivor, so the checks below concern the
  /// monster's slot and remote state.
  /// </summary>
  void _RpcSurvivorCaught(byte monsterSlot, byte playerSlot, Vector3 monsterPos, Vector3 survivorPos){
    Debug.Log("RpcSurvivorCaught " + monsterSlot + "," + playerSlot);
    if(!BaseStageScript.HasInstance) return;
    var m = StageScript.Instance.Monster;
    // The catch is ignored unless it names the current monster.
    if(m.PlayerSlot != monsterSlot) return;
    // The machine that controls the monster already ran the catch, so only remote monster copies
    // replay it.
    if(!m.IsRemote) return;
    var s = StageScript.Instance.GetSurvivorFromSlot(playerSlot);
    if(s == null) return;
    // The monster receives the survivor and both captured positions, so each machine stages the
    // catch from the same coordinates.
    m.SurvivorCaught(s, monsterPos, survivorPos);
  }

  /// <summary>
  /// Shouting carries only the slot and, like compass use, has no debug logging.
  /// </summary>
  public void SendSurvivorShout(SurvivorController survivor){
    if(MilkNetworkManager.singleton.IsHost){
      _RpcSurvivorShout(survivor.PlayerSlot);
      this.CallRpcSurvivorShout(survivor.PlayerSlot);
      return;
    }
    this.CallCmdSurvivorShout(survivor.PlayerSlot);
  }
  
  [Command]
  void CmdSurvivorShout(byte playerSlot){
    _RpcSurvivorShout(playerSlot);
    this.CallRpcSurvivorShout(playerSlot);
  }
  
  [ClientRpc]
  void RpcSurvivorShout(byte playerSlot){
    if(MilkNetworkManager.singleton.IsHost) return;
    _RpcSurvivorShout(playerSlot);
  }
  
  void _RpcSurvivorShout(byte playerSlot){
    if(!BaseStageScript.HasInstance) return;
    var s = StageScript.Instance.GetSurvivorFromSlot(playerSlot);
    if(s == null) return;
    if(!s.IsRemote) return;
    s.Shout();
  }
  
  /// <summary>
  /// Position, rotation and the dropInPlace flag come from the sender and are replayed as given.
  /// Receivers do not compute their own drop point.
  /// </summary>
  public void SendSurvivorDropLightstick(SurvivorController survivor, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation, bool dropInPlace){
    if(MilkNetworkManager.singleton.IsHost){
      _RpcSurvivorDropLightstick(survivor.PlayerSlot, position, rotation, dropInPlace);
      this.CallRpcSurvivorDropLightstick(survivor.PlayerSlot, position, rotation, dropInPlace);
      return;
    }
    this.CallCmdSurvivorDropLightstick(survivor.PlayerSlot, position, rotation, dropInPlace);
  }
  
  [Command]
  void CmdSurvivorDropLightstick(byte playerSlot, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation, bool dropInPlace){
    Debug.Log("CmdSurvivorDropLightstick " + playerSlot);
    _RpcSurvivorDropLightstick(playerSlot, position, rotation, dropInPlace);
    this.CallRpcSurvivorDropLightstick(playerSlot, position, rotation, dropInPlace);
  }
  
  [ClientRpc]
  void RpcSurvivorDropLightstick(byte playerSlot, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation, bool dropInPlace){
    if(MilkNetworkManager.singleton.IsHost) return;
    _RpcSurvivorDropLightstick(playerSlot, position, rotation, dropInPlace);
  }
  
  void _RpcSurvivorDropLightstick(byte playerSlot, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation, bool dropInPlace){
    Debug.Log("RpcSurvivorDropLightstick " + playerSlot);
    if(!BaseStageScript.HasInstance) return;
    var s = StageScript.Instance.GetSurvivorFromSlot(playerSlot);
    if(s == null) return;
    if(!s.IsRemote) return;
    // The remote survivor drops the lightstick at the sent pose, and dropInPlace is passed on
    // unchanged.
    s.DropLightstick(position, rotation, dropInPlace);
  }
  
  /// <summary>
  /// Ghost lights carry a pose like lightsticks but have no dropInPlace flag.
  /// </summary>
  public void SendSurvivorDropGhostLight(SurvivorController survivor, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation){
    if(MilkNetworkManager.singleton.IsHost){
      _RpcSurvivorDropGhostLight(survivor.PlayerSlot, position, rotation);
      this.CallRpcSurvivorDropGhostLight(survivor.PlayerSlot, position, rotation);
      return;
    }
    this.CallCmdSurvivorDropGhostLight(survivor.PlayerSlot, position, rotation);
  }
  
  /// <summary>
  /// Runs on the server: it applies the drop first, then broadcasts it, like the other commands.
  /// </summary>
  [Command]
  void CmdSurvivorDropGhostLight(byte playerSlot, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation){
    Debug.Log("CmdSurvivorDropGhostLight " + playerSlot);
    _RpcSurvivorDropGhostLight(playerSlot, position, rotation);
    this.CallRpcSurvivorDropGhostLight(playerSlot, position, rotation);
  }
}
