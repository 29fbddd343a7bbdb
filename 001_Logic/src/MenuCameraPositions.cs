/*
 * Moves the menu camera between preset poses when the panel manager switches panels. A panel
 * change picks the matching CameraPosition, can start its music through the jukebox, and records
 * the current pose and field of view. Update then eases position, rotation and field of view
 * toward the target over TransitionTime seconds and clears the indices at the end. Start snaps
 * straight to the pose for the start panel with no transition.
 */
using UnityEngine;

[System.Serializable]
internal class CameraPosition {
    public string Panel;
    /// <summary>
    /// Zero means use the camera's own field of view read in Awake.
    /// </summary>
    public float FieldOfView = 0.0f;
    public GameObject Transform;
    public AudioClip Music;
}

internal class MenuCameraPositions : MonoBehaviour {
	public CameraPosition[] Positions;

	public float TransitionTime = 3.0f;

	private float startTransition;
	private Vector3 startPosition;
	private Quaternion startRotation;
	private float startFOV;

	/// <summary>
	/// positionIndex is the match from the latest panel check, or -1 for none;
	/// lastValidPositionIndex is the target Update animates toward, or -1 when idle.
	/// </summary>
	private int positionIndex = -1;
	private int lastValidPositionIndex = -1;

	private Camera camera = null;
	private float defaultFOV = 60.0f;

	private void Awake() {
		camera = GetComponentInChildren<Camera>(true);
		defaultFOV = camera.fieldOfView;
	}

	private void Start () {

		if (PanelManager.Instance == null) {
			return;
		}

		PanelManager.Instance.OnPanelChange += Instance_OnPanelChange;

		if (PanelManager.Instance.CurrentPanel != null) {
			checkPanel(PanelManager.Instance.CurrentPanel.name);
		}

		// Update divides by TransitionTime, so zero or negative becomes a 10 ms transition.
		if (TransitionTime <= 0.0f) {
			TransitionTime = 0.010f;
		}

		if (Positions == null || Positions.Length == 0) {
			return;
		}

		// Whatever the earlier check found is replaced here; that check's lasting effect is the
		// music it started.
		positionIndex = -1;

		// The loop has no break, so with duplicate panel names the last match wins; checkPanel
		// behaves the same way.
		for (int i = 0; i < Positions.Length; i++) {
			if (Positions[i].Panel == PanelManager.Instance.StartPanel) {
				positionIndex = i;
			}
		}

		if (positionIndex >= 0) {
			transform.position = Positions[positionIndex].Transform.transform.position;
			transform.rotation = Positions[positionIndex].Transform.transform.rotation;
			// Cleared so this snap isn't followed by a transition in Update.
			positionIndex = -1;
		}
	}

	[ContextMenu("First Position!")]
	public void SetFirstPosition() {
		if (Positions == null || Positions.Length == 0) {
			return;
		}

		transform.position = Positions[0].Transform.transform.position;
		transform.rotation = Positions[0].Transform.transform.rotation;
	}

	private void checkPanel(string panelName) {

		// positionIndex is left unchanged when nothing matches, so callers reset it to -1 first.
		if (!string.IsNullOrEmpty(panelName)) {
			for (int i = 0; i < Positions.Length; i++) {
				if (Positions[i].Panel == panelName) {
					positionIndex = i;
					
					if (JukeboxScript.Instance != null && Positions[positionIndex].Music != null) {
						JukeboxScript.Instance.Play(Positions[positionIndex].Music);
					}
				}
			}
		}
	}

	void Instance_OnPanelChange (UIPanel obj) {
		if (Positions == null || Positions.Length == 0) {
			return;
		}

		positionIndex = -1;

		checkPanel(obj.name);

		if (positionIndex < 0) {
			return; // Invalid Position!
		}
		
		// Update blends from these values, so a change in mid-transition continues from wherever
		// the camera is now.
		startTransition = Time.time;
		startPosition = transform.position;
		startRotation = transform.rotation;
		startFOV = camera.fieldOfView;

		MilkLOD.ForceUpdateLODs();
	}

	private void Update() {
	
		// A new target replaces the one being animated; otherwise Update keeps animating the
		// current target or returns when idle.
		if (positionIndex >= 0 && positionIndex != lastValidPositionIndex) {
			lastValidPositionIndex = positionIndex;
		} else if (lastValidPositionIndex == -1) {
			return;
		}

		// Example: with TransitionTime 3, 1.5 seconds in gives percentage 0.5, which
		// SimpleAnimation then eases.
		float percentage = Mathf.Clamp01((Time.time - startTransition) / TransitionTime);
		float value = SimpleAnimation.easeInOutQuad(percentage, 0f, 1f);

		float endFOV = Positions[lastValidPositionIndex].FieldOfView;
		if (endFOV == 0f) {
			endFOV = defaultFOV;
		}

		transform.position = Vector3.Lerp(startPosition, Positions[lastValidPositionIndex].Transform.transform.position, value);
		transform.rotation = Quaternion.Slerp(startRotation, Positions[lastValidPositionIndex].Transform.transform.rotation, value);
		camera.fieldOfView = Mathf.Lerp(startFOV, endFOV, value);

		// Both indices return to -1, so Update idles until the next panel change.
		if (percentage >= 1f) {
			positionIndex = lastValidPositionIndex = -1;

			MilkLOD.ForceUpdateLODs();
		}
	}
}
