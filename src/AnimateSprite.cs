/*
 * Plays AnimateSpriteBase frames on a SpriteRenderer, advancing only while that renderer is seen
 * by a camera. It can also nudge its local Z by a tiny random amount at start.
 */
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class AnimateSprite : AnimateSpriteBase
    {
        public SpriteRenderer spriteRenderer;
        // Optimization
        public bool flickerAttenuation;

        public override void Start()
        {
            base.Start();

            // The base calls Start again from OnEnable, so each enable adds another random Z
            // nudge.
            if (!flickerAttenuation) { return; }

            var trans = transform;
            var localPos = trans.localPosition;
            trans.localPosition = new Vector3(localPos.x, localPos.y, localPos.z + float.Epsilon * ((Random.value * 20) - 10));
        }

        public override bool IsRenderVisible()
        {
            return spriteRenderer && spriteRenderer.isVisible;
        }

        public override void SetRendererSprite(Sprite sprite)
        {
            if(spriteRenderer == null) { return; }
            spriteRenderer.sprite = sprite;
        }
    }
}
