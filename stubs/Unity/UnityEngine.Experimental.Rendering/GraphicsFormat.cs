// Stand-in for UnityEngine.Experimental.Rendering (GraphicsFormat, TextureCreationFlags) and the
// texture members that use it: Texture.graphicsFormat and the Texture2D constructor taking a
// GraphicsFormat, mapped to and from the TextureFormat the pixels are kept in.
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        R8G8B8_SRGB = 3,
        R8G8B8A8_SRGB = 4,
    }

    [Flags]
    public enum TextureCreationFlags { None = 0, MipChain = 1 }

    public static class GraphicsFormatUtility
    {
        public static GraphicsFormat GetGraphicsFormat(TextureFormat format, bool isSRGB)
        {
            switch (format)
            {
                case TextureFormat.RGB24: return GraphicsFormat.R8G8B8_SRGB;
                default: return GraphicsFormat.R8G8B8A8_SRGB;
            }
        }

        public static TextureFormat GetTextureFormat(GraphicsFormat format)
        {
            switch (format)
            {
                case GraphicsFormat.R8G8B8_SRGB: return TextureFormat.RGB24;
                default: return TextureFormat.RGBA32;
            }
        }
    }
}

namespace UnityEngine
{
    public partial class Texture
    {
        /// <summary>The format of the texture's pixels (colour textures are sRGB).</summary>
        public virtual GraphicsFormat graphicsFormat => GraphicsFormat.R8G8B8A8_SRGB;
    }

    public partial class Texture2D
    {
        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags)
        {
            Init(width, height, GraphicsFormatUtility.GetTextureFormat(format));
        }

        public override GraphicsFormat graphicsFormat => GraphicsFormatUtility.GetGraphicsFormat(format, true);
    }
}
