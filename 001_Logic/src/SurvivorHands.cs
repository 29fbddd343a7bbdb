/*
 * Once per second, rescales the first-person hand shake amplitudes and frequencies from the
 * survivor's maximum sanity.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(MilkFirstPersonHands))]
class SurvivorHands : MonoBehaviour
{
	MilkFirstPersonHands hands;

	private void Awake()
	{
		hands = GetComponent<MilkFirstPersonHands>();
	}

	private void Start()
	{
		StartCoroutine(UpdateCoroutine());
	}

	IEnumerator UpdateCoroutine()
	{
		SurvivorController sc = GetComponent<SurvivorController>();
		// Base values are captured once, so each pass scales from the originals and does not
		// compound.
		float hShakeBase = hands.MoveShakeHorizontal;
		float vShakeBase = hands.MoveShakeVertical;
		float hBaseFrequency = hands.MoveShakeHorizontalFrequency;
		float vBaseFrequency = hands.MoveShakeVerticalFrequency;
		float baseStoppedShake = hands.StoppedShake;

		for (;;)
		{
			// A MaxValue of 1000 or more gives insanity 0 and factor 1, 625 gives 0.5 and factor
			// 1.25, and 250 or less gives 1 and factor 1.5; stopped shake also gains up to 0.2.
			float insanity = 1.0f - Mathf.InverseLerp(250.0f, 1000.0f, sc.Data.Sanity.MaxValue);
			float shakeFactor = 1.0f + insanity * 0.5f;
			hands.StoppedShake = baseStoppedShake * shakeFactor + insanity * 0.2f;
			hands.MoveShakeHorizontal = hShakeBase * shakeFactor;
			hands.MoveShakeHorizontalFrequency = hBaseFrequency * shakeFactor;
			hands.MoveShakeVertical = vShakeBase * shakeFactor;
			hands.MoveShakeVerticalFrequency = vBaseFrequency * shakeFactor;
			yield return new WaitForSeconds(1.0f);
		}
	}
}
