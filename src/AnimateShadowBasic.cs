/*
 * Singleton that, each LateUpdate, renders a scrolling shadow pattern into a 256×256
 * single-channel half-float texture published as _GlobalShadowTexture. SetMaterial rebuilds both
 * that texture and the material, then republishes the global texture and scale from the current
 * data. It runs from Awake and from SetShadow, which OnEnable calls. When no data is assigned, the
 * default from AnimateShadowSetting is used. LateUpdate pushes the speed-driven UV offset and the
 * HDR values each frame, because those can change without a rebuild.
 */
using UnityEngine;
using Magic;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class AnimateShadowBasic : SingletonMagic<AnimateShadowBasic>
{
    private static readonly int idUVOffset = Shader.PropertyToID("_UVOffset");
    private static readonly int idMainTex = Shader.PropertyToID("_MainTex");
    private static readonly int idDistorsionTex = Shader.PropertyToID("_DistorsionTex");
    private static readonly int idShadowHDR = Shader.PropertyToID("ShadowHDR");
    private static readonly int idShadowHDRBias = Shader.PropertyToID("ShadowHDRBias");

    private static readonly int idGlobalShadowTexture = Shader.PropertyToID("_GlobalShadowTexture");
    private static readonly int idGlobalShadowScale = Shader.PropertyToID("GlobalShadowScale");


    public Texture shadowTexture;
    public Texture distorsionTexture;
    public Shader shadowRenderingBasicShader;
    private Material shadowMat;

    private RenderTexture globalShadowRT;

    public AnimateShadowData data;

    private float currentUVOffset;

    private static RenderTextureFormat RtFormatFloat => RenderTextureFormat.RHalf;


    public override void Awake()
    {
        base.Awake();
        SetMaterial();
    }

    public void OnEnable()
    {
        // Awake has already called SetMaterial, so the first activation builds the resources
        // twice.
        SetShadow(data == null ? AnimateShadowSetting.Instance.defaultAnimateShadowData : data);
    }

    public void SetShadow(AnimateShadowData setData)
    {
        data = setData;
        SetMaterial();
    }

    public void SetMaterial()
    {
        if (data == null)
        {
            data = AnimateShadowSetting.Instance.defaultAnimateShadowData;
        }

        if (globalShadowRT)
        {
            // Freeing the previous texture before replacing it stops repeated SetShadow calls from
            // piling up GPU textures.
            globalShadowRT.Release();
            DestroyImmediate(globalShadowRT);
        }

        // Repeat wrapping lets shaders tile the pattern; RHalf stores a single half-precision
        // channel.
        globalShadowRT = new RenderTexture(256, 256, 0, RtFormatFloat)
        {
            wrapMode = TextureWrapMode.Repeat, name = "globalShadowTexture"
        };
        globalShadowRT.Create();
        globalShadowRT.MarkRestoreExpected();


        // Must be rebound after every rebuild, because the global still points at the texture
        // destroyed above.
        Shader.SetGlobalTexture(idGlobalShadowTexture, globalShadowRT);
        Shader.SetGlobalFloat(idGlobalShadowScale, data.globalShadowScale);

        if (shadowMat != null)
        {
            DestroyImmediate(shadowMat);
        }

        shadowMat = new Material(shadowRenderingBasicShader);
        shadowMat.SetTexture(idMainTex, shadowTexture);
        shadowMat.SetTexture(idDistorsionTex, distorsionTexture);
    }

    public void LateUpdate()
    {
        // Offset in [0,1), from real time. Example: speed 0.2 at 7 s gives 1.4 % 1 = 0.4.
        currentUVOffset = Time.realtimeSinceStartup * data.shadowSpeed % 1f;
        shadowMat.SetFloat(idUVOffset, currentUVOffset);

        shadowMat.SetFloat(idShadowHDR, data.HDR);
        shadowMat.SetFloat(idShadowHDRBias, data.HDRBias);

        RenderGlobalShadowTexture();
    }

    private void OnDestroy()
    {
        DestroyImmediate(globalShadowRT);
        DestroyImmediate(shadowMat);
    }

    void RenderGlobalShadowTexture()
    {
        globalShadowRT.MarkRestoreExpected();
        Graphics.Blit(null, globalShadowRT, shadowMat);
    }
}
