/*
 * Sends a quick-chat pick as sender slot, category and chat entry, each packed and read back in
 * write order. Only the two-argument constructor stamps the local slot from the network manager.
 */
using UnityEngine.Networking;

public class QuickChatNetworkMessage :MessageBase {
	public byte slot;
	public byte category;
	public byte chat;
	
	public QuickChatNetworkMessage() {
		slot = 0;
		category = 0;
		chat = 0;
	}
	
	public QuickChatNetworkMessage(int category, int chat) {
		slot = MilkNetworkManager.singleton.LocalSlot;
		// Values above 255 lose their high bits in these casts.
		this.category = (byte)category;
		this.chat = (byte)chat;
	}
	
	public override void Serialize(NetworkWriter writer) {
		writer.WritePackedUInt32(slot);
		writer.WritePackedUInt32(category);
		writer.WritePackedUInt32(chat);
	}

	public override void Deserialize(NetworkReader reader) {
		slot = (byte)reader.ReadPackedUInt32();
		category = (byte)reader.ReadPackedUInt32();
		chat = (byte)reader.ReadPackedUInt32();		
	}
}
