/*
 * Singleton settings asset providing AnimateShadow's material shader and AnimateShadowBasic's
 * fallback shadow data.
 */
using UnityEngine;

namespace Magic
{
    [CreateAssetMenu(menuName = "Magic/Setting/Animate Shadow", order = 1000)]
    public class AnimateShadowSetting : SingletonScriptableObject<AnimateShadowSetting>
    {
        public Shader shadowRenderingShader;
        public AnimateShadowData defaultAnimateShadowData;
    }
}
