/*
 * Fades a renderer's material alpha in or out as the camera comes within or goes past CullRange of
 * its pivot. A coroutine checks the distance a few times per second. When the renderer's
 * visibility no longer matches, it either toggles the renderer directly or starts DoFade, which
 * eases the alpha between zero and the alpha read in Awake.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class MilkLODAlpha : MonoBehaviour
{
	private float alpha;
	private Renderer renderer;
	private float initialAlpha;
	private Material material;

	[Tooltip("Distance calculation")]
	public float CullRange = 8;
	public float UpdateFPS = 10f;
	public float BackDistanceFactor = 0.3f;
	public bool UseLODBias = true;
	[Range(0f, 1f)]
	[Tooltip("Amount of LOD Bias applied (To ensure some items still appear even with heavy LOD biases)")]
	public float LODBiasFactor = 1f;
	public bool FadeAlpha = true;

	void Awake()
	{
		renderer = GetComponent<Renderer>();
		material = renderer.material;
		alpha = initialAlpha = material.color.a;
	}

	void OnEnable()
	{
		StartCoroutine(UpdateCull());
	}

	IEnumerator UpdateCull()
	{
		Camera camera = null;

		while (true)
		{
			if (camera == null)
			{
				camera = Camera.main;
			}
			if (camera != null)
			{
				Vector3 cameraPosition = camera.transform.position;
				Vector3 position = transform.position;
				float distance = Vector3.Distance(position, cameraPosition);
				bool onFront = Vector3.Dot(camera.transform.forward, position - cameraPosition) >= 0f;
				float backOrFrontDistance = distance;
				if (!onFront)
					backOrFrontDistance /= BackDistanceFactor;
				if (UseLODBias)
				{
					backOrFrontDistance = Mathf.Lerp(backOrFrontDistance, (backOrFrontDistance / QualitySettings.lodBias), LODBiasFactor);
				}
				float range = CullRange;
				enable = backOrFrontDistance < range;
				// DoFade stops within 0.01 of its target, and its final snap to zero alpha leaves
				// the renderer on. This check switches the renderer off on the next tick, so the
				// comparison below sees it as hidden.
				if(alpha <= 0)
				{
					renderer.enabled = false;
				}
				if (renderer.enabled != enable)
				{
					if (FadeAlpha)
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
						renderer.enabled = enable;
					}
				}
			}
			float time = UnityEngine.Random.Range(0.9f, 1.1f) / UpdateFPS;
			yield return new WaitForSeconds(time);
		}
	}

	IEnumerator fadeCoroutine;
	bool enable;
	float currentValue;
	/// <summary>
	/// Starting from alpha / initialAlpha lets a reversed fade continue from the current alpha.
	/// SmoothDamp with a 0.2 s smooth time moves the ratio each frame, and the renderer stays
	/// enabled while any alpha remains.
	/// </summary>
	IEnumerator DoFade()
	{
		float lerpSpeed = 0;
		float targetValue = enable ? 1 : 0;
		currentValue = alpha / initialAlpha;
		while (Mathf.Abs(currentValue - targetValue) > 0.01f)
		{
			currentValue = Mathf.SmoothDamp(currentValue, targetValue, ref lerpSpeed, 0.2f);
			alpha = currentValue * initialAlpha;
			Color color = material.color;
			color.a = alpha;
			material.color = color;
			renderer.enabled = alpha > 0;
			yield return null;
		}
		alpha = targetValue * initialAlpha;
		Color color2 = material.color;
		color2.a = alpha;
		material.color = color2;
		fadeCoroutine = null;
	}
}
