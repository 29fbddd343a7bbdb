// UNET stand-in: networked scripts; keeps the commands and RPCs the generated code registers and runs them by id.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Base of networked scripts. The generated CallCmd*/CallRpc* write a message and hand it to
    /// SendCommandInternal/SendRPCInternal/SendTargetRPCInternal; the receiving side finds the object by net id and
    /// the registered invoker by the command or RPC id, and runs it with a reader over the arguments.
    /// </summary>
    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        private sealed class Invoker
        {
            public Type invokeClass;
            public CmdDelegate function;
            public bool command;
        }

        private static readonly Dictionary<int, Invoker> invokers = new Dictionary<int, Invoker>();

        [NonSerialized] private NetworkIdentity identity;
        [NonSerialized] private uint dirtyBits;

        private NetworkIdentity myView
        {
            get
            {
                if (identity == null)
                {
                    identity = GetComponent<NetworkIdentity>();
                }
                return identity;
            }
        }

        public bool isServer { get { return myView != null && myView.isServer; } }
        public bool isLocalPlayer { get { return myView != null && myView.isLocalPlayer; } }
        public bool hasAuthority { get { return myView != null && myView.hasAuthority; } }
        public NetworkInstanceId netId { get { return myView == null ? NetworkInstanceId.Zero : myView.netId; } }
        public NetworkConnection connectionToServer { get { return myView == null ? null : myView.connectionToServer; } }
        public NetworkConnection connectionToClient { get { return myView == null ? null : myView.connectionToClient; } }
        public short playerControllerId { get { return myView == null ? (short)-1 : myView.playerControllerId; } }

        protected internal uint syncVarDirtyBits { get { return dirtyBits; } }

        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            Register(invokeClass, cmdHash, func, true);
        }

        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            Register(invokeClass, cmdHash, func, false);
        }

        private static void Register(Type invokeClass, int cmdHash, CmdDelegate func, bool command)
        {
            if (!invokers.ContainsKey(cmdHash))
            {
                invokers[cmdHash] = new Invoker { invokeClass = invokeClass, function = func, command = command };
            }
        }

        /// <summary>Runs the invoker registered for the id on the object's behaviour of the registering class.</summary>
        internal static bool InvokeHandler(NetworkIdentity target, int hash, NetworkReader reader, bool command)
        {
            Invoker invoker;
            if (!invokers.TryGetValue(hash, out invoker) || invoker.command != command)
            {
                return false;
            }
            foreach (NetworkBehaviour behaviour in target.Behaviours)
            {
                if (invoker.invokeClass.IsInstanceOfType(behaviour))
                {
                    invoker.function(behaviour, reader);
                    return true;
                }
            }
            return false;
        }

        /// <summary>Sends a written command (size placeholder, MsgType.Command, id, net id, arguments) to the server.</summary>
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
        {
            if (!isLocalPlayer && !hasAuthority)
            {
                Debug.LogWarning("Trying to send command for object without authority.");
                return;
            }
            if (ClientScene.readyConnection == null)
            {
                Debug.LogError("Send command attempted with no client running [client=" + connectionToServer + "].");
                return;
            }
            writer.FinishMessage();
            ClientScene.readyConnection.SendWriter(writer, channelId);
        }

        /// <summary>Sends a written RPC to every ready client.</summary>
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                Debug.LogWarning("ClientRpc call on un-spawned object");
                return;
            }
            writer.FinishMessage();
            NetworkServer.SendWriterToReady(gameObject, writer, channelId);
        }

        /// <summary>Sends a written RPC to one client's connection.</summary>
        protected void SendTargetRPCInternal(NetworkConnection conn, NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                Debug.LogWarning("TargetRpc call on un-spawned object");
                return;
            }
            writer.FinishMessage();
            conn.SendWriter(writer, channelId);
        }

        /// <summary>Sets a SyncVar field and marks its bit dirty when the value changes.</summary>
        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (!EqualityComparer<T>.Default.Equals(value, fieldValue))
            {
                SetDirtyBit(dirtyBit);
                fieldValue = value;
            }
        }

        public void SetDirtyBit(uint dirtyBit)
        {
            dirtyBits |= dirtyBit;
        }

        public void ClearAllDirtyBits()
        {
            dirtyBits = 0;
        }

        /// <summary>Writes the SyncVars: all on the initial state, else the dirty mask and the dirty ones.</summary>
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            if (!initialState)
            {
                writer.WritePackedUInt32(0);
            }
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (!initialState)
            {
                reader.ReadPackedUInt32();
            }
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStartLocalPlayer()
        {
        }
    }
}
