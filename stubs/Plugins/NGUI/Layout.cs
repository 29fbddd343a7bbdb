// NGUI replacement: grids lay out their children, scroll views and springs move panels, text lists keep their lines.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays its children out in cells of cellWidth x cellHeight, in rows of at most maxPerLine
/// (0 = no limit), starting at its origin and going right and down.
/// </summary>
public class UIGrid : UIWidgetContainer
{
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    /// <summary>Orders the children when set.</summary>
    public System.Comparison<Transform> onCustomSort;

    protected void Start() { Reposition(); }

    /// <summary>The children in layout order.</summary>
    public List<Transform> GetChildList()
    {
        Transform t = transform;
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < t.childCount; ++i) list.Add(t.GetChild(i));
        if (onCustomSort != null) list.Sort(onCustomSort);
        return list;
    }

    /// <summary>The child at this place in layout order.</summary>
    public Transform GetChild(int index)
    {
        List<Transform> list = GetChildList();
        return index < list.Count ? list[index] : null;
    }

    /// <summary>Places the children in their cells (their z is kept).</summary>
    public void Reposition()
    {
        int x = 0;
        int y = 0;
        foreach (Transform child in GetChildList())
        {
            float z = child.localPosition.z;
            child.localPosition = new Vector3(cellWidth * x, -cellHeight * y, z);
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }
    }
}

/// <summary>
/// A scrollable area with its scroll bars.
/// </summary>
public class UIScrollView : MonoBehaviour
{
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;
}

/// <summary>
/// Moves a panel's content toward a target position each frame, keeping its clip region in place,
/// until it arrives.
/// </summary>
public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public OnFinished onFinished;

    protected void Update()
    {
        float delta = Time.unscaledDeltaTime;
        Transform t = transform;
        Vector3 before = t.localPosition;
        float blend = 1f - (float)System.Math.Exp(-strength * delta);
        Vector3 after = before + (target - before) * blend;
        if ((target - after).sqrMagnitude < 0.01f)
        {
            after = target;
            enabled = false;
        }
        t.localPosition = after;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            Vector3 moved = after - before;
            Vector4 clip = panel.baseClipRegion;
            panel.baseClipRegion = new Vector4(clip.x - moved.x, clip.y - moved.y, clip.z, clip.w);
        }
        if (!enabled && onFinished != null) onFinished();
    }

    /// <summary>Starts (or retargets) the spring on the object.</summary>
    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.AddMissingComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }
}

/// <summary>
/// Centres a scroll view's panel on a chosen child by springing the panel.
/// </summary>
public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;

    /// <summary>Springs the enclosing panel so the target sits at the centre of its clip region.</summary>
    public void CenterOn(Transform target)
    {
        if (target == null) return;
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        if (panel == null) return;
        Transform pt = panel.cachedTransform;
        Vector4 clip = panel.finalClipRegion;
        Vector3 local = pt.InverseTransformPoint(target.position);
        Vector3 offset = new Vector3(local.x - clip.x, local.y - clip.y, 0f);
        SpringPanel.Begin(panel.cachedGameObject, pt.localPosition - offset, springStrength);
    }
}

/// <summary>
/// A label showing the last paragraphHistory lines added to it, one a line.
/// </summary>
public class UITextList : MonoBehaviour
{
    public UILabel textLabel;
    public int paragraphHistory = 100;

    readonly List<string> mParagraphs = new List<string>();

    /// <summary>Adds a line, dropping the oldest past the history.</summary>
    public void Add(string text)
    {
        mParagraphs.Add(text);
        while (mParagraphs.Count > paragraphHistory && mParagraphs.Count > 0) mParagraphs.RemoveAt(0);
        UpdateLabel();
    }

    void UpdateLabel()
    {
        UILabel label = textLabel != null ? textLabel : GetComponent<UILabel>();
        if (label != null) label.text = string.Join("\n", mParagraphs.ToArray());
    }
}

/// <summary>
/// Reveals its label's text a few characters a second (markup symbols at once) from when it is
/// enabled; active until the whole text shows.
/// </summary>
public class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 20;

    string mFullText = "";
    int mCurrentOffset;
    float mNextChar;
    bool mReset = true;
    bool mActive;

    /// <summary>True while text is still being revealed.</summary>
    public bool isActive
    {
        get { return mActive; }
    }

    protected void OnEnable()
    {
        mReset = true;
        mActive = true;
    }

    protected void Update()
    {
        UILabel label = GetComponent<UILabel>();
        if (mReset)
        {
            mReset = false;
            mCurrentOffset = 0;
            mNextChar = 0f;
            mFullText = label != null ? label.text : "";
            SetText("");
        }
        if (!mActive) return;
        mNextChar += Time.unscaledDeltaTime;
        float perChar = 1f / Mathf.Max(1, charsPerSecond);
        while (mCurrentOffset < mFullText.Length && mNextChar >= perChar)
        {
            mNextChar -= perChar;
            int symbol = mFullText[mCurrentOffset] == '[' ? NGUIText.SymbolLength(mFullText, mCurrentOffset) : 0;
            mCurrentOffset += symbol > 0 ? symbol : 1;
        }
        SetText(mFullText.Substring(0, Mathf.Min(mCurrentOffset, mFullText.Length)));
        if (mCurrentOffset >= mFullText.Length) mActive = false;
    }

    void SetText(string text)
    {
        UILabel label = GetComponent<UILabel>();
        if (label != null) label.text = text;
    }
}
