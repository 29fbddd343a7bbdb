// Engine stand-in: cameras keep their settings and project points with real perspective math; nothing is drawn.
namespace UnityEngine
{
    /// <summary>What a camera clears before drawing.</summary>
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3
    }

    /// <summary>A camera: settings are kept, Render draws nothing.</summary>
    public class Camera : Behaviour
    {
        private float? aspectSet;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>The enabled cameras of active objects.</summary>
        public static Camera[] allCameras
        {
            get
            {
                return System.Array.FindAll(FindObjectsOfType<Camera>(), c => c.enabled && c.gameObject.activeInHierarchy);
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool useJitteredProjectionMatrixForTransparentRendering { get; set; } = true;
        public int eventMask { get; set; } = -1;

        /// <summary>Width over height: what was set, else that of the target.</summary>
        public float aspect
        {
            get { return aspectSet ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { aspectSet = value; }
        }

        /// <summary>Width of the target (texture or screen) in pixels.</summary>
        public int pixelWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        /// <summary>Draws the camera's view; the stand-in draws nothing.</summary>
        public void Render()
        {
        }

        /// <summary>World point to viewport (0..1 across the view, z = distance in front of the camera).</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformDirection(position - transform.position);
            float halfHeight = orthographic ? orthographicSize : local.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * aspect;
            float x = halfWidth != 0f ? 0.5f + 0.5f * local.x / halfWidth : 0.5f;
            float y = halfHeight != 0f ? 0.5f + 0.5f * local.y / halfHeight : 0.5f;
            return new Vector3(x, y, local.z);
        }

        /// <summary>World point to pixels of the target, z = distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
        }

        /// <summary>Viewport point (z = distance in front of the camera) to world.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = orthographic ? orthographicSize : position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * aspect;
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    /// <summary>Frustum tests, real math.</summary>
    public static class GeometryUtility
    {
        /// <summary>The six planes of a camera's view, normals inward: left, right, bottom, top, near, far.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            Quaternion rotation = t.rotation;
            Vector3 position = t.position;
            Vector3 forward = rotation * new Vector3(0f, 0f, 1f);
            Plane[] planes = new Plane[6];
            if (camera.orthographic)
            {
                float halfHeight = camera.orthographicSize;
                float halfWidth = halfHeight * camera.aspect;
                planes[0] = SidePlane(rotation, new Vector3(1f, 0f, 0f), position, halfWidth);
                planes[1] = SidePlane(rotation, new Vector3(-1f, 0f, 0f), position, halfWidth);
                planes[2] = SidePlane(rotation, new Vector3(0f, 1f, 0f), position, halfHeight);
                planes[3] = SidePlane(rotation, new Vector3(0f, -1f, 0f), position, halfHeight);
            }
            else
            {
                float tanV = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
                float tanH = tanV * camera.aspect;
                planes[0] = SidePlane(rotation, new Vector3(1f, 0f, tanH), position, 0f);
                planes[1] = SidePlane(rotation, new Vector3(-1f, 0f, tanH), position, 0f);
                planes[2] = SidePlane(rotation, new Vector3(0f, 1f, tanV), position, 0f);
                planes[3] = SidePlane(rotation, new Vector3(0f, -1f, tanV), position, 0f);
            }
            planes[4] = new Plane(forward, -Vector3.Dot(forward, position) - camera.nearClipPlane);
            planes[5] = new Plane(-forward, Vector3.Dot(forward, position) + camera.farClipPlane);
            return planes;
        }

        private static Plane SidePlane(Quaternion rotation, Vector3 localNormal, Vector3 position, float offset)
        {
            Vector3 normal = (rotation * localNormal).normalized;
            float scale = localNormal.magnitude;
            return new Plane(normal, -Vector3.Dot(normal, position) + offset / scale);
        }

        /// <summary>True unless the box lies wholly behind one of the planes.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 center = bounds.center;
            Vector3 extents = bounds.extents;
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal;
                float reach = extents.x * Mathf.Abs(n.x) + extents.y * Mathf.Abs(n.y) + extents.z * Mathf.Abs(n.z);
                if (Vector3.Dot(n, center) + plane.distance + reach < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
