/*
 * Synchronizes a character's position, yaw, camera pitch and a few state values across the network
 * using UNet. The peer with authority builds a snapshot in Update at most once per SendInterval. A
 * client sends it as a command to the server, which applies it locally and forwards it by
 * TargetRpc to every other ready connection; a host sends it straight to all ready non-owner
 * connections. Receivers store the latest snapshot and push its position forward by half the
 * combined round-trip time. Each frame they then ease the character toward that simulated pose,
 * snapping if it is too far away. Start must find the character first, or the component disables
 * itself.
 */
using System;
using UnityEngine.Networking;
using UnityEngine;

/// <summary>
/// This attribute's interval is separate from the SendInterval constant that Update uses to
/// throttle its own sends.
/// </summary>
[NetworkSettings(sendInterval = (1.0f/90.0f))]
public class NetworkPlayerTransform : MilkNetworkBehaviour {
    /// <summary>
    /// Bound in Start; while it is null, ApplyTransform does nothing.
    /// </summary>
    private EntityController player;
    private MilkFirstPersonController fpsController;
    private MilkFirstPersonCamera fpsCamera;

    /// <summary>
    /// Fraction of the remaining gap closed per frame: 0.1 moves the character 10% of the way
    /// toward simulatedPosition each frame, so convergence speed depends on frame rate.
    /// </summary>
    [Range(0, 1)]
    public float InterpFactor = 0.1f;

    private NetworkIdentity identity;

    /// <summary>
    /// Fields are shared by both character kinds. For survivors, running_directLight holds
    /// IsRunning, flashlight_dizzy holds FlashlightOn and flashlightPower holds BatteryLife. For
    /// monsters they hold UnderDirectLight, IsDizzy and Endurance.
    /// </summary>
    public struct PlayerSnapshot {
        public Vector3 position;
        public Vector3 speed;

        public float rotation,
                     pitch;

        public bool running_directLight;
        public bool flashlight_dizzy;
        public float flashlightPower;
    }

    /// <summary>
    /// Its speed is reused every frame to extrapolate simulatedPosition until the next snapshot
    /// arrives.
    /// </summary>
    private PlayerSnapshot lastSnapshot;

    private Vector3 simulatedPosition;
    private float simulatedRotation, simulatedPitch;

    /// <summary>
    /// Zero means no snapshot has been received yet; that blocks ApplyTransform and makes the first
    /// snapshot snap the transform.
    /// </summary>
    private float lastUpdate;

    /// <summary>
    /// Gap in world units beyond which the remote character is placed directly instead of moved.
    /// </summary>
    private const float TeleportDistance = 5;
    private const float SendInterval = 1.0f / 60.0f;
    private float lastSendTime;

    #region Unity Callbacks
    private void Awake() {
        identity = GetComponent<NetworkIdentity>();
    }

    private void Start() {
        if (!BaseStageScript.HasInstance) {
            enabled = false;
            Debug.LogWarning("Stage not found - NetworkTransform disabled");
            return;
        }

        player = StageScript.Instance.GetCharacterFromSlot(OwnerSlot);
        // Slot 110 falls back to the stage's Monster when no character is assigned to it.
        if (player == null && OwnerSlot == 110)
            player = StageScript.Instance.Monster;

        if (player == null) {
            enabled = false;
            Debug.LogWarning("Character not found for slot " + OwnerSlot + " - NetworkTransform disabled");
            return;
        }

        player.SetNetworkTransform(this);
        fpsController = player.GetComponent<MilkFirstPersonController>();
        fpsCamera = player.GetComponent<MilkFirstPersonCamera>();
    }
    #endregion

    private void ApplyTransform() {
        if (player == null || fpsController == null)
            return;

        float deltaTime = Time.deltaTime;

        // Until the first snapshot arrives there is no target, so the character is left alone.
        if (lastUpdate != 0) {
            // Simulate 
            simulatedPosition += lastSnapshot.speed * deltaTime;

            // With a 6 unit gap the character snaps; with a 2 unit gap it moves 0.2 units through
            // CharacterController.Move, so collisions still apply.
            if (Vector3.Distance(player.transform.position, simulatedPosition) > TeleportDistance)
                // Teleport
                player.transform.position = simulatedPosition;
            else {
                // Interpolate
                Vector3 pos = Vector3.Lerp(player.transform.position, simulatedPosition, InterpFactor);

                // Move
                if (fpsController.gameObject.activeInHierarchy)
                    fpsController.CharacterController.Move(pos - player.transform.position);
            }

            // Apply transform
            simulatedRotation = Mathf.LerpAngle(simulatedRotation, lastSnapshot.rotation, InterpFactor);
            // LerpAngle takes the short way round, so 350 toward 10 passes through 0 instead of
            // sweeping back 340 degrees.
            simulatedPitch = Mathf.LerpAngle(simulatedPitch, lastSnapshot.pitch, InterpFactor);

            // Only yaw goes onto the body; pitch goes to the camera below.
            player.transform.rotation = Quaternion.Euler(0, simulatedRotation, 0);

            if (fpsCamera != null)
                fpsCamera.PitchLimits.LookPitch = simulatedPitch;
        }
    }

    /// <summary>
    /// Resets the extrapolated position and yaw so that ApplyTransform continues from the new spot
    /// instead of pulling the character back; pitch is kept.
    /// </summary>
    public void WasTeleported(Vector3 position, Quaternion rotation) {
        simulatedPosition = position;
        simulatedRotation = rotation.eulerAngles.y;
    }

    private void Update() {
        if (hasAuthority) {
            // Client auth
            if (Time.time - lastSendTime > SendInterval) {
                SendData();
                lastSendTime = Time.time;
            }
        }
        else
            ApplyTransform();
    }




    private PlayerSnapshot GetSnapshot() {
        var snapshot = new PlayerSnapshot();

        snapshot.position = player.transform.position;
        snapshot.rotation = player.transform.localEulerAngles.y;
        snapshot.pitch = fpsCamera.CurrentPitch;
        // MovementDir is sent as the velocity that receivers multiply by elapsed seconds.
        snapshot.speed = fpsController.MovementDir;

        // Any character that is not a survivor is read as a monster.
        var survivor = player as SurvivorController;
        var monster = player as MonsterController;

        if (survivor != null) {
            snapshot.running_directLight = player.Movement.IsRunning;
            snapshot.flashlight_dizzy = survivor.Data.FlashlightOn;
            snapshot.flashlightPower = survivor.Data.BatteryLife.Value;
        }
        else {
            snapshot.flashlight_dizzy = monster.Data.IsDizzy;
            snapshot.running_directLight = monster.Data.UnderDirectLight;
            snapshot.flashlightPower = monster.Data.Endurance.Value;
        }

        return snapshot;
    }

    #region Networking
    private void SendData() {
        if (MilkNetworkManager.singleton == null)
            return;

        var snapshot = GetSnapshot();

        // The host passes an RTT of 0 because the snapshot does not cross a client-to-server hop.
        if (MilkNetworkManager.singleton.IsHost) {
            // Send to all non-auth clients
            var numConnections = NetworkServer.connections.Count;
            // The owner is skipped so that a client never receives its own state back.
            var owner = identity.clientAuthorityOwner;

            for (int i = 0; i < numConnections; ++i) {
                NetworkConnection conn = NetworkServer.connections[i];
                if (conn != null && conn != owner && conn.isReady) {
                    CallTargetReceiveTransform(conn, snapshot, 0);
                }
            }
        }
        else {
            // Client
            CallCmdSetTransform(snapshot);
        }
    }

    /// <summary>
    /// Runs on the server; channel 1 matches the channel used when sending.
    /// </summary>
    [Command(channel = 1)]
    private void CmdSetTransform(PlayerSnapshot snapshot) {
        var owner = identity.clientAuthorityOwner;

        byte error;
        int rtt;

        // Local host
        if (owner.hostId < 0) {
            // A negative hostId marks the host's own local connection, which has no transport RTT
            // to measure.
            error = 0;
            rtt = 0;
        }
        else {
            // Round-trip time in milliseconds to the sending client; the error code is not
            // checked.
            rtt = NetworkTransport.GetCurrentRTT(
                owner.hostId,
                MilkNetworkManager.singleton.GetTransportConnectionId(owner),
                out error);
        }

        // Applies the snapshot to the server's own copy directly, with no connection.
        _TargetReceiveTransform(null, snapshot, rtt);

        // Send to all connections except the client that sent it
        var numConnections = NetworkServer.connections.Count;

        // The sender's RTT is forwarded so that each receiver can add its own RTT to the server.
        for (int i = 0; i < numConnections; ++i) {
            NetworkConnection conn = NetworkServer.connections[i];
            if (conn != null && conn != owner && conn.isReady) {
                CallTargetReceiveTransform(conn, snapshot, rtt);
            }
        }
    }

    /// <summary>
    /// Combined milliseconds (server hop plus sender hop) measured at the last received snapshot.
    /// </summary>
    public int LastRTT { get { return lastRTT; } }
    private int lastRTT;

    /// <summary>
    /// Runs on the targeted client; the host returns early because CmdSetTransform has already
    /// applied the snapshot there.
    /// </summary>
    [TargetRpc(channel = 1)]
    private void TargetReceiveTransform(NetworkConnection nc, PlayerSnapshot snapshot, int clientRTT) {
        // Don't update ourselves
        if (hasAuthority)
            return;

        if (MilkNetworkManager.singleton.IsHost)
            return; // Ignore since the CmdSetTransform version will be called

        _TargetReceiveTransform(nc, snapshot, clientRTT);
    }

    private void _TargetReceiveTransform(NetworkConnection nc, PlayerSnapshot snapshot, int clientRTT) {
        lastSnapshot = snapshot;

        // Calculate simulated position

        int serverRTT = (MilkNetworkManager.singleton.IsHost)
            ? 0
            : MilkNetworkManager.singleton.client.GetRTT();

        // Example: a 40 ms server RTT plus a 60 ms client RTT gives 100 ms, so 0.05 s one way;
        // with speed (2,0,0) the target becomes position + (0.1,0,0).
        int totalRTT = serverRTT + clientRTT;
        lastRTT = totalRTT;
        float RTTinSeconds = (totalRTT) * 0.5f * 0.001f;

        simulatedPosition = snapshot.position + lastSnapshot.speed * RTTinSeconds;

        // Initial Teleport
        if (lastUpdate == 0) {
            // First snapshot: yaw and pitch are taken as-is instead of eased in.
            transform.position = snapshot.position;
            simulatedRotation = lastSnapshot.rotation;
            simulatedPitch = lastSnapshot.pitch;
        }

        // Backdated by the one-way delay; any nonzero value enables ApplyTransform.
        lastUpdate = Time.time - RTTinSeconds;

        // Apply crap
        var survivor = player as SurvivorController;
        if (survivor != null) {
            // Only remote movement components accept the running flag.
            RemoteEntityMovement move = survivor.Movement as RemoteEntityMovement;
            if(move != null)
                move.SetRunning(snapshot.running_directLight);

            survivor.Data.BatteryLife.Value = snapshot.flashlightPower;
            survivor.Data.SetFlashlight(snapshot.flashlight_dizzy);
        }

        var monster = player as MonsterController;
        if(monster != null) {
            monster.Data.Endurance.Value = snapshot.flashlightPower;
            // SetDizzy receives both the dizzy flag and the direct-light flag.
            monster.Data.SetDizzy(snapshot.flashlight_dizzy, snapshot.running_directLight);
        }
    }
    #endregion

    #region Generated network code
    /// <summary>
    /// Command hash, assigned in the static constructor and written into every outgoing command.
    /// </summary>
    private static int kCmdCmdSetTransform;

    /// <summary>
    /// On a host (isServer) the command runs in place. Otherwise the snapshot is serialized after a
    /// header, the hash and the netId, and sent on channel 1.
    /// </summary>
    public void CallCmdSetTransform(PlayerSnapshot snapshot) {
        if (!NetworkClient.active) {
            Debug.LogError("Command function CmdSetTransform called on server.");
            return;
        }
        if (isServer) {
            CmdSetTransform(snapshot);
            return;
        }
        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)kCmdCmdSetTransform);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        Unity.GeneratedNetworkCode._WritePlayerSnapshot_NetworkPlayerTransform(writer, snapshot);
        SendCommandInternal(writer, 1, "CmdSetTransform");
    }

    /// <summary>
    /// Server-side dispatcher: reads the snapshot in the same layout CallCmdSetTransform wrote it
    /// and runs the command.
    /// </summary>
    protected static void InvokeCmdCmdSetTransform(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkServer.active) {
            Debug.LogError("Command CmdSetTransform called on client.");
            return;
        }
        ((NetworkPlayerTransform)obj).CmdSetTransform(Unity.GeneratedNetworkCode._ReadPlayerSnapshot_NetworkPlayerTransform(reader));
    }

    private static int kTargetRpcTargetReceiveTransform;

    /// <summary>
    /// Server-only. The snapshot is followed by the RTT, packed as an unsigned integer, and sent to
    /// one connection.
    /// </summary>
    public void CallTargetReceiveTransform(NetworkConnection target, PlayerSnapshot snapshot, int clientRTT) {
        if (!NetworkServer.active) {
            Debug.LogError("TargetRPC Function TargetReceiveTransform called on client.");
            return;
        }
        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)2);
        writer.WritePackedUInt32((uint)kTargetRpcTargetReceiveTransform);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        Unity.GeneratedNetworkCode._WritePlayerSnapshot_NetworkPlayerTransform(writer, snapshot);
        writer.WritePackedUInt32((uint)clientRTT);
        SendTargetRPCInternal(target, writer, 1, "TargetReceiveTransform");
    }

    /// <summary>
    /// Client-side dispatcher: passes the client's ready connection as the target argument.
    /// </summary>
    protected static void InvokeRpcTargetReceiveTransform(NetworkBehaviour obj, NetworkReader reader) {
        if (!NetworkClient.active) {
            Debug.LogError("TargetRPC TargetReceiveTransform called on server.");
            return;
        }
        ((NetworkPlayerTransform)obj).TargetReceiveTransform(ClientScene.readyConnection, Unity.GeneratedNetworkCode._ReadPlayerSnapshot_NetworkPlayerTransform(reader), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Registers both dispatchers under fixed hashes; every peer must use the same values for
    /// messages to be routed.
    /// </summary>
    static NetworkPlayerTransform() {
        kCmdCmdSetTransform = -1353916676;
        NetworkBehaviour.RegisterCommandDelegate(typeof(NetworkPlayerTransform), kCmdCmdSetTransform, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSetTransform));
        kTargetRpcTargetReceiveTransform = 1105957833;
        NetworkBehaviour.RegisterRpcDelegate(typeof(NetworkPlayerTransform), kTargetRpcTargetReceiveTransform, new NetworkBehaviour.CmdDelegate(InvokeRpcTargetReceiveTransform));
    }
    #endregion
}
