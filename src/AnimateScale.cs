/*
 * Scales a transform in X and Y from curves over a time that runs at speed. It either loops or,
 * with once, stops at time 1 and disables itself. Homothetic applies the X curve to both axes, and
 * Z scale is kept.
 */
using UnityEngine;

namespace Magic.Visual
{
    public class AnimateScale : MonoBehaviour
    {
        /// <summary>
        /// This field, not the component's own transform, is what gets scaled; it hides the
        /// inherited member.
        /// </summary>
        public Transform transform;

        public AnimateScaleData data;
        float randomizeStart;
        float time;

        public void Start()
        {
            if (data.randomizeStart) { time = randomizeStart = Random.value; }
        }

        public void OnEnable()
        {
            // Re-enabling restarts from 0 with no new random offset, since Start runs only once;
            // on the first enable, Start runs after this and sets the offset.
            time = 0;
            UpdateScale();
        }

        public void Update()
        {
            // With randomizeStart the time starts at the random offset drawn in Start.
            time += Time.deltaTime * data.speed;

            // With once, time is clamped to 1, so the final pose is the curve value at 1.
            if (data.once && time >= 1)
            {
                time = 1;
                UpdateScale();
                enabled = false;
            }
            else
            {
                UpdateScale();
            }
        }

        void UpdateScale()
        {
            if (data.homothetic)
            {
                transform.localScale = new Vector3(
                                    data.x.Evaluate(time) * data.amplitude,
                                    data.x.Evaluate(time) * data.amplitude,
                                    transform.localScale.z);
            }
            else
            {
                transform.localScale = new Vector3(
                                    data.x.Evaluate(time) * data.amplitude,
                                    data.y.Evaluate(time) * data.amplitude,
                                    transform.localScale.z);
            }
        }
    }
}
