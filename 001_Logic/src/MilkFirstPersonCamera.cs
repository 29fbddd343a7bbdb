/*
 * Drives a first-person camera's local rotation, position and field of view from look input and
 * the sibling controller's motion. Update resets roll and pitch each frame, adds the clamped look
 * pitch, then the airborne pitch, strafe roll and view-bob offsets from the nested modules, clamps
 * the total pitch and writes it as the camera's local rotation. Each module keeps its own
 * SmoothDamp state between frames, and the head offset then moves the camera forward or back from
 * camOrigin according to the final pitch.
 */
using UnityEngine;

/// <summary>
/// Input handling for the first person controller as well as the camera position.
/// This handles additional smoothing so you may find some settings are double what the controller has.
/// </summary>
[RequireComponent( typeof( MilkFirstPersonController ) )]
public class MilkFirstPersonCamera : MonoBehaviour
{
	[System.Serializable]
	public class PitchLimitsModule
	{
		[Range( 1, 89 )]
		public int UpperLimit = 60;

		[Range( 1, 89 )]
		public int LowerLimit = 80;

		/// <summary>
		/// Accumulated look pitch in degrees, negative looking up; the setter clamps, so with
		/// limits 60 and 80 it stays within -60 to 80 however much input arrives.
		/// </summary>
		private float lookPitch;
		public float LookPitch
		{
			get
			{
				return lookPitch;
			}
			set
			{
				lookPitch = this.Clamp( value );
			}
		}

		public float Clamp( float pitch )
		{
			return Mathf.Clamp( pitch, -UpperLimit, LowerLimit );
		}
	}

	[System.Serializable]
	public class HeadOffsetModule
	{
		[Range( 0, 0.4f ), Tooltip( "Simulates the head moving forwards/backwards when looking down/up" )]
		public float LookOffset = 0.1f;
	}

	[System.Serializable]
	public class FovKickModule
	{
		public bool Enabled = true;
		[Range( 1, 179 )]
		public int FieldOfView = 62; // set the field of view of the camera

		[Range( 0.1f, 0.6f )]
		public float Smoothness = 0.5f;

		private float fovLerpVel;

		/// <summary>
		/// -1 marks the start FOV as unknown; the first Update reads it from the camera unless
		/// SetDefaultFOV set it.
		/// </summary>
		private float fovStartValue = -1f;

		public void SetDefaultFOV( float fov )
		{
			fovStartValue = fov;
		}

		public void Update( Camera cam, bool kick )
		{
			if( fovStartValue <= 0f )
			{
				fovStartValue = cam.fieldOfView;
			}
			var fov = fovStartValue;
			if( Enabled )
			{
				fov = kick ? FieldOfView : fovStartValue;
			}
			// Skips smoothing on near-zero frame times, such as while paused, leaving FOV and
			// velocity untouched; the other modules use the same guard.
			if( Time.deltaTime > 0.0001f )
			{
				cam.fieldOfView = Mathf.SmoothDamp( cam.fieldOfView, fov, ref fovLerpVel, Smoothness, 100f, Time.deltaTime );
			}
		}
	}

	[System.Serializable]
	public class StrafeRollModule
	{
		public bool Enabled = true;
		[Range( 0, 10 )]
		public float RollValue = 1f;

		private float strafeRollVal;
		private float strafeRollLerpVel;

		public float Update( MilkFirstPersonController fpc )
		{
			var strafeRollTarget = 0f;
			if( fpc.CharacterController.isGrounded )
			{
				// Signed sideways speed as a fraction of walking speed: strafing right at
				// WalkingSpeed gives 1, which after clamping and negation rolls the camera by
				// -RollValue degrees.
				var strafe = Vector3.Project( fpc.CharacterController.velocity, fpc.transform.right );
				strafeRollTarget = strafe.magnitude * ( Vector3.Dot( strafe, fpc.transform.right ) < 0f ? -1 : 1 );
				strafeRollTarget /= fpc.WalkingSpeed;
			}

			var v = 0f;
			if( Enabled )
			{
				v = -RollValue * Mathf.Clamp( strafeRollTarget, -1f, 1f );
			}

			if( Time.deltaTime > 0.0001f )
			{
				strafeRollVal = Mathf.SmoothDamp( strafeRollVal, v, ref strafeRollLerpVel, 0.1f, 100f, Time.deltaTime );
			}

			return strafeRollVal;
		}
	}

	[System.Serializable]
	public class AirPitchModule
	{
		public bool Enabled = true;
		[Range( 0, 10 )]
		public float PitchValue = 2f;

		private float airPitchVal;
		private float airPitchLerpVel;

		public float Update( MilkFirstPersonController fpc )
		{
			var airPitchTarget = 0f;
			if( !fpc.CharacterController.isGrounded )
			{
				// Vertical speed as a fraction of jump speed: rising at JumpingSpeed gives a
				// target of +PitchValue, falling at that speed gives -PitchValue.
				airPitchTarget = Mathf.Clamp( fpc.CharacterController.velocity.y / fpc.JumpingSpeed, -1f, 1f );
			}

			var v = 0f;
			if( Enabled )
			{
				v = PitchValue * Mathf.Clamp( airPitchTarget, -1f, 1f );
			}

			if( Time.deltaTime > 0.0001f )
			{
				airPitchVal = Mathf.SmoothDamp( airPitchVal, v, ref airPitchLerpVel, 0.2f, 100f, Time.deltaTime );
			}

			return airPitchVal;
		}
	}

	[System.Serializable]
	public class ViewBobModule
	{
		public bool Enabled = true;
		[Range( 0.1f, 10 )]
		public float IdleCycleTime = 3f;
		[Range( 0, 10 )]
		public float IdlePitch = 0.5f;

		[Range( 0.1f, 10 )]
		public float WalkCycleTime = 2f;
		[Range( 0, 10 )]
		public float WalkPitch = 1f;
		[Range( 0, 10 )]
		public float WalkRoll = 1f;

		[Range( 0.1f, 10 )]
		public float RunCycleTime = 1f;
		[Range( 0, 10 )]
		public float RunPitch = 2f;
		[Range( 0, 10 )]
		public float RunRoll = 1f;

		private float idleTimeMul;
		private float walkTimeMul;
		private float runTimeMul;

		private float pitchVal;
		private float pitchLerpVel;
		private float rollVal;
		private float rollLerpVel;

		public float PitchDelta => pitchVal;
		public float RollDelta => rollVal;

		/// <summary>
		/// Caches reciprocal cycle times; it runs from Awake, so later changes to the cycle times
		/// apply only after calling it again.
		/// </summary>
		public void Init()
		{
			idleTimeMul = 1f / IdleCycleTime;
			walkTimeMul = 1f / WalkCycleTime;
			runTimeMul = 1f / RunCycleTime;
		}

		public void Update( MilkFirstPersonController fpc )
		{
			if( fpc == null ) return;

			// Radians over elapsed time, so phase times a reciprocal completes one cycle every
			// cycle-time seconds; the absolute sine below dips twice per cycle.
			var phase = 2f * Mathf.PI * Time.time;

			var vbPitch = Mathf.Abs( Mathf.Sin( phase * walkTimeMul ) ) * -WalkPitch;
			var vbRoll = Mathf.Cos( phase * walkTimeMul ) * WalkRoll;

			// Targets stay zero when disabled or airborne, so the smoothed bob settles back to
			// rest.
			var viewBobPitchTarget = 0f;
			var viewBobRollTarget = 0f;
			if( Enabled && fpc.CharacterController.isGrounded )
			{
				var spd = fpc.CharacterController.velocity.magnitude;
				if( spd > fpc.WalkingSpeed )
				{
					// Blends walk bob toward run bob, e.g. walk 4, run 8, speed 6 gives 0.5;
					// Mathf.Lerp clamps the factor, so speeds above RunningSpeed use run bob
					// fully.
					var lerp = ( spd - fpc.WalkingSpeed ) / ( fpc.RunningSpeed - fpc.WalkingSpeed );
					var vbPitch2 = Mathf.Abs( Mathf.Sin( phase * runTimeMul ) ) * -RunPitch;
					var vbRoll2 = Mathf.Cos( phase * runTimeMul ) * RunRoll;
					viewBobPitchTarget = Mathf.Lerp( vbPitch, vbPitch2, lerp );
					viewBobRollTarget = Mathf.Lerp( vbRoll, vbRoll2, lerp );
				}
				else
				{
					// Below walking speed it blends from the idle sway toward walk bob, with roll
					// growing from zero.
					var lerp = spd / fpc.WalkingSpeed;
					var i = Mathf.Sin( phase * idleTimeMul ) * -IdlePitch;
					viewBobPitchTarget = Mathf.Lerp( i, vbPitch, lerp );
					viewBobRollTarget = Mathf.Lerp( 0f, vbRoll, lerp );
				}
			}

			if( Time.deltaTime > 0.0001f )
			{
				pitchVal = Mathf.SmoothDamp( pitchVal, viewBobPitchTarget, ref pitchLerpVel, 0.15f, 100f, Time.deltaTime );
				rollVal = Mathf.SmoothDamp( rollVal, viewBobRollTarget, ref rollLerpVel, 0.100f, 100f, Time.deltaTime );
			}
		}
	}

	public Camera Camera;

	public PitchLimitsModule PitchLimits;
	public HeadOffsetModule HeadOffset;
	public FovKickModule FovKick;
	public StrafeRollModule StrafeRoll;
	public AirPitchModule AirPitch;
	public ViewBobModule ViewBob;

	private MilkFirstPersonInput input;
	private MilkFirstPersonController fpc;

	private float currentRoll;
	private float currentPitch;

	private Vector3 camOrigin;

	public void SetInput( MilkFirstPersonInput input )
	{
		this.input = input;
	}

	public float CurrentRoll => currentRoll;

	public float CurrentPitch => currentPitch;

	void Awake()
	{
		// Without an input component look pitch is not updated, but the motion modules still run.
		input = GetComponent<MilkFirstPersonInput>();
		if( input == null )
		{
			Debug.LogError( "Couldn't find a MilkFirstPersonInput!" );
		}

		if( Camera == null )
			Camera = this.GetComponentInChildren<Camera>();
		fpc = GetComponent<MilkFirstPersonController>();

		ViewBob.Init();
	}

	void Start()
	{
		// Resting local position the head offset is added to; call UpdateCameraOrigin after moving
		// the camera by other means.
		camOrigin = Camera.transform.localPosition;
	}

	public void UpdateCameraOrigin()
	{
		camOrigin = Camera.transform.localPosition;
	}

	public void Update()
	{
		currentRoll = 0f;
		currentPitch = 0f;

		if( Camera == null )
			return;

		// Update look pitch by user input
		if( input != null )
		{
			// Input is subtracted, so a positive PitchLook looks up.
			PitchLimits.LookPitch -= input.PitchLook;
			currentPitch += PitchLimits.LookPitch;
		}

		if( fpc != null )
		{
			// Sprinting switches the FOV target to FieldOfView; otherwise it returns to the start
			// value.
			this.FovKick.Update( Camera, fpc.IsSprinting );
			currentRoll += this.StrafeRoll.Update( fpc );
			currentPitch += this.AirPitch.Update( fpc );
			this.ViewBob.Update( fpc );

			currentPitch += this.ViewBob.PitchDelta;
			currentRoll += this.ViewBob.RollDelta;
		}

		// The total is clamped as well, so bob and air pitch cannot push past the limits.
		currentPitch = PitchLimits.Clamp( currentPitch );

		if( float.IsNaN( currentPitch ) || float.IsNaN( currentRoll ) )
		{
			Debug.LogError( "Value is NaN!" + currentPitch + " " + currentRoll + " " + Time.deltaTime );
		}

		Camera.transform.localRotation = Quaternion.Euler( currentPitch, 0, currentRoll );

		// Maps pitch onto -1..1 across the limits: with limits 60 and 80, pitch -60 gives -1 (head
		// back by LookOffset), 10 gives 0 and 80 gives +1.
		var headMove = Mathf.InverseLerp( -this.PitchLimits.UpperLimit, this.PitchLimits.LowerLimit, currentPitch );
		headMove = ( headMove * 2f ) - 1f;
		Camera.transform.localPosition = camOrigin + Vector3.forward * this.HeadOffset.LookOffset * headMove;
	}
}
