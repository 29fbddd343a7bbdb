// NGUI replacement: the object helpers the game calls (children, activation, depth, sound).
using UnityEngine;

/// <summary>
/// Helpers of the UI kit over game objects.
/// </summary>
public static class NGUITools
{
    /// <summary>Volume of the sounds PlaySound plays.</summary>
    public static float soundVolume = 1f;

    /// <summary>Plays a UI sound; audio is not played here, so no source is returned.</summary>
    public static AudioSource PlaySound(AudioClip clip) { return null; }

    /// <summary>The component of this type on the object, added when missing.</summary>
    public static T AddMissingComponent<T>(this GameObject go) where T : Component
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        return comp;
    }

    /// <summary>A copy of the prefab (or a new empty object) as a child of parent, placed at its origin, on its layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject();
        if (parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    /// <summary>The first component of this type on the object or one of its parents.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    /// <summary>True when the object is active in the hierarchy.</summary>
    public static bool GetActive(GameObject go) { return go != null && go.activeInHierarchy; }

    /// <summary>True when the behaviour is enabled and its object active in the hierarchy.</summary>
    public static bool GetActive(Behaviour mb) { return mb != null && mb.enabled && mb.gameObject.activeInHierarchy; }

    /// <summary>Activates or deactivates the object.</summary>
    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    /// <summary>The object's path from its root, e.g. "Root/Panel/Button".</summary>
    public static string GetHierarchy(GameObject obj)
    {
        if (obj == null) return "";
        string path = obj.name;
        for (Transform t = obj.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
        return path;
    }

    /// <summary>Destroys the object, detaching it from its parent first.</summary>
    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        GameObject go = obj as GameObject;
        if (go != null) go.transform.parent = null;
        Object.Destroy(obj);
    }

    /// <summary>The camera that draws the layer; cameras keep no layer masks here, so the main camera.</summary>
    public static Camera FindCameraForLayer(int layer) { return Camera.main; }

    /// <summary>Raises the depth of every widget under the object by adjustment, unless the object is a panel; returns 1 for a panel, 2 for widgets, 0 for none.</summary>
    public static int AdjustDepth(GameObject go, int adjustment)
    {
        if (go == null) return 0;
        if (go.GetComponent<UIPanel>() != null) return 1;
        UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
        foreach (UIWidget w in widgets) w.depth += adjustment;
        return widgets.Length > 0 ? 2 : 0;
    }
}
