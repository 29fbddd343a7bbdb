// Unity Standard Assets Cinematic Effects replacement: the camera effects keep their settings (struct settings, read and written back); drawing is plain.
using UnityEngine;

namespace UnityStandardAssets.CinematicEffects
{
    /// <summary>Anti-aliasing effect.</summary>
    public class AntiAliasing : MonoBehaviour
    {
    }

    /// <summary>Temporal anti-aliasing effect.</summary>
    public class TemporalAntiAliasing : MonoBehaviour
    {
    }

    /// <summary>Screen-space reflections effect.</summary>
    public class ScreenSpaceReflection : MonoBehaviour
    {
    }

    /// <summary>
    /// Depth of field effect: its focus and global settings.
    /// </summary>
    public class DepthOfField : MonoBehaviour
    {
        public enum QualityPreset
        {
            Low,
            High,
        }

        public struct GlobalSettings
        {
            public bool visualizeFocus;
            public QualityPreset filteringQuality;
        }

        public struct FocusSettings
        {
            public float focusPlane;
            public float range;
            public float nearFalloff;
            public float farFalloff;
            public float nearBlurRadius;
            public float farBlurRadius;
        }

        public GlobalSettings settings;
        public FocusSettings focus;
    }

    /// <summary>
    /// Lens distortion, vignette and chromatic aberration.
    /// </summary>
    public class LensAberrations : MonoBehaviour
    {
        public struct DistortionSettings
        {
            public float amount;
            public float scale;
            public float centerX;
        }

        public struct VignetteSettings
        {
            public Color color;
            public float intensity;
            public float blur;
            public float roundness;
        }

        public struct ChromaticAberrationSettings
        {
            public bool enabled;
            public float amount;
        }

        public DistortionSettings distortion;
        public VignetteSettings vignette;
        public ChromaticAberrationSettings chromaticAberration;
    }

    /// <summary>
    /// Tonemapping, colour grading and lookup-table effect.
    /// </summary>
    public class TonemappingColorGrading : MonoBehaviour
    {
        public struct TonemappingSettings
        {
            public float exposure;
        }

        public struct BasicsSettings
        {
            public float temperatureShift;
            public float tint;
            public float value;
            public float gain;
            public float contrast;
            public float gamma;
            public float saturation;
        }

        public struct ColorGradingSettings
        {
            public bool enabled;
            public BasicsSettings basics;
        }

        public struct LUTSettings
        {
            public bool enabled;
            public Texture texture;
            public float contribution;
        }

        public TonemappingSettings tonemapping;
        public ColorGradingSettings colorGrading;
        public LUTSettings lut;
    }
}
