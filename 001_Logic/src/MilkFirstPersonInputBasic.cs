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
		// When MouseLock is off, lookVector keeps its last value instead of being refreshed.
		if ( MouseLock )
		{
			lookVector.x = Input.GetAxisRaw( "Mouse X" ) * MouseSensitivity;
			lookVector.y = Input.GetAxisRaw( "Mouse Y" ) * MouseSensitivity;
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
		// Plain assignment overwrites the base class's latched or-ing, so a press can be lost when
		// no FixedUpdate runs that frame.
		isJumping = Input.GetButtonDown( "Jump" );
		LockCursor( Application.isPlaying && MouseLock );
	}

	private void OnDestroy()
	{
		LockCursor( false );
	}
}
