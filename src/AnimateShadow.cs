/*
 * Renders an animated, distorted shadow pattern into ArtSettingManager.singleton.ShadowRt after
 * the attached camera renders. Initialize caches the shader property ids and creates the material;
 * only it sets those ids, so it must run before UpdateParametes binds textures by id.
 * UpdateParametes stores the animation values and binds the ramp, shadow and flow-map textures.
 * Each OnPostRender then derives two half-cycle-offset distortion values, a crossfade weight and
 * an accumulated scroll offset, and blits the material into the shared target. Until Initialize
 * has run, OnPostRender does nothing.
 */
using Magic;
using Magic.Visual;
using UnityEngine;
using UnityEngine.Rendering;


[ExecuteInEditMode]
public class AnimateShadow : MonoBehaviour
{
    private bool isInit = false;
    public Material shadowMat;
    public Texture shadowTexture;
    public Texture shadowFlowMap;
    private float shadowSpeed;
    private float shadowDistorsion;
    private float shadowIntensity;
    private float shadowIntensityOffset;
    private float shadowScrollSpeedX;
    private float shadowScrollSpeedY;
    private Vector2 scrollPosition;

    private bool useUnscaledTime;
    public bool UseUnscaledTime { get => useUnscaledTime; set => useUnscaledTime = value; }

    private int idDistorsionA;
    private int idDistorsionB;
    private int idAlphaAB;
    private int idShadowIntensity;
    private int idShadowIntensityOffset;
    private int idScrollSpeedX;
    private int idScrollSpeedY;
    private int idTextureA;
    private int idTextureB;
    private int idUVDistorsion;
    private int idColorRamp;

    public void Initialize()
    {
        idDistorsionA = Shader.PropertyToID("_DistorsionA");
        idDistorsionB = Shader.PropertyToID("_DistorsionB");
        idAlphaAB = Shader.PropertyToID("_AlphaAB");
        idShadowIntensity = Shader.PropertyToID("_ShadowIntensity");
        idShadowIntensityOffset = Shader.PropertyToID("_ShadowIntensityOffset");
        idScrollSpeedX = Shader.PropertyToID("_ScrollSpeedX");
        idScrollSpeedY = Shader.PropertyToID("_ScrollSpeedY");
        idTextureA = Shader.PropertyToID("_TextureA");
        idTextureB = Shader.PropertyToID("_TextureB");
        idUVDistorsion = Shader.PropertyToID("_UVDistorsion");
        idColorRamp = Shader.PropertyToID("_ColorRamp");

        SetMaterial();
        isInit = true;
    }

    public void UpdateParametes(float shadowSpeed, float shadowDistorsion, float shadowIntensity, float shadowIntensityOffset, 
        float shadowScrollSpeedX, float shadowScrollSpeedY, float shadowScale)
    {
        SetMaterial();
        this.shadowSpeed = shadowSpeed;
        this.shadowDistorsion = shadowDistorsion;
        this.shadowIntensity = shadowIntensity;
        this.shadowIntensityOffset = shadowIntensityOffset;
        this.shadowScrollSpeedX = shadowScrollSpeedX;
        this.shadowScrollSpeedY = shadowScrollSpeedY;
        // Global, so every shader reading _ShadowScale sees it, not only this material.
        Shader.SetGlobalFloat("_ShadowScale", shadowScale);
        shadowMat.SetTexture(idColorRamp, ArtSettingManager.singleton.ShadowRampRt);
        shadowMat.SetTexture(idTextureA, shadowTexture);
        // Both layers sample the same texture; they differ only by the phase of their distortion
        // values.
        shadowMat.SetTexture(idTextureB, shadowTexture);
        shadowMat.SetTexture(idUVDistorsion, shadowFlowMap);
    }

    private void SetMaterial()
    {
        // Keeps an existing or inspector-assigned material; a new one is built only when none is
        // set.
        if (!shadowMat)
        {
            shadowMat = new Material(AnimateShadowSetting.Instance.shadowRenderingShader);
        }
    }



    private void OnPostRender()
    {
        if (!isInit || !shadowMat)
        {
            return;
        }

        // Phase in [0,1). Example: 12.5 s of real time at speed 1 gives 1.25 % 1 = 0.25. Real time
        // is used, so time scale and pausing do not slow it.
        var t = Time.realtimeSinceStartup * shadowSpeed * 0.1f % 1f;
        shadowMat.SetFloat(idDistorsionA, t * shadowDistorsion);
        // Layer B runs half a cycle behind A, so at t = 0.25 B gets 0.75 × distortion, and the two
        // layers wrap back to zero at different moments.
        shadowMat.SetFloat(idDistorsionB, (t + 0.5f) % 1f * shadowDistorsion);
        // Triangle wave: 1 at t = 0, 0 at t = 0.5, back to 1 as t nears 1. At t = 0.25 it is 0.5.
        // The extremes fall where A (t = 0) and B (t = 0.5) wrap.
        var alphaAB = t < 0.5f ? Mathf.Lerp(1f, 0f, t * 2f) : Mathf.Lerp(0f, 1f, (t - 0.5f) * 2f);
        shadowMat.SetFloat(idAlphaAB, alphaAB);

        shadowMat.SetFloat(idShadowIntensity, shadowIntensity);
        shadowMat.SetFloat(idShadowIntensityOffset, shadowIntensityOffset);

        // Scroll accumulates frame deltas instead of being computed from absolute time, so
        // changing the speed does not make the pattern jump. Example: speed 0.5 at 60 fps adds
        // about 0.0083 per frame.
        scrollPosition = new Vector2(shadowScrollSpeedX * (UseUnscaledTime? Time.unscaledDeltaTime: Time.deltaTime) + scrollPosition.x, shadowScrollSpeedY * (UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) + scrollPosition.y);

        shadowMat.SetFloat(idScrollSpeedX, scrollPosition.x);
        shadowMat.SetFloat(idScrollSpeedY, scrollPosition.y);

        ArtSettingManager.singleton.ShadowRt.MarkRestoreExpected();
        // A null source means the material's shader alone produces the output over the full
        // target.
        Graphics.Blit(null, ArtSettingManager.singleton.ShadowRt, shadowMat);
    }
}
