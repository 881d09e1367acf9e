// Part of the plain Unity stand-in: stands in for UnityEngine.UI's Graphic, MaskableGraphic and Image.
using UnityEngine;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public RectTransform rectTransform => transform as RectTransform ?? GetComponent<RectTransform>();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        // A canvas's reference pixels per unit (there is no Canvas here, so Unity's default).
        const float ReferencePixelsPerUnit = 100f;

        [SerializeField] Sprite m_Sprite;
        public bool useSpriteMesh;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }

        public float pixelsPerUnit => (m_Sprite != null ? m_Sprite.pixelsPerUnit : 100f) / ReferencePixelsPerUnit;

        // Sizes the RectTransform to the sprite's rect in canvas units: rect size * 100 / sprite ppu.
        public void SetNativeSize()
        {
            if (m_Sprite == null) return;
            float ppu = pixelsPerUnit;
            var rect = m_Sprite.rect;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(rect.width / ppu, rect.height / ppu);
        }
    }
}
