using UnityEngine;

[RequireComponent( typeof( CharacterController ) )]
public class MilkFirstPersonController : MonoBehaviour
{
	public bool UseFixedUpdate = true;
	public float WalkingSpeed = 5.0f;
	public float RunningSpeed = 10.0f;
	public bool EnableSprint = true;
	[Range( 0.0f, 1.0f )]
	public float BackwardsMultiplier = 0.5f;
	public bool EnableJump = true;
	public float JumpingSpeed = 5.0f;
	public LayerMask GroundLayer;
	public float GravityMultiplier = 1.0f;

	private Vector3 gravityVector = Vector3.zero;
	private Vector3 currentVelocity = Vector3.zero;
	private Vector3 currentVelocityLerp = Vector3.zero;

	private MilkFirstPersonInput input;
	private CharacterController cc;
	private CollisionFlags collisionFlags;
	private bool validHitInfo;
	private RaycastHit hitInfo;
	private bool isJumping;
	private bool isOnSteepSlope;
	private bool wasOnGround;
	private float targetSpeed;
	private bool sprinting;
	private Vector3 movementDir;

	/// <summary>
	/// Sets the movement input-- this allows you to hook up the MilkFirstPersonController to whatever input method you prefer
	/// </summary>
	public void SetInput( MilkFirstPersonInput input )
	{
		this.input = input;
	}

	#region Properties
	public CharacterController CharacterController
	{
		get { return cc; }
	}

	public Vector3 MovementDir
	{
		get { return movementDir; }
	}

	public bool IsSprinting
	{
		get { return sprinting; }
	}
	#endregion

	#region Initialization
	private void Awake()
	{
		input = GetComponent<MilkFirstPersonInput>();
		if ( input == null )
		{
			Debug.LogError( "Couldn't find a MilkFirstPersonInput!" );
		}
		cc = GetComponent<CharacterController>();
		// Gravity direction comes from Physics.gravity, so a negative multiplier would flip it;
		// only its size is used.
		GravityMultiplier = Mathf.Abs( GravityMultiplier );
	}

	private void Start()
	{
		Vector3 fwd = transform.forward;
		// Flattening the forward vector removes any initial pitch or roll so the body stays
		// upright and yaw-only.
		fwd.y = 0;
		fwd.Normalize();
		transform.rotation = Quaternion.LookRotation( fwd, Vector3.up );
	}
	#endregion

	#region Updating
	/// <summary>
	/// Yaw look only... who needs pitch look?
	/// </summary>
	private void UpdateLook()
	{
		float yawLook = input.YawLook;
		if ( yawLook != 0.0f )
		{
			transform.rotation *= Quaternion.AngleAxis( yawLook, Vector3.up );
		}
	}

	private void Update()
	{
		UpdateLook();

		// Landing clears isJumping, while staying grounded zeroes vertical speed so it cannot
		// build up across frames.
		bool isGrounded = cc.isGrounded;
		if ( isGrounded )
		{
			if ( !isOnSteepSlope )
			{
				if ( !wasOnGround )
				{
					isJumping = false;
				}
				else
				{
					gravityVector.y = 0.0f;
				}
			}
		}
		else if ( wasOnGround && !isJumping )
		{
			gravityVector.y = 0.0f;
		}
		// Must be stored after the checks above, which compare against the previous frame's
		// grounded state.
		wasOnGround = isGrounded;

		if ( !UseFixedUpdate )
		{
			updateMovement( Time.deltaTime );
		}
	}

	private void updateTargetSpeed()
	{
		// Calculate the dot product of forward and movement dir so we can get a number between 0-1 of how
		// much the player is trying to move forward instead of sideways or backwards.
		Vector2 movementDir2D = new Vector2( movementDir.x, movementDir.z );
		movementDir2D.Normalize();
		Vector2 forward = new Vector2( transform.forward.x, transform.forward.z );
		// Maps the dot product from [-1, 1] to [0, 1]: straight forward gives 0, sideways 0.5,
		// straight back 1.
		float moveForwardT = 1.0f - ( Vector2.Dot( movementDir2D, forward ) + 1.0f ) / 2.0f;

		// Applies the BackwardsMultiplier
		float moveSpeed = WalkingSpeed;

		if ( !EnableSprint )
		{
			sprinting = false;
		}
		else
		{
			// Are we moving forward?
			bool canSprint = input.ForwardMovement > 0.8f && Mathf.Abs( input.SideMovement ) < 0.8f;
			// Blocked against a wall: if actual speed falls below 75% of the intended velocity,
			// sprinting is cancelled.
			if ( ( int )( collisionFlags & CollisionFlags.Sides ) != 0 )
			{
				if ( cc.velocity.magnitude < 0.75f * currentVelocity.magnitude )
				{
					canSprint = false;
				}
			}

			if ( sprinting && !canSprint )
			{
				sprinting = false;
			}

			// Check if player is grounded, moving forward, and hit the sprint button.
			if ( cc.isGrounded && input.Sprint && canSprint )
			{
				sprinting = true;
			}
		}

		if ( sprinting )
		{
			moveSpeed = RunningSpeed;
		}

		// Lerp to apply the backwards multiplier
		moveSpeed *= Mathf.Lerp( 1.0f, BackwardsMultiplier, moveForwardT );

		// The squared input length scales speed, so a half-tilted stick (length 0.5) yields a
		// quarter of moveSpeed.
		targetSpeed = Mathf.Lerp( 0.0f, moveSpeed, input.MovementLengthSq );
	}

	// Is the normal targetting too steep?
	private bool isTooSteep( Vector3 normal, float slopeLimitDeg )
	{
		bool isTooSteep = cc.isGrounded && Vector3.Angle( normal, Vector3.up ) > slopeLimitDeg;
		return isTooSteep;
	}

	private void updateMovement( float deltaTime )
	{
		hitInfo = new RaycastHit();
		movementDir = transform.forward * input.ForwardMovement + transform.right * input.SideMovement;
		// The sphere starts one radius above the feet and reaches down half the capsule height;
		// its hit normal drives slope sliding.
		validHitInfo = Physics.SphereCast( transform.position + Vector3.up * cc.radius, cc.radius * 0.75f, Vector3.down, out hitInfo, cc.height / 2, GroundLayer, QueryTriggerInteraction.Ignore );
		isOnSteepSlope = validHitInfo && isTooSteep( hitInfo.normal, cc.slopeLimit );

		movementDir.Normalize();
		updateTargetSpeed();

		if ( cc.isGrounded )
		{
			if ( !isOnSteepSlope )
			{
				// Horizontal gravity left over from sliding decays by a factor of 8 per second
				// while standing on walkable ground.
				gravityVector.x += -deltaTime * gravityVector.x * 8.0f;
				gravityVector.z += -deltaTime * gravityVector.z * 8.0f;
				// A constant downward push while grounded keeps the controller pressed to the
				// ground so isGrounded stays true.
				gravityVector.y = -Mathf.Abs( Physics.gravity.y );

				// Check if the player is jumping
				if ( EnableJump && input.Jumping && !isJumping )
				{
					gravityVector.y = JumpingSpeed;
					isJumping = true;
				}
			}
			else
			{
				applyGravity( deltaTime );
			}
		}
		else
		{
			applyGravity( deltaTime );
		}

		// Perform movement
		currentVelocity = Vector3.SmoothDamp( currentVelocity, movementDir * targetSpeed, ref currentVelocityLerp, ( cc.isGrounded ? 0.1f : 0.7f ) );
		collisionFlags = cc.Move( ( gravityVector + currentVelocity ) * deltaTime );
	}

	private void applyGravity( float deltaTime )
	{
		Vector3 dir = Vector3.down;
		if ( isOnSteepSlope )
		{
			float upT = Mathf.Abs( Vector3.Dot( Vector3.up, hitInfo.normal ) );
			// Only partial slopes slide; near-flat or near-vertical normals keep straight-down
			// gravity, because the projection would degenerate.
			if ( upT > 0.01f && upT < 0.99f )
			{
				// Start the player sliding down the slope.
				dir = Vector3.ProjectOnPlane( dir, hitInfo.normal ).normalized;
			}
		}

		gravityVector += dir * Mathf.Abs( Physics.gravity.y ) * GravityMultiplier * deltaTime;
	}

	private void FixedUpdate()
	{
		if ( UseFixedUpdate )
		{
			updateMovement( Time.fixedDeltaTime );
		}
	}
	#endregion

	public void Teleport( Vector3 position )
	{
		// Moves the controller and resets the velocity so that they don't teleport back to their original position
		transform.position = position;
		// Zeroing both the velocity and the SmoothDamp state keeps leftover momentum from carrying
		// on after the jump.
		currentVelocity = currentVelocityLerp = Vector3.zero;
	}

	private void OnDrawGizmosSelected()
	{
		if ( Application.isPlaying )
		{
			Gizmos.color = ( !cc.isGrounded ? Color.red : ( !isOnSteepSlope ? Color.green : Color.yellow ) );
			Gizmos.DrawSphere( transform.position, cc.radius * 0.2f );
			Gizmos.color = Color.white;
			Gizmos.DrawLine( transform.position, transform.position + gravityVector );

			if ( validHitInfo )
			{
				Gizmos.color = ( isOnSteepSlope ? Color.red : Color.yellow );
				Gizmos.DrawLine( transform.position, transform.position + hitInfo.normal * 3 );
			}
		}
	}
}
