/*
 * Carries one contextual chat event as five packed unsigned integers, read back in the same order
 * Serialize writes them. The four-argument constructor stamps the sender's local slot from the
 * network manager singleton. The parameterless one zeroes everything for Deserialize to fill.
 */
using UnityEngine.Networking;

public class ContextualChatNetworkMessage : MessageBase {
	public byte slot;
	public byte type;
	public byte subType;
	public int index;
	public byte subIndex;

	public ContextualChatNetworkMessage() {
		slot = 0;
		type = 0;
		subType = 0;
		index = 0;
		subIndex = 0;
	}
	
	public ContextualChatNetworkMessage(int type, int subType, int index, byte subIndex) {
		slot = MilkNetworkManager.singleton.LocalSlot;
		// Byte casts keep only the low eight bits, so a type of 300 arrives as 44.
		this.type = (byte)type;
		this.subType = (byte)subType;
		this.index = index;
		this.subIndex = subIndex;
	}

	public override void Serialize(NetworkWriter writer) {
		writer.WritePackedUInt32(slot);
		writer.WritePackedUInt32(type);
		writer.WritePackedUInt32(subType);
		// A negative index survives the trip by bit pattern: -1 is packed as 0xFFFFFFFF and cast
		// back to -1 on read.
		writer.WritePackedUInt32((uint)index);
		writer.WritePackedUInt32(subIndex);
	}
	
	public override void Deserialize(NetworkReader reader) {
		slot = (byte)reader.ReadPackedUInt32();
		type = (byte)reader.ReadPackedUInt32();
		subType = (byte)reader.ReadPackedUInt32();
		index = (int)reader.ReadPackedUInt32();
		subIndex = (byte)reader.ReadPackedUInt32();
	}
}
