/*
 * Plays a two-phase intro shot for the local player. The first phase orbits the player's camera
 * around this object while rising and tilting. The second blends it back to the first-person pose
 * while fading this object's light and the local body's renderers out. Awake must find a child
 * Light, and Start grabs the camera and launches the coroutine.
 */
using Lorrevia.Utils;
using System;
using System.Collections;
using UnityEngine;

internal class LevelIntroCamera : MonoBehaviour
{
	public float Duration = 6f;

	public float Duration2 = 2f;

	public float StartHeight = 0.4f;

	public float EndHeight = 1.5f;

	public float StartPitch = -5f;

	public float EndPitch = 5f;

	public float Angle;

	public float Distance = 1f;

	public float HorizontalOffset;

	private GameObject _camera;

	private Light _light;

	public float TotalDuration
	{
		get
		{
			return this.Duration + this.Duration2;
		}
	}

	private void Awake()
	{
		this._light = base.GetComponentInChildren<Light>();
	}

	public void Start()
	{
		this._camera = StageScript.Instance.LocalCharacterMovement.Camera.gameObject;
		base.StartCoroutine(this.UpdateCoroutine());
	}

	private void UpdateValue(float value)
	{
		float pitch = Mathf.Lerp(this.StartPitch, this.EndPitch, value);
		// Yaw of 180 + Angle turns the camera back toward this object from the orbit point set
		// below.
		this._camera.transform.rotation = base.transform.rotation * Quaternion.AngleAxis(180f + this.Angle, Vector3.up) * Quaternion.AngleAxis(pitch, Vector3.right);
		float height = Mathf.Lerp(this.StartHeight, this.EndHeight, value);
		// 0.017453292 converts degrees to radians; with Angle 0 and Distance 1 the camera sits one
		// unit along local +Z at the lerped height.
		this._camera.transform.position = base.transform.TransformPoint(new Vector3(Mathf.Sin(this.Angle * 0.017453292f) * this.Distance, height, Mathf.Cos(this.Angle * 0.017453292f) * this.Distance));
		this._camera.transform.position += this._camera.transform.right * this.HorizontalOffset;
	}

	private IEnumerator UpdateCoroutine()
	{
		// Heights scale by character height relative to 1.75, so a 1.4-tall character turns
		// EndHeight 1.5 into 1.2.
		this.EndHeight = this.EndHeight * CharacterManager.GetCharacter(StageScript.Instance.LocalCharacter.Body.Clothing.CharacterId).Height / 1.75f;
		this.StartHeight = this.StartHeight * CharacterManager.GetCharacter(StageScript.Instance.LocalCharacter.Body.Clothing.CharacterId).Height / 1.75f;
		// Forcing the first-person camera update and body start here lets cameraPos record the
		// gameplay view that the second phase returns to.
		StageScript.Instance.LocalCharacterMovement.GetComponent<MilkFirstPersonCamera>().Update();
		StageScript.Instance.LocalCharacter.Body.CheckStart();
		StageScript.Instance.LocalCharacter.Body.SetLocalRenderersAlpha(1f);
		Vector3 cameraPos = StageScript.Instance.LocalCharacterMovement.Camera.transform.position;
		this._camera.transform.rotation = base.transform.rotation * Quaternion.AngleAxis(180f + this.Angle, Vector3.up);
		yield return Coroutines.LerpValue(0f, 1f, new Action<float>(this.UpdateValue), Coroutines.LerpType.SmoothStep, this.Duration, false);
		Vector3 startPos = this._camera.transform.position;
		Quaternion startRot = this._camera.transform.rotation;
		Vector3 endPos = cameraPos;
		Quaternion endRot = base.transform.rotation;
		float baseIntensity = this._light.intensity;
		yield return Coroutines.LerpValue(0f, 1f, delegate(float f)
		{
			this._camera.transform.position = Vector3.Lerp(startPos, endPos, f);
			this._camera.transform.rotation = Quaternion.Lerp(startRot, endRot, f);
			this._light.intensity = baseIntensity * (1f - f);
			StageScript.Instance.LocalCharacter.Body.SetLocalRenderersAlpha(1f - f);
		}, Coroutines.LerpType.SmoothStep, this.Duration2, false);
		yield break;
	}
}
