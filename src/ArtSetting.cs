/*
 * Holds one object's visual overrides (exposure, LUT, sky colour, animated shadow, blur, camera
 * shake), each group gated by its enable flag, plus a blend curve, duration and priority. The
 * shadow gradient is turned on demand into a 1D texture and then a render texture. Both are sized
 * from ArtSettingManager.singleton.ShadowRampRt, so that manager must exist when they are first
 * read. OnDestroy frees whatever was created. Reset seeds the LUT, gradient and fog depth from the
 * manager's default setting.
 */
using Magic.Helpers;
using Magic.Visual;
using UnityEngine;

[RequireComponent(typeof(FogSetting))]
[ExecuteInEditMode]
public class ArtSetting : MonoBehaviour
{
    [HideInInspector] public bool callUpdate = true;

    public bool enableExposure;

    [ShowOnCondition("enableExposure", false)]
    public float exposure = 1f;

    [Space]
    public bool enableLUT;
    [ShowOnCondition("enableLUT", false)]
    public Texture2D lutTexture;

    [Space]
    public bool enableSkybox;
    [ShowOnCondition("enableSkybox", false)]
    public Color skyColor;

    [Space]
    public bool enableShadow;
    [ShowOnCondition("enableShadow", false)]
    public float shadowIntensity = 2f;
    [ShowOnCondition("enableShadow", false)]
    public float shadowIntensityOffset;
    [ShowOnCondition("enableShadow", false)]
    public Gradient shadowGradient;
    [ShowOnCondition("enableShadow", false)]
    public Vector2 scrollShadowSpeed;


    [Space]
    public bool enableBlur;
    [ShowOnCondition("enableBlur", false)]
    public bool blurAll;
    [ShowOnCondition("enableBlur", false)]
    public float blurMultiplier = 1;

    [Header("Camera Shake")]
    public bool enableCameraShake;
    [ShowOnCondition("enableCameraShake", false)]
    public BrownianMotion.PositionMoveParams positionMoveParams;
    [ShowOnCondition("enableCameraShake", false)]
    public BrownianMotion.RotationMoveParams rotationMoveParams;
    

    [Space]
    [Header("Advanced")]
    public AnimationCurve blendCurve;
    public float duration;
    public int priority;

    /// <summary>
    /// Cached on first read; later changes to any enable flag do not update it.
    /// </summary>
    public bool isFullSetting => _isFullSetting ?? (_isFullSetting = enableExposure && enableLUT && enableSkybox && enableShadow && enableBlur).Value;

    private bool? _isFullSetting;

    private Texture2D _shadowGradientTexture2D;
    /// <summary>
    /// Built once at the manager ramp's width and kept, so later edits to shadowGradient are not
    /// reflected.
    /// </summary>
    public Texture2D shadowGradientTexture2D => _shadowGradientTexture2D ? _shadowGradientTexture2D : (_shadowGradientTexture2D = TextureForge.GetTexture1DFromGradient(shadowGradient, ArtSettingManager.singleton.ShadowRampRt.width));

    private RenderTexture _shadowRampRt;
    public RenderTexture shadowGradRt
    {
        get
        {
            if (!_shadowRampRt)
            {
                // Same descriptor as the manager's ramp, so it can stand in for it; the blit
                // copies the gradient texture in.
                _shadowRampRt = new RenderTexture(ArtSettingManager.singleton.ShadowRampRt.descriptor);
                Graphics.Blit(shadowGradientTexture2D, _shadowRampRt);
            }

            return _shadowRampRt;
        }
    }

    public float LastBlend { get; set; }

    private FogSetting _fogSetting;
    public FogSetting fogSetting => _fogSetting ? _fogSetting : (_fogSetting = GetComponent<FogSetting>());

    private void Start()
    {
        UpdateBlurParams();
    }

    private void OnDestroy()
    {
        if (_shadowRampRt) DestroyImmediate(_shadowRampRt);
        if (_shadowGradientTexture2D) DestroyImmediate(_shadowGradientTexture2D);
    }

    private void Reset()
    {
        var gOb = gameObject;
        gOb.layer = 11;
        // Assigning a tag that is not defined in the project's tag list throws in Unity.
        gOb.tag = "ArtSetting";

        lutTexture = ArtSettingManager.singleton._artsettingDefault.lutTexture;
        shadowGradient = ArtSettingManager.singleton._artsettingDefault.shadowGradient;
        // RequireComponent guarantees a FogSetting on this object, so the lookup finds one.
        this.fogSetting.fogZ = ArtSettingManager.singleton._artsettingDefault.fogSetting.fogZ;
    }

    private void UpdateBlurParams()
    {
        // Runs only at Start. Example: 3 becomes 1 and 0 becomes 0.1.
        blurMultiplier = Mathf.Clamp(blurMultiplier, 0.1f, 1f);
    }
}
