/*
 * Shared fog asset: ramp textures that size gradients, the fallback fog profile, and the global
 * LUT target that blended LUTs are copied into.
 */
using UnityEngine;

namespace Magic.Visual
{
    [CreateAssetMenu(menuName = "Magic/Setting/Fog Setting", order = 1000)]
    public class FogParams : SingletonScriptableObject<FogParams>
    {
        public RenderTexture fogRampRt;
        public RenderTexture lightingRampRt;
        public GlobalFogData DefaultGlobalFogData;

        public RenderTexture GLOBAL_LUT;
    }
}
