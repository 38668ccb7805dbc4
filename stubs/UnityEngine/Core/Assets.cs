// Stand-in for Unity's asset classes: textures with real pixels and PNG bytes, sprites, materials as property holders, meshes as arrays.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, RGBA4444 = 13, RGBAHalf = 17, RGBAFloat = 20 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, ARGB4444 = 5, Default = 7, DefaultHDR = 9, ARGBFloat = 11 }

    public class Texture : Object
    {
        internal int m_Width = 64;
        internal int m_Height = 64;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public sealed class Texture2D : Texture
    {
        private Color[] m_Pixels;

        internal Texture2D() : this(64, 64) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        /// <summary>
        /// The linear flag is ignored and no mip levels are made, whereas Unity uses linear to
        /// choose linear rather than sRGB colour space and mipChain to build mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Resize(width, height);
        }

        public TextureFormat format { get; private set; }

        internal override Object CloneAsset()
        {
            Texture2D copy = (Texture2D)base.CloneAsset();
            copy.m_Pixels = (Color[])m_Pixels.Clone();
            return copy;
        }

        public bool Resize(int width, int height)
        {
            m_Width = Math.Max(1, width);
            m_Height = Math.Max(1, height);
            m_Pixels = new Color[m_Width * m_Height];
            return true;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = color;
        }

        /// <summary>
        /// Always writes 8-bit RGBA whatever format says, whereas Unity writes RGB24 textures
        /// without an alpha channel.
        /// </summary>
        public byte[] EncodeToPNG() { return Png.Encode(m_Width, m_Height, m_Pixels); }
        // JPEG is not encoded: the bytes are a PNG, which LoadImage reads back.
        public byte[] EncodeToJPG(int quality = 75) { return EncodeToPNG(); }

        // Copies from RenderTexture.active (whose pixels stay what was last written: nothing is rendered).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            // With no active render texture this writes black, whereas Unity reads from the
            // screen; recalculateMipMaps is ignored.
            RenderTexture rt = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                    SetPixel(destX + i, destY + j, rt == null ? Color.black : rt.Pixel((int)source.x + i, (int)source.y + j));
        }

        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            // Only 8-bit, non-interlaced PNGs without a palette load; anything else returns false.
            // Unity's LoadImage also reads JPG and other PNG kinds and changes the texture format
            // to suit the image, while here format stays as it was and markNonReadable is ignored.
            if (!Png.Decode(data, out int w, out int h, out Color[] pixels)) return false;
            m_Width = w;
            m_Height = h;
            m_Pixels = pixels;
            return true;
        }
    }

    internal static class Png
    {
        private static readonly uint[] s_Crc = MakeCrc();

        private static uint[] MakeCrc()
        {
            uint[] t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }

        private static void Chunk(BinaryWriter w, string type, byte[] data)
        {
            byte[] head = Encoding.ASCII.GetBytes(type);
            WriteBE(w, (uint)data.Length);
            w.Write(head);
            w.Write(data);
            uint c = 0xFFFFFFFFu;
            foreach (byte b in head) c = s_Crc[(c ^ b) & 0xFF] ^ (c >> 8);
            foreach (byte b in data) c = s_Crc[(c ^ b) & 0xFF] ^ (c >> 8);
            WriteBE(w, c ^ 0xFFFFFFFFu);
        }

        private static void WriteBE(BinaryWriter w, uint v)
        {
            w.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
        }

        private static uint ReadBE(byte[] d, int i)
        {
            return (uint)(d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]);
        }

        // RGBA, 8 bits, rows top first (Unity's rows are bottom first).
        internal static byte[] Encode(int width, int height, Color[] pixels)
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = pixels[y * width + x];
                        z.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4);
                    }
                }
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            MemoryStream ihdr = new MemoryStream();
            BinaryWriter hw = new BinaryWriter(ihdr);
            WriteBE(hw, (uint)width);
            WriteBE(hw, (uint)height);
            hw.Write(new byte[] { 8, 6, 0, 0, 0 });
            Chunk(w, "IHDR", ihdr.ToArray());
            Chunk(w, "IDAT", raw.ToArray());
            Chunk(w, "IEND", new byte[0]);
            return ms.ToArray();
        }

        // 8-bit grey, grey+alpha, RGB and RGBA PNGs, not interlaced.
        internal static bool Decode(byte[] d, out int width, out int height, out Color[] pixels)
        {
            width = height = 0;
            pixels = null;
            if (d == null || d.Length < 33 || d[0] != 137 || d[1] != 80) return false;
            int colorType = 0, pos = 8;
            MemoryStream idat = new MemoryStream();
            while (pos + 8 <= d.Length)
            {
                int len = (int)ReadBE(d, pos);
                string type = Encoding.ASCII.GetString(d, pos + 4, 4);
                if (type == "IHDR")
                {
                    width = (int)ReadBE(d, pos + 8);
                    height = (int)ReadBE(d, pos + 12);
                    if (d[pos + 16] != 8 || d[pos + 20] != 0) return false;
                    colorType = d[pos + 17];
                }
                else if (type == "IDAT") idat.Write(d, pos + 8, len);
                pos += 12 + len;
            }
            int bpp = colorType == 6 ? 4 : colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 0 ? 1 : 0;
            if (bpp == 0 || width <= 0 || height <= 0) return false;
            idat.Position = 0;
            MemoryStream outp = new MemoryStream();
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(outp);
            byte[] data = outp.ToArray();
            int stride = width * bpp;
            if (data.Length < (stride + 1) * height) return false;
            byte[] prev = new byte[stride], cur = new byte[stride];
            pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                int f = data[y * (stride + 1)];
                Array.Copy(data, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int add = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    cur[i] = (byte)(cur[i] + add);
                }
                for (int x = 0; x < width; x++)
                {
                    int o = x * bpp;
                    byte r = cur[o], g = bpp >= 3 ? cur[o + 1] : r, bl = bpp >= 3 ? cur[o + 2] : r;
                    byte al = bpp == 4 ? cur[o + 3] : bpp == 2 ? cur[o + 1] : (byte)255;
                    pixels[(height - 1 - y) * width + x] = new Color32(r, g, bl, al);
                }
                byte[] t = prev;
                prev = cur;
                cur = t;
            }
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Never allocated in this stub, so Pixel gives Color.clear for every coordinate and
        /// DiscardContents has nothing to clear; in Unity a render texture holds whatever was
        /// rendered into it.
        /// </summary>
        private Color[] m_Pixels;

        public static RenderTexture active { get; set; }

        internal RenderTexture() : this(256, 256, 24) { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public void DiscardContents() { if (m_Pixels != null) Array.Clear(m_Pixels, 0, m_Pixels.Length); }

        internal Color Pixel(int x, int y)
        {
            if (m_Pixels == null || x < 0 || y < 0 || x >= m_Width || y >= m_Height) return Color.clear;
            return m_Pixels[y * m_Width + x];
        }
    }

    public sealed class Sprite : Object
    {
        internal Sprite()
        {
            texture = new Texture2D(64, 64);
            rect = new Rect(0f, 0f, 64f, 64f);
            pivot = new Vector2(32f, 32f);
            pixelsPerUnit = 100f;
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        /// <summary>
        /// extrude and meshType are ignored because no sprite mesh is built, whereas Unity uses
        /// them to shape the generated mesh.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default(Vector4))
        {
            if (texture == null) return null;
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                border = border,
                name = texture.name,
            };
        }
    }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        internal Shader() { }

        /// <summary>
        /// Settable and 2000 for every shader here, whereas in Unity it is read-only and comes from
        /// the shader's queue tag.
        /// </summary>
        public int renderQueue { get; set; } = 2000;

        public static Shader Find(string name)
        {
            // Any name, null included, gives a shader, made and cached on first use, whereas Unity
            // returns null when no shader has that name.
            if (!s_Shaders.TryGetValue(name ?? "", out Shader s) || s == null) s_Shaders[name ?? ""] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            // IDs here are 1, 2, 3 and so on in order of first request, whereas Unity's values are
            // arbitrary, so no code should depend on a particular number.
            if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
            return id;
        }

    }

    public class Material : Object
    {
        private Dictionary<int, object> m_Props = new Dictionary<int, object>();
        private HashSet<string> m_Keywords = new HashSet<string>();
        private int m_RenderQueue = -1;

        internal Material() : this(Shader.Find("Standard"))
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException("source");
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }

        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : shader != null ? shader.renderQueue : 2000; }
            set { m_RenderQueue = value; }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        internal override Object CloneAsset()
        {
            Material copy = (Material)base.CloneAsset();
            copy.m_Props = new Dictionary<int, object>(m_Props);
            copy.m_Keywords = new HashSet<string>(m_Keywords);
            return copy;
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Props = new Dictionary<int, object>(mat.m_Props);
            m_Keywords = new HashSet<string>(mat.m_Keywords);
            m_RenderQueue = mat.m_RenderQueue;
        }

        private T Get<T>(int id, T fallback)
        {
            return m_Props.TryGetValue(id, out object v) && v is T t ? t : fallback;
        }

        public void SetFloat(string name, float value) { m_Props[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { m_Props[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }
        public void SetColor(string name, Color value) { m_Props[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { m_Props[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return Get(nameID, Color.white); }
        public void SetVector(int nameID, Vector4 value) { m_Props[nameID] = value; }
        public void SetTexture(string name, Texture value) { m_Props[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { m_Props[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }
        /// <summary>
        /// Offset and scale are kept as two separate entries under made-up names, so SetVector on
        /// the "_ST" property does not change them; in Unity both live in that one vector.
        /// </summary>
        public void SetTextureOffset(string name, Vector2 value) { m_Props[Shader.PropertyToID(name + "_ST.offset")] = value; }
        public void SetTextureScale(string name, Vector2 value) { m_Props[Shader.PropertyToID(name + "_ST.scale")] = value; }
        public Vector2 GetTextureScale(string name) { return Get(Shader.PropertyToID(name + "_ST.scale"), Vector2.one); }
    }

    public sealed class AudioClip : Object
    {
        /// <summary>
        /// Every clip here is one second long (44100 samples at 44100 Hz gives length 1), whereas
        /// Unity takes these values from the audio data.
        /// </summary>
        internal AudioClip()
        {
            frequency = 44100;
            samples = 44100;
        }

        public float length { get { return frequency > 0 ? samples / (float)frequency : 0f; } }
        public int samples { get; private set; }
        public int frequency { get; private set; }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public override string ToString() { return text; }
    }

    public sealed class Font : Object
    {
        public Font() { }
    }
}
