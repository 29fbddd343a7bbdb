// SSAO Pro replacement: the ambient occlusion image effect keeps its settings; drawing is plain.
using UnityEngine;

/// <summary>
/// Screen-space ambient occlusion effect; keeps what is set.
/// </summary>
public class SSAOPro : MonoBehaviour
{
    public enum SampleCount
    {
        Low,
        Medium,
    }

    public enum BlurMode
    {
        None,
        Gaussian,
        Bilateral,
    }

    public SampleCount Samples = SampleCount.Medium;
    public BlurMode Blur = BlurMode.None;
    public int Downsampling = 1;
    public float Radius = 0.125f;
    public float CutoffDistance = 150f;
}
