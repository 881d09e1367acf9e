/*
 * Moves a transform along X and Y by curves: time advances by speed each frame, both curves are
 * sampled at it and scaled by amplitude around the starting local position, and Z is kept.
 */
using UnityEngine;

namespace Magic.Visual
{
    public class AnimateMove : MonoBehaviour
    {
        public AnimateMoveData animationMoveData;
        private float animationTime;
        private Vector3 origin;

        public void Start()
        {
            origin = animationMoveData.trans.localPosition;
            // Starts each instance up to 10 time units into the curves.
            animationTime += Random.value * 10.0F;
        }

        public void Update()
        {
            this.animationTime += Time.deltaTime * this.animationMoveData.speed;
            this.animationMoveData.trans.localPosition = new Vector3(
                this.animationMoveData.x.Evaluate(this.animationTime) * this.animationMoveData.amplitude + this.origin.x,
                this.animationMoveData.y.Evaluate(this.animationTime) * this.animationMoveData.amplitude + this.origin.y,
                this.animationMoveData.trans.localPosition.z
            );
        }
    }
}
