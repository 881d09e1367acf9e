/*
 * At Start, collects either every renderer under this object, its own included, or only the one on
 * this object, and moves each to layer 13. When any force field is nonzero, it also adds a hidden
 * child that duplicates that renderer's mesh or sprite. CopyRenderer builds that child with the
 * original's shared material and geometry, offset 0.1 along local z, and AddVelocity then moves it
 * to layer 26.
 */
using UnityEngine;

namespace Magic.Visual.Fluid
{
    public class Fluid2DObject : MonoBehaviour
    {
        public bool fluidifyRendering = true;
        public bool applyRecursively = true;
        public bool preserveOriginalRendering;

        [Range(-10, 10)] public float dynamicForce;
        public Vector2 addConstantForce;

        public void Start()
        {
            if (applyRecursively)
            {
                var renderer = GetComponentsInChildren<Renderer>();
                foreach (var rd in renderer)
                {
                    if (fluidifyRendering) SetFluidity(rd);
                    // A nonzero value in any one of the three force fields is enough to create the
                    // copy.
                    if (dynamicForce != 0 || addConstantForce.x != 0 || addConstantForce.y != 0) AddVelocity(rd);
                }

                return;
            }

            // Without applyRecursively, only a renderer on this same object is used; if none
            // exists, there is nothing to do.
            var renderer_ = GetComponent<Renderer>();
            if (renderer_ == null) return;
            if (fluidifyRendering) SetFluidity(renderer_);
            if (dynamicForce != 0 || addConstantForce.x != 0 || addConstantForce.y != 0) AddVelocity(renderer_);
        }

        private void SetFluidity(Renderer rd)
        {
            rd.gameObject.layer = 13;
        }

        private void AddVelocity(Renderer rd)
        {
            var velocityGo = CopyRenderer(rd);
            // CopyRenderer leaves the copy on layer 13, so this override is what puts velocity
            // copies on layer 26.
            velocityGo.layer = 26;
        }

        private GameObject CopyRenderer(Renderer rd)
        {
            if (rd == null)
                return null;
            var tr = rd.transform;
            // The copy is named after this object, not the renderer's object, so children copied
            // recursively all share one name.
            var velocityChild = new GameObject(name + "_Fluid2D");
            velocityChild.transform.SetParent(tr.transform, false);
            // HideAndDontSave keeps the copy out of the hierarchy view and out of saved scenes.
            velocityChild.hideFlags = HideFlags.HideAndDontSave;


            // This is an exact type match: subclasses of these renderers, and any other renderer
            // type, get an empty child with no renderer.
            var type = rd.GetType();


            if (type == typeof(MeshRenderer))
            {
                var velocityRenderer = velocityChild.AddComponent<MeshRenderer>();
                var meshFilter = velocityChild.AddComponent<MeshFilter>();
                velocityRenderer.material = (rd as MeshRenderer).sharedMaterial;
                var mrd = tr.GetComponent<MeshFilter>();
                meshFilter.mesh = mrd.sharedMesh;
            }
            else if (type == typeof(SpriteRenderer))
            {
                var cp = velocityChild.AddComponent<SpriteRenderer>();
                var sr = rd as SpriteRenderer;
                cp.sharedMaterial = rd.sharedMaterial;
                cp.sprite = sr.sprite;
                cp.flipX = sr.flipX;
                cp.flipY = sr.flipY;
            }

            velocityChild.transform.localPosition = new Vector3(0, 0, .1f);
            velocityChild.layer = 13;
            return velocityChild;
        }
    }
}
