/*
 * Culls a Light once the camera is farther than CullRange times the light's range, fading its
 * intensity when FadeLight is set. The check loop and DoFade share the enable field, which keeps
 * its last value while no camera is found. DoFade scales the intensity read in Awake between zero
 * and full.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Light))]
public class MilkLODLight : MonoBehaviour
{
	private Light light;
	private float initialIntensity;
	private static readonly Vector3 ForwardVector = new Vector3(0, 0, 1);

	[Tooltip("Factor for distance calculation (Multiplied by the light range)")]
	public float CullRange = 8;
	public float UpdateFPS = 10f;
	public float BackDistanceFactor = 0.3f;
	public bool UseLODBias = true;
	[Range(0f, 1f)]
	[Tooltip("Amount of LOD Bias applied (To ensure some items still appear even with heavy LOD biases)")]
	public float LODBiasFactor = 1f;
	public bool FadeLight = true;

	void Awake()
	{
		light = GetComponent<Light>();
		initialIntensity = light.intensity;
	}

	void OnEnable()
	{
		StartCoroutine(UpdateCullLight());
	}

	IEnumerator UpdateCullLight()
	{
		Transform camera = null;

		while (true)
		{
			bool cameraIsNull = camera == null;
			if (cameraIsNull && Camera.main != null)
			{
				camera = Camera.main.transform;
				cameraIsNull = camera == null;
			}
			float distanceFactor = 0;
			if (!cameraIsNull)
			{
				Vector3 cameraPosition = camera.position;
				Vector3 position = transform.position;
				float distance = Vector3.Distance(position, cameraPosition);
				bool onFront = Vector3.Dot(camera.rotation * ForwardVector, position - cameraPosition) >= 0f;
				float backOrFrontDistance = distance;
				if (!onFront)
					backOrFrontDistance /= BackDistanceFactor;
				if (UseLODBias)
				{
					backOrFrontDistance = Mathf.Lerp(backOrFrontDistance, (backOrFrontDistance / QualitySettings.lodBias), LODBiasFactor);
				}
				// With a range of 5 and a CullRange of 8, the light turns off beyond an adjusted
				// distance of 40. distanceFactor is the adjusted distance divided by that cull
				// range.
				float range = light.range * CullRange;
				enable = backOrFrontDistance < range;
				distanceFactor = (backOrFrontDistance / range);
				// DoFade ends with the intensity snapped to zero but the light still enabled. This
				// check switches the light off, so the comparison below treats it as hidden.
				if (light.intensity <= 0)
				{
					light.enabled = false;
				}
				if (light.enabled != enable)
				{
					if (FadeLight)
					{
						if (fadeCoroutine != null)
						{
							StopCoroutine(fadeCoroutine);
						}
						fadeCoroutine = DoFade();
						StartCoroutine(fadeCoroutine);
					}
					else
					{
						light.enabled = enable;
					}
				}
			}
			// A lit light is checked ten times less often, about once a second at 10 FPS. An unlit
			// one beyond twice or four times the cull range waits 1.5 or 3 times longer.
			float time = UnityEngine.Random.Range(0.9f, 1.1f) / UpdateFPS;
			if (enable)
				time *= 10;
			else if (distanceFactor > 4)
				time *= 3;
			else if (distanceFactor > 2)
				time *= 1.5f;
			yield return new WaitForSeconds(time);
		}
	}

	IEnumerator fadeCoroutine;
	bool enable;
	float currentValue;
	IEnumerator DoFade()
	{
		float lerpSpeed = 0;
		float targetValue = enable ? 1 : 0;
		currentValue = light.intensity / initialIntensity;
		while (Mathf.Abs(currentValue - targetValue) > 0.01f)
		{
			currentValue = Mathf.SmoothDamp(currentValue, targetValue, ref lerpSpeed, 0.2f);
			light.intensity = currentValue * initialIntensity;
			light.enabled = light.intensity > 0;
			yield return null;
		}
		light.intensity = targetValue * initialIntensity;
		fadeCoroutine = null;
	}
}
