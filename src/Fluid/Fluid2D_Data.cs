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
        public eQuality quality;
        // n gives a 2^(n+1) x 2^n grid, e.g. 7 gives 256x128.
        public int simulationRenderingResolution;
        // Taken off the resolution at medium and low.
        public int simulationSubstract;
        public int SolverIterations;

        [Header("Cameras")]
        // Layer index of the screen quads; keep it out of the masks below.
        public int screenMask;
        public LayerMask colliderMask;
        public LayerMask texture_Blend_Mask;
        public LayerMask texture_Add_Mask;
        public LayerMask velocityMask;
        public int rendererIDForAllCamera;
        public Color clearBlendCameraColor;

        [Header("Placement")]
        public float simulationMargin;
        public float groundCameraTweaking;
        public float simulationDepth;
        public float nearColliderDepthOffset;
        public float farColliderDepthOffset;
        public float simulationZPos;
        public float simulationFrontZpos;

        [Header("Simulation")]
        public float simulationSpeed;
        public Texture velocityNoise;
        public float velocityNoiseIntensity;
        public float scrollNoiseSpeed;
        public float erasingPower;
        public Texture screenMaskTexture;

        [Header("Dye")]
        public float textureBlendRGBIntensity;
        public float textureAlphaIntensity;
        public float textureAlphaIntensityFront;
        public float textureAddRGBIntensity;
        public float dtFrontMul;
        public float frontRenderingAlpha;
        public Color fadingBlendColor;
        public float fadingBlendSpeed;
        public Color fadingAddColor;
        public float fadingAddSpeed;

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
