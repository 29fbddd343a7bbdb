/*
 * Carries the game's survivor and monster actions from a client to the server, and server events
 * back to clients. Each CallCmd method is the client-side entry point: with no active client it
 * logs and drops the call, on a host it runs the matching Cmd handler directly, and otherwise it
 * builds a command message and sends it on channel 0. The message holds a length slot, the message
 * type, the command id, this object's network id, then the arguments in declaration order. Each
 * static InvokeRpc method is the receiving end of a server-to-client call: it refuses to run
 * without an active client, casts the target to this class, and reads the arguments back in the
 * order and encodings the sender used. The static kCmd fields are the ids that tag each command
 * message, so sender and receiver must agree on both the id and the field layout.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;

public partial class WhiteNoiseNetworkLogicBehaviour : NetworkBehaviour
{
	/// <summary>
	/// Id written into every CmdSurvivorStartChargeBattery message right after the message type, so
	/// the server can route the message to the right handler. Each kCmd field in this class plays
	/// the same role for its own command.
	/// </summary>
	private static int kCmdCmdSurvivorStartChargeBattery;

	/// <summary>
	/// Asks the server to start a battery charge for a survivor slot and battery index. On a host
	/// the handler runs at once. On a remote client the request is only serialized here and takes
	/// effect when the server processes it.
	/// </summary>
	public void CallCmdSurvivorStartChargeBattery(byte survivorSlot, byte batteryIndex)
	{
		// With no active client there is no connection to send through, so the call is logged and
		// dropped without reaching the handler.
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"Command function CmdSurvivorStartChargeBattery called on server.");
			return;
		}
		// On a host, client and server share this object, so the handler is invoked directly and
		// nothing is serialized or sent.
		if (base.isServer)
		{
			this.CmdSurvivorStartChargeBattery(survivorSlot, batteryIndex);
			return;
		}
		// A new writer per call keeps messages independent. The fields below must be written in
		// exactly the order the server-side reader consumes them.
		NetworkWriter networkWriter = new NetworkWriter();
		// Two-byte placeholder for the message length. The send step fills it in once the body
		// size is known, so it has to come first.
		networkWriter.Write((short)0);
		// Message type 5 is the Unity networking command message, which makes the server dispatch
		// on the command id that follows.
		networkWriter.Write((short)((ushort)5));
		// Packed encoding keeps small values short. The int id is reinterpreted as unsigned, so a
		// negative id still travels as the same 32 bits.
		networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorStartChargeBattery);
		// The network id selects which networked object on the server runs the command.
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		// Each byte argument is widened and packed, and any value up to 240 fits in one byte. For
		// example, slot 3 and battery index 7 add two bytes in total.
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)batteryIndex);
		// Sends the finished message on channel 0 of the client's ready connection.
		base.SendCommandInternal(networkWriter, 0, "CmdSurvivorStartChargeBattery");
	}

	/// <summary>
	/// Command id for CmdSurvivorChargedBattery.
	/// </summary>
	private static int kCmdCmdSurvivorChargedBattery;

	/// <summary>
	/// Reports a completed battery charge. It uses the same slot-then-battery layout as the start
	/// call, so only the command id tells the two messages apart on the wire.
	/// </summary>
	public void CallCmdSurvivorChargedBattery(byte survivorSlot, byte batteryIndex)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"Command function CmdSurvivorChargedBattery called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdSurvivorChargedBattery(survivorSlot, batteryIndex);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorChargedBattery);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)batteryIndex);
		base.SendCommandInternal(networkWriter, 0, "CmdSurvivorChargedBattery");
	}

	/// <summary>
	/// Command id for CmdSurvivorStartReadingBook.
	/// </summary>
	private static int kCmdCmdSurvivorStartReadingBook;

	/// <summary>
	/// Starts a survivor reading a book. The goal index is packed between the slot and the book
	/// index, and the server must read three packed values in that order.
	/// </summary>
	public void CallCmdSurvivorStartReadingBook(byte survivorSlot, byte goalIndex, byte bookIndex)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"Command function CmdSurvivorStartReadingBook called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdSurvivorStartReadingBook(survivorSlot, goalIndex, bookIndex);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorStartReadingBook);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)goalIndex);
		networkWriter.WritePackedUInt32((uint)bookIndex);
		base.SendCommandInternal(networkWriter, 0, "CmdSurvivorStartReadingBook");
	}

	/// <summary>
	/// Command id for CmdSurvivorReadBook.
	/// </summary>
	private static int kCmdCmdSurvivorReadBook;

	/// <summary>
	/// Reports a book as read. subIndex is the third packed value, after bookIndex.
	/// </summary>
	public void CallCmdSurvivorReadBook(byte survivorSlot, byte bookIndex, byte subIndex)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"Command function CmdSurvivorReadBook called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdSurvivorReadBook(survivorSlot, bookIndex, subIndex);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorReadBook);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)bookIndex);
		networkWriter.WritePackedUInt32((uint)subIndex);
		base.SendCommandInternal(networkWriter, 0, "CmdSurvivorReadBook");
	}

	/// <summary>
	/// Command id for CmdSurvivorStartPerformingRitual.
	/// </summary>
	private static int kCmdCmdSurvivorStartPerformingRitual;

	/// <summary>
	/// Starts a ritual, sending the slot, goal index and pentagram index as three packed values in
	/// that order.
	/// </summary>
	public void CallCmdSurvivorStartPerformingRitual(byte survivorSlot, byte goalIndex, byte pentagramIndex)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"Command function CmdSurvivorStartPerformingRitual called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdSurvivorStartPerformingRitual(survivorSlot, goalIndex, pentagramIndex);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorStartPerformingRitual);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)goalIndex);
		networkWriter.WritePackedUInt32((uint)pentagramIndex);
		base.SendCommandInternal(networkWriter, 0, "CmdSurvivorStartPerformingRitual");
	}

	/// <summary>
	/// Command id for CmdSurvivorFinishedRitual.
	/// </summary>
	private static int kCmdCmdSurvivorFinishedRitual;

	/// <summary>
	/// Reports a finished ritual, sending the slot, pentagramIndexIndex and subIndex as three
	/// packed values in that order.
	/// </summary>
	public void CallCmdSurvivorFinishedRitual(byte survivorSlot, byte pentagramIndexIndex, byte subIndex)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"Command function CmdSurvivorFinishedRitual called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdSurvivorFinishedRitual(survivorSlot, pentagramIndexIndex, subIndex);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorFinishedRitual);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)pentagramIndexIndex);
		networkWriter.WritePackedUInt32((uint)subIndex);
		base.SendCommandInternal(networkWriter, 0, "CmdSurvivorFinishedRitual");
	}

	/// <summary>
	/// Command id for CmdSurvivorStartPickingConsumible.
	/// </summary>
	private static int kCmdCmdSurvivorStartPickingConsumible;

	/// <summary>
	/// Starts picking up a consumable. The index is a short, unlike the byte indices used by the
	/// other commands.
	/// </summary>
	public void CallCmdSurvivorStartPickingConsumible(byte survivorSlot, short consumibleIndex)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"Command function CmdSurvivorStartPickingConsumible called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdSurvivorStartPickingConsumible(survivorSlot, consumibleIndex);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorStartPickingConsumible);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		// The short is converted to uint before packing. Index 500 packs to two bytes, while a
		// negative index such as -1 becomes 4294967295 and takes five bytes.
		networkWriter.WritePackedUInt32((uint)consumibleIndex);
		base.SendCommandInternal(networkWriter, 0, "CmdSurvivorStartPickingConsumible");
	}

	/// <summary>
	/// Command id for CmdSurvivorPickedConsumible.
	/// </summary>
	private static int kCmdCmdSurvivorPickedConsumible;

	/// <summary>
	/// Reports a completed pickup with the same slot-and-short-index layout as the start call.
	/// </summary>
	public void CallCmdSurvivorPickedConsumible(byte survivorSlot, short consumibleIndex)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"Command function CmdSurvivorPickedConsumible called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdSurvivorPickedConsumible(survivorSlot, consumibleIndex);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorPickedConsumible);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)consumibleIndex);
		base.SendCommandInternal(networkWriter, 0, "CmdSurvivorPickedConsumible");
	}

	/// <summary>
	/// Command id for CmdSurvivorDropConsumible.
	/// </summary>
	private static int kCmdCmdSurvivorDropConsumible;

	/// <summary>
	/// Drops a consumable, identified by its item enum rather than by a world index.
	/// </summary>
	public void CallCmdSurvivorDropConsumible(byte survivorSlot, ConsumibleItems consumible)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"Command function CmdSurvivorDropConsumible called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdSurvivorDropConsumible(survivorSlot, consumible);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorDropConsumible);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		// The enum is written as a full four-byte int rather than packed, so the server must read
		// it back with a plain 32-bit read.
		networkWriter.Write((int)consumible);
		base.SendCommandInternal(networkWriter, 0, "CmdSurvivorDropConsumible");
	}

	/// <summary>
	/// Command id for CmdSurvivorStartOpeningFinaleKey.
	/// </summary>
	private static int kCmdCmdSurvivorStartOpeningFinaleKey;

	/// <summary>
	/// Starts opening a finale key, sending the slot and key index as two packed values.
	/// </summary>
	public void CallCmdSurvivorStartOpeningFinaleKey(byte survivorSlot, byte keyIndex)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"Command function CmdSurvivorStartOpeningFinaleKey called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdSurvivorStartOpeningFinaleKey(survivorSlot, keyIndex);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorStartOpeningFinaleKey);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)keyIndex);
		base.SendCommandInternal(networkWriter, 0, "CmdSurvivorStartOpeningFinaleKey");
	}

	/// <summary>
	/// Command id for CmdSurvivorOpenedFinaleKey.
	/// </summary>
	private static int kCmdCmdSurvivorOpenedFinaleKey;

	/// <summary>
	/// Reports an opened finale key with the same layout as the start call.
	/// </summary>
	public void CallCmdSurvivorOpenedFinaleKey(byte survivorSlot, byte keyIndex)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"Command function CmdSurvivorOpenedFinaleKey called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdSurvivorOpenedFinaleKey(survivorSlot, keyIndex);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorOpenedFinaleKey);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)keyIndex);
		base.SendCommandInternal(networkWriter, 0, "CmdSurvivorOpenedFinaleKey");
	}

	/// <summary>
	/// Command id for CmdSurvivorStartUsingConsumible.
	/// </summary>
	private static int kCmdCmdSurvivorStartUsingConsumible;

	/// <summary>
	/// Starts using a consumable. The slot is packed and the item enum follows as a four-byte int.
	/// </summary>
	public void CallCmdSurvivorStartUsingConsumible(byte survivorSlot, ConsumibleItems consumible)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"Command function CmdSurvivorStartUsingConsumible called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdSurvivorStartUsingConsumible(survivorSlot, consumible);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorStartUsingConsumible);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.Write((int)consumible);
		base.SendCommandInternal(networkWriter, 0, "CmdSurvivorStartUsingConsumible");
	}

	/// <summary>
	/// Command id for CmdSurvivorUsedConsumible.
	/// </summary>
	private static int kCmdCmdSurvivorUsedConsumible;

	/// <summary>
	/// Reports a consumable as used, with the same slot-then-int layout as the start call.
	/// </summary>
	public void CallCmdSurvivorUsedConsumible(byte survivorSlot, ConsumibleItems consumible)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"Command function CmdSurvivorUsedConsumible called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdSurvivorUsedConsumible(survivorSlot, consumible);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorUsedConsumible);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.Write((int)consumible);
		base.SendCommandInternal(networkWriter, 0, "CmdSurvivorUsedConsumible");
	}

	/// <summary>
	/// Command id for CmdSurvivorEnteredPheromones.
	/// </summary>
	private static int kCmdCmdSurvivorEnteredPheromones;

	/// <summary>
	/// Carries only the survivor slot, so the body after the header is the network id plus a single
	/// packed value.
	/// </summary>
	public void CallCmdSurvivorEnteredPheromones(byte survivorSlot)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"Command function CmdSurvivorEnteredPheromones called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdSurvivorEnteredPheromones(survivorSlot);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorEnteredPheromones);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		base.SendCommandInternal(networkWriter, 0, "CmdSurvivorEnteredPheromones");
	}

	/// <summary>
	/// Command id for CmdBeginFinale.
	/// </summary>
	private static int kCmdCmdBeginFinale;

	/// <summary>
	/// Begins the finale. On a host the same array instance reaches the handler, so changes the
	/// caller makes to it afterwards are visible there.
	/// </summary>
	public void CallCmdBeginFinale(byte survivorSlot, byte finaleGroup, byte[] finaleIndices)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"Command function CmdBeginFinale called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdBeginFinale(survivorSlot, finaleGroup, finaleIndices);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdBeginFinale);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)finaleGroup);
		// The byte array goes after the two packed values, preceded by a 16-bit length. A null
		// array is sent as length 0.
		networkWriter.WriteBytesFull(finaleIndices);
		base.SendCommandInternal(networkWriter, 0, "CmdBeginFinale");
	}

	/// <summary>
	/// Command id for CmdSurvivorCairnTeleport.
	/// </summary>
	private static int kCmdCmdSurvivorCairnTeleport;

	/// <summary>
	/// Requests a teleport through a cairn and carries the target pose along with the cairn index.
	/// </summary>
	public void CallCmdSurvivorCairnTeleport(byte survivorSlot, int cairnIndex, Vector3 position, Quaternion rotation)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"Command function CmdSurvivorCairnTeleport called on server.");
			return;
		}
		if (base.isServer)
		{
			this.CmdSurvivorCairnTeleport(survivorSlot, cairnIndex, position, rotation);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)((ushort)5));
		networkWriter.WritePackedUInt32((uint)WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorCairnTeleport);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		// The int index is packed as uint. Small indices take one byte, while a negative one wraps
		// to a large value and takes five.
		networkWriter.WritePackedUInt32((uint)cairnIndex);
		// The position goes as three floats (x, y, z) and the rotation as four (x, y, z, w), after
		// the packed values.
		networkWriter.Write(position);
		networkWriter.Write(rotation);
		base.SendCommandInternal(networkWriter, 0, "CmdSurvivorCairnTeleport");
	}

	/// <summary>
	/// Receiving end of RpcTapeFound. The networking layer passes the target behaviour and a reader
	/// positioned at the arguments. Two packed values are read and narrowed to byte. If obj is not
	/// this class, the cast throws InvalidCastException.
	/// </summary>
	protected static void InvokeRpcRpcTapeFound(NetworkBehaviour obj, NetworkReader reader)
	{
		// RPC handlers run on clients, so with no active client the call is logged and ignored.
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcTapeFound called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcTapeFound((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// C# evaluates arguments left to right, so the three reads consume the packed values in the
	/// order the server wrote them. Reordering the reads would swap the arguments.
	/// </summary>
	protected static void InvokeRpcRpcCombinationButtonPushed(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcCombinationButtonPushed called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcCombinationButtonPushed((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// Narrowing a packed value to byte keeps only its low 8 bits. For example, a sent 300 would
	/// arrive as 44.
	/// </summary>
	protected static void InvokeRpcRpcCombinationLockOpened(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcCombinationLockOpened called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcCombinationLockOpened((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// Reads three packed values and passes them as bytes, in the same order as the other
	/// three-value calls.
	/// </summary>
	protected static void InvokeRpcRpcRitualItemPicked(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcRitualItemPicked called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcRitualItemPicked((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// Reads two packed values, narrowed to byte, for RpcEggBroken.
	/// </summary>
	protected static void InvokeRpcRpcEggBroken(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcEggBroken called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcEggBroken((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// Only the survivor slot is read, as a single packed value.
	/// </summary>
	protected static void InvokeRpcRpcSurvivorUseCompass(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcSurvivorUseCompass called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorUseCompass((byte)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// Reads one packed slot value for RpcSurvivorCancelAction.
	/// </summary>
	protected static void InvokeRpcRpcSurvivorCancelAction(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcSurvivorCancelAction called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorCancelAction((byte)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// Same single-value layout as the survivor variant, but it dispatches to the monster handler.
	/// </summary>
	protected static void InvokeRpcRpcMonsterCancelAction(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcMonsterCancelAction called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcMonsterCancelAction((byte)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// Reads one packed slot value for RpcSurvivorDead.
	/// </summary>
	protected static void InvokeRpcRpcSurvivorDead(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcSurvivorDead called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorDead((byte)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// Reads one packed slot value for RpcSurvivorCrazy.
	/// </summary>
	protected static void InvokeRpcRpcSurvivorCrazy(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcSurvivorCrazy called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorCrazy((byte)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// Reads a packed slot, then a one-byte boolean, which must follow the slot in the sender's
	/// layout.
	/// </summary>
	protected static void InvokeRpcRpcSurvivorScare(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcSurvivorScare called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorScare((byte)reader.ReadPackedUInt32(), reader.ReadBoolean());
	}

	/// <summary>
	/// Reads two packed bytes, then two vectors of three floats each, in exactly that order.
	/// </summary>
	protected static void InvokeRpcRpcSurvivorCaught(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcSurvivorCaught called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorCaught((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadVector3());
	}

	/// <summary>
	/// Reads one packed slot value for RpcSurvivorShout.
	/// </summary>
	protected static void InvokeRpcRpcSurvivorShout(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcSurvivorShout called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorShout((byte)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// Reads the slot, a three-float position, a four-float rotation, then a boolean.
	/// </summary>
	protected static void InvokeRpcRpcSurvivorDropLightstick(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcSurvivorDropLightstick called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorDropLightstick((byte)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadQuaternion(), reader.ReadBoolean());
	}

	/// <summary>
	/// Reads the slot, a position and a rotation, with no trailing boolean unlike the lightstick
	/// call.
	/// </summary>
	protected static void InvokeRpcRpcSurvivorDropGhostLight(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcSurvivorDropGhostLight called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcSurvivorDropGhostLight((byte)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadQuaternion());
	}

	/// <summary>
	/// Reads two packed values, narrowed to byte, for RpcMonsterFlashed.
	/// </summary>
	protected static void InvokeRpcRpcMonsterFlashed(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcMonsterFlashed called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcMonsterFlashed((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// The teleport reason is read as a full 32-bit int and cast to the enum. The cast does not
	/// check the value, so a number outside the enum passes through unchanged.
	/// </summary>
	protected static void InvokeRpcRpcMonsterStartTeleport(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcMonsterStartTeleport called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcMonsterStartTeleport((byte)reader.ReadPackedUInt32(), (MonsterData.TeleportReason)reader.ReadInt32());
	}

	/// <summary>
	/// Reads the slot, the destination position and rotation, then the reason as a four-byte int.
	/// </summary>
	protected static void InvokeRpcRpcMonsterTeleport(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcMonsterTeleport called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcMonsterTeleport((byte)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadQuaternion(), (MonsterData.TeleportReason)reader.ReadInt32());
	}

	/// <summary>
	/// Reads two full poses, each made of a packed slot, a position and a rotation, followed by a
	/// single reason. Both poses must arrive in the same order the server wrote them.
	/// </summary>
	protected static void InvokeRpcRpcMonsterTeleportSwitchPlaces(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcMonsterTeleportSwitchPlaces called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcMonsterTeleportSwitchPlaces((byte)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadQuaternion(), (byte)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadQuaternion(), (MonsterData.TeleportReason)reader.ReadInt32());
	}

	/// <summary>
	/// The packed uint is cast to int, so values above int.MaxValue wrap to negative. For example,
	/// 4294967295 arrives as -1.
	/// </summary>
	protected static void InvokeRpcRpcMonsterStartPlaceTotem(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcMonsterStartPlaceTotem called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcMonsterStartPlaceTotem((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// Same slot-and-int layout as the start-place call.
	/// </summary>
	protected static void InvokeRpcRpcMonsterPlaceTotem(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcMonsterPlaceTotem called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcMonsterPlaceTotem((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// Reads a packed slot, then the power as a four-byte int cast to the enum.
	/// </summary>
	protected static void InvokeRpcRpcMonsterStartUsePower(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcMonsterStartUsePower called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcMonsterStartUsePower((byte)reader.ReadPackedUInt32(), (MonsterPowerIndices)reader.ReadInt32());
	}

	/// <summary>
	/// Same layout as the start-power call, dispatched to the use-power handler.
	/// </summary>
	protected static void InvokeRpcRpcMonsterUsePower(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcMonsterUsePower called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcMonsterUsePower((byte)reader.ReadPackedUInt32(), (MonsterPowerIndices)reader.ReadInt32());
	}

	/// <summary>
	/// Reads one packed slot value for RpcMonsterStopInvisible.
	/// </summary>
	protected static void InvokeRpcRpcMonsterStopInvisible(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcMonsterStopInvisible called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcMonsterStopInvisible((byte)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// Reads two packed values, narrowed to byte, for RpcMonsterTrack.
	/// </summary>
	protected static void InvokeRpcRpcMonsterTrack(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcMonsterTrack called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcMonsterTrack((byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// Reads the slot, an int index, then a length-prefixed byte array, matching a sender that
	/// writes the array with its size.
	/// </summary>
	protected static void InvokeRpcRpcMonsterExplodeTotem(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcMonsterExplodeTotem called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcMonsterExplodeTotem((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBytesAndSize());
	}

	/// <summary>
	/// Reads the slot, then a length-prefixed byte array.
	/// </summary>
	protected static void InvokeRpcRpcMonsterSurge(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcMonsterSurge called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcMonsterSurge((byte)reader.ReadPackedUInt32(), reader.ReadBytesAndSize());
	}

	/// <summary>
	/// Reads a packed byte, then a packed value cast to int, for the ghost's totem-disable start.
	/// </summary>
	protected static void InvokeRpcRpcGhostStartDisableTotem(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError((object)"RPC RpcGhostStartDisableTotem called on server.");
			return;
		}
		((WhiteNoiseNetworkLogicBehaviour)obj).RpcGhostStartDisableTotem((byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
	}
}
