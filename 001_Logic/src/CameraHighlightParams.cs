/*
 * Copies the parent object's camera field of view onto this object's camera after each frame's
 * updates, keeping both views matched.
 */
using UnityEngine;

class CameraHighlightParams : MonoBehaviour
{
    private Camera parentCamera;
    private Camera _camera;

    private void Awake()
    {
        parentCamera = transform.parent.GetComponent<Camera>();
        _camera = GetComponent<Camera>();
    }

    private void LateUpdate()
    {
        _camera.fieldOfView = parentCamera.fieldOfView;
    }
}
