// Part of the plain Unity stand-in: stands in for UnityEngine.RenderTexture, its descriptor and format enums (no pixels).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0, ARGBHalf = 2, Default = 7,
        DefaultHDR = 9, ARGBFloat = 11, RHalf = 15
    }

    public enum RenderTextureReadWrite { Default = 0 }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat = RenderTextureFormat.Default, int depthBufferBits = 0)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            msaaSamples = 1;
        }

        public int width { get; set; }
        public int height { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
        public int msaaSamples { get; set; }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_FreeTemporaries = new List<RenderTexture>();
        static int s_TemporaryCount;

        bool _created, _temporary;
        RenderTextureFormat _format = RenderTextureFormat.ARGB32;

        internal RenderTexture() { wrapMode = TextureWrapMode.Clamp; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this()
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public RenderTexture(RenderTextureDescriptor desc) : this() { descriptor = desc; }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public int antiAliasing { get; set; } = 1;

        // Default formats resolve to what they stand for on a desktop GPU, as Unity reports them.
        public RenderTextureFormat format
        {
            get => _format;
            set => _format = Resolve(value);
        }

        static RenderTextureFormat Resolve(RenderTextureFormat f) =>
            f == RenderTextureFormat.Default ? RenderTextureFormat.ARGB32 : f == RenderTextureFormat.DefaultHDR ? RenderTextureFormat.ARGBHalf : f;

        public RenderTextureDescriptor descriptor
        {
            get => new RenderTextureDescriptor(width, height, format, depth) { msaaSamples = antiAliasing };
            set
            {
                width = value.width;
                height = value.height;
                format = value.colorFormat;
                depth = value.depthBufferBits;
                antiAliasing = value.msaaSamples < 1 ? 1 : value.msaaSamples;
            }
        }

        /// <summary>
        /// Create only sets a flag and always reports success; Unity allocates the texture on the
        /// GPU and returns false when that fails.
        /// </summary>
        public bool Create() { _created = true; return true; }
        public void Release() { _created = false; }
        public bool IsCreated() => _created;
        public void MarkRestoreExpected() { }

        public void SetGlobalShaderProperty(string propertyName) => Shader.SetGlobalTexture(propertyName, this);

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0,
            RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default,
            int antiAliasing = 1) =>
            GetTemporary(new RenderTextureDescriptor(width, height, format, depthBuffer) { msaaSamples = antiAliasing });

        // Released temporaries are pooled and handed out again for an equal descriptor, as Unity does.
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc)
        {
            desc.colorFormat = Resolve(desc.colorFormat);
            if (desc.msaaSamples < 1) desc.msaaSamples = 1;
            s_FreeTemporaries.RemoveAll(t => t == null);
            var rt = s_FreeTemporaries.Find(t => Same(t.descriptor, desc));
            if (rt != null)
                s_FreeTemporaries.Remove(rt);
            else
                rt = new RenderTexture(desc) { _temporary = true, name = "TempBuffer " + ++s_TemporaryCount + " " + desc.width + "x" + desc.height };
            rt.Create();
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || !temp._temporary || s_FreeTemporaries.Contains(temp)) return;
            // Pooled temporaries stay here until ResetStatics; Unity frees the ones left unused
            // for a few frames.
            s_FreeTemporaries.Add(temp);
        }

        static bool Same(RenderTextureDescriptor a, RenderTextureDescriptor b) =>
            a.width == b.width && a.height == b.height && a.colorFormat == b.colorFormat &&
            a.depthBufferBits == b.depthBufferBits && a.msaaSamples == b.msaaSamples;

        internal static void ResetStatics()
        {
            s_FreeTemporaries.Clear();
            s_TemporaryCount = 0;
            active = null;
        }
    }
}
