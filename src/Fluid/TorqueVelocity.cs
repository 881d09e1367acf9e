/*
 * Each frame, sets the direction force of four CustomForce objects so that together they form a
 * turning push. Each CustomForce is the first velocity component of one of the first four
 * updaters.
 */
using UnityEngine;
namespace Magic.Visual.Fluid
{
    public class TorqueVelocity : MonoBehaviour
    {
        public VelocityMaterialUpdater[] velocityMaterialUpdater;
        
        public float torque;
        
        public float multiplier;

        private CustomForce[] customForces;
        
        private void Awake()
        {
            // Cached once, and the cast throws if any of these components is not a CustomForce.
            customForces = new CustomForce[]
            {
                (CustomForce) velocityMaterialUpdater[0].velocityComponents[0],
                (CustomForce) velocityMaterialUpdater[1].velocityComponents[0],
                (CustomForce) velocityMaterialUpdater[2].velocityComponents[0],
                (CustomForce) velocityMaterialUpdater[3].velocityComponents[0]
            };
        }

        private void Update()
        {
            // Only one axis of each force is written: torque 2 and multiplier 3 give -6 on x, +6
            // on y, +6 on x and -6 on y, in that order.
            customForces[0].directionForce.x = - multiplier * torque;
            customForces[1].directionForce.y = multiplier * torque;
            customForces[2].directionForce.x = multiplier * torque;
            customForces[3].directionForce.y = - multiplier * torque;
        }
    }
}
