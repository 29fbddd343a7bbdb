/*
 * Records the world rotation on enable and reapplies it after every frame's updates.
 */
using UnityEngine;

public class FixRotation : MonoBehaviour
{
	private Quaternion rotation;

	private void OnEnable()
	{
		rotation = transform.rotation;
	}

	private void LateUpdate()
	{
		transform.rotation = rotation;
	}
}
