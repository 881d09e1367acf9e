/*
 * Blends the base fog profile with every active ArtsettingZone on each Update and publishes the
 * result as global shader textures and floats, plus a copy into the shared global LUT. Slot START
 * of each two-slot array holds the running result and slot END the next one. Each zone blends
 * START toward its own profile into END, then SwapBuffer promotes END, so zones compose in list
 * order. BlendProperties creates the arrays and the base profile on demand, so it can run before
 * Start.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Magic;

namespace Magic.Visual
{
    [ExecuteInEditMode()]
    public class GlobalFogSetting : SingletonMagic<GlobalFogSetting>
    {
        /// <summary>
        /// Null until Initialize runs; without data it falls back to FogParams' default profile.
        /// </summary>
        private GlobalFogData baseFogData;
        
        private RenderTexture[] globalFog;
        private RenderTexture[] globalLighting;
        private RenderTexture[] globalLUT;
        private float[] globalFogScale;
        private float[] globalFogOffsetRatio;
        private float[] globalFogOffsetRatioTuning;

        static readonly int GlobalFogGradiant = Shader.PropertyToID(GLOBAL_FOG_GRADIANT_TEXTURENAME);
        static readonly int GlobalLightingGradiant = Shader.PropertyToID(GLOBAL_LIGHTING_GRADIANT_TEXTURENAME);

        static readonly int FogScale = Shader.PropertyToID("fogScale");
        static readonly int FogOffset = Shader.PropertyToID("FogOffset");

        const int START = 0;
        const int END = 1;
        const string GLOBAL_FOG_GRADIANT_TEXTURENAME = "_GlobalFogGradiant";
        const string GLOBAL_LIGHTING_GRADIANT_TEXTURENAME = "_GlobalLightingGradiant";

        public void Start()
        {
            NewBuffers();
        }

        public void Update()
        {
            BlendProperties();
        }

        void NewBuffers()
        {
            globalFogScale = new float[2];
            globalFogOffsetRatio = new float[2];
            globalFogOffsetRatioTuning = new float[2];
            globalFog = new RenderTexture[2];
            globalLighting = new RenderTexture[2];
            globalLUT = new RenderTexture[2];
        }

        public void Initialize(GlobalFogData data = null)
        {
            baseFogData = data == null ? FogParams.Instance.DefaultGlobalFogData : data;
        }
        public void BlendProperties()
        {
            if (globalFogScale == null)
            {
                NewBuffers();
            }

            if (baseFogData == null)
            {
                Initialize();
            }
            // START is reset from the base profile on every call, so blending never accumulates
            // across frames.
            globalFogScale[START] = baseFogData.fogScale;
            globalFogOffsetRatio[START] = baseFogData.fogOffsetRatio;
            globalFogOffsetRatioTuning[START] = baseFogData.fogOffsetRatioTuning;

            globalFog[START] = baseFogData.FogGradientRT;
            // An existing END texture has its GPU memory released, and the same object is
            // returned; otherwise a new 256x1 half-float texture is created.
            globalFog[END] = ValideRenderTexture(globalFog[END], GlobalFogData.GRADIENT_RESOLUTION, 1);

            globalLighting[START] = baseFogData.LightingGradientRT;
            globalLighting[END] = ValideRenderTexture(globalLighting[END], GlobalFogData.GRADIENT_RESOLUTION, 1);

            globalLUT[START] = baseFogData.LUT_RT;
            // The END LUT is created once, copied from the base LUT, and then reused.
            globalLUT[END] = ValideLUT_RenderTexture(globalLUT[END], baseFogData.LUT_RT);

            if (Zone<ArtsettingZone>.zones != null)
            {
                for (int i = 0; i < Zone<ArtsettingZone>.zones.Count; i++)
                {
                    // Zones at zero intensity are skipped and leave START unchanged.
                    if (Zone<ArtsettingZone>.zones[i].Intensity == 0)
                        continue;

                    var zone = Zone<ArtsettingZone>.zones[i];

                    if (zone.This.globalFogData == null)
                        continue;

                    // Example: base scale 0.002, zone scale 0.01 and intensity 0.5 give 0.006; a
                    // second zone at 0.02 and 0.5 then gives 0.013.
                    globalFogScale[END] = Mathf.Lerp(globalFogScale[START], zone.This.globalFogData.fogScale, zone.This.Intensity);
                    globalFogOffsetRatio[END] = Mathf.Lerp(globalFogOffsetRatio[START], zone.This.globalFogData.fogOffsetRatio, zone.Intensity);
                    globalFogOffsetRatioTuning[END] = Mathf.Lerp(globalFogOffsetRatioTuning[START], zone.This.globalFogData.fogOffsetRatioTuning, zone.Intensity);

                    // Each texture blend writes into END, using START as the base.
                    BlendGradient(globalLighting, zone.This.globalFogData.LightingGradientRT, zone.Intensity);
                    BlendGradient(globalFog, zone.This.globalFogData.FogGradientRT, zone.Intensity);
                    BlendGradient(globalLUT, zone.This.globalFogData.LUT_RT, zone.Intensity);
                    
                    // After the swap, START and END refer to the same textures, which
                    // BlendGradient's temporary copy allows for.
                    SwapBuffer();
                }
            }

            Shader.SetGlobalTexture(GlobalFogGradiant, globalFog[START]);
            Shader.SetGlobalTexture(GlobalLightingGradiant, globalLighting[START]);

            Shader.SetGlobalFloat(FogScale, globalFogScale[START]);
            // Example: a ratio of 0.3 with tuning 0.05 gives an offset of 0.25; results below 0
            // clamp to 0.
            Shader.SetGlobalFloat(FogOffset, Mathf.Clamp01(globalFogOffsetRatio[START] - globalFogOffsetRatioTuning[START]));

            // Copies the blended LUT into the shared GLOBAL_LUT that GlobalPostprocess assigns to
            // the ColorLookup overrides.
            Graphics.Blit(globalLUT[START], FogParams.Instance.GLOBAL_LUT);
        }

        private void BlendGradient(RenderTexture[] rt, RenderTexture toBlend, float blend)
        {
            // START may be the same texture as END, so it is first copied to a temporary to avoid
            // reading and writing one texture in a single operation.
            RenderTexture tempFogRT = RenderTexture.GetTemporary(rt[START].descriptor);
            Graphics.Blit(rt[START], tempFogRT);
            // The copy, the zone texture and the weight go to TextureForge.BlendTextures, with END
            // as the output.
            TextureForge.BlendTextures(tempFogRT, toBlend, blend, rt[END]);
            RenderTexture.ReleaseTemporary(tempFogRT);
        }

        private RenderTexture ValideLUT_RenderTexture(RenderTexture renderTexture, RenderTexture toCopy)
        {
            // Unlike ValideRenderTexture, an existing texture is returned untouched.
            if (renderTexture == null)
            {
                renderTexture = new RenderTexture(FogParams.Instance.GLOBAL_LUT.descriptor)
                {
                    name = "Lut_RT",
                };
                renderTexture.Create();

                Graphics.Blit(toCopy, renderTexture);
            }
            return renderTexture;
        }

        private RenderTexture ValideRenderTexture(RenderTexture renderTexture, int res_X, int res_Y, RenderTexture toCopy = null)
        {
            // An existing texture is released and returned at its current size; res_X, res_Y and
            // toCopy only apply to a newly created one.
            if (renderTexture != null)
                renderTexture.Release();

            if (renderTexture == null)
            {
                renderTexture = new RenderTexture(res_X, res_Y, 0, RenderTextureFormat.ARGBHalf)
                {
                    name = "FogLightRT",
                };
                renderTexture.Create();
                if (toCopy != null)
                {
                    Graphics.Blit(toCopy, renderTexture);
                }
            }
            return renderTexture;
        }

        void SwapBuffer()
        {
            globalFogScale[START] = globalFogScale[END];
            globalFogOffsetRatio[START] = globalFogOffsetRatio[END];
            globalFogOffsetRatioTuning[START] = globalFogOffsetRatioTuning[END];

            globalLighting[START] = globalLighting[END];
            globalFog[START] = globalFog[END];
            globalLUT[START] = globalLUT[END];
        }
    }
}
