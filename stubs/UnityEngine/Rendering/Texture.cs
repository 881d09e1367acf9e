// Part of the plain Unity stand-in: stands in for UnityEngine.Texture, Texture2D and their enums.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A CPU-only texture: Texture2D sizes its Color array to width × height on use, maps reads
    /// through wrapMode and rounds writes to the format's precision.
    /// </summary>
    public enum FilterMode { Bilinear = 1 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat
    {
        RGB24 = 3, RGBA32 = 4, ARGB32 = 5,
        BGRA32 = 14, RGBAHalf = 17, RGBAFloat = 20
    }

    // Width and height are settable here so that placeholder texture assets can carry their sizes.
    public class Texture : Object
    {
        int _width, _height;

        internal Texture() { }

        public virtual int width { get => _width; set => _width = value; }
        public virtual int height { get => _height; set => _height = value; }
        public Vector2 texelSize => new Vector2(1f / width, 1f / height);
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    // Holds its pixels (CPU side, as a readable texture does); 8-bit and half formats store the precision they keep.
    public sealed class Texture2D : Texture
    {
        Color[] _pixels;

        internal Texture2D() : this(0, 0) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored here; Unity builds mip levels when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        internal override Object Copy()
        {
            var copy = (Texture2D)base.Copy();
            copy._pixels = (Color[])_pixels?.Clone();
            return copy;
        }

        Color[] Pixels
        {
            get
            {
                var n = Math.Max(0, width) * Math.Max(0, height);
                if (_pixels == null || _pixels.Length != n) _pixels = new Color[n];
                return _pixels;
            }
        }

        public Color GetPixel(int x, int y)
        {
            var p = Pixels;
            return p.Length > 0 ? p[Index(x, y)] : new Color(0f, 0f, 0f, 0f);
        }

        // Fills from the first pixel (row by row from the bottom); a shorter array leaves the rest as it was.
        public void SetPixels(Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            var p = Pixels;
            for (var i = 0; i < p.Length && i < colors.Length; i++) p[i] = Store(colors[i]);
        }

        /// <summary>
        /// Empty here, unlike Unity, which uploads the pixels to the GPU and, with
        /// makeNoLongerReadable, frees the CPU copy.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        int Index(int x, int y) => Wrap(y, height) * width + Wrap(x, width);

        int Wrap(int c, int size)
        {
            switch (wrapMode)
            {
                case TextureWrapMode.Repeat:
                    return (c % size + size) % size;
                case TextureWrapMode.Mirror:
                    var m = (c % (2 * size) + 2 * size) % (2 * size);
                    return m < size ? m : 2 * size - 1 - m;
                case TextureWrapMode.MirrorOnce:
                    return Math.Min(c < 0 ? -c - 1 : c, size - 1);
                default:
                    return Math.Min(Math.Max(c, 0), size - 1);
            }
        }

        Color Store(Color c)
        {
            switch (format)
            {
                case TextureFormat.RGBA32: case TextureFormat.ARGB32: case TextureFormat.BGRA32:
                    return new Color(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
                case TextureFormat.RGB24:
                    return new Color(Byte(c.r), Byte(c.g), Byte(c.b), 1f);
                case TextureFormat.RGBAHalf:
                    return new Color((float)(Half)c.r, (float)(Half)c.g, (float)(Half)c.b, (float)(Half)c.a);
                default:
                    return c;
            }
        }

        static float Byte(float v) => (float)Math.Round(Math.Min(Math.Max(v, 0f), 1f) * 255f, MidpointRounding.AwayFromZero) / 255f;
    }
}
