/*
 * Moves an object around its starting position on three axes each frame. Each axis follows either
 * a sine or a flattened sine wave with a random phase and an optional random speed. The offset can
 * fade in over FadeIn seconds.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class JitterBehaviour : MonoBehaviour
{
    public bool Sinusoidal = true;
    public bool RandomSpeed;

    public float SpeedX = 7.874f;
    public float SpeedY = 6.135f;
    public float SpeedZ = 7.2143f;
    
    public float AmplitudeX = 0.1f;
    public float AmplitudeY = 0.1f;
    public float AmplitudeZ = 0.1f;

    public bool WorldDirection = false;
    
    float randomOffsetX, randomOffsetY, randomOffsetZ;
    float randomFactorX, randomFactorY, randomFactorZ;

    Vector3 startPos;

    public float FadeIn;
    float startTime;

    void Start()
    {
        startPos = WorldDirection ? transform.position : transform.localPosition;
        
        // A random phase of 0 to 1 seconds per axis, so objects that start together do not move in
        // step.
        randomOffsetX = UnityEngine.Random.value;
        randomOffsetY = UnityEngine.Random.value;
        randomOffsetZ = UnityEngine.Random.value;

        // A factor from 0.5 to 1, so RandomSpeed runs each axis at between half and full speed.
        randomFactorX = UnityEngine.Random.value * 0.5f + 0.5f;
        randomFactorY = UnityEngine.Random.value * 0.5f + 0.5f;
        randomFactorZ = UnityEngine.Random.value * 0.5f + 0.5f;

        startTime = Time.time;
        // A negative FadeIn is made positive, and a value of zero applies the full offset from the
        // first frame.
        FadeIn = Mathf.Abs(FadeIn);
    }

    void Update()
    {
        float x, y, z;
        if (Sinusoidal)
        {
            x = Mathf.Sin((Time.time + randomOffsetX) * SpeedX * (RandomSpeed ? randomFactorX : 1)) * AmplitudeX;
            y = Mathf.Sin((Time.time + randomOffsetY) * SpeedY * (RandomSpeed ? randomFactorY : 1)) * AmplitudeY;
            z = Mathf.Sin((Time.time + randomOffsetZ) * SpeedZ * (RandomSpeed ? randomFactorZ : 1)) * AmplitudeZ;
        }
        else
        {
            x = StraightSinus((Time.time + randomOffsetX) * SpeedX * (RandomSpeed ? randomFactorX : 1)) * AmplitudeX;
            y = StraightSinus((Time.time + randomOffsetY) * SpeedY * (RandomSpeed ? randomFactorY : 1)) * AmplitudeY;
            z = StraightSinus((Time.time + randomOffsetZ) * SpeedZ * (RandomSpeed ? randomFactorZ : 1)) * AmplitudeZ;
        }

        Vector3 vec = new Vector3(x, y, z);

        float lerp = 1;
        if (FadeIn > 0)
        {
            // Example: with FadeIn 2 and 0.5 s elapsed, lerp is 0.25, so a quarter of the offset
            // is applied; from 2 s onward lerp stays at 1.
            lerp = Mathf.Clamp01((Time.time - startTime) / FadeIn);
        }

        if (WorldDirection)
        {
            transform.position = Vector3.Lerp(startPos, startPos + vec, lerp);
        }
        else
        {
            transform.localPosition = Vector3.Lerp(startPos, startPos + vec, lerp);
        }
    }

    float StraightSinus(float x)
    {
        // Odd harmonics sin(kx)/k² with alternating signs up to k=11, which approximates a
        // triangle wave. Its peak at x=π/2 is about 1.19, so the offset reaches about 19% beyond
        // the amplitude.
        return Mathf.Sin(x) - Mathf.Sin(3 * x) / 9 + Mathf.Sin(5 * x) / 25 - Mathf.Sin(7 * x) / 49 + Mathf.Sin(9 * x) / 81 - Mathf.Sin(11 * x) / 121;
    }
    
}
