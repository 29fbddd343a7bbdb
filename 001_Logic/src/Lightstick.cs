/*
 * Sets up a thrown light by tinting and storing its child lights and, unless it is a ghost light,
 * brightening its meshes' emission. If it has a Rigidbody, it is also thrown with a random impulse
 * and spin. A coroutine then holds full brightness for 75% of the lifetime, fades lights and
 * emission over the rest, and destroys the object; on destroy it is removed from the stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;

public class Lightstick : MonoBehaviour
{
	private static int ColorID = -1;

	public bool IsGhostLight;

	private float startTime;

	[Conditional("IsGhostLight", false)]
	public Color Color;

	public Color MonsterLightstickColor = Color.white;

	private MeshRenderer[] renderers;

	[Conditional("IsGhostLight", false)]
	public float MeshColorMultiplier = 2.5f;

	[Conditional("IsGhostLight", false)]
	public float MeshSaturationLerp = 1.5f;

	/// <summary>
	/// Read only in Start, so setting ForceMultiplier afterwards does not change the throw.
	/// </summary>
	private float forceMultiplier = 1f;

	private Color color;

	private List<KeyValuePair<Light, float>> lights = new List<KeyValuePair<Light, float>>();

	public float ForceMultiplier
	{
		get
		{
			return this.forceMultiplier;
		}
		set
		{
			this.forceMultiplier = value;
		}
	}

	private void Start()
	{
		if (Lightstick.ColorID < 0)
		{
			Lightstick.ColorID = Shader.PropertyToID("_EmissionColor");
		}
		this.startTime = Time.time;
		Light[] componentsInChildren = base.GetComponentsInChildren<Light>();
		foreach (Light light in componentsInChildren)
		{
			// For a monster player every light is halved in intensity and cut to 70% range before
			// its intensity is stored as the fade base.
			if (BaseStageScript.HasInstance && StageScript.Instance.HasLocalCharacter && StageScript.Instance.LocalCharacter.IsMonster)
			{
				light.intensity *= 0.5f;
				light.range *= 0.7f;
				if (IsGhostLight)
				{
					light.color = MonsterLightstickColor;
				}
			}
			if (!IsGhostLight)
			{
				light.color = Color;
			}
			lights.Add(new KeyValuePair<Light, float>(light, light.intensity));
		}
		if (!IsGhostLight)
		{
			color = Color;
			float h;
			float s;
			float v;
			Color.RGBToHSV(color, out h, out s, out v);
			v *= MeshColorMultiplier;
			if (s > 0f)
			{
				// Mathf.Lerp clamps t to 0..1, so the default 1.5 makes any nonzero saturation
				// full, while grey colours keep 0.
				s = Mathf.Lerp(s, 1f, MeshSaturationLerp);
			}
			// The hdr flag lets the boosted value exceed 1, e.g. v 0.8 * 2.5 = 2.0.
			color = Color.HSVToRGB(h, s, v, true);
			renderers = GetComponentsInChildren<MeshRenderer>();
			MeshRenderer[] array = renderers;
			foreach (MeshRenderer meshRenderer in array)
			{
				meshRenderer.material.SetColor(ColorID, color);
			}
		}
		Rigidbody body = GetComponent<Rigidbody>();
		if (body != null)
		{
			// Forward yawed randomly within ±10 degrees plus an upward part of 0.5 to 0.6,
			// normalised, then scaled to an impulse of 9 times the multiplier.
			Vector3 throwDirection = Quaternion.Lerp(Quaternion.AngleAxis(-10f, Vector3.up), Quaternion.AngleAxis(10f, Vector3.up), UnityEngine.Random.value) * base.transform.forward + Vector3.up * UnityEngine.Random.Range(0.5f, 0.6f);
			throwDirection.Normalize();
			body.AddForce(throwDirection * 9f * forceMultiplier, ForceMode.Impulse);
			body.AddRelativeTorque(Vector3.right * UnityEngine.Random.Range(3, 8) * forceMultiplier);
			body.AddRelativeTorque(Vector3.up * UnityEngine.Random.Range(3, 8) * forceMultiplier);
		}
		StartCoroutine(UpdateLight());
	}

	private IEnumerator UpdateLight()
	{
		// Ghost lights last 30 s (22.5 s steady, 7.5 s fade), others 20 s (15 s, then 5 s).
		float duration = IsGhostLight ? 30f : 20f;
		yield return new WaitForSeconds(duration * 0.75f);
		yield return Coroutines.LerpValue(1f, 0f, delegate(float f)
		{
			foreach(var light in lights)
			{
				light.Key.intensity = light.Value * f;
			}
			if (renderers != null)
			{
				foreach (MeshRenderer meshRenderer in renderers)
				{
					meshRenderer.material.SetColor(ColorID, color * f);
				}
			}
		}, Coroutines.LerpType.SmoothStep, duration * 0.25f, false);
		UnityEngine.Object.Destroy(gameObject);
		yield break;
	}

	private void OnDestroy()
	{
		if (BaseStageScript.HasInstance)
		{
			StageScript.Instance.RemoveLightstick(this);
		}
	}
}
