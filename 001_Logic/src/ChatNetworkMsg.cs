/*
 * Network message carrying chat text and the sender's slot. Serialize writes the slot as a packed
 * uint and then the string, and Deserialize reads them in that same order.
 */
using UnityEngine.Networking;

public class ChatNetworkMsg : MessageBase
{
    public byte slot = 0;
    public string text = string.Empty;

    public ChatNetworkMsg() { }

    public ChatNetworkMsg(string text)
    {
        slot = MilkNetworkManager.singleton.LocalSlot;
        this.text = text;
    }

    public ChatNetworkMsg(byte slot, string text)
    {
        this.slot = slot;
        this.text = text;
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32((uint)slot);
        writer.Write(text);
    }

    public override void Deserialize(NetworkReader reader)
    {
        slot = (byte)reader.ReadPackedUInt32();
        text = reader.ReadString();
    }
}
