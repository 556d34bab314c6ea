// Stand-in for UnityEngine.Texture2D (Unity engine): pixels kept in a Color[] (nothing is drawn or uploaded).
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        Color[] pixels = new Color[0];

        internal Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width; this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        public void Apply() { }

        // Nothing is rendered, so the active RenderTexture holds no picture: the read leaves the pixels as they are.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

        // The raw pixels as RGBA bytes, row by row from the bottom (no PNG encoder here).
        public byte[] EncodeToPNG()
        {
            var bytes = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = pixels[i];
                bytes[i * 4] = (byte)(Mathf.Clamp01(c.r) * 255f + 0.5f); bytes[i * 4 + 1] = (byte)(Mathf.Clamp01(c.g) * 255f + 0.5f);
                bytes[i * 4 + 2] = (byte)(Mathf.Clamp01(c.b) * 255f + 0.5f); bytes[i * 4 + 3] = (byte)(Mathf.Clamp01(c.a) * 255f + 0.5f);
            }
            return bytes;
        }
    }
}
