/*
 * Settings asset for AnimateRotate: the Z angle curve over one [0, 1) cycle, amplitude, speed and
 * a random start offset.
 */
using UnityEngine;

namespace Magic.Visual
{
    [CreateAssetMenuAttribute(menuName = "Magic/Art/Animation/Animate Rotate", order = 1000)]
    public class AnimateRotateData : ScriptableObject
    {
        public AnimationCurve z;
        public float amplitude = 1;
        public float speed = 1;
        public bool isRandomizeStart = true;
    }
}
