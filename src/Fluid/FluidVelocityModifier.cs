/*
 * Turns the object's frame-to-frame movement and z rotation into forces, and when they change,
 * rewrites the shared mesh's vertex colors so red and green hold a 2D velocity per vertex. That
 * velocity sums a linear push, a swirl, a radial push and the dynamic terms, and alpha keeps the
 * mesh's existing color alpha. Update fills trans, dynamicForce and dynamicRotationForce, which
 * ApplyModification then reads, and somethingAsChange passes a change to HasModifications once.
 */
using UnityEngine;

namespace Magic.Visual.Fluid
{
    [ExecuteInEditMode]
    public class FluidVelocityModifier : MonoBehaviour
    {
        [Header("Force")]
        public float linear;

        public float rotation;

        public float radial;

        public float dynamic;

        public float dynamicRotation;

        //pos and rot forces stuff
        private Vector2 lastPosition;

        private Vector2 currentPosition;

        private Vector2 dynamicForce;

        private float lastRotationZ = 0.0f;

        private float currentRotationZ = 0.0f;

        private float dynamicRotationForce = 0.0f;

        [HideInInspector] public Vector3 start;

        [HideInInspector] public Vector3 end;

        private MeshFilter filter;

        private MeshRenderer rend;

        private Transform trans;

        private bool somethingAsChange;

        private Vector2 lastForce;

        private float lastRotationForce;

        private Quaternion torqueRot;

        private Transform _transform;

        private void Start()
        {
            _transform = GetComponent<Transform>();
            lastPosition = _transform.position;
            lastRotationZ = _transform.rotation.eulerAngles.z;
        }

        public int priority => 19;

        public MeshFilter Filter
        {
            get{
                // The cached component is fetched again if it is missing or destroyed.
                filter = filter ? filter : GetComponent<MeshFilter>();
                return filter;
            }
        }

        public MeshRenderer Rend
        {
            get{
                rend = rend ? rend : GetComponent<MeshRenderer>();
                return rend;
            }
        }

        public void Reset()
        {
            // Called when the component is added or reset in the editor, so end defaults to 10
            // units straight up.
            start = new Vector3(0f, 0f, 0f);
            end = new Vector3(0f, 10f, 0f);
        }

        public void Awake()
        {
            // A fixed 10 degree turn about z, used to build the swirl in ApplyModification.
            torqueRot = Quaternion.Euler(0f, 0f, 10f);
            gameObject.layer = 26; //velocity layer
            // Update only produces forces for the dynamic terms, so the component turns itself off
            // when neither is set.
            if (dynamic != 0f || dynamicRotation != 0)
                enabled = true;
            else
                enabled = false;
        }

        public void Update()
        {
            // Stored for ApplyModification, which falls back to GetComponent if called before any
            // Update.
            trans = _transform;

            if ( dynamic != 0.0f)
            {
                currentPosition = _transform.position;
            
                // This is the change per frame, not per second: a move of 0.5 on x with dynamic 2
                // gives (1, 0).
                dynamicForce = (currentPosition - lastPosition)* dynamic ;
            
                lastPosition = currentPosition;
            }

            if (dynamicRotation != 0.0f)
            {
                currentRotationZ = _transform.rotation.eulerAngles.z;
            
                dynamicRotationForce = currentRotationZ - lastRotationZ;
            
                // Euler z runs from 0 to 360, so a step across 0 is wrapped: from 350 to 10 gives
                // -340, plus 360 is 20.
                if (dynamicRotationForce > 180.0f)
                {
                    dynamicRotationForce -= 360.0f;
                }
                else if (dynamicRotationForce < -180.0f)
                {
                    dynamicRotationForce += 360.0f;
                }

                // The swirl turns the same way as the object, whichever half of the circle it faces.
                dynamicRotationForce *= dynamicRotation;

                lastRotationZ = currentRotationZ;
            }

            // Only a change flags a rewrite, so a still object triggers one rewrite when its force
            // drops to zero, then none.
            if (lastForce != dynamicForce || lastRotationForce != dynamicRotationForce)
            {
                somethingAsChange = true;

                lastForce = dynamicForce;

                lastRotationForce = dynamicRotationForce;
            }

            if (HasModifications() && Filter && Filter.sharedMesh)
            {
                // This edits the mesh asset itself, so every object using this mesh sees the new
                // colors.
                var mesh = Filter.sharedMesh;
                ApplyModification(ref mesh);
            }
        }

        public void ApplyModification(ref Mesh meshParam)
        {
            if (trans == null)
            {
                trans = GetComponent<Transform>();
            }

            var vertexColorArray = new Color[meshParam.vertices.Length];
            // end is turned by the object's rotation and scaled; with end (0, 10, 0), no rotation
            // and linear 1 this is (0, 10).
            Vector2 linearForce = trans.rotation * end * linear;
            linearForce += dynamicForce;
            var rotationForce = rotation + dynamicRotationForce;

            for (var index = 0; index < vertexColorArray.Length; ++index)
            {
                var vertexPosition = (Vector2) meshParam.vertices[index];
                // Rotated position times rotationForce, minus the position: vertex (1, 0) with
                // force 1 gives about (-0.015, 0.174), mostly along the tangent.
                Vector2 vertexForce = rotationForce != 0f ? (Vector2) (torqueRot * vertexPosition) * rotationForce - vertexPosition : Vector2.zero;
                // Points away from the mesh's local origin for positive radial and toward it for
                // negative.
                vertexForce += radial != 0f ? vertexPosition * radial : Vector2.zero;
                vertexForce += linearForce;
                vertexColorArray[index] = new Color(vertexForce.x, vertexForce.y, 0.0f, meshParam.colors[index].a);
            }
            var triangles = meshParam.triangles;
            var vertices = meshParam.vertices;
            // Clear removes all mesh data, so vertices and triangles are copied out first and set
            // again, vertices first, since triangles index into them.
            meshParam.Clear();
            meshParam.vertices = vertices;
            meshParam.triangles = triangles;
            meshParam.colors = vertexColorArray;
        }

        public bool HasModifications()
        {
            // Reports a change only once, then resets the flag until Update sees another change.
            if (somethingAsChange)
            {
                somethingAsChange = false;
                return true;
            }
            return false;
        }
    }
}
