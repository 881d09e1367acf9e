/*
 * Settings asset that AnimateMove reads every frame: the moved transform, its X and Y curves,
 * amplitude and speed.
 */
using UnityEngine;

namespace Magic.Visual
{
    [CreateAssetMenu(menuName = "Magic/Art/Animation/AnimateMove", order = 1000)]
    public class AnimateMoveData : ScriptableObject
    {
        public Transform trans;
        public AnimationCurve x;
        public AnimationCurve y;

        public float amplitude = 1;
        public float speed = 1;
    }
}
