/*
 * Rocks a transform about its local Z axis from a curve while its renderer is visible. Time
 * advances by speed and wraps to [0, 1), and the sampled angle, scaled by amplitude, is added to
 * the Z angle read in Awake.
 */
using UnityEngine;

namespace Magic.Visual
{
    public class AnimateRotate : MonoBehaviour
    {
        public Transform trans;
        public AnimateRotateData animateRotateData;

        float time = 0;
        private float animationTime = 0.0F;
        private float initialZ = 0.0F;
        private bool visible;

        public void Reset()
        {
            this.trans = transform;
        }

        void OnBecameVisible() {
            visible = true;
        }

        void OnBecameInvisible() {
            visible = false;
        }

        public void Awake()
        {
            initialZ = trans.localRotation.eulerAngles.z;
            this.animationTime += this.animateRotateData.isRandomizeStart ? Random.value : 0.0F;
        }

        public void Update()
        {
            // visible starts false, so nothing turns until OnBecameVisible has fired.
            if (!visible)
            {
                return;
            }

            this.animationTime += Time.deltaTime * this.animateRotateData.speed;
            time = animationTime % 1f;
            // Only a Z rotation is built, so any X or Y tilt on trans is replaced.
            trans.localRotation = Quaternion.AngleAxis(
                this.animateRotateData.z.Evaluate(time) * this.animateRotateData.amplitude + initialZ,
                Vector3.forward);
        }
    }
}
