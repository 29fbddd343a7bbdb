/*
 * Asset holding two clip arrays, tape voices and book voices.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Goal Voice")]
public class GoalVoiceDefinition : ScriptableObject {
	public AudioClip[] TapeVoices;
    public AudioClip[] BookVoices;
}
