// Engine stand-in: renderers, materials and shaders keep their values; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>A shader, found by name; the stand-in runs none.</summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>False: the stand-in can run no shader.</summary>
        public bool isSupported
        {
            get { return false; }
        }

        /// <summary>One id a property name, the same every time it is asked.</summary>
        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                int id;
                if (!propertyIds.TryGetValue(name, out id))
                {
                    id = propertyIds.Count + 1;
                    propertyIds[name] = id;
                }
                return id;
            }
        }

        /// <summary>The shader of that name (one object a name).</summary>
        public static Shader Find(string name)
        {
            lock (shaders)
            {
                Shader shader;
                if (!shaders.TryGetValue(name, out shader))
                {
                    shader = new Shader { name = name };
                    shaders[name] = shader;
                }
                return shader;
            }
        }

        public static void SetGlobalFloat(int nameID, float value)
        {
        }
    }

    /// <summary>A material: keeps its colours, numbers and textures.</summary>
    public class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>A copy of another material, its values included.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            mainTextureOffset = source.mainTextureOffset;
            colors = new Dictionary<int, Color>(source.colors);
            floats = new Dictionary<int, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Vector2 mainTextureOffset { get; set; }

        /// <summary>Passes of the shader; one in the stand-in.</summary>
        public int passCount
        {
            get { return 1; }
        }

        /// <summary>The "_Color" property.</summary>
        public Color color
        {
            get { return GetColor(ColorId); }
            set { SetColor(ColorId, value); }
        }

        public void SetColor(int nameID, Color value)
        {
            colors[nameID] = value;
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        public Color GetColor(int nameID)
        {
            Color value;
            colors.TryGetValue(nameID, out value);
            return value;
        }

        public Color GetColor(string name)
        {
            return GetColor(Shader.PropertyToID(name));
        }

        public void SetFloat(int nameID, float value)
        {
            floats[nameID] = value;
        }

        public float GetFloat(int nameID)
        {
            float value;
            floats.TryGetValue(nameID, out value);
            return value;
        }

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            Texture value;
            textures.TryGetValue(name, out value);
            return value;
        }

        /// <summary>True if the material holds a value for the property.</summary>
        public bool HasProperty(string name)
        {
            int id = Shader.PropertyToID(name);
            return colors.ContainsKey(id) || floats.ContainsKey(id) || textures.ContainsKey(name);
        }

        public void EnableKeyword(string keyword)
        {
        }

        public void DisableKeyword(string keyword)
        {
        }

        public void SetOverrideTag(string tag, string val)
        {
        }
    }

    /// <summary>Draws an object; the stand-in draws nothing.</summary>
    public class Renderer : Component
    {
        [System.NonSerialized] private Material instance;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public Material sharedMaterial { get; set; }

        /// <summary>The renderer's own material: on first use a copy of the shared one, which it then replaces.</summary>
        public Material material
        {
            get
            {
                if (instance == null || instance != sharedMaterial)
                {
                    instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null);
                    sharedMaterial = instance;
                }
                return instance;
            }
            set
            {
                instance = value;
                sharedMaterial = value;
            }
        }

        /// <summary>The renderer's own materials (one slot in the stand-in).</summary>
        public Material[] materials
        {
            get { return new[] { material }; }
        }

        /// <summary>World box of what is drawn; a point at the transform unless a subclass knows more.</summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    /// <summary>Draws a mesh.</summary>
    public class MeshRenderer : Renderer
    {
    }

    /// <summary>Draws a skinned mesh; its box follows the local bounds that were set.</summary>
    public class SkinnedMeshRenderer : Renderer
    {
        public Bounds localBounds { get; set; }
        public bool updateWhenOffscreen { get; set; }

        public override Bounds bounds
        {
            get { return new Bounds(transform.TransformPoint(localBounds.center), Vector3.Scale(localBounds.size, transform.lossyScale)); }
        }
    }

    /// <summary>Draws particles.</summary>
    public class ParticleSystemRenderer : Renderer
    {
    }

    /// <summary>Low-level drawing; the stand-in draws nothing.</summary>
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
        }
    }

    /// <summary>Editor drawing aids; nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }

    /// <summary>The scene's render settings: values are kept.</summary>
    public static class RenderSettings
    {
        public static float fogDensity { get; set; } = 0.01f;
        public static Color fogColor { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Where ambient light comes from.</summary>
    public enum AmbientMode
    {
        Skybox = 0
    }

    /// <summary>How a built-in shader is used.</summary>
    public enum BuiltinShaderMode
    {
        Disabled = 0,
        UseBuiltin = 1
    }

    /// <summary>The built-in shaders that can be set.</summary>
    public enum BuiltinShaderType
    {
        DeferredReflections = 1
    }

    /// <summary>Whether a renderer casts shadows.</summary>
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }

    /// <summary>Project graphics settings; the stand-in uses none.</summary>
    public static class GraphicsSettings
    {
        public static void SetShaderMode(BuiltinShaderType type, BuiltinShaderMode mode)
        {
        }
    }
}
