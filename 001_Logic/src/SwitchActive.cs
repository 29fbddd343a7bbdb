/*
 * Each time it is enabled, waits DelayTime seconds and then flips the active state of every listed
 * object.
 */
using UnityEngine;
using System.Collections;

public class SwitchActive : MonoBehaviour {

	public float DelayTime = 1f;
	public GameObject[] Objects;

	private void OnEnable() {
		StartCoroutine(SwitchAfter(DelayTime));
	}

	private IEnumerator SwitchAfter(float seconds) {
		yield return new WaitForSeconds(seconds);

		foreach (GameObject go in Objects) {
			go.SetActive(!go.activeSelf);
		}
	}
}
