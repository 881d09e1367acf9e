/*
 * Each frame sums the forces of a serialized list of velocity components and writes the result
 * into the x and y of a shader vector on this object's renderer material. Components are applied
 * in array order, each adding its contribution to the running total it receives: a rigidbody's
 * velocity, a fixed direction, or the opposite of a transform's movement since the last frame.
 * Movement-based components need their transform assigned, which happens in Awake and again in
 * OnEnable and also resets their last position. With isRelative, the summed vector is rotated by
 * this object's rotation before being sent.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using Sirenix.Serialization;

namespace Magic.Visual.Fluid
{
    public class VelocityMaterialUpdater : SerializedMonoBehaviour
    {
        [SerializeField] public VelocityComponent[] velocityComponents;
        public bool isRelative;
        private Material mat;
        private Vector2 addForce;
        private Vector4 velocityParams;
        private static readonly int VelocityParams = Shader.PropertyToID("_velocityParams");

        public void OnEnable()
        {
            AssignTransformIfRequired();
        }

        public void Awake()
        {
            // Reading Renderer.material makes a per-renderer copy, which is why OnDestroy destroys
            // it.
            mat = GetComponent<Renderer>().material;
            AssignTransformIfRequired();
        }

        private void AssignTransformIfRequired()
        {
            for (var i = 0; i < velocityComponents.Length; i++)
            {
                if (velocityComponents[i] is transformForce)
                {
                    (velocityComponents[i] as transformForce).RefTransform = transform;
                }
            }
        }


        private void OnDestroy()
        {
            if (mat)
            {
                Destroy(mat);
            }
        }

        private void Update()
        {
            addForce = Vector2.zero;
            for (var i = 0; i < velocityComponents.Length; i++)
            {
                addForce = velocityComponents[i].GetForce(addForce);
            }

            if (isRelative)
            {
                // Rotating a Vector2 goes through Vector3 and drops z, so a 90° rotation about z
                // turns (1, 0) into (0, 1).
                addForce = transform.rotation * addForce;
            }

            // Only x and y are written, so z and w stay at their default of zero.
            velocityParams.x = addForce.x;
            velocityParams.y = addForce.y;
            mat.SetVector(VelocityParams, velocityParams);
        }
    }


    [Serializable]
    public abstract class VelocityComponent
    {
        public float intensity = 1;

        public abstract Vector2 GetForce(Vector2 input);
    }

    [Serializable]
    public class RigidbodyForce : VelocityComponent
    {
        public RigidbodyForce(Rigidbody2D rigidbody2D)
        {
            this.rigidbody2D = rigidbody2D;
        }

        public Rigidbody2D rigidbody2D;

        public override Vector2 GetForce(Vector2 input)
        {
            return input + rigidbody2D.velocity * intensity;
        }
    }

    [Serializable]
    public class CustomForce : VelocityComponent
    {
        public CustomForce(Vector2 directionForce)
        {
            this.directionForce = directionForce;
        }

        public Vector2 directionForce;

        public override Vector2 GetForce(Vector2 input)
        {
            return input + directionForce * intensity;
        }
    }

    [Serializable]
    public class transformForce : VelocityComponent
    {
        public float overflowMove = 1;
        public Vector3 overflowVelocity = Vector3.up;
        private Vector2 position;
        private Vector2 lastPosition;
        private Vector2 delta;
        private Transform transform;

        public Transform RefTransform
        {
            set { transform = value; lastPosition = value.position; }
            get { return transform; }
        }

        public override Vector2 GetForce(Vector2 input)
        {
            position = RefTransform.position;
            // The delta is last minus current, so the force points opposite to the movement. The
            // first frame measures from where the transform was set.
            delta = (lastPosition - position);
            // The squared distance is compared with overflowMove. With overflowMove 1, a jump of 2
            // units gives 4 > 1, and the delta is replaced by overflowVelocity's x and y.
            if (delta.sqrMagnitude > overflowMove)
            {
                delta = overflowVelocity;
            }

            lastPosition = position;
            return input + delta * intensity;
        }
    }
}
