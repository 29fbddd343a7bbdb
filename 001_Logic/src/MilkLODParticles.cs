/*
 * Turns emission on and off for a particle system and every particle system under it, based on the
 * camera's adjusted distance from the pivot. Awake leaves all of them set to play on awake but
 * with emission off. The coroutine then enables emission, starting playback if needed, only while
 * the distance is under CullRange.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class MilkLODParticles : MonoBehaviour
{
	private ParticleSystem particles;
	private ParticleSystem[] children;
	private bool enable;
	private static readonly Vector3 ForwardVector = new Vector3(0, 0, 1);

	[Tooltip("Factor for distance calculation")]
	public float CullRange = 8;
	public float UpdateFPS = 10f;
	public float BackDistanceFactor = 0.3f;
	public bool UseLODBias = true;
	[Range(0f, 1f)]
	[Tooltip("Amount of LOD Bias applied (To ensure some items still appear even with heavy LOD biases)")]
	public float LODBiasFactor = 1f;

	void Awake()
	{
		particles = GetComponent<ParticleSystem>();
		children = GetComponentsInChildren<ParticleSystem>(true);

		particles.playOnAwake = true;
		particles.enableEmission = false;
		foreach (ParticleSystem part in children)
		{
			part.playOnAwake = true;
			part.enableEmission = false;
		}
	}

	void OnEnable()
	{
		StartCoroutine(UpdateCullParticles());
	}

	IEnumerator UpdateCullParticles()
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
				enable = backOrFrontDistance < CullRange;
				distanceFactor = (backOrFrontDistance / CullRange);
				// The root's emission flag stands for the whole hierarchy. Turning it off only
				// stops new particles, so live ones finish their lifetime.
				if (particles.enableEmission != enable)
				{
					if (enable && !particles.isPlaying)
					{
						particles.Play();
					}
					particles.enableEmission = enable;
					foreach (ParticleSystem part in children)
					{
						part.enableEmission = enable;
					}
				}
			}
			// While emitting, checks run about once a second at 10 FPS. When emission is off,
			// waits grow by 1.5 or 3 beyond twice or four times CullRange.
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
}
