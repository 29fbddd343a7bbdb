using UnityEngine;

/// <summary>
/// Only valid for artists, do not use coder editing this script (use prefabs instead)
/// </summary>
public class MilkStaticObject : MonoBehaviour {
    /// <summary>
    /// Plain data flags read by batching code; CreateGrass sets both on its merged object.
    /// </summary>
    public bool isStatic = false;
    public bool AllowMerge = true;
}
