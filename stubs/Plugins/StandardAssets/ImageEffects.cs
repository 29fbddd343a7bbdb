// Unity Standard Assets Image Effects replacement: blur and fog keep their settings; drawing is plain.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>Base of the image effects.</summary>
    public class PostEffectsBase : MonoBehaviour
    {
    }

    /// <summary>Fast blur effect.</summary>
    public class BlurOptimized : PostEffectsBase
    {
        public int downsample = 1;
        public float blurSize = 3f;
        public int blurIterations = 2;
        public Shader blurShader;
    }

    /// <summary>Distance fog effect.</summary>
    public class GlobalFog : PostEffectsBase
    {
        public float startDistance = 200f;
    }
}
