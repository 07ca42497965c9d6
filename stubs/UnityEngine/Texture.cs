// Stand-in for the engine's textures (UnityEngine): Texture, Texture2D (real pixels), RenderTexture, Sprite, formats.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, RGBA4444 = 13, BGRA32 = 14, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ETC2_RGBA8 = 47, ASTC_RGBA_4x4 = 54, ASTC_RGBA_8x8 = 57, ASTC_RGBA_12x12 = 59
    }
    public enum RenderTextureFormat { ARGB32 = 0, ARGBHalf = 2, RGB565 = 4, Default = 7 }
    public enum RenderTextureReadWrite { Linear }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        internal Color32[] m_pixels = new Color32[0];
        internal int m_width, m_height;
        public virtual int width { get { return m_width; } set { m_width = value; } }
        public virtual int height { get { return m_height; } set { m_height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public virtual int mipmapCount { get { return 1; } }
        internal void Allocate(int w, int h) { m_width = w; m_height = h; m_pixels = new Color32[Math.Max(0, w * h)]; }
        internal override void AfterClone() { m_pixels = (Color32[])m_pixels.Clone(); }
    }

    public sealed class Texture2D : Texture
    {
        bool m_mipChain;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Allocate(width, height); format = textureFormat; m_mipChain = mipChain; }
        /// <summary>
        /// The linear flag is ignored; in Unity it makes the texture skip sRGB conversion.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        public TextureFormat format { get; private set; }
        public override int mipmapCount { get { if (!m_mipChain) return 1; int n = 1, s = Math.Max(width, height); while (s > 1) { s >>= 1; n++; } return n; } }

        /// <summary>
        /// Unity clamps or repeats out-of-range coordinates according to wrapMode; this always
        /// clamps, so with Repeat a read at x = width gives the last column, not the first.
        /// </summary>
        public Color GetPixel(int x, int y) { x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1); return m_pixels[y * width + x]; }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) m_pixels[y * width + x] = color; }
        public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public Color32[] GetPixels32() { return (Color32[])m_pixels.Clone(); }
        /// <summary>
        /// The mip level is ignored and the full-size pixels are returned; Unity returns that
        /// smaller level's pixels.
        /// </summary>
        public Color32[] GetPixels32(int miplevel) { return GetPixels32(); }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, m_pixels, Math.Min(colors.Length, m_pixels.Length)); }
        /// <summary>
        /// The Apply overloads do nothing, since the pixel array already is the texture; Unity
        /// uploads it to the GPU, and with makeNoLongerReadable it also makes later pixel reads
        /// fail, which never happens here.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height) { Allocate(width, height); return true; }
        /// <summary>
        /// Unity converts the texture to a compressed format and changes format; here pixels and
        /// format stay as they are.
        /// </summary>
        public void Compress(bool highQuality) { }

        // ReadPixels: copies from the active RenderTexture (what was put there; nothing is drawn).
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, false); }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture rt = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = (int)source.x + i, sy = (int)source.y + j;
                    // With no active RenderTexture, Unity reads the screen's back buffer; here
                    // those pixels become transparent black.
                    Color32 c = rt != null && sx < rt.width && sy < rt.height && sx >= 0 && sy >= 0 ? rt.m_pixels[sy * rt.width + sx] : default(Color32);
                    SetPixel(destX + i, destY + j, c);
                }
        }

        // Raw data in the texture's format (RGBA32/ARGB32/RGB24/Alpha8 kept exactly; other formats as RGBA32).
        public byte[] GetRawTextureData()
        {
            int bpp = Bpp(format);
            var data = new byte[m_pixels.Length * bpp];
            for (int i = 0; i < m_pixels.Length; i++)
            {
                Color32 c = m_pixels[i];
                byte[] px = format == TextureFormat.ARGB32 ? new[] { c.a, c.r, c.g, c.b } : format == TextureFormat.RGB24 ? new[] { c.r, c.g, c.b } : format == TextureFormat.Alpha8 ? new[] { c.a } : new[] { c.r, c.g, c.b, c.a };
                Array.Copy(px, 0, data, i * bpp, bpp);
            }
            return data;
        }
        public void LoadRawTextureData(byte[] data)
        {
            int bpp = Bpp(format);
            // Unity throws when data is shorter than the texture needs; here only the pixels the
            // data fully covers are set, and the rest keep their old values.
            for (int i = 0; i < m_pixels.Length && (i + 1) * bpp <= data.Length; i++)
            {
                int o = i * bpp;
                m_pixels[i] = format == TextureFormat.ARGB32 ? new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]) : format == TextureFormat.RGB24 ? new Color32(data[o], data[o + 1], data[o + 2], 255) : format == TextureFormat.Alpha8 ? new Color32(255, 255, 255, data[o]) : new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
            }
        }
        static int Bpp(TextureFormat f) { return f == TextureFormat.RGB24 ? 3 : f == TextureFormat.Alpha8 ? 1 : 4; }

        // LoadImage: takes the size from a PNG or JPEG header; the pixels stay blank (nothing decodes the image).
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            int w, h;
            if (!ImageSize(data, out w, out h)) return false;
            // Unity also switches the texture's format to suit the image and honours
            // markNonReadable; here the format keeps its constructed value and the flag is
            // ignored.
            Allocate(w, h);
            return true;
        }
        static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19]; h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) return false;
                    byte m = d[i + 1];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6]; w = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + ((d[i + 2] << 8) | d[i + 3]);
                }
            }
            return false;
        }

        // EncodeToPNG: a real PNG (8-bit RGBA) of the pixels. There is no JPEG encoder: EncodeToJPG gives the same PNG.
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++) { Color32 c = m_pixels[y * width + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            BE(ihdr, 0, width); BE(ihdr, 4, height); ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        public byte[] EncodeToJPG() { return EncodeToPNG(); }
        static void BE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8]; BE(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8); s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var c = new byte[4]; BE(c, 0, (int)~crc); s.Write(c, 0, 4);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { Allocate(width, height); this.depth = depth; this.format = format; }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        bool m_created;
        public bool Create() { m_created = true; return true; }
        public void Release() { m_created = false; }
        public bool IsCreated() { return m_created; }
        public void DiscardContents() { }
        /// <summary>
        /// Unity keeps a pool and may hand back a previously released texture that still has old
        /// contents; here every call makes a new blank one.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return new RenderTexture(width, height, depthBuffer, format); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) { return new RenderTexture(width, height, depthBuffer, format); }
        public static void ReleaseTemporary(RenderTexture temp) { temp?.Release(); }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        }
    }
}
