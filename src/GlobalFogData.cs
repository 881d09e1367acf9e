/*
 * Fog profile asset: fog and lighting gradients over Z, a colour LUT and scalar fog parameters.
 * Its GPU forms are built lazily and cached. Each gradient is baked into a 256x1 half-float render
 * texture, and the LUT is copied into a texture shaped like the global LUT, falling back to the
 * default profile's LUT. GlobalFogSetting reads these forms when it blends profiles.
 */
using UnityEngine;
using System;

namespace Magic.Visual
{
    [CreateAssetMenu(menuName = "Magic/Art/Rendering/Global Fog Data", order = 1000)]
    public class GlobalFogData : ScriptableObject
    {
        public const int GRADIENT_RESOLUTION = 256;
        public const int LUT_RESOLUTION_X = 1024;
        public const int LUT_RESOLUTION_Y = 32;

        public Texture2D LUT;

        /// <summary>
        /// HDR gradients, so colour values above 1 carry into the half-float textures.
        /// </summary>
        [GradientUsage(true)]
        public Gradient fogZ;
        [GradientUsage(true)]
        public Gradient lightingZ;

        [Range(1e-05f, 0.1f)]
        public float fogScale = 0.002f;
        [Range(0f, 1f)]
        public float fogOffsetRatio = 0f;
        [Range(-0.05f, 0.05f)]
        public float fogOffsetRatioTuning = 0f;

        private RenderTexture lut_RT;
        private RenderTexture fogGradientRT;
        private RenderTexture lightingGradientRT;

        /// <summary>
        /// NonSerialized, so the flag is never saved with the asset.
        /// </summary>
        [NonSerialized]
        public bool needEditorUpdate = false;

        public RenderTexture FogGradientRT
        {
            get
            {
                // Baked once and cached; this getter does not pick up later edits to fogZ.
                if (fogGradientRT == null)
                {
                    fogGradientRT = GetGradientRenderTexture(fogZ);
                }
                return fogGradientRT;
            }
        }
        public RenderTexture LightingGradientRT
        {
            get
            {
                if (lightingGradientRT == null)
                {
                    lightingGradientRT = GetGradientRenderTexture(lightingZ);
                }
                return lightingGradientRT;
            }
        }
        public RenderTexture LUT_RT
        {
            get
            {
                if (lut_RT == null)
                {
                    if (LUT == null)
                    {
                        // Writes the default LUT into this asset's field, so the fallback persists
                        // after the first read.
                        LUT = FogParams.Instance.DefaultGlobalFogData.LUT;
                    }
                    lut_RT = UpdateGlobalLUT(LUT);
                }
                return lut_RT;
            }
        }

        private RenderTexture GetGradientRenderTexture(Gradient gradient)
        {
            Texture2D gradientTexture = TextureForge.GetTexture1DFromGradient(gradient, GRADIENT_RESOLUTION);
            RenderTexture renderTexture = new RenderTexture(GRADIENT_RESOLUTION, 1, 0, RenderTextureFormat.ARGBHalf)
            {
                name = "FogLightRT",
            };
            renderTexture.Create();
            Graphics.Blit(gradientTexture, renderTexture);
            return renderTexture;
        }

        public static RenderTexture UpdateGlobalLUT(Texture2D lut)
        {
            // Matches GLOBAL_LUT's descriptor so the result can be blended against and blitted
            // into the global LUT; each call allocates a new texture.
            RenderTexture newLut = new RenderTexture(FogParams.Instance.GLOBAL_LUT.descriptor)
            {
                name = "LUT_Local"
            };
            newLut.Create();

            Graphics.Blit(lut, newLut);

            return newLut;
        }
    }
}
