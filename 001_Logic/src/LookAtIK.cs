/*
 * Feeds the public look-at target to the Animator each IK pass, using x, y and z as the overall,
 * body and head weights.
 */
using UnityEngine;

internal class LookAtIK : MonoBehaviour
{
	private Animator animator;

	public Vector3 LookAtPosition;

	public Vector3 LookAtWeights;

	private void Awake()
	{
		this.animator = base.GetComponent<Animator>();
	}

	private void OnAnimatorIK()
	{
		this.animator.SetLookAtPosition(this.LookAtPosition);
		this.animator.SetLookAtWeight(this.LookAtWeights.x, this.LookAtWeights.y, this.LookAtWeights.z);
	}
}
