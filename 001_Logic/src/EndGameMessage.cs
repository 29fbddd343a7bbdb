/*
 * Wraps a Scoring result for the wire and leaves the format to Scoring.Write and Scoring.Read; the
 * empty constructor leaves scoring null until Deserialize runs.
 */
using UnityEngine.Networking;

class EndGameMessage : MessageBase {
	private Scoring scoring;
	
	public EndGameMessage(Scoring scoring) {
		this.scoring = scoring;
	}

	public EndGameMessage() {}

	public Scoring Scoring { get { return scoring; } }
	
	public override void Serialize(NetworkWriter writer) {
		scoring.Write(writer);
	}
	
	public override void Deserialize(NetworkReader reader) {
		scoring = Scoring.Read(reader);
	}
}
