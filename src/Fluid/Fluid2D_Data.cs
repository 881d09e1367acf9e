using UnityEngine;

namespace Magic.Visual.Fluid
{
    /// <summary>
    /// Settings asset of a Fluid2D: quality tier, helper camera masks, simulation sizes and speeds,
    /// and the shaders of each pass.
    /// </summary>
    [CreateAssetMenu(menuName = "Magic/Fluid/Fluid2D Data", order = 1000)]
    public class Fluid2D_Data : ScriptableObject
    {
        public enum eQuality
        {
            ultra,
            high,
            medium,
            low
        }

        [Header("Quality")]
        public eQuality quality = eQuality.high;
        // n gives a 2^(n+1) x 2^n grid, e.g. 7 gives 256x128.
        public int simulationRenderingResolution = 7;
        // Taken off the resolution at medium and low.
        public int simulationSubstract = 1;
        public int SolverIterations = 20;

        [Header("Cameras")]
        // Layer index of the screen quads; keep it out of the masks below.
        public int screenMask;
        public LayerMask colliderMask;
        public LayerMask texture_Blend_Mask = 1 << 13;
        public LayerMask texture_Add_Mask = 1 << 27;
        public LayerMask velocityMask = 1 << 26;
        public int rendererIDForAllCamera;
        public Color clearBlendCameraColor = new Color(0f, 0f, 0f, 0f);

        [Header("Placement")]
        public float simulationMargin = 1.2f;
        public float groundCameraTweaking;
        public float simulationDepth = 1f;
        public float nearColliderDepthOffset;
        public float farColliderDepthOffset;
        public float simulationZPos;
        public float simulationFrontZpos;

        [Header("Simulation")]
        public float simulationSpeed = 1f;
        public Texture velocityNoise;
        public float velocityNoiseIntensity;
        public float scrollNoiseSpeed = 1f;
        public float erasingPower = 1f;
        public Texture screenMaskTexture;

        [Header("Dye")]
        public float textureBlendRGBIntensity = 1f;
        public float textureAlphaIntensity = 1f;
        public float textureAlphaIntensityFront = 1f;
        public float textureAddRGBIntensity = 1f;
        public float dtFrontMul = 1f;
        public float frontRenderingAlpha = 1f;
        public Color fadingBlendColor = new Color(0f, 0f, 0f, 0f);
        public float fadingBlendSpeed = 1f;
        public Color fadingAddColor = new Color(0f, 0f, 0f, 0f);
        public float fadingAddSpeed = 1f;

        [Header("Shaders")]
        public Shader Rendering_Blend_Shader;
        public Shader Rendering_Add_Shader;
        public Shader AdvectShader;
        public Shader DivergenceShader;
        public Shader PressureSolveShader;
        public Shader PressureGradientSubstractShader;
        public Shader UpdateDyeShader;
        public Shader velocityClippingShader;
        public Shader AlphaClippingShader;
        public Shader Add2TexturesShader;
        public Shader Blend2TextureShader;
        public Shader RGBAOffsetScaleXYShader;
        public Shader clearShader;
        public Shader blurShader;
        public Shader AddVelocityNoiseShader;
    }
}
