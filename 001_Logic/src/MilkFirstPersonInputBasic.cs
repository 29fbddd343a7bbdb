using UnityEngine;

public class MilkFirstPersonInputBasic : MilkFirstPersonInput
{
	public bool InvertY;
	public float MouseSensitivity = 2.0f;
	public bool SmoothMouse = true;
	public bool MouseLock = true;
	private Vector2 smoothLookVector;
	private Vector2 smoothLookVelocity;

	protected override void Update()
	{
		movementVector.x = Input.GetAxisRaw( "Horizontal" );
		movementVector.y = Input.GetAxisRaw( "Vertical" );
		// When MouseLock is off, lookVector is cleared instead of being refreshed.
		if ( MouseLock )
		{
			lookVector.x = Input.GetAxisRaw( "Mouse X" ) * MouseSensitivity;
			lookVector.y = Input.GetAxisRaw( "Mouse Y" ) * MouseSensitivity;
		}
		else
		{
			lookVector.x = 0.0f;
			lookVector.y = 0.0f;
		}
		if ( InvertY )
		{
			lookVector.y = -lookVector.y;
		}

		if ( SmoothMouse )
		{
			// A 0.025 s smoothing time only damps single-frame spikes; the added lag is a few
			// frames at most.
			smoothLookVector.x = Mathf.SmoothDamp( smoothLookVector.x, lookVector.x, ref smoothLookVelocity.x, 0.025f );
			smoothLookVector.y = Mathf.SmoothDamp( smoothLookVector.y, lookVector.y, ref smoothLookVelocity.y, 0.025f );

			lookVector.x = smoothLookVector.x;
			lookVector.y = smoothLookVector.y;
		}

		sprint = Input.GetButton( "Run" );
		// Or-ing keeps the base class's latch, so a press survives frames where no FixedUpdate
		// runs.
		isJumping |= Input.GetButtonDown( "Jump" );
		LockCursor( Application.isPlaying && MouseLock );
	}

	private void OnDestroy()
	{
		LockCursor( false );
	}
}
