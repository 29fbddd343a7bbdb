/*
 * Makes a light's color and a lens flare's brightness waver by scaling their starting values with
 * a product of two out-of-phase waves. Start caches both components and their base values,
 * OnEnable records when a fade-in begins, and Update recomputes both every frame unless the light
 * is disabled.
 */
using UnityEngine;

public class Flicker : MonoBehaviour {

	public float LightVariation = 0.25f;
	public float FlareVariation = 0.15f;
	public float Speed = 5f;

	private Color originalColor;

	private Vector2 seed;
	private LensFlare flare;
	private float flareIntensity;

	private float startTime;

	public float FadeInTime = 0f;

	private Light _light;

	// Use this for initialization
	private void Start() {
		// Negative variations are made positive so the factor 1 - value * variation stays at or
		// below 1.
		LightVariation = Mathf.Abs(LightVariation);
		FlareVariation = Mathf.Abs(FlareVariation);

		flare = GetComponent<LensFlare>();

		if (flare != null) {
			flareIntensity = flare.brightness;
		}

		_light = GetComponent<Light>();

		if (_light != null) {
			originalColor = _light.color;
		}

		// Random.Range with ints returns 0 to 9 here, giving each instance its own phase so
		// several flickers don't pulse in step.
		seed = new Vector2((float)Random.Range(0, 10), (float)Random.Range(0, 10));
	}

	private void OnEnable() {
		startTime = Time.timeSinceLevelLoad;
	}
	
	// Update is called once per frame
	private void Update() {
		// A disabled light also stops the flare from updating.
		if (_light != null && !_light.enabled) {
			return;
		}

		// Each bracket lies in 0..1, so value does too. With LightVariation 0.25 the color swings
		// between 100% and 75% of the original.
		float value = (0.5f + 0.5f * Mathf.Sin(Time.timeSinceLevelLoad * Speed + seed.x)) * (0.5f + 0.5f * Mathf.Cos(Time.timeSinceLevelLoad * Speed * 1.51f + seed.y));

		if (_light != null) {
			_light.color = originalColor * (1f - (value * LightVariation));

			if (FadeInTime > 0f) {
				// Example: with FadeInTime 2, one second after OnEnable the flickered color is
				// halved toward black.
				_light.color = Color.Lerp(Color.black, _light.color, Mathf.Clamp01((Time.timeSinceLevelLoad - startTime) / FadeInTime));
			}
		}

		if (flare != null) {
			flare.brightness = flareIntensity * (1f - (value * FlareVariation));

			if (FadeInTime > 0f) {
				flare.brightness = Mathf.Lerp(0f, flare.brightness, Mathf.Clamp01((Time.timeSinceLevelLoad - startTime) / FadeInTime));
			}
		}
	}
}
