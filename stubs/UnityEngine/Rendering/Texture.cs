// Part of the engine stand-in: Texture, Texture2D, RenderTexture and their enums (TextureFormat,
// RenderTextureFormat, FilterMode, TextureWrapMode). Texture2D keeps its pixels (8 bits a channel,
// as the engine's 32-bit formats do) so GetPixel/SetPixels/... read back what was written;
// EncodeToPNG writes a real PNG and LoadImage reads PNG (and the size of a JPEG). A RenderTexture
// only holds its size and format: nothing is rendered into it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;

        /// <summary>There is no GPU object: always zero.</summary>
        public IntPtr GetNativeTexturePtr()
        {
            return IntPtr.Zero;
        }
    }

    public class Texture2D : Texture
    {
        int texWidth;
        int texHeight;
        byte[] rgba;    // texWidth * texHeight * 4 bytes, rows bottom to top as the engine counts
        int pixelsOwner;    // instance id owning rgba; a copy made by Instantiate copies before writing

        internal Texture2D() : this(2, 2)
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false)
        {
        }

        /// <summary>
        /// The mipmap and linear arguments are ignored. Only one level of pixels is kept, and
        /// reading back gives the stored bytes whatever the colour space.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            if (width <= 0 || height <= 0) {
                throw new ArgumentException("Texture dimensions must be greater than 0: " + width + "x" + height);
            }
            this.format = format;
            Allocate(width, height);
        }

        public TextureFormat format { get; private set; }

        public override int width {
            get { return texWidth; }
            set { throw new Exception("Texture2D.width can't be set; use Resize."); }
        }

        public override int height {
            get { return texHeight; }
            set { throw new Exception("Texture2D.height can't be set; use Resize."); }
        }

        void Allocate(int w, int h)
        {
            texWidth = w;
            texHeight = h;
            rgba = new byte[w * h * 4];
            pixelsOwner = GetInstanceID();
            // a new texture reads as the engine's uninitialised grey-white; plain white here
            for (int i = 0; i < rgba.Length; ++i) {
                rgba[i] = 255;
            }
        }

        int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp) {
                return v < 0 ? 0 : v >= size ? size - 1 : v;
            }
            v %= size;
            return v < 0 ? v + size : v;
        }

        Color Read(int index)
        {
            int o = index * 4;
            var c = new Color(rgba[o] / 255f, rgba[o + 1] / 255f, rgba[o + 2] / 255f, rgba[o + 3] / 255f);
            return c;
        }

        void Write(int index, Color c)
        {
            if (pixelsOwner != GetInstanceID()) {
                rgba = (byte[])rgba.Clone();
                pixelsOwner = GetInstanceID();
            }
            int o = index * 4;
            // Every format keeps 8 bits a channel here. ARGB4444 and RGB565 values therefore read
            // back exactly as written, where the engine would round them to fewer bits.
            if (format == TextureFormat.Alpha8) {
                rgba[o] = rgba[o + 1] = rgba[o + 2] = 255;
            } else {
                rgba[o] = ToByte(c.r);
                rgba[o + 1] = ToByte(c.g);
                rgba[o + 2] = ToByte(c.b);
            }
            rgba[o + 3] = format == TextureFormat.RGB24 || format == TextureFormat.RGB565 ? (byte)255 : ToByte(c.a);
        }

        static byte ToByte(float f)
        {
            f = f < 0f ? 0f : f > 1f ? 1f : f;
            return (byte)Math.Round(f * 255f);
        }

        public Color GetPixel(int x, int y)
        {
            return Read(Wrap(y, texHeight) * texWidth + Wrap(x, texWidth));
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= texWidth || y >= texHeight) {
                return;
            }
            Write(y * texWidth + x, color);
        }

        public Color[] GetPixels()
        {
            return GetPixels(0, 0, texWidth, texHeight);
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > texWidth || y + blockHeight > texHeight) {
                throw new UnityException("Texture rectangle is out of bounds (" + x + " + " + blockWidth + " > " + texWidth + " or " + y + " + " + blockHeight + " > " + texHeight + ")");
            }
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; ++j) {
                for (int i = 0; i < blockWidth; ++i) {
                    result[j * blockWidth + i] = Read((y + j) * texWidth + x + i);
                }
            }
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(0, 0, texWidth, texHeight, colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null) {
                throw new ArgumentNullException("colors");
            }
            if (colors.Length < blockWidth * blockHeight) {
                throw new ArgumentException("Array size must be at least width*height");
            }
            if (x < 0 || y < 0 || x + blockWidth > texWidth || y + blockHeight > texHeight) {
                throw new UnityException("Texture rectangle is out of bounds");
            }
            for (int j = 0; j < blockHeight; ++j) {
                for (int i = 0; i < blockWidth; ++i) {
                    Write((y + j) * texWidth + x + i, colors[j * blockWidth + i]);
                }
            }
        }

        /// <summary>Uploads to the GPU in the engine; the pixels are already current here.</summary>
        public void Apply()
        {
        }

        /// <summary>
        /// updateMipmaps has no effect because no mip levels are kept.
        /// </summary>
        public void Apply(bool updateMipmaps)
        {
        }

        /// <summary>Resizes the texture; its pixels are undefined afterwards, as in the engine (here white).</summary>
        public bool Resize(int width, int height)
        {
            Allocate(Math.Max(1, width), Math.Max(1, height));
            return true;
        }

        /// <summary>Copies a block of the screen; no screen is rendered, so the block reads black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int w = (int)source.width;
            int h = (int)source.height;
            for (int j = 0; j < h; ++j) {
                for (int i = 0; i < w; ++i) {
                    SetPixel(destX + i, destY + j, Color.black);
                }
            }
        }

        /// <summary>Packs the textures into this one as an atlas (rows of textures, tallest first); returns their UV rectangles.</summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding)
        {
            return PackTextures(textures, padding, 2048);
        }

        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
        {
            int n = textures.Length;
            var order = new int[n];
            for (int i = 0; i < n; ++i) {
                order[i] = i;
            }
            Array.Sort(order, (a, b) => textures[b].height.CompareTo(textures[a].height));

            // choose the narrowest power-of-two width up to the maximum that keeps the atlas roughly square
            long area = 0;
            int widest = 1;
            foreach (var t in textures) {
                area += (long)(t.width + padding) * (t.height + padding);
                widest = Math.Max(widest, t.width + padding);
            }
            int atlasW = 1;
            while (atlasW < maximumAtlasSize && ((long)atlasW * atlasW < area || atlasW < widest)) {
                atlasW *= 2;
            }
            var pos = new int[n * 2];
            int x = 0, y = 0, rowH = 0;
            foreach (int i in order) {
                var t = textures[i];
                if (x > 0 && x + t.width > atlasW) {
                    x = 0;
                    y += rowH + padding;
                    rowH = 0;
                }
                pos[i * 2] = x;
                pos[i * 2 + 1] = y;
                x += t.width + padding;
                rowH = Math.Max(rowH, t.height);
            }
            int atlasH = 1;
            while (atlasH < y + rowH) {
                atlasH *= 2;
            }
            float scale = 1f;
            if (atlasH > maximumAtlasSize) {
                scale = (float)maximumAtlasSize / atlasH;
            }
            int finalW = Math.Max(1, (int)(atlasW * scale));
            int finalH = Math.Max(1, (int)(atlasH * scale));
            Allocate(finalW, finalH);
            for (int k = 0; k < rgba.Length; ++k) {
                rgba[k] = 0;
            }
            var rects = new Rect[n];
            for (int i = 0; i < n; ++i) {
                var t = textures[i];
                int ox = (int)(pos[i * 2] * scale);
                int oy = (int)(pos[i * 2 + 1] * scale);
                int tw = Math.Max(1, (int)(t.width * scale));
                int th = Math.Max(1, (int)(t.height * scale));
                for (int j = 0; j < th; ++j) {
                    for (int q = 0; q < tw; ++q) {
                        SetPixel(ox + q, oy + j, t.GetPixel(q * t.width / tw, j * t.height / th));
                    }
                }
                rects[i] = new Rect((float)ox / finalW, (float)oy / finalH, (float)tw / finalW, (float)th / finalH);
            }
            return rects;
        }

        public byte[] EncodeToPNG()
        {
            return PngCodec.Encode(texWidth, texHeight, rgba);
        }

        /// <summary>No JPEG encoder in the stand-in: the image is encoded as PNG, which image readers recognise by its signature.</summary>
        public byte[] EncodeToJPG()
        {
            return EncodeToPNG();
        }

        /// <summary>Reads a PNG into the texture (resizing it). A JPEG only gives its size (pixels grey);
        /// other data leaves an 8x8 texture and returns false, as the engine does.</summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            byte[] pixels;
            if (PngCodec.TryDecode(data, out w, out h, out pixels)) {
                texWidth = w;
                texHeight = h;
                rgba = pixels;
                pixelsOwner = GetInstanceID();
                format = TextureFormat.ARGB32;
                return true;
            }
            if (PngCodec.TryReadJpegSize(data, out w, out h)) {
                Allocate(w, h);
                for (int i = 0; i < rgba.Length; ++i) {
                    rgba[i] = (i & 3) == 3 ? (byte)255 : (byte)128;
                }
                format = TextureFormat.RGB24;
                return true;
            }
            Allocate(8, 8);
            return false;
        }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> pool = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        int depth;

        public bool autoGenerateMips { get; set; } = true;

        public RenderTextureFormat format { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            lock (pool) {
                for (int i = 0; i < pool.Count; ++i) {
                    var t = pool[i];
                    if (t && t.width == width && t.height == height && t.depth == depthBuffer && t.format == format) {
                        pool.RemoveAt(i);
                        return t;
                    }
                }
            }
            return new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null) {
                return;
            }
            // Pooled textures stay in the list for the life of the process. The engine frees
            // temporaries that go unused for a few frames.
            lock (pool) {
                if (!pool.Contains(temp)) {
                    pool.Add(temp);
                }
            }
        }
    }

    /// <summary>PNG reading and writing for Texture2D (8-bit RGBA, rows bottom-up in memory, top-down in the file).</summary>
    internal static class PngCodec
    {
        static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        public static byte[] Encode(int w, int h, byte[] rgba)
        {
            var raw = new MemoryStream();
            for (int row = h - 1; row >= 0; --row) {
                raw.WriteByte(0);
                raw.Write(rgba, row * w * 4, w * 4);
            }
            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Fastest, true)) {
                raw.Position = 0;
                raw.CopyTo(z);
            }
            var png = new MemoryStream();
            png.Write(signature, 0, signature.Length);
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)w);
            WriteBE(ihdr, 4, (uint)h);
            ihdr[8] = 8;    // bit depth
            ihdr[9] = 6;    // RGBA
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", compressed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        public static bool TryDecode(byte[] data, out int w, out int h, out byte[] rgba)
        {
            w = h = 0;
            rgba = null;
            if (data == null || data.Length < 33) {
                return false;
            }
            for (int i = 0; i < 8; ++i) {
                if (data[i] != signature[i]) {
                    return false;
                }
            }
            try {
                int depth = 0, colorType = 0, interlace = 0;
                byte[] palette = null, trns = null;
                var idat = new MemoryStream();
                int p = 8;
                while (p + 8 <= data.Length) {
                    int len = (int)ReadBE(data, p);
                    string type = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                    int start = p + 8;
                    if (len < 0 || start + len > data.Length) {
                        return false;
                    }
                    if (type == "IHDR") {
                        w = (int)ReadBE(data, start);
                        h = (int)ReadBE(data, start + 4);
                        depth = data[start + 8];
                        colorType = data[start + 9];
                        interlace = data[start + 12];
                    } else if (type == "PLTE") {
                        palette = new byte[len];
                        Array.Copy(data, start, palette, 0, len);
                    } else if (type == "tRNS") {
                        trns = new byte[len];
                        Array.Copy(data, start, trns, 0, len);
                    } else if (type == "IDAT") {
                        idat.Write(data, start, len);
                    } else if (type == "IEND") {
                        break;
                    }
                    p = start + len + 4;
                }
                if (w <= 0 || h <= 0) {
                    return false;
                }
                int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 3 ? 1 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
                // Interlaced images and the other layouts not handled here still return true with
                // transparent black pixels, where the engine decodes them.
                if (channels == 0 || interlace != 0 || (depth != 8 && depth != 16 && !(depth < 8 && (colorType == 0 || colorType == 3)))) {
                    // unsupported layout: keep the size, leave the pixels blank
                    rgba = new byte[w * h * 4];
                    return true;
                }
                int bitsPerPixel = channels * depth;
                int stride = (w * bitsPerPixel + 7) / 8;
                int bpp = Math.Max(1, bitsPerPixel / 8);
                var raw = new byte[(stride + 1) * h];
                idat.Position = 0;
                using (var z = new ZLibStream(idat, CompressionMode.Decompress)) {
                    int read = 0;
                    while (read < raw.Length) {
                        int n = z.Read(raw, read, raw.Length - read);
                        if (n <= 0) {
                            break;
                        }
                        read += n;
                    }
                }
                var prev = new byte[stride];
                var cur = new byte[stride];
                rgba = new byte[w * h * 4];
                for (int row = 0; row < h; ++row) {
                    int f = raw[row * (stride + 1)];
                    Array.Copy(raw, row * (stride + 1) + 1, cur, 0, stride);
                    Unfilter(f, cur, prev, bpp);
                    int outRow = h - 1 - row;
                    for (int x = 0; x < w; ++x) {
                        int o = (outRow * w + x) * 4;
                        Pixel(cur, x, depth, colorType, channels, palette, trns, rgba, o);
                    }
                    var t = prev;
                    prev = cur;
                    cur = t;
                }
                return true;
            } catch (Exception) {
                return false;
            }
        }

        static void Pixel(byte[] line, int x, int depth, int colorType, int channels, byte[] palette, byte[] trns, byte[] rgba, int o)
        {
            if (depth < 8) {
                int bit = x * depth;
                int v = (line[bit / 8] >> (8 - depth - bit % 8)) & ((1 << depth) - 1);
                if (colorType == 3) {
                    Palette(v, palette, trns, rgba, o);
                } else {
                    byte g = (byte)(v * 255 / ((1 << depth) - 1));
                    rgba[o] = rgba[o + 1] = rgba[o + 2] = g;
                    rgba[o + 3] = 255;
                }
                return;
            }
            int step = depth / 8;
            int s = x * channels * step;
            byte c0 = line[s], c1 = channels > 1 ? line[s + step] : (byte)0, c2 = channels > 2 ? line[s + 2 * step] : (byte)0, c3 = channels > 3 ? line[s + 3 * step] : (byte)0;
            switch (colorType) {
                case 0: rgba[o] = rgba[o + 1] = rgba[o + 2] = c0; rgba[o + 3] = 255; break;
                case 2: rgba[o] = c0; rgba[o + 1] = c1; rgba[o + 2] = c2; rgba[o + 3] = 255; break;
                case 3: Palette(c0, palette, trns, rgba, o); break;
                case 4: rgba[o] = rgba[o + 1] = rgba[o + 2] = c0; rgba[o + 3] = c1; break;
                default: rgba[o] = c0; rgba[o + 1] = c1; rgba[o + 2] = c2; rgba[o + 3] = c3; break;
            }
        }

        static void Palette(int index, byte[] palette, byte[] trns, byte[] rgba, int o)
        {
            if (palette != null && index * 3 + 2 < palette.Length) {
                rgba[o] = palette[index * 3];
                rgba[o + 1] = palette[index * 3 + 1];
                rgba[o + 2] = palette[index * 3 + 2];
            }
            rgba[o + 3] = trns != null && index < trns.Length ? trns[index] : (byte)255;
        }

        static void Unfilter(int filter, byte[] cur, byte[] prev, int bpp)
        {
            for (int i = 0; i < cur.Length; ++i) {
                int a = i >= bpp ? cur[i - bpp] : 0;
                int b = prev[i];
                int c = i >= bpp ? prev[i - bpp] : 0;
                int add;
                switch (filter) {
                    case 1: add = a; break;
                    case 2: add = b; break;
                    case 3: add = (a + b) / 2; break;
                    case 4: {
                        int pp = a + b - c;
                        int pa = Math.Abs(pp - a), pb = Math.Abs(pp - b), pc = Math.Abs(pp - c);
                        add = pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                        break;
                    }
                    default: add = 0; break;
                }
                cur[i] = (byte)(cur[i] + add);
            }
        }

        public static bool TryReadJpegSize(byte[] data, out int w, out int h)
        {
            w = h = 0;
            if (data == null || data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) {
                return false;
            }
            int p = 2;
            while (p + 9 < data.Length) {
                if (data[p] != 0xFF) {
                    return false;
                }
                int marker = data[p + 1];
                int len = (data[p + 2] << 8) | data[p + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
                    h = (data[p + 5] << 8) | data[p + 6];
                    w = (data[p + 7] << 8) | data[p + 8];
                    return w > 0 && h > 0;
                }
                p += 2 + len;
            }
            return false;
        }

        static void Chunk(Stream s, string type, byte[] body)
        {
            var head = new byte[8];
            WriteBE(head, 0, (uint)body.Length);
            for (int i = 0; i < 4; ++i) {
                head[4 + i] = (byte)type[i];
            }
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = Crc(head, 4, 4, 0xFFFFFFFFu);
            crc = Crc(body, 0, body.Length, crc) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            WriteBE(tail, 0, crc);
            s.Write(tail, 0, 4);
        }

        static uint Crc(byte[] buf, int offset, int count, uint crc)
        {
            if (crcTable == null) {
                var table = new uint[256];
                for (uint n = 0; n < 256; ++n) {
                    uint c = n;
                    for (int k = 0; k < 8; ++k) {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                crcTable = table;
            }
            for (int i = offset; i < offset + count; ++i) {
                crc = crcTable[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        static void WriteBE(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24);
            b[o + 1] = (byte)(v >> 16);
            b[o + 2] = (byte)(v >> 8);
            b[o + 3] = (byte)v;
        }

        static uint ReadBE(byte[] b, int o)
        {
            return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);
        }
    }
}
