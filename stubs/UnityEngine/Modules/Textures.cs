// Engine stand-in: textures keep their size; nothing is uploaded or drawn.
namespace UnityEngine
{
    /// <summary>How texels are filtered.</summary>
    public enum FilterMode
    {
        Bilinear = 1
    }

    /// <summary>How coordinates outside 0..1 are read.</summary>
    public enum TextureWrapMode
    {
        Clamp = 1
    }

    /// <summary>Texel formats of textures.</summary>
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    /// <summary>Texel formats of render textures.</summary>
    public enum RenderTextureFormat
    {
        Default = 7,
        DefaultHDR = 9
    }

    /// <summary>Base of the textures.</summary>
    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    /// <summary>A texture whose texels the stand-in does not keep.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = width;
            m_Height = height;
        }

        /// <summary>Fills the texels from raw bytes in the texture's format.</summary>
        public void LoadRawTextureData(byte[] data)
        {
        }

        /// <summary>Uploads the texels; nothing to do in the stand-in.</summary>
        public void Apply()
        {
        }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Width = width;
            m_Height = height;
            return true;
        }
    }

    /// <summary>A texture a camera can draw into.</summary>
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.format = format;
        }

        public RenderTextureFormat format { get; set; }
        public bool autoGenerateMips { get; set; } = true;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }

        public void Release()
        {
        }

        public void DiscardContents()
        {
        }
    }
}
