/*
 * Randomly destroys its GameObject on Awake when a random float falls below Probability.
 */
using Lorrevia.Utils;

using UnityEngine;

public class DestroyOnAwake : MonoBehaviour
{
    [Range( 0f, 1f )]
    public float Probability = 0.5f;

    private void Awake()
    {
        if( GameMath.Random.NextFloat() < Probability )
            GameObject.Destroy( gameObject );
    }
}
