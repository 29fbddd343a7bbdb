/*
 * Each frame, places the object at its starting spot moved Offset units toward the main camera.
 */
using UnityEngine;

public class OffsetBillboard : MonoBehaviour {

	public float Offset = 0.5f;
	private Vector3 startLocalPos;

	void Start() {
		startLocalPos = transform.localPosition;
	}

	void LateUpdate() {
		// Find the main camera.
		Camera cam = Camera.main;

		if (cam == null) {
			return;
		}

		Vector3 pos = startLocalPos;
		if (transform.parent != null) {
			pos = transform.parent.TransformPoint(startLocalPos);
		}

		Vector3 offset = cam.transform.position - pos;
		offset.Normalize();
		offset *= this.Offset;

		// Vector3.Lerp clamps the factor 6 to 1, so the move is immediate.
		transform.position = Vector3.Lerp(transform.position, pos + offset, 6f);
	}
}
