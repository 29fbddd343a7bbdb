// NGUI replacement: rects, widgets, sprites, textures, labels and panels keep their values; drawing is plain.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of widgets and panels: alpha, corners and anchors. Anchors keep their targets; layout is not
/// computed, so resetting or updating them moves nothing.
/// </summary>
public abstract class UIRect : MonoBehaviour
{
    /// <summary>One side's anchor: a target and a relative offset from it.</summary>
    public class AnchorPoint
    {
        public Transform target;
        public float relative;

        public AnchorPoint(float relative) { this.relative = relative; }
    }

    public AnchorPoint rightAnchor = new AnchorPoint(1f);

    /// <summary>Camera anchors are measured with; none is set here.</summary>
    public Camera anchorCamera => null;

    public GameObject cachedGameObject => gameObject;

    public Transform cachedTransform => transform;

    public abstract float alpha { get; set; }

    /// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
    public abstract Vector3[] worldCorners { get; }

    public void ResetAnchors() { }

    public void UpdateAnchors() { }

    public void ResetAndUpdateAnchors() { }

    /// <summary>The corners of a width x height rectangle centred on (x, y) of the transform, in world space.</summary>
    protected Vector3[] CornersOf(float x, float y, float width, float height)
    {
        float x0 = x - width * 0.5f, x1 = x + width * 0.5f, y0 = y - height * 0.5f, y1 = y + height * 0.5f;
        Transform t = cachedTransform;
        return new Vector3[]
        {
            t.TransformPoint(new Vector3(x0, y0, 0f)), t.TransformPoint(new Vector3(x0, y1, 0f)),
            t.TransformPoint(new Vector3(x1, y1, 0f)), t.TransformPoint(new Vector3(x1, y0, 0f)),
        };
    }
}

/// <summary>
/// A drawn element: colour, alpha, depth and size (in pixels), centred on its transform.
/// </summary>
public class UIWidget : UIRect
{
    public Color color = Color.white;
    public int depth;
    public int width = 100;
    public int height = 100;

    /// <summary>The colour's alpha.</summary>
    public override float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }

    public override Vector3[] worldCorners => CornersOf(0f, 0f, width, height);

    /// <summary>The widget's bounds in the space of relativeParent (world space when null).</summary>
    public Bounds CalculateBounds(Transform relativeParent)
    {
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        foreach (Vector3 corner in worldCorners)
        {
            Vector3 p = relativeParent != null ? relativeParent.InverseTransformPoint(corner) : corner;
            min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
            max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
        }
        return new Bounds((min + max) * 0.5f, max - min);
    }
}

/// <summary>
/// Base of sprites and textures: how much of the image is filled.
/// </summary>
public class UIBasicSprite : UIWidget
{
    float mFillAmount = 1f;

    /// <summary>Filled part, 0 to 1.</summary>
    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); }
    }
}

/// <summary>A sprite from an atlas, by name.</summary>
public class UISprite : UIBasicSprite
{
    public UIAtlas atlas;
    public string spriteName;
}

/// <summary>A widget showing a texture.</summary>
public class UITexture : UIBasicSprite
{
    public Texture mainTexture;
}

/// <summary>
/// A text widget: keeps its text (null kept as empty) and effect settings.
/// </summary>
public class UILabel : UIWidget
{
    [SerializeField] string mText = "";

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }

    public Vector2 effectDistance = Vector2.one;

    /// <summary>The link under a world position; text is not laid out here, so none.</summary>
    public string GetUrlAtPosition(Vector3 worldPos) => null;
}

/// <summary>
/// Groups widgets: alpha and clipping region.
/// </summary>
public class UIPanel : UIRect
{
    float mAlpha = 1f;

    public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;

    /// <summary>Clip region: centre x, y and size z, w, in the panel's space.</summary>
    public Vector4 baseClipRegion = new Vector4(0f, 0f, 300f, 200f);

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public Vector4 finalClipRegion => baseClipRegion;

    public override Vector3[] worldCorners => CornersOf(baseClipRegion.x, baseClipRegion.y, baseClipRegion.z, baseClipRegion.w);

    /// <summary>Sets the clip region from its bottom-left corner and size.</summary>
    public void SetRect(float x, float y, float width, float height)
    {
        baseClipRegion = new Vector4(x + width * 0.5f, y + height * 0.5f, width, height);
    }

    /// <summary>False when the panel is transparent, or when it clips and the point lies outside its region.</summary>
    public bool IsVisible(Vector3 worldPos)
    {
        if (mAlpha < 0.001f) return false;
        if (clipping == UIDrawCall.Clipping.None || clipping == UIDrawCall.Clipping.ConstrainButDontClip) return true;
        Vector3 p = cachedTransform.InverseTransformPoint(worldPos);
        Vector4 r = finalClipRegion;
        return Mathf.Abs(p.x - r.x) <= r.z * 0.5f && Mathf.Abs(p.y - r.y) <= r.w * 0.5f;
    }
}

/// <summary>One sprite of an atlas.</summary>
public class UISpriteData
{
}

/// <summary>A sprite sheet: its sprites, material and pixel size.</summary>
public class UIAtlas : MonoBehaviour
{
    public List<UISpriteData> spriteList = new List<UISpriteData>();
    public Material spriteMaterial;
    public float pixelSize = 1f;
}

/// <summary>A bitmap font; a replacement font, when set, is used in its place.</summary>
public class UIFont : MonoBehaviour
{
    public UIFont replacement;
}

/// <summary>Draws a batch of widgets; drawing is plain, so no resources are held.</summary>
public class UIDrawCall : MonoBehaviour
{
    /// <summary>How a panel limits what it shows.</summary>
    public enum Clipping
    {
        None = 0,
        ConstrainButDontClip = 4,
    }

    public static void ReleaseAll() { }
}

/// <summary>Root of a UI hierarchy; the enabled roots are listed.</summary>
public class UIRoot : MonoBehaviour
{
    public static List<UIRoot> list = new List<UIRoot>();

    /// <summary>UI height in pixels the root scales to.</summary>
    public int manualHeight = 720;

    protected void OnEnable() { list.Add(this); }

    protected void OnDisable() { list.Remove(this); }
}
