/*
 * Applies the inspector flag to the camera's jittered projection for transparent rendering
 * whenever the component is enabled.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraJitterFix : MonoBehaviour
{
    public bool UseJitterForTransparent;

    void OnEnable()
    {
        var cam = GetComponent<Camera>();
        cam.useJitteredProjectionMatrixForTransparentRendering = UseJitterForTransparent;
    }
}
