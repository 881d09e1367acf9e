/*
 * Links the global Volume's ColorLookup overrides to the shared fog LUT. Compare reports whether
 * any ColorLookup in the profile already uses a given texture. AssignGlobalLut points every
 * ColorLookup at FogParams' GLOBAL_LUT, and its flag becomes the parameter's override state.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Magic.Visual
{
    [ExecuteInEditMode()]
    public class GlobalPostprocess : SingletonMagic<GlobalPostprocess>
    {
        public Volume globalVolume;
        public RenderTexture GlobalLUT;
        public bool Compare(RenderTexture renderTexture)
        {
            for (int i = 0; i < globalVolume.profile.components.Count; i++)
            {
                var comp = globalVolume.profile.components[i] as ColorLookup;
                if (comp != null && comp.texture.value == renderTexture)
                {
                    return true;
                }
            }
            return false;
        }
        public void AssignGlobalLut(bool initial)
        {
            for (int i = 0; i < globalVolume.profile.components.Count; i++)
            {
                var comp = globalVolume.profile.components[i] as ColorLookup;
                if (comp != null)
                {
                    // Replaces the whole parameter object rather than only setting its value.
                    comp.texture = new TextureParameter(FogParams.Instance.GLOBAL_LUT, initial);
                }
            }
        }
    }
}
