// MegaGrab replacement: the screenshot tool keeps its settings; rendering is plain, so no image is written.
using UnityEngine;

/// <summary>
/// High-resolution screen capture; keeps what is set.
/// </summary>
public class MegaGrab : MonoBehaviour
{
    public Camera SrcCamera;
    public KeyCode GrabKey = KeyCode.None;
    public int ResUpscale = 4;
    public int AASamples = 8;
    public float Quality = 0.75f;
    public string SaveName = "Grab";
    public string Path = "";
    public IMGFormat OutputFormat = IMGFormat.Jpg;
    public int GrabWidthWillBe;
    public int GrabHeightWillBe;

    /// <summary>Takes the capture; nothing is rendered here, so no file is written.</summary>
    public void DoScreenGrab() { }
}
