/*
 * Holds default values and curves, and the frieze and smooth poly builders read its color, size,
 * offset and profile defaults through the singleton Instance.
 */
using UnityEngine;

namespace Magic.Visual {
    [CreateAssetMenu(menuName = "Magic/Setting/Frieze Setting", order = 1000)]
    public class FriezeSetting : SingletonScriptableObject<FriezeSetting> {
        [Header("Default")]
        public Color defaultColorPoint;
        public float defaultSizePoint;
        public float defaultOffsetPoint;
        public AnimationCurve defaultFriezeAlpha;
        public AnimationCurve defaultFriezeProfil;
    }
}
