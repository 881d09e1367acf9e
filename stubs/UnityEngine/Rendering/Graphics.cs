// Part of the plain Unity stand-in: stands in for UnityEngine.Graphics, GL, RenderSettings and DynamicGI (no drawing).
namespace UnityEngine
{
    // Blits run no shader. As in Unity, a blit hands a non-null source to the material as _MainTex,
    // and the destination becomes the active render target.
    public static class Graphics
    {
        static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        public static void Blit(Texture source, RenderTexture dest) => SetRenderTarget(dest);

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
            if (source != null && mat != null) mat.SetTexture(MainTexId, source);
            SetRenderTarget(dest);
        }

        public static void BlitMultiTap(Texture source, RenderTexture dest, Material mat, params Vector2[] offsets) =>
            Blit(source, dest, mat);

        public static void SetRenderTarget(RenderTexture rt)
        {
            if (rt != null && !rt.IsCreated()) rt.Create();
            RenderTexture.active = rt;
        }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static bool fog { get; set; }
    }

    public static class DynamicGI
    {
        public static void UpdateEnvironment() { }
    }

    // For the stand-in host: clears the rendering statics (global shader values, found shaders, the
    // temporary pool, the active target, render settings) between runs. Property ids stay stable.
    internal static class RenderingState
    {
        internal static void Reset()
        {
            Shader.ResetGlobals();
            RenderTexture.ResetStatics();
            RenderSettings.skybox = null;
            RenderSettings.fog = false;
        }
    }
}
