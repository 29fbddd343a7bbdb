/*
 * Switches groups of GameObjects on and off by how far the camera is from this object's bounds.
 * Start measures the bounds once from the child renderers. OnEnable starts a coroutine that calls
 * UpdateLOD at a jittered rate, and each group's objects stay active only while the adjusted
 * distance is under that group's Distance. UpdateLOD also runs on demand when ForceUpdateLODs
 * broadcasts OnForceUpdateLOD. The loop ends once destroyed objects have emptied every group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lorrevia.Utils;

public class MilkLOD : MonoBehaviour
{
	public float UpdateFPS = 15f;
	public float BackDistanceFactor = 0.3f;
	public bool UseLODBias = true;
	[Tooltip("Amount of LOD Bias applied (To ensure some items still appear even with heavy LOD biases)")]
	[Range(0f, 1f)]
	public float LODBiasFactor = 1f;
	[Tooltip("Update FPS can be lowered if the object is far. This value tells the maximum reduction. A value of 4 means the minimum FPS will be 4 times lower than default")]
	[Range(1f, 10f)]
	public float MaxExtraWait = 1.5f;
	[Tooltip("Calculates the center of the LOD according to the averaged bounds of the meshes")]
	public bool AlwaysCenterOnPivot = false;

	public List<MilkLODGroup> Groups;

	[System.Serializable]
	public class MilkLODGroup
	{
		public List<GameObject> gameObjects;
		public float Distance = 10f;
	}

	public float BoundingDistance { get { return boundingDistance; } }
	private float boundingDistance = 0;
	private Vector3 boundingOffset = Vector3.zero;

	void Awake()
	{

	}

	void Start()
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>(true);

		// In the default mode, boundingOffset points from the pivot to the center of the combined
		// box of non-particle renderers, and boundingDistance is half that box's diagonal. With no
		// such renderer the pivot is used with a radius of 1.
		if (!AlwaysCenterOnPivot)
		{
			Vector3 bmin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 bmax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			bool found = false;
			for (int i = 0; i < renderers.Length; i++)
			{
				var renderer = renderers[i];
				if (renderer is ParticleSystemRenderer) // skip particles, to avoid them greatly increasing the bounds 
					continue;
				found = true;
				Bounds b = renderer.bounds;
				bmin = Vector3.Min(bmin, b.min);
				bmax = Vector3.Max(bmax, b.max);
			}
			Vector3 extents = (bmax - bmin) / 2;
			Vector3 center = bmin + extents;
			if (found)
			{
				boundingDistance = extents.magnitude;
				boundingOffset = center - this.transform.position;
			}
			else
			{
				boundingOffset = Vector3.zero;
				boundingDistance = 1;
			}
		}
		else
		{
			// The box starts as a tiny cube at the pivot, so boundingDistance reaches from the
			// pivot to the farthest corner. For a center offset of (1,0,0) and extents of (2,1,1)
			// it is the length of (3,1,1), about 3.32, and the offset stays zero.
			Bounds cameraBounds = new Bounds(this.transform.position, new Vector3(0.001f, 0.001f, 0.001f));
			for (int i = 0; i < renderers.Length; i++)
			{
				var renderer = renderers[i];
				if (renderer is ParticleSystemRenderer) // skip particles, to avoid them greatly increasing the bounds 
					continue;
				cameraBounds.Encapsulate(renderer.bounds);
			}
			boundingDistance = Vector3.Magnitude(GameMath.VectorAbs(cameraBounds.center - this.transform.position) + cameraBounds.extents);
		}
	}

	void OnEnable()
	{
		StartCoroutine(UpdateCullLOD());
	}

	void OnDisable()
	{
		this.StopAllCoroutines();
	}

	public static void ForceUpdateLODs()
	{
		SceneUtils.BroadcastAll("OnForceUpdateLOD");
	}

	public void OnForceUpdateLOD()
	{
		Transform camera = null;
		UpdateLOD(ref camera, out float distanceFactor);
	}

	/// <summary>
	/// Returns false only when destroyed entries have emptied every group, which ends the update
	/// loop. distanceFactor starts at MaxExtraWait, takes the smallest Distance / group.Distance
	/// and is raised to at least 1. At distance 12 with groups at 20 and 40 it is 1; at 60 with one
	/// group at 20 it is 1.5. Without a camera it stays 1 and nothing is toggled.
	/// </summary>
	private bool UpdateLOD(ref Transform camera, out float distanceFactor)
	{
		bool cameraIsNull = camera == null;
		if (cameraIsNull && Camera.main != null)
		{
			camera = Camera.main.transform;
			cameraIsNull = camera == null;
		}
		distanceFactor = 1;
		if (!cameraIsNull)
		{
			float Distance = CalculateDistance(camera);
			distanceFactor = MaxExtraWait;
			for (int i = Groups.Count, j = 0; j < i; j++)
			{
				MilkLODGroup group = Groups[j];
				bool enabled = Distance < group.Distance;
				distanceFactor = Math.Min(distanceFactor, Distance / group.Distance);
				for (int k = group.gameObjects.Count, l = 0; l < k; l++)
				{
					GameObject go = group.gameObjects[l];
					// Destroyed objects are removed in place, and the index and count step back so
					// the next entry is not skipped. A group emptied this way is dropped the same
					// way.
					if (go == null)
					{
						group.gameObjects.RemoveAt(l--);
						k--;
						if (group.gameObjects.Count == 0)
						{
							Groups.RemoveAt(j--);
							i--;
							if (Groups.Count == 0)
							{
								return false;
							}
						}
					}
					else if (go.activeSelf != enabled)
					{
						go.SetActive(enabled);
					}
				}
			}
			distanceFactor = Math.Max(distanceFactor, 1);
		}
		return true;
	}

	private static float SquareRoot3 = (float)Math.Sqrt(3);

	IEnumerator UpdateCullLOD()
	{
		// The first check waits for the end of the frame; before Start runs, the offset and the
		// bounding distance are still zero.
		yield return SceneUtils.WaitForEndOfFrame;

		Transform camera = null;

		while (true)
		{
			if (!UpdateLOD(ref camera, out float distanceFactor))
				break;
			// The ±10% random jitter spreads out instances that were enabled together. At 15 FPS
			// with a factor of 1.5, the wait is about 0.1 s.
			float time = UnityEngine.Random.Range(0.9f, 1.1f) * distanceFactor / UpdateFPS;
			yield return new WaitForSeconds(time);
		}
	}

	/// <summary>
	/// Returns the distance from the camera to the surface of the bounding sphere, or 0 inside it,
	/// then stretches it behind the camera and shrinks it by the quality LOD bias. For a uniform
	/// scale s, lossyScale has length s·√3, so scaling equals s.
	/// </summary>
	public float CalculateDistance(Transform camera)
	{
		Transform go = this.transform;
		Vector3 point = camera.position;

		Vector3 center = go.position + boundingOffset;
		Vector3 diff = center - point;
		float distance = diff.magnitude;

		// Scale bounding distance for non uniform scaling
		float scaling = Math.Max(0.0001f, go.lossyScale.magnitude / SquareRoot3);

		distance -= boundingDistance * scaling;
		if(distance <= 0)
		{
			return 0;
		}
		// A direction that scores below -0.3 against the camera's forward counts as behind and is
		// divided by BackDistanceFactor, so 10 becomes about 33 at 0.3. With lodBias 2, a
		// LODBiasFactor of 1 halves the distance and 0 leaves it unchanged.
		bool onFront = Vector3.Dot(camera.forward, diff / distance) >= -0.3f;
		float backOrFrontDistance = onFront ? distance : (distance / BackDistanceFactor);

		if (UseLODBias)
		{
			backOrFrontDistance = Mathf.Lerp(backOrFrontDistance, (backOrFrontDistance / QualitySettings.lodBias), LODBiasFactor);
		}

		backOrFrontDistance /= scaling;
		return backOrFrontDistance;
	}
}
