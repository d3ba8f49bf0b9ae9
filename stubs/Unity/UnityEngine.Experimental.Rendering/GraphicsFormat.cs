// Stand-in for UnityEngine.Experimental.Rendering (GraphicsFormat, TextureCreationFlags) and the
// texture members that use it: Texture.graphicsFormat and the Texture2D constructor taking a
// GraphicsFormat, mapped to and from the TextureFormat the pixels are kept in.
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8_SRGB = 3,
        R8G8B8A8_SRGB = 4,
        R8G8B8_UNorm = 7,
        R8G8B8A8_UNorm = 8,
        A8_UNorm = 54,
        B8G8R8A8_SRGB = 58,
        B8G8R8A8_UNorm = 59,
    }

    [Flags]
    public enum TextureCreationFlags { None = 0, MipChain = 1 }

    public static class GraphicsFormatUtility
    {
        public static GraphicsFormat GetGraphicsFormat(TextureFormat format, bool isSRGB)
        {
            switch (format)
            {
                case TextureFormat.Alpha8: return GraphicsFormat.A8_UNorm;
                case TextureFormat.RGB24: return isSRGB ? GraphicsFormat.R8G8B8_SRGB : GraphicsFormat.R8G8B8_UNorm;
                case TextureFormat.BGRA32: return isSRGB ? GraphicsFormat.B8G8R8A8_SRGB : GraphicsFormat.B8G8R8A8_UNorm;
                default: return isSRGB ? GraphicsFormat.R8G8B8A8_SRGB : GraphicsFormat.R8G8B8A8_UNorm;
            }
        }

        public static TextureFormat GetTextureFormat(GraphicsFormat format)
        {
            switch (format)
            {
                case GraphicsFormat.A8_UNorm: return TextureFormat.Alpha8;
                case GraphicsFormat.R8G8B8_SRGB:
                case GraphicsFormat.R8G8B8_UNorm: return TextureFormat.RGB24;
                case GraphicsFormat.B8G8R8A8_SRGB:
                case GraphicsFormat.B8G8R8A8_UNorm: return TextureFormat.BGRA32;
                case GraphicsFormat.None: throw new ArgumentException("Texture2D: GraphicsFormat.None is not a texture format.");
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
