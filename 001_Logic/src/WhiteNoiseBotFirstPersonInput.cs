/*
 * Feeds the first-person controller from a bot's BotEntityMovement instead of devices. Each frame
 * it copies sprint, movement and aim, and it forces a forward sprint for a live survivor made to
 * run. When the bot cannot move, it either eases the pitch by 15% of its current value or turns
 * toward LookAtPoint. SetMovement must be called before the first Update.
 */
using UnityEngine;

internal class WhiteNoiseBotFirstPersonInput : MilkFirstPersonInput {
	private MilkFirstPersonCamera camera;
	private BotEntityMovement movement;

	protected override void Awake() {
		camera = GetComponent<MilkFirstPersonCamera>();
		base.Awake();
	}

	public void SetMovement(BotEntityMovement movement) {
		this.movement = movement;
	}

	protected override void Update() {
		sprint = movement.Sprint;
		if(movement.CanMove) {
			movementVector = movement.Movement;
			// Aim is ignored on frames of 1 ms or less, such as when time is frozen.
			if(Time.deltaTime > 0.001f) {
				lookVector = movement.Aim;
			} else {
				lookVector = Vector2.zero;
			}

			bool isSurvivor = movement.Controller.IsSurvivor;
			if(isSurvivor) {
				SurvivorController survivor = (SurvivorController)movement.Controller;
				if(survivor.Data.IsForcedToRunForward && survivor.Data.IsAlive) {
					movementVector = Vector2.up;
					sprint = true;
				}
			}
		} else {
			movementVector = Vector2.zero;
			lookVector = Vector2.zero;
			if(movement.LookAtPoint == null) {
				lookVector.x = 0;
				lookVector.y = camera.CurrentPitch * 0.15f;
			} else {
				Vector3 dir = movement.LookAtPoint.Value - camera.Camera.transform.position;
				dir.Normalize();
				Quaternion desiredAimRotation = Quaternion.LookRotation(dir);
				Vector3 desiredEulers = desiredAimRotation.eulerAngles;
				
				float currentAngleY = camera.Camera.transform.rotation.eulerAngles.y;
				
				float angleTargetY = desiredEulers.y;
				float angleTargetX = desiredEulers.x;
				
				// Steers by 10% of the remaining angle each frame, so a target 40 degrees off in
				// yaw gives 4; the pitch term is negated.
				lookVector.y = -Mathf.DeltaAngle(camera.CurrentPitch, angleTargetX) * 0.1f;
				lookVector.x = Mathf.DeltaAngle(currentAngleY, angleTargetY) * 0.1f;
			}
		}
		isJumping = false;
	}

}
