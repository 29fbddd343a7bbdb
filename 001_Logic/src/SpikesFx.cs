/*
 * Spike trap effect that catches one survivor. Trigger starts a single coroutine that plays every
 * child SimpleAnimation, holds the trap on the survivor's position for the trap time, plays them
 * again with the opposite flag, and destroys the object once the longest animation has had time to
 * finish.
 */
using UnityEngine;
using System.Collections;

public class SpikesFx : MonoBehaviour
{
	private SimpleAnimation []animList;
	private float animLength = 0.0f;
	private GameObject trappedTarget = null;
	private Coroutine trap = null;

	private void Awake()
	{
		animList = GetComponentsInChildren<SimpleAnimation>();
		for (int i = 0; i < animList.Length; ++i)
		{
			SimpleAnimation anim = animList[i];
			anim.Progress = 0.0f;
			// Destruction waits for the longest child animation, so the slowest one is not cut
			// off.
			animLength = Mathf.Max(animLength, anim.Length);
		}
	}

	IEnumerator TrapCoroutine(float trapLength)
	{
		foreach (SimpleAnimation anim in animList)
		{
			anim.Play(false);
		}
		float startTime = Time.time;
		gameObject.transform.position = trappedTarget.transform.position;
		Lorrevia.Utils.SceneUtils.PlantOnLayer(gameObject, GameGlobals.LayerOccluder);

		while (Time.time - startTime < trapLength)
		{
			// The position is set again each frame so the spikes move with the survivor.
			gameObject.transform.position = trappedTarget.transform.position;
			yield return null;
		}

		foreach (SimpleAnimation anim in animList)
		{
			anim.Play(true);
		}

		yield return new WaitForSeconds(animLength);
		Destroy(gameObject);
	}

	public void Trigger(SurvivorController survivor)
	{
		// Only the first trigger counts; the trap object is destroyed instead of being reset.
		if (trap != null)
		{
			return;
		}

		trappedTarget = survivor.gameObject;
		// Base time of 7.5 s scaled by the survivor's factor; for example, a factor of 0.8 gives 6
		// seconds.
		trap = StartCoroutine(TrapCoroutine(7.5f * GameGlobals.MonsterPowerEffectDuration(survivor.Data.Stealth, survivor.Data.MonsterPowerEffectFactor)));
	}
}
