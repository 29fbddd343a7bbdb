/*
 * Sends the session state as a plain 32-bit int of the enum rather than packed; a receiver-side
 * instance starts at Lobby until Deserialize overwrites it.
 */
using UnityEngine.Networking;

public class SessionInfoMessage : MessageBase {
	public SessionState sessionState;
	
	public SessionInfoMessage() {
		sessionState = SessionState.Lobby;
	}
	
	public SessionInfoMessage(SessionState state) {
		sessionState = state;
	}

	public override void Serialize(NetworkWriter writer) {
		writer.Write((int)sessionState);
	}
	
	public override void Deserialize(NetworkReader reader) {
		sessionState = (SessionState)reader.ReadInt32();
	}
}
