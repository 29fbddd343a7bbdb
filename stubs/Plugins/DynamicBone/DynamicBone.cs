// Dynamic Bone replacement: the bone physics component keeps its settings; simulation is plain.
using UnityEngine;

/// <summary>
/// Springy bone chain; keeps what is set.
/// </summary>
public class DynamicBone : MonoBehaviour
{
    /// <summary>The object whose movement the bones follow when they are far from the camera.</summary>
    public Transform m_ReferenceObject;
}
