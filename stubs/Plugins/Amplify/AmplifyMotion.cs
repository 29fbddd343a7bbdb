// Amplify Motion replacement: the motion blur effect, camera and object markers keep their settings; drawing is plain.
using UnityEngine;

/// <summary>
/// Motion blur image effect; keeps what is set.
/// </summary>
public class AmplifyMotionEffect : MonoBehaviour
{
    public int QualitySteps = 1;
    public float MotionScale = 3f;
}

/// <summary>
/// Marks a camera that motion blur renders from.
/// </summary>
public class AmplifyMotionCamera : MonoBehaviour
{
}

/// <summary>
/// Marks an object that takes part in motion blur.
/// </summary>
public class AmplifyMotionObject : MonoBehaviour
{
}
