// Engine stand-in: lights, flares, projectors and LOD groups keep what is set; nothing is lit or drawn.
namespace UnityEngine
{
    /// <summary>Shadows a light casts.</summary>
    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    /// <summary>A light source.</summary>
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
    }

    /// <summary>A lens flare.</summary>
    public class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1f;
    }

    /// <summary>Projects a material onto the scene.</summary>
    public class Projector : Behaviour
    {
        public Material material { get; set; }
    }

    /// <summary>How LOD levels blend.</summary>
    public enum LODFadeMode
    {
        CrossFade = 1
    }

    /// <summary>One level of a LOD group: the renderers shown above a screen height.</summary>
    public struct LOD
    {
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
        }
    }

    /// <summary>Switches renderers by screen size.</summary>
    public class LODGroup : Component
    {
        public bool animateCrossFading { get; set; }
        public LODFadeMode fadeMode { get; set; }

        public void SetLODs(LOD[] lods)
        {
        }
    }
}
