using UnityEngine;

/// <summary>
/// Fades out the object's renderers while the main camera is closer than Distance, so a body does
/// not block the view of its own camera.
/// </summary>
public class TransparentWhenClose : MonoBehaviour
{
    public float Distance = 1f;
    public float FadeTime = 0.25f;
    /// <summary>
    /// Renderers on these layers are left alone.
    /// </summary>
    public LayerMask IgnoreLayer;

    private float alpha = 1f;
    private Renderer[] renderers;

    void Start()
    {
        renderers = GetComponentsInChildren<Renderer>();
    }

    void Update()
    {
        Camera cam = Camera.main;
        float target = (cam != null && Vector3.Distance(cam.transform.position, transform.position) < Distance) ? 0f : 1f;
        alpha = Mathf.MoveTowards(alpha, target, FadeTime > 0 ? Time.deltaTime / FadeTime : 1f);
        foreach (Renderer r in renderers)
        {
            if (r != null && (IgnoreLayer.value & (1 << r.gameObject.layer)) == 0)
                r.enabled = alpha > 0f;
        }
    }

    void OnDisable()
    {
        alpha = 1f;
        if (renderers == null) return;
        foreach (Renderer r in renderers)
        {
            if (r != null) r.enabled = true;
        }
    }
}
