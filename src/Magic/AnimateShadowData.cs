/*
 * Asset whose shadowSpeed and HDR values AnimateShadowBasic reads every frame; globalShadowScale
 * applies only when SetMaterial rebuilds.
 */
using UnityEngine;

namespace Magic
{
    [CreateAssetMenu(menuName = "Magic/Art/Rendering/Aninmate Shadow Data", order = 1000)]
    public class AnimateShadowData : ScriptableObject
    {
        public float shadowSpeed = 1f;

        private void ResetShadow()
        {
            AnimateShadowBasic.singleton.SetMaterial();
        }

        public float HDRBias;
        public float HDR = 1f;
        public float globalShadowScale = 1f;
    }
}
