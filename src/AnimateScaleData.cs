/*
 * Settings asset for AnimateScale: play once or loop, random start, X and Y curves, homothetic (X
 * curve on both axes), amplitude and speed.
 */
using UnityEngine;

namespace Magic.Visual
{
    [CreateAssetMenu(menuName = "Magic/Art/Animation/Animate Scale", order = 1000)]
    public class AnimateScaleData : ScriptableObject
    {
        public bool once;
        public bool randomizeStart;
                        
        public AnimationCurve x;
        public AnimationCurve y;
        public bool homothetic;
        public float amplitude = 1;
        public float speed = 1;

    }
}
