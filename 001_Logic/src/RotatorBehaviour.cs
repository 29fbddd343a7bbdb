using UnityEngine;

/*
Rotates the gameObject that this script is attached to. the script has an option to randomise the start rotation. Another option 
is a "Sine" rotation. 
If SineRotation is enabled the gameobject will rotate back and forth on its spot. No option for randomisation is availabe for SineRotation.
*/

public class RotatorBehaviour : MonoBehaviour 
{
	// randomise start rotation
	public bool RandomStartX = true;
	public bool RandomStartY = true;
	public bool RandomStartZ = true;
	
	/// <summary>
	/// Half-range in degrees; the random start offset is drawn from -value to +value. With
	/// SineRotation it is instead the swing amplitude, e.g. 30 swings between -30 and +30 degrees.
	/// </summary>
	[Range(0, 180)]
	public float StartVariationX = 180f;
	[Range(0,180)]
	public float StartVariationY = 180f;
	[Range(0,180)]
	public float StartVariationZ = 180f;
	
	// general
	public float SpeedX = 4f;
	/// <summary>
	/// Degrees per second when free running; with SineRotation it scales the sine argument instead.
	/// </summary>
	public float SpeedY = 4f;
	public float SpeedZ = 4f;
	
	private float realSpeedX;
	private float realSpeedY;
	private float realSpeedZ;
	
	public bool SpeedVariation;
	
	public bool SineRotation;
	private Quaternion startRotation;
	
	public bool IgnoreTimescale;

	
	private void Start() 
	{
		if(RandomStartX || RandomStartY || RandomStartZ)
		{
			// Random start is skipped for sine mode, since startRotation is the centre of the
			// swing.
			if(SineRotation == false)
			{
				if(RandomStartX)
				{
					transform.localRotation *= Quaternion.AngleAxis(Random.Range(-StartVariationX, StartVariationX), Vector3.right);
				}
				
				if(RandomStartY)
				{
					transform.localRotation *= Quaternion.AngleAxis(Random.Range(-StartVariationY, StartVariationY), Vector3.up);
				}
				
				if(RandomStartZ)
				{
					transform.localRotation *= Quaternion.AngleAxis(Random.Range(-StartVariationZ, StartVariationZ), Vector3.forward);
				}
			}
		}
		
		// Captured after any random offset so the sine swing centres on the randomised pose.
		startRotation = transform.localRotation;
		
		// Variation keeps 40-100% of the magnitude with a random sign, e.g. SpeedX 4 gives 1.6 to
		// 4 or -1.6 to -4.
		realSpeedX = SpeedVariation ? Random.value > 0.5f ? Random.Range(0.4f * SpeedX, SpeedX) : Random.Range(0.4f * -SpeedX, -SpeedX) : SpeedX;
		realSpeedY = SpeedVariation ? Random.value > 0.5f ? Random.Range(0.4f * SpeedY, SpeedY) : Random.Range(0.4f * -SpeedY, -SpeedY) : SpeedY;
		realSpeedZ = SpeedVariation ? Random.value > 0.5f ? Random.Range(0.4f * SpeedZ, SpeedZ) : Random.Range(0.4f * -SpeedZ, -SpeedZ) : SpeedZ;
		
	}
	
	private void Update () 
	{
		if (!SineRotation)
		{
			// free running rotation
			
			float deltaTime = Time.deltaTime;
			// Time.deltaTime is scaled, so IgnoreTimescale has no effect in this free-running
			// branch.
			transform.localRotation *= Quaternion.AngleAxis(realSpeedX*deltaTime, Vector3.right);
			
			transform.localRotation *= Quaternion.AngleAxis(realSpeedY*deltaTime, Vector3.up);

			transform.localRotation *= Quaternion.AngleAxis(realSpeedZ*deltaTime, Vector3.forward);

		}
		else
		{
            // sine rotator
            float time = IgnoreTimescale ? Time.realtimeSinceStartup : Time.time;
            // Rebuilt from startRotation every frame, so the swing does not accumulate drift.
            var newRotation = startRotation;
			newRotation *= Quaternion.AngleAxis(Mathf.Sin(time * realSpeedX) * StartVariationX, Vector3.right);

			newRotation *= Quaternion.AngleAxis(Mathf.Sin(time * realSpeedY) * StartVariationY, Vector3.up);

			newRotation *= Quaternion.AngleAxis(Mathf.Sin(time * realSpeedZ) * StartVariationZ, Vector3.forward);
			transform.localRotation = newRotation;
						
						
		}
		
	}

}
