/*
 * Lets this peer take over as host when its connection to the current host drops. On disconnect
 * the client stays in the online scene and starts a coroutine that polls, for up to 10 real-time
 * seconds, whether the session now reports this peer as host. Once it does, the coroutine finds
 * its own entry in the peer list, configures the server and tries to become the new host. On
 * success it passes its connection id and the peers to the network manager. If the window runs
 * out, it falls back to ordinary client disconnect handling. ClientStarted must run for a client
 * before any of this can happen.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;

//this class is used when the connection between player and host is lost, allows this peer to become the new host
class MilkMigrationManager : NetworkMigrationManager {
    public MilkMigrationManager() {

    }

    protected override void OnClientDisconnectedFromHost(NetworkConnection conn, out SceneChangeOption sceneChange) {
        Debug.Log("OnClientDisconnectedFromHost");
        sceneChange = SceneChangeOption.StayInOnlineScene;

        // Running the wait as a coroutine lets frames keep advancing while the session decides who
        // hosts.
        StartCoroutine(WaitForNewHost(conn));
    }

    private void EmptyMethod(NetworkMessage msg) {

    }

    public void ClientStarted(NetworkClient client) {
        // Returns without initializing when the client already has a handler under message id 11,
        // so repeated calls initialize once.
        if (client.handlers.ContainsKey(11)) {
            return;
        }

        Initialize(client, MilkNetworkManager.singleton.matchInfo);
    }

    private IEnumerator WaitForNewHost(NetworkConnection conn) {
        MilkNetworkManager networkManager = MilkNetworkManager.singleton;
        // Real time since startup ignores Time.timeScale, so pausing or slowing the game does not
        // stretch the 10 second window.
        float time = Time.realtimeSinceStartup;

        Debug.Log("Host migration started");
        while (Time.realtimeSinceStartup - time < 10f) {
            if (!MilkNetworkManager.singleton.Session.IsHost) {
                yield return null;
                continue;
            }

            // If no peer is marked isYou, this loop ends without acting and the outer loop keeps
            // waiting until the timeout.
            for (int i = 0; i < peers.Length; i++) {
                if (!peers[i].isYou) {
                    continue;
                }

                yield return null;
                NetworkServer.Configure(networkManager.connectionConfig, networkManager.maxPlayers);
                bool success = BecomeNewHost(networkManager.networkPort);
                Debug.Log("BecomeNewHost: " + success);

                if (success) {
                    networkManager.BecameHost(peers[i].connectionId, peers);
                }
                // Ends after the first attempt whether or not it succeeded, so the timeout
                // fallback below only runs when no attempt was made.
                yield break;
            }

            yield return null;
        }

        Debug.Log("Host Migration ended, no new host found!");
        networkManager.OnClientDisconnect(conn);
    }

    private void OnGUI() {

    }

    protected override void OnServerReconnectPlayer(NetworkConnection newConnection, GameObject oldPlayer, int oldConnectionId, short playerControllerId, NetworkReader extraMessageReader) {
        Debug.Log("OnServerReconnectPlayer");
        base.OnServerReconnectPlayer(newConnection, oldPlayer, oldConnectionId, playerControllerId, extraMessageReader);
    }

    protected override void OnAuthorityUpdated(GameObject go, int connectionId, bool authorityState) {
        base.OnAuthorityUpdated(go, connectionId, authorityState);
    }
}
