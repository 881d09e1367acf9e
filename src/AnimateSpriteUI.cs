/*
 * Plays AnimateSpriteBase frames on a UI Image while its GameObject is active. It resizes the
 * image to each sprite's native size and moves the RectTransform pivot to the sprite's own pivot.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Magic.Visual
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(RectTransform))]
    public class AnimateSpriteUI : AnimateSpriteBase
    {
        public Image image;
        public RectTransform rectTransf;

        public override void Start()
        {
            base.Start();

            if(image == null){ image = GetComponent<Image>(); }

            // We cannot change pivot with a spritemesh, so we disable it.
            image.useSpriteMesh = false;
        }

        public override bool IsRenderVisible()
        {
            // Active in the hierarchy is enough, so frames advance even when off-screen.
            return gameObject.activeInHierarchy;
        }

        public override void SetRendererSprite(Sprite sprite)
        {
            image.sprite = sprite;
        }

        public override void PostUpdate()
        {
            image.SetNativeSize(); // Must be called first
            var sizeDelta = rectTransf.sizeDelta;
            // SetNativeSize leaves sizeDelta as pixels over pixelsPerUnit; multiplying restores
            // pixel size, the units of sprite.pivot.
            sizeDelta *= image.pixelsPerUnit;

            var pivot = image.sprite.pivot;
            // A 64×32 sprite with pivot (32, 8) gives pivot (0.5, 0.25).
            var pivotLowered = new Vector2(pivot.x / sizeDelta.x, pivot.y / sizeDelta.y); //Pivot een pourcentage (entre 0 and 1)
            rectTransf.pivot = pivotLowered;
        }
    }
}
