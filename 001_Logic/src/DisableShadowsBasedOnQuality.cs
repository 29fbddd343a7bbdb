/*
 * Sets the light's shadows from the current quality level in Start: None below MinimumQuality,
 * otherwise Soft or Hard according to the Soft flag.
 */
using Lorrevia.Utils;
using UnityEngine;

[RequireComponent( typeof( Light ) )]
class DisableShadowsBasedOnQuality : MonoBehaviour
{
	void Start()
	{
		this.OnSettingsChanged();
	}

	public bool Consoles = false;
	public bool Soft = true;
	public int MinimumQuality = 2;

	void OnSettingsChanged()
	{
		bool enabled = true;
		enabled = QualitySettings.GetQualityLevel() >= MinimumQuality;
		var light = this.GetComponent<Light>();
		if( light != null )
		{
			light.shadows = enabled ? ( Soft ? LightShadows.Soft : LightShadows.Hard ) : LightShadows.None;
		}
	}
}
