/*
 * Defines the Wisp special, which causes insanity at a 0.25 factor and, through a coroutine,
 * destroys its own GameObject 15 seconds after Start.
 */
using System.Collections;

using UnityEngine;

internal class Wisp : Special {
	
	public override SpecialTypes SpecialType { get { return SpecialTypes.Wisp; } }
	public override bool CauseInsanity { get { return true; } }
	public override float InsanityFactor { get { return 0.25f;}}
	// Use this for initialization
	void Start () {
		StartCoroutine(UpdateWisp());
	}
	
	IEnumerator UpdateWisp () {
		yield return new WaitForSeconds(15);
		Destroy(gameObject);
	}
}
