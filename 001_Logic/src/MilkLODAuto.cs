/*
 * Builds a tree of LOD nodes that switch renderers off when they are far from the camera or
 * outside its view. In Start each node first starts its nested nodes, keeps the nearest ones as
 * children, takes the renderers it owns and measures bounds over its whole subtree. It then merges
 * children into itself or into sibling leaves. At runtime a coroutine per node re-evaluates
 * distance and frustum. When the result changes, the node toggles its renderers and calls
 * SetEnabled on its children, so a hidden parent disables whole subtrees and their coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;

public class MilkLODAuto : MonoBehaviour
{
	public float Distance = 10f;
	public float UpdateFPS = 15f;
	public float BackDistanceFactor = 0.3f;
	public bool UseLODBias = true;
	[Range(0f, 1f)]
	[Tooltip("Amount of LOD Bias applied (To ensure some items still appear even with heavy LOD biases)")]
	public float LODBiasFactor = 1f;
	[Range(1f, 10f)]
	[Tooltip("Update FPS can be lowered if the object is far. This value tells the maximum reduction. A value of 4 means the minimum FPS will be 4 times lower than default")]
	public float MaxExtraWait = 1.5f;
	[Tooltip("Forces the distance calculations to the pivot of the gameobject, instead of the averaged mesh bounds")]
	public bool AlwaysCenterOnPivot = false;

	public float BoundingDistance { get { return boundingDistance; } }
	public Vector3 BoundingOffset { get { return boundingOffset; } }
	private float boundingDistance = 0;
	private Vector3 boundingOffset = Vector3.zero;
	private List<Renderer> renderers;
	private List<MilkLODAuto> childrenLod;
	private bool started = false;
	private Bounds bounds = new Bounds(Vector3.zero,Vector3.one);

	public int RendererCount { get { if (renderers != null) return renderers.Count; else return 0; } }
	public List<Renderer> Renderers { get { return renderers; } }

	public int ChildrenLODCount { get { if (childrenLod != null) return childrenLod.Count; else return 0; } }
	public List<MilkLODAuto> Children { get { return childrenLod; } }

	void Awake()
	{

	}

	void Start()
	{
		// Parents call Start on their descendants before Unity does, so the flag makes later calls
		// return at once.
		if (started)
			return;
		if (Distance == 0)
			Debug.LogWarning("Distance is 0!");
		started = true;
		// Find all my children
		MilkLODAuto[] childObjs = GetComponentsInChildren<MilkLODAuto>();
		childrenLod = new List<MilkLODAuto>();
		for (int i = 0; i < childObjs.Length; i++)
		{
			MilkLODAuto child = childObjs[i];
			if (child == this)
				continue;
			child.Start(); // make sure this item is already started, to ensure we tell the parent where it is
			// A descendant is kept as a child only when the nearest node above it is this one;
			// deeper nodes stay with their own parent.
			if (child.transform.parent.GetComponentInParent<MilkLODAuto>() == this)
				childrenLod.Add(childObjs[i]);
		}

		renderers = new List<Renderer>(GetComponentsInChildren<Renderer>());

		if (!AlwaysCenterOnPivot)
		{
			Vector3 bmin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 bmax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			bool found = false;
			// The bounds cover every non-particle renderer in the subtree, including those of
			// nested nodes or under MilkLODIgnore. Only renderers owned directly by this node stay
			// in the list.
			for (int i = renderers.Count, j = 0; j < i; j++)
			{
				var renderer = renderers[j];
				if (!(renderer is ParticleSystemRenderer)) // skip particles, to avoid them greatly increasing the bounds 
				{
					Bounds b = renderers[j].bounds;
					bmin = Vector3.Min(bmin, b.min);
					bmax = Vector3.Max(bmax, b.max);
					found = true;
				}
				if (renderer.GetComponentInParent<MilkLODAuto>() != this)
				{
					renderers.RemoveAt(j--);
					i--;
				}
				else if (renderer.GetComponentInParent<MilkLODIgnore>() != null)
				{
					renderers.RemoveAt(j--);
					i--;
				}
			}
			Vector3 extents = (bmax - bmin) / 2;
			Vector3 center = bmin + extents;
			if (found)
			{
				boundingDistance = extents.magnitude;
				boundingOffset = center - this.transform.position;
				bounds = new Bounds(center, extents * 2);
			}
			else
			{
				boundingOffset = Vector3.zero;
				boundingDistance = 1;
				bounds = new Bounds(this.transform.position + boundingOffset, Vector3.one);
			}
		}
		else
		{
			Bounds cameraBounds = new Bounds(this.transform.position, new Vector3(0.001f, 0.001f, 0.001f));
			for (int i = renderers.Count, j = 0; j < i; j++)
			{
				var renderer = renderers[j];
				if (!(renderer is ParticleSystemRenderer)) // skip particles, to avoid them greatly increasing the bounds 
					cameraBounds.Encapsulate(renderer.bounds);
				if (renderer.GetComponentInParent<MilkLODAuto>() != this)
				{
					renderers.RemoveAt(j--);
					i--;
				}
				else if (renderer.GetComponentInParent<MilkLODIgnore>() != null)
				{
					renderers.RemoveAt(j--);
					i--;
				}
			}
			boundingDistance = Vector3.Magnitude(GameMath.VectorAbs(cameraBounds.center - this.transform.position) + cameraBounds.extents);
			// In pivot mode the box keeps the encapsulated size but is recentered on the pivot.
			bounds = new Bounds(this.transform.position, cameraBounds.size);
		}

		// Auto-merge "compacted" LODs, which are too close to each other, to a static common LOD

		float time = Time.realtimeSinceStartup;
		int totalMergeFirstPass = 0;
		// In the first pass, a child whose bounding distance plus a quarter of its Distance
		// exceeds 80% of the same sum for this node is absorbed. With 4 and 20 here the sum is 9,
		// so a child with 3 and 20 (sum 8, above 7.2) merges. Its appended children are reached
		// later in this same loop.
		for (int i = 0; i < childrenLod.Count; i++)
		{
			MilkLODAuto mergee = childrenLod[i];
			float aggregateDistance = mergee.boundingDistance + mergee.Distance * 0.25f;
			if (aggregateDistance > 0.80f * (boundingDistance + Distance * 0.25f))
			{
				renderers.AddRange(mergee.renderers);
				childrenLod.AddRange(mergee.childrenLod);
				// Destroy takes effect at the end of the frame, so the lists read above stay
				// valid.
				Destroy(mergee);
				childrenLod.RemoveAt(i--);
				++totalMergeFirstPass;
			}
		}

		const float MergeExtentsThreshold = 1.5f; // minimum multiplier relative to original minimum bounding box extent refused to be merged to a parent

		List<int> mergedStack = new List<int>();
		for (int i = 0; i < childrenLod.Count; i++)
		{
			MilkLODAuto LOD_L1 = childrenLod[i];
			if (LOD_L1.childrenLod.Count > 0) // don't merge non-leaf children LODs to one of their siblings
				continue;

			// Each leaf is treated as a cube with a side of about 1.41 times its bounding
			// distance, giving an extents length of about 1.22 times that distance. At a bounding
			// distance of 2 this is about 2.45, so later leaf siblings are collected while the
			// growing box stays under about 3.67.
			Bounds boundsDst = new Bounds(LOD_L1.transform.position + boundingOffset, Vector3.one * (2 * UnitVectorMagnitude) * LOD_L1.boundingDistance); // Set as a sphere instead of cube for rotation independant comparison
			float minimumDimensionDst = boundsDst.extents.magnitude;

			mergedStack.Clear();
			for (int j = i + 1; j < childrenLod.Count; ++j)
			{
				MilkLODAuto LOD_L2 = childrenLod[j];
				if (LOD_L2.childrenLod.Count > 0)
					continue;

				Bounds boundsSrc = new Bounds(LOD_L2.transform.position + boundingOffset, Vector3.one * (2 * UnitVectorMagnitude) * LOD_L2.boundingDistance); // Set as a sphere instead of cube for rotation independant comparison
				boundsSrc.Encapsulate(boundsDst);

				if (boundsSrc.extents.magnitude < MergeExtentsThreshold * minimumDimensionDst) // Doesn't seem bad to merge, add
				{
					mergedStack.Add(j);
					boundsDst = boundsSrc;
				}
			}

			// We need to merge atleast 1? Recompute LOD_L1
			if (mergedStack.Count > 0)
			{
				Bounds resultBounds = new Bounds(LOD_L1.transform.position + LOD_L1.boundingOffset, Vector3.one * (2 * UnitVectorMagnitude) * LOD_L1.boundingDistance);

				for (int j = mergedStack.Count - 1; j >= 0; --j) // To avoid insert shifting operations, we remove (again) children in inverse order of addition
				{
					MilkLODAuto LOD_L2 = childrenLod[mergedStack[j]];
					LOD_L1.renderers.AddRange(LOD_L2.renderers);
					Bounds T2bounds = new Bounds(LOD_L2.transform.position + LOD_L2.boundingOffset, Vector3.one * (2 * UnitVectorMagnitude) * LOD_L2.boundingDistance); // Set as a sphere instead of cube for rotation independant comparison
					resultBounds.Encapsulate(T2bounds);
					Destroy(LOD_L2);
					childrenLod.RemoveAt(mergedStack[j]);
					// L1 keeps the largest Distance and UpdateFPS of the merged siblings, and its
					// sphere and frustum box are rebuilt from the combined box.
					LOD_L1.Distance = Math.Max(LOD_L1.Distance, LOD_L2.Distance);
					LOD_L1.UpdateFPS = Math.Max(LOD_L1.UpdateFPS, LOD_L2.UpdateFPS);
				}
				LOD_L1.boundingDistance = resultBounds.extents.magnitude;
				LOD_L1.boundingOffset = resultBounds.center - LOD_L1.transform.position;
				LOD_L1.bounds = resultBounds;
			}
		}
	}
		private static float SquareRoot3 = (float)Math.Sqrt(3);
		private static float UnitVectorMagnitude = (float)Math.Cos(Math.PI / 4);
		private static readonly Vector3 ForwardVector = new Vector3(0, 0, 1);

		void OnEnable()
		{
			// Before Start the list is still null, so the first enable always starts the
			// coroutine. After Start, a node with nothing left to toggle disables itself instead.
			if (renderers == null || renderers.Count > 0 || childrenLod.Count > 0)
				StartCoroutine(UpdateCullAuto());
			else
				enabled = false;
		}

		void OnDisable()
		{
			this.StopAllCoroutines();
		}

		/// <summary>
		/// These planes are shared by every instance and recomputed at most once per frame.
		/// </summary>
		private static Plane[] cameraFustrum = null;
		private static int cameraFustrumFrame = 0;

		/// <summary>
		/// This is null until the first evaluation, so the first result is always applied.
		/// </summary>
		bool? LastLODResult = null;
		/// <summary>
		/// Hiding turns off this node's renderers and recursively hides child nodes, then disables
		/// the component, whose OnDisable stops its coroutine. Showing evaluates once right away
		/// and then re-enables the component.
		/// </summary>
		private void SetEnabled(bool value)
		{
			if (!value)
			{
				LastLODResult = value;
				for (int i = renderers.Count, j = 0; j < i; j++)
				{
					Renderer renderer = renderers[j];
					if (renderer != null && renderer.enabled != value)
						renderer.enabled = value;
				}
				for (int i = childrenLod.Count, j = 0; j < i; j++)
				{
					MilkLODAuto LOD = childrenLod[j];
					if (LOD != null && LOD.enabled != value)
						LOD.SetEnabled(value);
				}
			}
			else
			{
				Transform camera = null;
				UpdateLOD(ref camera, out float distanceFactor);
			}
			this.enabled = value;
		}

		public void OnForceUpdateLOD() 
		{
			if (this.childrenLod == null) // LOD was not initialized yet. Do nothing here, because when enabled it will internally evaluate anyways
				return;
			Transform camera = null;
			UpdateLOD(ref camera, out float distanceFactor);
		}

		/// <summary>
		/// The node is visible only when the adjusted distance is under Distance and the bounds set
		/// during Start intersect the frustum. Children and renderers are touched only when that
		/// result changes, and destroyed entries are pruned at that point. Once both lists are
		/// empty the method returns false, and the coroutine destroys this component.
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
				bool enableState = Distance < this.Distance;
				if (enableState)
				{
					// If we are checking the fustrum, caching the fustrum planes enhances performance

					if (MilkLODAuto.cameraFustrumFrame != Time.frameCount)
					{
						MilkLODAuto.cameraFustrum = GeometryUtility.CalculateFrustumPlanes(camera.GetComponent<Camera>());
						MilkLODAuto.cameraFustrumFrame = Time.frameCount;
					}
					if (!GeometryUtility.TestPlanesAABB(MilkLODAuto.cameraFustrum, this.bounds)) // Not in the fustrum
					{
						enableState = false;
					}
				}
				distanceFactor = Math.Min(distanceFactor, Distance / this.Distance);
				// Don't enable/disable if we already did
				if (LastLODResult == null || LastLODResult.Value != enableState)
				{
					LastLODResult = enableState;
					for (int i = childrenLod.Count, j = 0; j < i; j++)
					{
						MilkLODAuto LOD = childrenLod[j];
						if (LOD == null)
						{
							childrenLod.RemoveAt(j--);
							i--;
							if (childrenLod.Count == 0 && renderers.Count == 0)
								return false;
						}
						else if (LOD.enabled != enableState)
						{
							LOD.SetEnabled(enableState);
						}
					}
					for (int i = renderers.Count, j = 0; j < i; j++)
					{
						Renderer renderer = renderers[j];
						if (renderer == null)
						{
							renderers.RemoveAt(j--);
							i--;
							if (childrenLod.Count == 0 && renderers.Count == 0)
								return false;
						}
						else if (renderer.enabled != enableState)
						{
							renderer.enabled = enableState;
						}
					}
				}
			}
			return true;
		}

		IEnumerator UpdateCullAuto()
		{
			yield return SceneUtils.WaitForEndOfFrame;

			Transform camera = null;
			// The rate is read once per coroutine start, so an UpdateFPS raised by a merge applies
			// from the next enable.
			float updateFPS = UpdateFPS;

			while (true)
			{
				if (!UpdateLOD(ref camera, out float distanceFactor))
				{
					Destroy(this);
					break;
				}
				// Visible nodes are checked eight times less often: at a ratio of 5 / 20 the
				// factor becomes 8, about 0.53 s at 15 FPS. A hidden node in range but outside the
				// view, at 10 / 20, waits only 0.5 / 15.
				if (LastLODResult.GetValueOrDefault()) // Increase metrics in activated LOD
					distanceFactor = Math.Max(distanceFactor, 1) * 8;
				float time = UnityEngine.Random.Range(0.9f, 1.1f) * distanceFactor / updateFPS;
				yield return new WaitForSeconds(time);
			}
		}

		/// <summary>
		/// This is the MilkLOD measure without the scale correction.
		/// </summary>
		public float CalculateDistance(Transform camera)
		{
			Transform go = this.transform;
			Vector3 point = camera.position;

			Vector3 center = go.position + boundingOffset;
			Vector3 diff = center - point;
			float distance = diff.magnitude;

			distance -= boundingDistance;
			if (distance <= 0)
			{
				return 0;
			}
			bool onFront = Vector3.Dot(camera.rotation * ForwardVector, diff / distance) >= -0.3f;
			float backOrFrontDistance = onFront ? distance : (distance / BackDistanceFactor);

			if (UseLODBias)
			{
				backOrFrontDistance = Mathf.Lerp(backOrFrontDistance, (backOrFrontDistance / QualitySettings.lodBias), LODBiasFactor);
			}
			return backOrFrontDistance;
		}
	}
