using UnityEngine;

/// <summary>
/// Only valid for generated objects, do not use coder editing this script (use prefabs instead)
/// </summary>
public class MilkMergeObject : MonoBehaviour {
    /// <summary>
    /// LODValue applies only while ApplyLOD is set, as its Conditional attribute shows.
    /// </summary>
    public bool ApplyLOD;
    [RangeAttribute( 0, 1 ), Conditional( "ApplyLOD" )]
    public float LODValue = 0.03f;
    public bool AllowExtraMerges;
    public string[] CachedData;
}
