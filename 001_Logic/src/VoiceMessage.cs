using UnityEngine.Networking;

// allow to send voice messages throughout the network
class VoiceMessage : MessageBase {
    private byte[] voiceData;
    private byte slot;
    private int length;

    public VoiceMessage() {

    }

    //sender audio codec data
    public byte[] VoiceData { get { return voiceData; } set { voiceData = value; } }

    //sender player slot
    public byte Slot { get { return slot; } set { slot = value; } }

    //voice length
    public int Length { get { return length; } set { length = value; } }

    public override void Serialize(NetworkWriter writer) {
        // Slot goes first so the receiver knows which player is speaking before reading the audio.
        writer.Write(slot);
        // Only the first length bytes of voiceData are sent, so the buffer may be larger than the
        // encoded audio.
        writer.WriteBytesAndSize(voiceData, length);
    }

    public override void Deserialize(NetworkReader reader) {
        slot = reader.ReadByte();
        voiceData = reader.ReadBytesAndSize();
        // Length is taken from the received array, with a null array giving zero.
        length = voiceData != null ? voiceData.Length : 0;
    }
}
