/*
 * Sends server-side remote calls from this networked behaviour to clients. Each Call method works
 * only while the server is active. It builds one message in a fresh NetworkWriter and passes it to
 * SendRPCInternal on channel 0. Every message has the same frame: a zero short, message type 2,
 * the call's id from its static field, this object's netId, then the arguments in parameter order.
 * The id fields are static, so every instance sends the same id for a given call, and the
 * receiving side must read the arguments back in exactly the order and widths written here.
 */
using UnityEngine;
using UnityEngine.Networking;

public partial class WhiteNoiseNetworkLogicBehaviour : NetworkBehaviour
{
	/// <summary>
	/// Tags the swap-places message on the wire. It is static, so all instances share one value. It
	/// is written packed after the message type, and the receiving side picks its handler by this
	/// number. As an int field it holds 0 until something assigns it, so it must equal the id the
	/// receivers expect before the first call.
	/// </summary>
	private static int kRpcRpcMonsterTeleportSwitchPlaces;

	/// <summary>
	/// Carries the new transforms of both the monster and the survivor in one message, so clients
	/// apply the swap together. With slots 1 and 3, the payload after the header is 1 + 12 + 16 + 1
	/// + 12 + 16 + 4 = 62 bytes: two packed slots, two three-float positions, two four-float
	/// rotations and a four-byte reason.
	/// </summary>
	public void CallRpcMonsterTeleportSwitchPlaces(byte monsterSlot, Vector3 position, Quaternion rotation, byte survivorSlot, Vector3 survivorPosition, Quaternion survivorRotation, MonsterData.TeleportReason reason)
	{
		// Only a running server may send. On a client the call logs an error and returns, so
		// nothing is written or sent and the caller gets no exception.
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcMonsterTeleportSwitchPlaces called on client.");
			return;
		}
		// A new writer per call keeps each message's bytes separate. Nothing is shared between
		// sends, even when two calls run back to back.
		NetworkWriter networkWriter = new NetworkWriter();
		// A two-byte zero at the very start of the frame, ahead of the message type. It holds the
		// frame's first two bytes for the message length. No argument may be written before it.
		networkWriter.Write((short)0);
		// Message type 2 tells the receiving network layer to treat the frame as a remote call to
		// clients rather than another kind of message.
		networkWriter.Write((ushort)2);
		// The call id must come before the netId and the arguments. The receiver reads it first to
		// decide which handler parses the rest.
		networkWriter.WritePackedUInt32((uint)kRpcRpcMonsterTeleportSwitchPlaces);
		// The netId routes the call to the same networked object on each client. GetComponent runs
		// on every send, and this GameObject needs a NetworkIdentity for the lookup to give one.
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		// The byte slot is widened to uint and packed. Slots 0 to 240 cost one byte, and 241 to
		// 255 cost two.
		networkWriter.WritePackedUInt32((uint)monsterSlot);
		// Vector3 goes as three raw floats, 12 bytes, not packed.
		networkWriter.Write(position);
		// Quaternion goes as four raw floats, 16 bytes, in the same order the receiver must read
		// them.
		networkWriter.Write(rotation);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.Write(survivorPosition);
		networkWriter.Write(survivorRotation);
		// The reason enum is cast to int and written as a fixed four-byte value rather than
		// packed. The reader has to read a full Int32 at this position.
		networkWriter.Write((int)reason);
		// Channel 0 is the first configured network channel. The name string labels the call,
		// while the receiver is chosen by the id written earlier.
		this.SendRPCInternal(networkWriter, 0, "RpcMonsterTeleportSwitchPlaces");
	}

	/// <summary>
	/// Separate id for the start-of-placement message. Its payload is byte-for-byte the same shape
	/// as the finished-placement message, so only these two ids tell the messages apart.
	/// </summary>
	private static int kRpcRpcMonsterStartPlaceTotem;

	/// <summary>
	/// Announces that a monster has begun placing a totem. It pairs with CallRpcMonsterPlaceTotem,
	/// which sends the same two values when placement completes.
	/// </summary>
	public void CallRpcMonsterStartPlaceTotem(byte monsterSlot, int totemIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcMonsterStartPlaceTotem called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcMonsterStartPlaceTotem);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)monsterSlot);
		// The int index is cast to uint before packing. Index 5 takes one byte, while -1 becomes
		// 4294967295 after the cast and takes the five-byte packed form.
		networkWriter.WritePackedUInt32((uint)totemIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcMonsterStartPlaceTotem");
	}

	private static int kRpcRpcMonsterPlaceTotem;

	/// <summary>
	/// Sent when the placement completes. The payload is the monster slot, then the totem index,
	/// both packed.
	/// </summary>
	public void CallRpcMonsterPlaceTotem(byte monsterSlot, int totemIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcMonsterPlaceTotem called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcMonsterPlaceTotem);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)monsterSlot);
		networkWriter.WritePackedUInt32((uint)totemIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcMonsterPlaceTotem");
	}

	private static int kRpcRpcMonsterStartUsePower;

	/// <summary>
	/// Starts a monster power. The slot is packed, but the power index follows as a fixed four-byte
	/// int.
	/// </summary>
	public void CallRpcMonsterStartUsePower(byte monsterSlot, MonsterPowerIndices index)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcMonsterStartUsePower called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcMonsterStartUsePower);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)monsterSlot);
		// The MonsterPowerIndices value is cast to int and always costs four bytes, whatever its
		// value.
		networkWriter.Write((int)index);
		this.SendRPCInternal(networkWriter, 0, "RpcMonsterStartUsePower");
	}

	private static int kRpcRpcMonsterUsePower;

	/// <summary>
	/// Follow-up to CallRpcMonsterStartUsePower with the identical layout, so receivers can pair
	/// the start and the finish by slot and index.
	/// </summary>
	public void CallRpcMonsterUsePower(byte monsterSlot, MonsterPowerIndices index)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcMonsterUsePower called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcMonsterUsePower);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)monsterSlot);
		networkWriter.Write((int)index);
		this.SendRPCInternal(networkWriter, 0, "RpcMonsterUsePower");
	}

	private static int kRpcRpcMonsterStopInvisible;

	/// <summary>
	/// The smallest payload among these calls: only the monster slot follows the header, usually a
	/// single byte.
	/// </summary>
	public void CallRpcMonsterStopInvisible(byte monsterSlot)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcMonsterStopInvisible called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcMonsterStopInvisible);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)monsterSlot);
		this.SendRPCInternal(networkWriter, 0, "RpcMonsterStopInvisible");
	}

	private static int kRpcRpcMonsterTrack;

	/// <summary>
	/// Both slots are packed bytes. A monster in slot 0 tracking the player in slot 2 adds just two
	/// bytes after the header.
	/// </summary>
	public void CallRpcMonsterTrack(byte monsterSlot, byte playerSlot)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcMonsterTrack called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcMonsterTrack);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)monsterSlot);
		networkWriter.WritePackedUInt32((uint)playerSlot);
		this.SendRPCInternal(networkWriter, 0, "RpcMonsterTrack");
	}

	private static int kRpcRpcMonsterExplodeTotem;

	/// <summary>
	/// Besides the monster slot and totem index, it sends the list of slots hit by the explosion.
	/// An empty or short array changes only the length of that list.
	/// </summary>
	public void CallRpcMonsterExplodeTotem(byte monsterSlot, int totemIndex, byte[] affectedSlots)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcMonsterExplodeTotem called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcMonsterExplodeTotem);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)monsterSlot);
		networkWriter.WritePackedUInt32((uint)totemIndex);
		// WriteBytesFull writes a byte count before the bytes. The receiver reads the count, then
		// exactly that many slots. For slots {1, 2, 4} it reads 3, then three bytes.
		networkWriter.WriteBytesFull(affectedSlots);
		this.SendRPCInternal(networkWriter, 0, "RpcMonsterExplodeTotem");
	}

	private static int kRpcRpcMonsterSurge;

	/// <summary>
	/// The same slot-list shape as CallRpcMonsterExplodeTotem, without a totem index. After the
	/// monster slot comes the counted list of affected slots.
	/// </summary>
	public void CallRpcMonsterSurge(byte monsterSlot, byte[] affectedSlots)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcMonsterSurge called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcMonsterSurge);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)monsterSlot);
		// The count prefix lets the receiver size its array. Any number of affected slots can
		// travel in one message.
		networkWriter.WriteBytesFull(affectedSlots);
		this.SendRPCInternal(networkWriter, 0, "RpcMonsterSurge");
	}

	private static int kRpcRpcGhostStartDisableTotem;

	/// <summary>
	/// The first value here is a survivor slot rather than a monster slot. On the wire it is still
	/// a packed byte, so the reader tells them apart only by which call id arrived.
	/// </summary>
	public void CallRpcGhostStartDisableTotem(byte survivorSlot, int totemIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcGhostStartDisableTotem called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcGhostStartDisableTotem);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)totemIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcGhostStartDisableTotem");
	}

	private static int kRpcRpcGhostDisableTotem;

	/// <summary>
	/// The completion half of the ghost disable pair. It has the same survivor slot and totem index
	/// as CallRpcGhostStartDisableTotem.
	/// </summary>
	public void CallRpcGhostDisableTotem(byte survivorSlot, int totemIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcGhostDisableTotem called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcGhostDisableTotem);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)totemIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcGhostDisableTotem");
	}

	private static int kRpcRpcRemoveDecoy;

	/// <summary>
	/// Removes a placed decoy. CallRpcRemoveDecoy, CallRpcRemoveCairn, CallRpcRemoveSpikes,
	/// CallRpcRemoveScarecrow, CallRpcRemoveEMP and CallRpcRemoveMandrake share this exact layout:
	/// a packed survivor slot, then a packed item index.
	/// </summary>
	public void CallRpcRemoveDecoy(byte survivorSlot, int decoyIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcRemoveDecoy called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcRemoveDecoy);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		// A decoy index of 300 falls in the 241 to 2287 range, so it packs into two bytes. Indices
		// up to 240 need one.
		networkWriter.WritePackedUInt32((uint)decoyIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcRemoveDecoy");
	}

	private static int kRpcRpcRemoveCairn;

	/// <summary>
	/// Same two-value layout as the decoy removal. Only the call id decides whether the index is
	/// read as a cairn.
	/// </summary>
	public void CallRpcRemoveCairn(byte survivorSlot, int cairnIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcRemoveCairn called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcRemoveCairn);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)cairnIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcRemoveCairn");
	}

	private static int kRpcRpcRemoveSpikes;

	/// <summary>
	/// The spikes index is packed like the other removal indices. The receiver reads it right after
	/// the survivor slot.
	/// </summary>
	public void CallRpcRemoveSpikes(byte survivorSlot, int spikesIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcRemoveSpikes called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcRemoveSpikes);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)spikesIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcRemoveSpikes");
	}

	private static int kRpcRpcRemoveScarecrow;

	/// <summary>
	/// Identical wire layout to the other survivor-owned removals, keyed by the scarecrow call id.
	/// </summary>
	public void CallRpcRemoveScarecrow(byte survivorSlot, int scarecrowIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcRemoveScarecrow called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcRemoveScarecrow);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)scarecrowIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcRemoveScarecrow");
	}

	private static int kRpcRpcRemoveEMP;

	/// <summary>
	/// Removal carries no slot list, unlike CallRpcTriggerEMP. Only the owner slot and the EMP
	/// index travel.
	/// </summary>
	public void CallRpcRemoveEMP(byte survivorSlot, int empIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcRemoveEMP called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcRemoveEMP);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)empIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcRemoveEMP");
	}

	private static int kRpcRpcRemoveMandrake;

	/// <summary>
	/// Removes a mandrake by owner slot and index. The explode message for the same index uses a
	/// different layout.
	/// </summary>
	public void CallRpcRemoveMandrake(byte survivorSlot, int mandrakeIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcRemoveMandrake called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcRemoveMandrake);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)mandrakeIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcRemoveMandrake");
	}

	private static int kRpcRpcRemoveBait;

	/// <summary>
	/// Unlike the survivor-owned removals above, the first value is a monster slot. The byte layout
	/// is still slot then index.
	/// </summary>
	public void CallRpcRemoveBait(byte monsterSlot, int baitIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcRemoveBait called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcRemoveBait);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)monsterSlot);
		networkWriter.WritePackedUInt32((uint)baitIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcRemoveBait");
	}

	private static int kRpcRpcRemoveBeacon;

	/// <summary>
	/// Removes a beacon identified only by the monster slot. No index follows, so each monster slot
	/// names one beacon here.
	/// </summary>
	public void CallRpcRemoveBeacon(byte monsterSlot)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcRemoveBeacon called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcRemoveBeacon);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)monsterSlot);
		this.SendRPCInternal(networkWriter, 0, "RpcRemoveBeacon");
	}

	private static int kRpcRpcTriggerEMP;

	/// <summary>
	/// Fires an EMP and lists the slots it reached. The order is survivor slot, EMP index, then the
	/// counted slot list.
	/// </summary>
	public void CallRpcTriggerEMP(byte survivorSlot, int empIndex, byte[] slots)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcTriggerEMP called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcTriggerEMP);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)empIndex);
		// Zero affected players still sends the count, with no slot bytes after it.
		networkWriter.WriteBytesFull(slots);
		this.SendRPCInternal(networkWriter, 0, "RpcTriggerEMP");
	}

	private static int kRpcRpcTriggerMandrake;

	/// <summary>
	/// Triggering sends no slot list. The affected slots travel separately in
	/// CallRpcExplodeMandrake.
	/// </summary>
	public void CallRpcTriggerMandrake(byte survivorSlot, int mandrakeIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcTriggerMandrake called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcTriggerMandrake);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)mandrakeIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcTriggerMandrake");
	}

	private static int kRpcRpcExplodeMandrake;

	/// <summary>
	/// The only call here without a player slot. After the header come the packed mandrake index,
	/// then the counted list of slots caught in the blast.
	/// </summary>
	public void CallRpcExplodeMandrake(int mandrakeIndex, byte[] slots)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcExplodeMandrake called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcExplodeMandrake);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		// The mandrake index takes the place a slot holds in the other calls. A reader expecting a
		// slot first would misread the whole payload.
		networkWriter.WritePackedUInt32((uint)mandrakeIndex);
		networkWriter.WriteBytesFull(slots);
		this.SendRPCInternal(networkWriter, 0, "RpcExplodeMandrake");
	}

	private static int kRpcRpcTriggerSpikes;

	/// <summary>
	/// Spikes trigger with just the survivor slot and index. Unlike the scarecrow and EMP triggers,
	/// no affected-slot list is sent.
	/// </summary>
	public void CallRpcTriggerSpikes(byte survivorSlot, int spikesIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcTriggerSpikes called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcTriggerSpikes);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)spikesIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcTriggerSpikes");
	}

	private static int kRpcRpcTriggerScarecrow;

	/// <summary>
	/// Same three-part shape as CallRpcTriggerEMP: owner slot, scarecrow index, then the counted
	/// list of affected slots.
	/// </summary>
	public void CallRpcTriggerScarecrow(byte survivorSlot, int scarecrowIndex, byte[] slots)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcTriggerScarecrow called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcTriggerScarecrow);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)scarecrowIndex);
		networkWriter.WriteBytesFull(slots);
		this.SendRPCInternal(networkWriter, 0, "RpcTriggerScarecrow");
	}

	private static int kRpcRpcSurvivorStartChargeBattery;

	/// <summary>
	/// Starts a battery charge. The battery index is a byte, so like the slot it packs to one byte
	/// up to 240.
	/// </summary>
	public void CallRpcSurvivorStartChargeBattery(byte survivorSlot, byte batteryIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcSurvivorStartChargeBattery called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSurvivorStartChargeBattery);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)batteryIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcSurvivorStartChargeBattery");
	}

	private static int kRpcRpcSurvivorChargedBattery;

	/// <summary>
	/// The completion half of the battery pair, with the same slot and battery index as the start
	/// message.
	/// </summary>
	public void CallRpcSurvivorChargedBattery(byte survivorSlot, byte batteryIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcSurvivorChargedBattery called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSurvivorChargedBattery);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)batteryIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcSurvivorChargedBattery");
	}

	private static int kRpcRpcSurvivorStartReadingBook;

	/// <summary>
	/// Three packed bytes follow the header in the order survivor, goal, book. For example,
	/// survivor 2, goal 0 and book 7 give the bytes 2, 0, 7.
	/// </summary>
	public void CallRpcSurvivorStartReadingBook(byte survivorSlot, byte goalIndex, byte bookIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcSurvivorStartReadingBook called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSurvivorStartReadingBook);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)goalIndex);
		networkWriter.WritePackedUInt32((uint)bookIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcSurvivorStartReadingBook");
	}

	private static int kRpcRpcSurvivorReadBook;

	/// <summary>
	/// The second value here is the book index and the third a sub-index. This differs from the
	/// start message, where the goal sits second, so the receiver must map values by position per
	/// call id.
	/// </summary>
	public void CallRpcSurvivorReadBook(byte survivorSlot, byte bookIndex, byte subIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcSurvivorReadBook called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSurvivorReadBook);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)bookIndex);
		networkWriter.WritePackedUInt32((uint)subIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcSurvivorReadBook");
	}

	private static int kRpcRpcSurvivorStartPerformingRitual;

	/// <summary>
	/// Same order as the book start: survivor slot, goal index, then the pentagram index, each
	/// packed.
	/// </summary>
	public void CallRpcSurvivorStartPerformingRitual(byte survivorSlot, byte goalIndex, byte pentagramIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcSurvivorStartPerformingRitual called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSurvivorStartPerformingRitual);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)goalIndex);
		networkWriter.WritePackedUInt32((uint)pentagramIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcSurvivorStartPerformingRitual");
	}

	private static int kRpcRpcSurvivorFinishedRitual;

	/// <summary>
	/// The completion message carries the pentagram index and a sub-index after the survivor slot,
	/// matching the book-read layout rather than the ritual start.
	/// </summary>
	public void CallRpcSurvivorFinishedRitual(byte survivorSlot, byte pentagramIndexIndex, byte subIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcSurvivorFinishedRitual called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSurvivorFinishedRitual);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)pentagramIndexIndex);
		networkWriter.WritePackedUInt32((uint)subIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcSurvivorFinishedRitual");
	}

	private static int kRpcRpcSurvivorStartPickingConsumible;

	/// <summary>
	/// The consumable index is a short, wider than the byte indices used elsewhere, and is still
	/// packed after a cast to uint.
	/// </summary>
	public void CallRpcSurvivorStartPickingConsumible(byte survivorSlot, short consumibleIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcSurvivorStartPickingConsumible called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSurvivorStartPickingConsumible);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		// Casting a short to uint sign-extends it. Index 1000 packs into two bytes, while -1
		// becomes 4294967295 and takes five.
		networkWriter.WritePackedUInt32((uint)consumibleIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcSurvivorStartPickingConsumible");
	}

	private static int kRpcRpcSurvivorPickedConsumible;

	/// <summary>
	/// Pickup completion with the same slot and short index as the start message.
	/// </summary>
	public void CallRpcSurvivorPickedConsumible(byte survivorSlot, short consumibleIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcSurvivorPickedConsumible called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSurvivorPickedConsumible);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)consumibleIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcSurvivorPickedConsumible");
	}

	private static int kRpcRpcSurvivorDropConsumible;

	/// <summary>
	/// Mixes three encodings in one payload. With slot 1 and index 12 the payload is 1 packed byte,
	/// 12 bytes of position, 4 bytes of item kind and 1 packed byte, 18 bytes in all.
	/// </summary>
	public void CallRpcSurvivorDropConsumible(byte survivorSlot, Vector3 position, ConsumibleItems consumible, short consumibleIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcSurvivorDropConsumible called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSurvivorDropConsumible);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.Write(position);
		// The item kind goes as a fixed int, but the index after it is packed. The reader must
		// switch from a four-byte read back to a packed read.
		networkWriter.Write((int)consumible);
		networkWriter.WritePackedUInt32((uint)consumibleIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcSurvivorDropConsumible");
	}

	private static int kRpcRpcSurvivorStartOpeningFinaleKey;

	/// <summary>
	/// Begins opening a finale key. It pairs with CallRpcSurvivorOpenedFinaleKey, which has the
	/// same slot and key index.
	/// </summary>
	public void CallRpcSurvivorStartOpeningFinaleKey(byte survivorSlot, byte keyIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcSurvivorStartOpeningFinaleKey called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSurvivorStartOpeningFinaleKey);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)keyIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcSurvivorStartOpeningFinaleKey");
	}

	private static int kRpcRpcSurvivorOpenedFinaleKey;

	/// <summary>
	/// Completion of the finale key opening. The bytes are the same as the start message, so only
	/// the id separates them.
	/// </summary>
	public void CallRpcSurvivorOpenedFinaleKey(byte survivorSlot, byte keyIndex)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcSurvivorOpenedFinaleKey called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSurvivorOpenedFinaleKey);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.WritePackedUInt32((uint)keyIndex);
		this.SendRPCInternal(networkWriter, 0, "RpcSurvivorOpenedFinaleKey");
	}

	private static int kRpcRpcSurvivorStartUsingConsumible;

	/// <summary>
	/// Identifies the item only by its kind, sent as a fixed four-byte int after the packed slot.
	/// No item index is sent.
	/// </summary>
	public void CallRpcSurvivorStartUsingConsumible(byte survivorSlot, ConsumibleItems consumible)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcSurvivorStartUsingConsumible called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSurvivorStartUsingConsumible);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.Write((int)consumible);
		this.SendRPCInternal(networkWriter, 0, "RpcSurvivorStartUsingConsumible");
	}

	private static int kRpcRpcSurvivorUsedConsumible;

	/// <summary>
	/// Finishing use sends the same slot and item kind as the start message. Receivers match the
	/// two by slot and kind.
	/// </summary>
	public void CallRpcSurvivorUsedConsumible(byte survivorSlot, ConsumibleItems consumible)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError((object)"RPC Function RpcSurvivorUsedConsumible called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((ushort)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSurvivorUsedConsumible);
		networkWriter.Write(((Component)this).GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)survivorSlot);
		networkWriter.Write((int)consumible);
		this.SendRPCInternal(networkWriter, 0, "RpcSurvivorUsedConsumible");
	}
}
