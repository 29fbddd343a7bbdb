using UnityEngine;

/// <summary>
/// Camera-based UI elements don't support 3D transforms. To get around this limitation script can be attached to
/// camera based UI elements to position them at specific places on the screen determined by other objects in the scene.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Milk Follow Target")]
public class MilkUIFollowTarget : MonoBehaviour
{
	/// <summary>
	/// World-based target.
	/// </summary>

	public Transform target;

	/// <summary>
	/// World based camera that renders the target.
	/// </summary>

	public Camera gameCamera;

	/// <summary>
	/// UI camera responsible for drawing this widget.
	/// </summary>

	public Camera uiCamera;

	/// <summary>
	/// Whether the target's renderers will be disabled when it goes off-screen.
	/// </summary>

	public bool disableIfInvisible = true;

    public Vector2 Offset = Vector2.zero;

    public bool Rotate = true;

	Transform mTrans;
	bool mIsVisible = false;

	void Awake() { mTrans = transform; }

	// Use this for initialization
	void Start ()
	{
		if (target != null)
		{
			UpdateCameras();
			SetVisible(false);
		}
		else
		{
			Debug.LogError("Expected to have 'target' set to a valid transform", this);
			enabled = false;
		}
	}

	void UpdateCameras()
	{
		if (gameCamera == null)
			gameCamera = NGUITools.FindCameraForLayer(target.gameObject.layer);

		if (uiCamera == null)
			uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
	}

	void SetVisible(bool val)
	{
		mIsVisible = val;

		for (int i = 0, imax = mTrans.childCount; i < imax; ++i)
		{
			NGUITools.SetActive(mTrans.GetChild(i).gameObject, val);
		}
	}

	void LateUpdate ()
	{
		if (target == null) return;

		if (gameCamera == null || uiCamera == null)
			UpdateCameras();

		if (gameCamera != null && uiCamera != null)
		{
			Vector3 pos = gameCamera.WorldToViewportPoint(target.position);
			// Perspective targets behind the camera (z <= 0) are always hidden. Off-viewport
			// targets are hidden only when disableIfInvisible is set.
			bool isVisible = ((gameCamera.orthographic || pos.z > 0f) && (!disableIfInvisible || (pos.x > 0f && pos.x < 1f && pos.y > 0f && pos.y < 1f)));

			if (mIsVisible != isVisible) SetVisible(isVisible);

			if (isVisible)
			{
				mTrans.position = uiCamera.ViewportToWorldPoint(pos);
				// The offset is added in local space after converting to a world position, so it
				// is measured in the parent's units.
				pos = mTrans.localPosition;
                pos.x += Offset.x;
                pos.y += Offset.y;
				mTrans.localPosition = pos;

				float front = uiCamera.transform.localPosition.z;
				// Scales the label by its depth relative to the UI camera's z. The result is 1
				// when pos.z is 0.
				float dist = (front - pos.z) / front;
				mTrans.localScale = new Vector3(dist, dist, dist);

                if (Rotate)
                {
                    Vector3 rotation = Quaternion.FromToRotation(target.up, gameCamera.transform.up).eulerAngles;
                    // Only the x Euler angle of the up-to-up rotation is applied, as a roll around
                    // z.
                    mTrans.localRotation = Quaternion.Euler(0f, 0f, rotation.x);
                }
                
			}

            // Called every frame the cameras exist, whether or not the target is visible, so
            // subclasses can react.
            OnUpdate(isVisible);
		}
	}

    protected virtual void OnUpdate(bool isVisible)
    {
    }
}
