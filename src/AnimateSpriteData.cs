/*
 * Frame settings for AnimateSpriteBase: sprites in order, unscaled or scaled time, deactivation
 * after one play, seconds per frame, looping and random start.
 */
using UnityEngine;

namespace Magic.Visual
{
    [CreateAssetMenu(menuName = "Magic/Art/Animation/AnimateSpriteData", order = 1000)]
    public class AnimateSpriteData : ScriptableObject
    {
        public Sprite[] frames;
        public bool useUnscaleTime;
        public bool desactivateObjectAfterAnimation;
        [Range(.005f, .1f)]public float frameDuration = .04f;
        public bool isLoop = true;
        public bool isRandomFrameStart = true;
    }
}
