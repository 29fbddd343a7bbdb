/*
 * Post-process pass that scales the 0 to 1 Intensity by ten and sends it to the shader's
 * _Intensity each frame before handing rendering to the base class.
 */
using UnityEngine;

public class CameraBloodEffect : Postprocess {

    [Range(0, 1)]
    public float Intensity;

    int intensityId;

    protected override void Start()
    {
        base.Start();
        intensityId = Shader.PropertyToID("_Intensity");
    }

    protected override void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        material.SetFloat(intensityId, Intensity * 10f);
        base.OnRenderImage(source, destination);
    }
}
