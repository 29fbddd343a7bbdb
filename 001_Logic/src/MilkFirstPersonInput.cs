using UnityEngine;

public class MilkFirstPersonInput : MonoBehaviour
{
	protected Vector2 movementVector;
	protected Vector2 lookVector;
	protected bool sprint;
	protected bool isJumping;

	protected virtual void Awake()
	{
		// Do nothing
	}

	protected virtual void Start()
	{
		// Do nothing
	}

	public void LockCursor( bool enableLock )
	{
		Cursor.visible = !enableLock;
		Cursor.lockState = enableLock ? CursorLockMode.Locked : CursorLockMode.None;
	}

	protected virtual void Update()
	{
		movementVector.x = Input.GetAxisRaw( "Horizontal" );
		movementVector.y = Input.GetAxisRaw( "Vertical" );
		lookVector.x = Input.GetAxisRaw( "Mouse X" );
		lookVector.y = Input.GetAxisRaw( "Mouse Y" );
		sprint = Input.GetButton( "Run" );
		// Or-ing keeps a press latched until Jumping reads it, so a press is not lost between
		// physics steps.
		isJumping |= Input.GetButtonDown( "Jump" );
		LockCursor( Application.isPlaying );
	}

	#region properties
	public float SideMovement
	{
		get { return movementVector.x; }
	}

	public float ForwardMovement
	{
		get { return movementVector.y; }
	}

	public float MovementLengthSq
	{
		get { return movementVector.sqrMagnitude; }
	}

	public float YawLook
	{
		get { return lookVector.x; }
	}

	public float PitchLook
	{
		get { return lookVector.y; }
	}

	public bool Sprint
	{
		get { return sprint; }
	}

	public bool Jumping
	{
		// Reading consumes the flag, so only the first caller after a press sees true.
		get
		{
			// Temporary fix for a bug where Update() would get called
			// several times per FixedUpdate(), causing this to return true
			// several times in a row.
			bool output = isJumping;
			isJumping = false;
			return output;
		}
	}
	#endregion
}
