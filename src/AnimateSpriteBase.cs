/*
 * Steps through a sprite array by elapsed time and hands each frame to a subclass renderer. Start
 * turns frameDuration into frames per second, can pick a random start time and, for non-looping
 * data, fixes the end time. Update adds delta time only while IsRenderVisible is true, maps time
 * to a frame index, calls SetRendererSprite, then PostUpdate. OnDisable clears timing and OnEnable
 * reruns Start.
 */
using UnityEngine;

namespace Magic.Visual
{
    public abstract class AnimateSpriteBase : MonoBehaviour
    {
        // frames
        public AnimateSpriteData data;
        private int currentFrame = 0;
        private bool isOnceEnded = false;
        // Timing
        private float selfTime = 0;
        private float framesSecond = 0;
        private float onceEndTime = 0;

        public abstract bool IsRenderVisible();
        public abstract void SetRendererSprite(Sprite sprite);

        public virtual void Start()
        {
            if (data != null && data.frames != null)
            {
                framesSecond = 1f / data.frameDuration;

                if (data.isRandomFrameStart)
                {
                    selfTime = Random.Range(0, data.frames.Length * data.frameDuration);
                }

                if (!data.isLoop)
                {
                    onceEndTime = selfTime + (data.frameDuration * data.frames.Length); // Set time where the animation will end.
                }
            }
        }



        public void OnEnable()
        {
            Start();
            isOnceEnded = false;
        }

        public void OnDisable()
        {
            currentFrame = 0;
            selfTime = 0;
            framesSecond = 0;
        }

        public void Update()
        {
            // Time only runs while visible, so an off-screen animation resumes where it paused.
            if (isOnceEnded || data == null || !IsRenderVisible()) { return; }

            selfTime += data.useUnscaleTime ? Time.unscaledDeltaTime : Time.deltaTime;

            selfTime = Mathf.Max(0, selfTime); // Avoid negative values.

            if (!data.isLoop && selfTime > onceEndTime)
            {
                isOnceEnded = true;

                if (data.desactivateObjectAfterAnimation)
                {
                    gameObject.SetActive(false);
                }

                return;
            }

            // Frames per second times time, wrapped by frame count: frameDuration 0.04 gives 25
            // fps, and at 0.5 s with 8 frames 12.5 % 8 = 4.5, so frame 4.
            currentFrame = (int)((selfTime * framesSecond) % data.frames.Length);
            SetRendererSprite(data.frames[currentFrame]);

            PostUpdate();
        }

        public virtual void PostUpdate() { }
    }
}
