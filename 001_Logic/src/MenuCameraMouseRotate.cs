/*
 * Tilts the object up to MaxRotation degrees while the left mouse button is dragged or a menu axis
 * is pushed, and eases it back to center once input stops. offsetTarget holds the wanted offset,
 * mouseOffset follows it through SmoothDamp, and each pair's Lerp field carries that damping's
 * velocity between frames.
 */
using UnityEngine;

internal class MenuCameraMouseRotate : MonoBehaviour {
	public float Sensitivity = 4.0f;
	public Vector2 MaxRotation = new Vector2(20.0f, 20.0f);
	public float Smoothness = 0.5f;

	private Vector2 offsetTarget = Vector2.zero;
	private Vector2 offsetTargetLerp = Vector2.zero;

	private Vector2 mouseOffset = Vector2.zero;
	private Vector2 mouseOffsetLerp = Vector2.zero;

	private Vector3 lastMousePosition;

	private void Start() {
		lastMousePosition = Input.mousePosition;
	}
	
	private void Update() {

		if (Input.GetMouseButtonDown(0)) {
			lastMousePosition = Input.mousePosition;
		}

		Vector2 input = Lorrevia.Input.InputManager.Instance.MenuGroup.GetAxis2Value(11);

		if (Input.GetMouseButton(0) || input.magnitude > 0f) {
			Vector3 delta = Input.mousePosition - lastMousePosition;
			offsetTarget += new Vector2(delta.x, delta.y) * Sensitivity;
			// A full axis push adds MaxRotation in one frame, so the clamp to plus or minus
			// MaxRotation is reached almost at once.
			offsetTarget += Vector2.Scale(input, MaxRotation);
			offsetTarget = Lorrevia.Utils.GameMath.Clamp(-MaxRotation, MaxRotation, offsetTarget);
		} else if (Time.deltaTime > 0.0001f) {
			offsetTarget = Vector2.SmoothDamp(offsetTarget, Vector2.zero, ref offsetTargetLerp, 0.25f, 1000.0f, Time.deltaTime);
		}

		// Very small frame times, such as when time is paused, skip the damping steps.
		if (Time.deltaTime > 0.0001f) {
			mouseOffset = Vector2.SmoothDamp(mouseOffset, offsetTarget, ref mouseOffsetLerp, Smoothness, 1000.0f, Time.deltaTime);
		}

		// The vertical offset is negated so dragging up pitches up, and the horizontal offset
		// yaws.
		transform.localRotation = Quaternion.Euler(-mouseOffset.y, mouseOffset.x, 0f);

		// Stored every frame so the next drag delta covers one frame of movement.
		lastMousePosition = Input.mousePosition;
	}
}
