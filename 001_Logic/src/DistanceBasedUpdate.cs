using Lorrevia.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Balances performance to how close objects are to the camera.
/// The general idea is that if an object is far away, you want to update it less frequently.
/// </summary>
public abstract class DistanceBasedUpdate : MonoBehaviour
{
	protected Transform RefTransform;
	protected bool EnableDistanceBasedUpdate = true;
	protected float FastUpdateRate = 1f / 15f;
	protected float SlowUpdateRate = 1f / 5f;
	private float currentDist;
	protected float CurrentDist => currentDist;

	protected abstract void doUpdate();

	protected virtual void OnEnable()
	{
		// The loop starts only if the flag is already true when the object is enabled. Subclasses
		// must set it before this base call runs.
		if( EnableDistanceBasedUpdate )
		{
			StartCoroutine( taskUpdate() );
		}
	}

	protected virtual void OnDisable()
	{
		// Stops the loop. Re-enabling starts a fresh loop with a new random start delay.
		StopAllCoroutines();
	}

	protected virtual float CalcDistanceProgress()
	{
		// With the default range 0..1, any distance of 1 or more gives the slowest rate.
		return Mathf.InverseLerp( MinDistance, MaxDistance, currentDist );
	}

	protected virtual float MaxDistance => 1f;

	protected virtual float MinDistance => 0f;


	protected virtual void UpdatePosition()
	{
	}


	IEnumerator taskUpdate()
	{
		// Not entirely sure this is worth it, but it's just to make sure one frame of execution doesn't have everything update at once.
		yield return new WaitForSeconds( UnityEngine.Random.Range( 0f, 0.1f ) );
		// Starts at 1, so without a RefTransform updates run at SlowUpdateRate.
		var lerp = 1f;
		var trans = transform;

		while( true )
		{
			if( RefTransform != null )
			{
				UpdatePosition();

				currentDist = Vector3.Distance( RefTransform.position, trans.position );

				// Inverse lerp between min and max distance.
				lerp = Mathf.Clamp01( CalcDistanceProgress() );
			}

			doUpdate();

			// Fluctuate by 10% to make frames out of sync. Lerp update rate by distance.
			var wait = UnityEngine.Random.Range( 0.9f, 1.1f ) * Mathf.Lerp( FastUpdateRate, SlowUpdateRate, lerp );
			yield return new WaitForSecondsRealtime( wait );
		}
	}
}
