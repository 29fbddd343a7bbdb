/*
 * Turns the particle system's emission off when the current quality level is below MinimumQuality
 * and on otherwise, applied in Start through OnSettingsChanged.
 */
using Lorrevia.Utils;
using UnityEngine;

[RequireComponent( typeof( ParticleSystem ) )]
class DisableParticlesBasedOnQuality : MonoBehaviour
{
	void Start()
	{
		this.OnSettingsChanged();
	}

	public bool Consoles = false;
	public int MinimumQuality = 2;

	void OnSettingsChanged()
	{
		bool enabled = true;
		enabled = QualitySettings.GetQualityLevel() >= MinimumQuality;
		var emitter = GetComponent<ParticleSystem>();
		var emission = emitter.emission;
		emission.enabled = enabled;
	}
}
