/*
 * Turns the local player's mouse, gamepad and settings into the look, move and sprint values the
 * first-person controller reads. Input is zeroed while the stage disallows it. Free-look mode
 * applies clamped sensitivity and survivor effects such as sanity-driven idle bob; otherwise the
 * camera is steered toward the movement's LookAtPoint or a state-specific sway. SetMovement must
 * supply a LocalEntityMovement before Start, which reads its controller and subscribes to the
 * survivor's ghost-respawn event.
 */
using Lorrevia.Utils;

using UnityEngine;

using Config;

using System;

internal class WhiteNoiseLocalFirstPersonInput : MilkFirstPersonInput {
	private MilkFirstPersonCamera camera;
	private float viewBobIdleCycleTime;
	private float viewBobIdlePitch;
	private float mouseSensitivity;
	private float gamepadSensitivity;
	private float defaultHeadOffset;
	private bool invertHorizontal;
	private bool invertVertical;
	private LocalEntityMovement movement;
	private float lookAtLerp;
	private float lookAtLerpVel;

	protected override void Awake() {
		camera = GetComponent<MilkFirstPersonCamera>();
		base.Awake();
		// Runs after the camera is fetched because it writes the camera's view-bob flag.
		OnSettingsChanged();
	}

	protected override void Start() {
		defaultHeadOffset = camera.HeadOffset.LookOffset;
		if(movement.Controller.IsSurvivor) {
			((SurvivorController)movement.Controller).Data.OnRespawnAsGhost += Data_OnRespawnAsGhost;
		}
		// Keeps the camera's original idle bob values so the sanity scaling in Update is applied
		// to these and does not compound frame after frame.
		viewBobIdleCycleTime = camera.ViewBob.IdleCycleTime;
		viewBobIdlePitch = camera.ViewBob.IdlePitch;
		base.Start();
	}

	public void SetMovement(LocalEntityMovement movement) {
		this.movement = movement;
	}

	private void Data_OnRespawnAsGhost()
	{
		// Restores the head offset saved at Start, undoing the gradual lift applied while dead,
		// and zeroes the pitch limit.
		camera.HeadOffset.LookOffset = defaultHeadOffset;
		camera.PitchLimits.LookPitch = 0;
	}

	protected override void Update() {
		if(!StageScript.Instance.AllowInput) {
			// The cursor is confined rather than locked while input is blocked.
			GameInit.Instance.CursorLockMode = CursorLockMode.Confined;
			movementVector = Vector2.zero;
			sprint = false;
			isJumping = false;
			lookVector = Vector2.zero;

			// Can move forward even when performing action locking out input
			if(movement.FreeLook && movement.Controller.IsSurvivor) {
				SurvivorController survivor = (SurvivorController)movement.Controller;
				if(survivor.Data.IsForcedToRunForward && survivor.Data.IsAlive) {
					movementVector = Vector2.up;
					sprint = true;
				}
			}
		} else {
			GameInit.Instance.CursorLockMode = CursorLockMode.Locked;
			if(movement.FreeLook) {
				sprint = movement.Input.Sprint;
				if(movement.CanMove) {
					movementVector = movement.Input.Movement;
				} else {
					movementVector = Vector2.zero;
				}
				lookVector.x = Input.GetAxisRaw("Mouse X") * mouseSensitivity;
				lookVector.y = Input.GetAxisRaw("Mouse Y") * mouseSensitivity;
				lookVector += movement.Input.Aim * gamepadSensitivity * Time.deltaTime;

				bool isSurvivor = movement.Controller.IsSurvivor;
				// The turn cap is 5.5 rad/s expressed in degrees, about 315 degrees per second,
				// scaled by a survivor's TurnSpeed; while running it is 2.25 rad/s, about 129. At
				// 60 fps the walking cap is about 5.25 degrees per frame on each axis.
				float turnSpeed = Mathf.Rad2Deg*5.5f;
				if(isSurvivor) {
					turnSpeed *= ((SurvivorController)movement.Controller).Data.TurnSpeed.Value;
				}

				float maxAbsAngleDelta = (movement.IsRunning ? Mathf.Rad2Deg*2.25f : turnSpeed)*Time.deltaTime;
				lookVector = GameMath.Clamp(new Vector2(-maxAbsAngleDelta, -maxAbsAngleDelta), new Vector2(maxAbsAngleDelta, maxAbsAngleDelta), lookVector);

				// Inversion comes after clamping, so it cannot change the cap.
				if(invertHorizontal) {
					lookVector.x *= -1;
				}
				if(invertVertical) {
					lookVector.y *= -1;
				}

				if(isSurvivor) {
					SurvivorController survivor = (SurvivorController)movement.Controller;
					// A sanity maximum of 250 or less gives factor 1, and 1000 or more gives 0. At
					// 625 the factor is 0.5, which shortens the idle bob cycle to 75% and raises
					// its pitch to 125%.
					float insanityFactor = 1-Mathf.InverseLerp(250, 1000, survivor.Data.Sanity.MaxValue);
					if(survivor.Data.IsRunningSabotaged && survivor.Data.IsAlive) {
						lookVector.x += Mathf.Sin(Time.time*3.6f) * 0.1f;
						lookVector.y += Mathf.Cos(Time.time*1.5f) * 0.1f;
					}

					if(survivor.Data.IsForcedToRunForward && survivor.Data.IsAlive) {
						movementVector = Vector2.up;
						sprint = true;
					}
					
					camera.ViewBob.IdleCycleTime = viewBobIdleCycleTime * (1-insanityFactor*0.5f);
					camera.ViewBob.IdlePitch = viewBobIdlePitch * (1+insanityFactor*0.5f);
					camera.ViewBob.Init();
				}
				// Resetting here makes the look-at blend restart from zero each time free look
				// ends.
				lookAtLerp = lookAtLerpVel = 0;				
			} else {
				// Eases toward 1 with a smoothing time of 0.25 seconds.
				lookAtLerp = Mathf.SmoothDamp(lookAtLerp, 1, ref lookAtLerpVel, 0.25f);

				movementVector = Vector2.zero;
				var lookAtPoint = movement.LookAtPoint;
				Vector2 lookAt = lookVector;
				if(lookAtPoint == null) {
					if(movement.Controller.IsSurvivor) {
						switch(((SurvivorController )movement.Controller).Data.State) {
						case SurvivorData.SurvivorStates.Crazy:
							lookVector.x = Mathf.Sin(Time.time*3.6f) * 0.2f;
							lookVector.y = Mathf.Cos(Time.time*1.5f) * 0.2f;
							break;
						case SurvivorData.SurvivorStates.Released:
						case SurvivorData.SurvivorStates.UsingConsumibleItem:
							lookAtLerp *= 0.25f;
							lookVector.x = Mathf.Sin(Time.time*1.8f) * 0.025f;
							lookVector.y = Mathf.Cos(Time.time*0.75f) * 0.075f;
							lookVector.y += (camera.CurrentPitch-20) * 0.05f;
							break;
						case SurvivorData.SurvivorStates.Dead:
							lookVector.x = 0;
							lookVector.y = (camera.CurrentPitch+45)*0.025f;
                            // Moves the head offset 2.5% of the remaining gap toward 2 each frame;
                            // the ghost respawn handler restores it.
                            camera.HeadOffset.LookOffset = Mathf.Lerp(camera.HeadOffset.LookOffset, 2, 0.025f);
							break;
						default:
							lookVector.x = 0;
							lookVector.y = camera.CurrentPitch * 0.15f;
							break;
						}
					} else {
						lookVector.x = 0;
						lookVector.y = camera.CurrentPitch * 0.15f;
					}
				} else {
					Vector3 dir = lookAtPoint.Value - camera.Camera.transform.position;
					// A target at the camera position falls back to the forward direction, so a
					// zero vector is never normalized.
					if(dir==Vector3.zero) dir = camera.Camera.transform.forward;
					dir.Normalize();
					// A nearly vertical direction borrows the camera's horizontal heading so the
					// yaw stays defined.
					if(GameMath._XZ(dir).sqrMagnitude < 0.01f) {
						dir.x = camera.Camera.transform.forward.x;
						dir.z = camera.Camera.transform.forward.z;
					}
					// The vertical angle is capped at 60 degrees by setting y to sin 60, about
					// 0.866, before renormalizing.
					if(Mathf.Asin(Mathf.Clamp01(Mathf.Abs(dir.y))) > Mathf.Deg2Rad * 60) {
						dir.y = Mathf.Sign(dir.y)*Mathf.Sin(Mathf.Deg2Rad*60);
					}
					dir.Normalize();
					Quaternion desiredAimRotation = Quaternion.LookRotation(dir);
					Vector3 desiredEulers = desiredAimRotation.eulerAngles;
					
					float currentAngleY = camera.Camera.transform.rotation.eulerAngles.y;
					
					float angleTargetY = desiredEulers.y;
					float angleTargetX = desiredEulers.x;
					
					// Uses the same proportional steering as the bot: 10% of the remaining angle
					// per frame.
					lookVector.y = -Mathf.DeltaAngle(camera.CurrentPitch, angleTargetX) * 0.1f;
					lookVector.x = Mathf.DeltaAngle(currentAngleY, angleTargetY) * 0.1f;
					if(movement.Controller.IsSurvivor) {
						var surv = ((SurvivorController )movement.Controller);
						switch(surv.Data.State) {
						case SurvivorData.SurvivorStates.Caught:
						case SurvivorData.SurvivorStates.Dead:
							lookAtLerp *= 0.25f;
							lookVector.x += Mathf.Sin(Time.time*3.6f) * 0.2f;
							lookVector.y += Mathf.Cos(Time.time*1.5f) * 0.2f;
							break;
						case SurvivorData.SurvivorStates.ChargingBattery:
						case SurvivorData.SurvivorStates.Ghost_DisablingTotem:
						case SurvivorData.SurvivorStates.OpeningFinaleKey:
						case SurvivorData.SurvivorStates.UsingConsumibleItem:
						case SurvivorData.SurvivorStates.PickingConsumible:
						case SurvivorData.SurvivorStates.ReadingBook:
						case SurvivorData.SurvivorStates.PerformingRitual:
							lookAtLerp *= 0.25f;
							lookVector.x += Mathf.Sin(Time.time*1.8f) * 0.1f;
							lookVector.y += Mathf.Cos(Time.time*0.75f) * 0.1f;
							break;
						}
					} else if(movement.Controller.IsMonster) {
						var mst = ((MonsterController )movement.Controller);
						var x = mst.Data;
						switch(x.State) {
						case MonsterData.MonsterStates.Catch:
							lookVector.x += Mathf.Sin(Time.time*3.6f) * 0.2f;
							lookVector.y += Mathf.Cos(Time.time*1.5f) * 0.2f;
							break;
						case MonsterData.MonsterStates.Teleporting:
						case MonsterData.MonsterStates.PlacingTotem:
							lookAtLerp *= 0.25f;
							lookVector.x += Mathf.Sin(Time.time*1.8f) * 0.1f;
							lookVector.y += Mathf.Cos(Time.time*0.75f) * 0.1f;
							break;
						case MonsterData.MonsterStates.UsingPower:
							if(!x.CanMove) {
								lookAtLerp *= 0.25f;
								lookVector.x += Mathf.Sin(Time.time*1.8f) * 0.1f;
								lookVector.y += Mathf.Cos(Time.time*0.75f) * 0.1f;
							}
							break;
						}
					}
				}

				lookAt = Vector2.Lerp(lookAt, lookVector, lookAtLerp);
			}

			
			// Work around to avoid sub sqrt movement
			if(movementVector!=Vector2.zero) {
				// Magnitude is capped at 1 and squared while the direction is kept, so 0.5 becomes
				// 0.25 and 1.4 becomes 1, giving finer speed at small stick tilts.
				float magn = movementVector.magnitude;
				movementVector = movementVector / magn;
				magn = Mathf.Min(1, magn);
				magn *= magn;
				movementVector = movementVector * magn;
			}

			isJumping = false;
		}
	}

	private void OnSettingsChanged()
	{
		// Settings from 0 to 1 map mouse sensitivity onto 0.1 to 12, and gamepad sensitivity onto
		// 1.2 to 4.5 rad/s in degrees, about 69 to 258 degrees per second.
		mouseSensitivity = Mathf.Lerp(0.1f, 12f, GameConfig.GameConfigSection.MouseSensitivity);
		gamepadSensitivity = Mathf.Lerp(Mathf.Rad2Deg*1.2f, Mathf.Rad2Deg*4.5f, GameConfig.GameConfigSection.GamepadSensitivity);
		invertVertical = GameConfig.GameConfigSection.InvertY;
		invertHorizontal = GameConfig.GameConfigSection.InvertX;
		camera.ViewBob.Enabled = GameConfig.GameConfigSection.ViewBob;
	}
}
