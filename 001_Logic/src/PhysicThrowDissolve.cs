/*
 * Fades out the object's materials that have a _Tint color, then destroys it. Awake collects those
 * materials and their tints, and Start runs the dissolve only if any were found. The coroutine
 * waits three seconds unless SkipWait came first, turns off shadows, enables the dissolve keyword
 * and lowers tint alpha to zero over one second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PhysicThrowDissolve : MonoBehaviour {
	
	private const string MAT_TINT = "_Tint";

	private Renderer[] mRenderers;

	private List<Material> mainMaterials = new List<Material>();
	private List<Color> tints = new List<Color>();

	private void Awake() {
		mRenderers = gameObject.GetComponentsInChildren<Renderer>(true);

		foreach (Renderer mRenderer in mRenderers) {
			if (mRenderer != null && mRenderer.material.HasProperty(MAT_TINT)) {
				// Renderer.material returns a per-renderer instance, so the fade changes only this
				// object.
				mainMaterials.Add(mRenderer.material);
				tints.Add(mRenderer.material.GetColor(MAT_TINT));
			}
		}
	}

	private void Start() {
		if (mainMaterials.Count > 0) {
			StartCoroutine(Dissolve());
		}
	}

	private bool skipWait = false;

	public void SkipWait() {
		// The flag is read once when the coroutine starts in Start; later calls don't shorten a
		// wait already begun.
		skipWait = true;
	}

	private IEnumerator Dissolve() {
		if (!skipWait) {
			yield return new WaitForSeconds(3f);
		}

		float startTime = Time.time;
		float delta = 0f;

		foreach (Renderer mRenderer in mRenderers) {
			mRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}

		foreach (Material mainMaterial in mainMaterials) {
			mainMaterial.SetOverrideTag("RenderType", "AlphaTest");
			mainMaterial.EnableKeyword("CARTOON_DISSOLVE");
		}

		do {
			yield return null;

			delta = Time.time - startTime;
			
			for (int i = 0; i < mainMaterials.Count; i++) {
				// Alpha falls linearly, so half a second in it is 0.5.
				tints[i] = new Color(tints[i].r, tints[i].g, tints[i].b, Mathf.Clamp01(1.0f - delta));
				mainMaterials[i].SetColor(MAT_TINT, tints[i]);
			}

		} while (delta < 1f);

		Destroy(gameObject);
	}
}
