/*
 * Each frame, rotates a hands object toward this transform's view. The pitch comes from the
 * camera, or from SprintPitch while sprinting, plus a sway that grows with movement speed, and the
 * result is smoothed.
 */
using UnityEngine;

[RequireComponent( typeof( MilkFirstPersonCamera ) )]
public class MilkFirstPersonHands : MonoBehaviour
{
	[Range( 0.0f, 1.0f )]
	public float Smoothness = 0.2f;
	public GameObject HandsRoot;

	public MilkFirstPersonCamera.PitchLimitsModule PitchLimits;

	public float SprintPitch = 0.0f;
	public float MoveShakeHorizontal = 0.0f;
	public float MoveShakeHorizontalFrequency = 3.0f;
	public float MoveShakeVertical = 0.0f;
	public float MoveShakeVerticalFrequency = 2.5f;
	[Range( 0.0f, 1.0f )]
	public float StoppedShake = 0.0f;

	private Quaternion currentRotation;

	private MilkFirstPersonCamera mCam;
	private MilkFirstPersonController controller;

	private void Start()
	{
		// Kept above zero. Smoothness sets the slerp rate, from 15 per second at 0 down to 2 at 1.
		Smoothness = Mathf.Max( 0.005f, Smoothness );
		mCam = GetComponent<MilkFirstPersonCamera>();
		controller = GetComponent<MilkFirstPersonController>();
		currentRotation = HandsRoot.transform.rotation;
	}

	private void LateUpdate()
	{
		if ( HandsRoot == null )
		{
			enabled = false;
		}
		else
		{
			PitchLimits.LookPitch = mCam.CurrentPitch;
			float pitch = PitchLimits.LookPitch;
			float heading = 0.0f;

			if ( controller.IsSprinting )
			{
				pitch = SprintPitch;
			}

			// The sway scales with speed relative to walking speed. At walking speed with
			// StoppedShake 0.2, moveShake is 1.2, and standing still leaves only StoppedShake.
			float moveT = controller.CharacterController.velocity.magnitude / controller.WalkingSpeed;
			float moveShake = StoppedShake + moveT;
			// Squaring the sine keeps each offset between 0 and its amplitude, so the sway never
			// goes negative.
			heading += Mathf.Pow( Mathf.Sin( Time.time * MoveShakeHorizontalFrequency ), 2.0f ) * MoveShakeHorizontal * moveShake;
			pitch += Mathf.Pow( Mathf.Cos( Time.time * MoveShakeVerticalFrequency ), 2.0f ) * MoveShakeVertical * moveShake;

			Quaternion targetRotation = Quaternion.AngleAxis( heading, transform.up ) * Quaternion.AngleAxis( pitch, transform.right ) * transform.rotation;
			currentRotation = Quaternion.Slerp( currentRotation, targetRotation, Time.deltaTime * Mathf.Lerp( 15.0f, 2.0f, Smoothness ) );
			HandsRoot.transform.rotation = currentRotation;
		}
	}
}
