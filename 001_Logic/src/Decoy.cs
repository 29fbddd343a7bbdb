/*
 * A decoy that survivors and ghosts can both interact with; its looping sound's audible range is
 * rescaled each frame by the local survivor's exploration and hearing, and the object destroys
 * itself 300 seconds after Start. HearRadius computes the same range for any survivor passed in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;

public class Decoy : Special
{
	private AudioSource audio;
	private float maxDistance;

	private SurvivorController survivor;

	public override SpecialTypes SpecialType
	{
		get { return Special.SpecialTypes.Decoy; }
	}

	public override bool IsSurvivorInteractable
	{
		get { return true; }
	}

	public override bool IsGhostInteractable
	{
		get { return true; }
	}

	public float HearRadius(SurvivorController survivor)
	{
		return maxDistance * GameGlobals.GetSurvivorHearingFactor(survivor.Data.Exploration) * survivor.Data.Hearing;
	}

	private void Awake()
	{
		var loop = GetComponentInChildren<AudioLoopHelper>();
		audio = loop.GetComponent<AudioSource>();
		// The prefab range is kept as the base for every rescale, here and in HearRadius.
		maxDistance = audio.maxDistance;
		survivor = StageScript.Instance.LocalCharacter as SurvivorController;

		if (survivor != null)
		{
			audio.maxDistance = maxDistance * GameGlobals.GetSurvivorHearingFactor(survivor.Data.Exploration) * survivor.Data.Hearing;
		}
	}

	private void Start()
	{
		StartCoroutine(UpdateDecoy());
	}

	private void Update()
	{
		if (survivor != null)
		{
			audio.maxDistance = maxDistance * GameGlobals.GetSurvivorHearingFactor(survivor.Data.Exploration) * survivor.Data.Hearing;
		}
	}

	private IEnumerator UpdateDecoy()
	{
		// Fixed lifetime of 300 seconds, counted from Start.
		yield return new WaitForSeconds(300.0f);
		Destroy(gameObject);
	}
}
