// Stand-in for the engine's textures, graphics device and screen: pixels live in memory, no GPU.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        // Row-major from the bottom-left, as GetPixels returns them.
        internal Color[] m_pixels;

        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }
    }

    public sealed class Texture2D : Texture
    {
        /// <summary>
        /// The format and mip chain are ignored, so every texture holds a single level of Color
        /// values.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) { }

        public Color[] GetPixels() => (Color[])m_pixels.Clone();
        public void SetPixels(Color[] colors) => Array.Copy(colors, m_pixels, m_pixels.Length);

        // The pixels are already where they are read from.
        public void Apply() { }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    m_pixels[(destY + y) * width + destX + x] = from.m_pixels[((int)source.y + y) * from.width + (int)source.x + x];
        }
    }

    public sealed class RenderTexture : Texture
    {
        RenderTexture(int width, int height) : base(width, height) { }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Each call allocates a new texture and ReleaseTemporary does nothing, whereas the engine
        /// pools temporary render textures and may return one released earlier.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) =>
            new(width, height);

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        // Nearest sampling when the sizes differ.
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.m_pixels[y * dest.width + x] = source.m_pixels[y * source.height / dest.height * source.width + x * source.width / dest.width];
        }
    }

    public enum TextureFormat { RGBA32 = 4 }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public enum RenderTextureReadWrite { sRGB = 2 }

    public static class SystemInfo
    {
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get; } = Rendering.GraphicsDeviceType.Vulkan;
    }

    public static class Screen
    {
        public static int width { get; } = 1920;
        public static int height { get; } = 1080;
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new() { texture = texture, textureRect = rect, pixelsPerUnit = pixelsPerUnit };
    }

    public class Material : Object { }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4, Vulkan = 21 }
}
