using UnityEngine;

/// <summary>
/// Only valid for generated objects, do not use coder editing this script (use prefabs instead)
/// </summary>
public class MilkSimpleBatch : MonoBehaviour {
    [SerializeField]
    [HideInInspector]
    string lastSavedAsset = null;

    /// <summary>
    /// Read-only access to the path stored by serialized data; it is never written in this class.
    /// </summary>
    public string LastSavedAsset { get { return lastSavedAsset; } }

    [RangeAttribute( 0, 1 )]
    public float LodValue = 0.05f;
    public float MilkLodDistance = 30.0f;
    public bool AllowFurtherMerge = false;
    public bool UseMilkLOD = true;
    public bool UseMilkLODAuto = true;
    public bool UseUnityLOD = true;
    public bool MeshCompression = true;
    public bool SaveToDisk = true;
}
