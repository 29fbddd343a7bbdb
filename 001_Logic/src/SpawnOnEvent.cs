/*
 * Spawns one randomly picked prefab at this object's position on each lifecycle event that is
 * switched on.
 */
using UnityEngine;

public class SpawnOnEvent : MonoBehaviour {

	public GameObject[] Prefabs;

	public bool AwakeEvent = false;
	public bool StartEvent = false;
	public bool EnableEvent = false;
	public bool DisableEvent = false;
	public bool DestroyEvent = false;

	private bool quitting = false;

	private void Awake() {
		if (AwakeEvent) {
			spawnPrefab();
		}
	}

	private void OnEnable() {
		if (EnableEvent) {
			spawnPrefab();
		}
	}

	private void OnDisable() {
		if (DisableEvent) {
			spawnPrefab();
		}
	}

	private void OnDestroy() {
		// quitting is set in OnApplicationQuit, so objects destroyed during shutdown spawn
		// nothing.
		if (DestroyEvent && !quitting) {
			spawnPrefab();
		}
	}

	private void Start() {
		if (StartEvent) {
			spawnPrefab();
		}
	}

	private void OnApplicationQuit() {
		quitting = true;
	}
	
	private void spawnPrefab() {
		if (Prefabs == null || Prefabs.Length <= 0) {
			return;
		}

		GameObject prefab = Lorrevia.Utils.GameMath.PickOne(Prefabs);
		
		if (prefab == null) {
			return;
		}

		// Only the position is set; the spawn keeps the prefab's rotation and has no parent.
		GameObject go = (GameObject)Instantiate(prefab);
		go.transform.position = transform.position;
	}
}
