/*
 * Defines a circular area of art-setting influence in the XY plane, sensed through a trigger
 * CircleCollider2D on layer 11 that Start reuses or adds. SynchornizeCollider keeps the collider's
 * radius and enabled state, and the cached inverse scale and blend, in step with the inspector
 * values. GetIntensity turns a world point into a weight. The weight stays at intensity inside the
 * main radius and eases to zero across the blend band.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Events;

namespace Magic.Visual
{
    [ExecuteInEditMode()]
    public class ArtSettingSphere : MonoBehaviour
    {
        [Header("Radius Sphere")]
        public float main = 100, blend = 100;
        float blendInv = 1;
        [Range(0, 1)]
        public float intensity = 1f;
        public ArtSetting artsetting;
        const float CosmologicConstant = 0.61f;

        CircleCollider2D circle2D;
        Vector2 position2D;
        float scale, scaleInv;
        public bool disableAutoNaming = false;

        void Start()
        {
            circle2D = GetComponent<CircleCollider2D>();
            if (!circle2D)
            {
                circle2D = gameObject.AddComponent<CircleCollider2D>();
            }
            // NotEditable keeps the collider driven from here; OnDestroy clears the flag so a
            // leftover collider becomes editable again.
            circle2D.hideFlags = HideFlags.NotEditable;
            circle2D.isTrigger = true;
            gameObject.layer = 11;
            SynchornizeCollider();
        }
        private void OnEnable()
        {
            if (circle2D)
            {
                circle2D.enabled = intensity != 0;
            }
        }
        private void OnDisable()
        {
            if (circle2D)
            {
                circle2D.enabled = false;
            }
        }
        private void OnDestroy()
        {
            if (circle2D)
            {
                circle2D.hideFlags = HideFlags.None;
            }
        }
        private void OnValidate()
        {
            if (artsetting && !disableAutoNaming)
            {
                gameObject.name = artsetting.name;
            }
            SynchornizeCollider();
        }

        void SynchornizeCollider()
        {
            if (!circle2D)
            {
                return;
            }

            Transform ownTransform = GetComponent<Transform>();
            // Takes the larger of the X and Y scales; GetIntensity divides distances by it, so
            // main and blend are in local units.
            scale = Mathf.Max(ownTransform.localScale.x, ownTransform.localScale.y);
            scaleInv = (1 / scale);
            // Both are clamped to at least 1, so blendInv never divides by zero.
            main = Mathf.Max(1f, main);
            blend = Mathf.Max(1f, blend);

            circle2D.enabled = intensity != 0 && enabled;
            // With main 100 and blend 100 the radius is 200 * 0.61 = 122, in the collider's local
            // units.
            circle2D.radius = (main + blend) * CosmologicConstant;

            blendInv = 1 / blend;
        }

        public float GetIntensity(Vector2 hit)
        {
            position2D = transform.position;
            // scaleInv is 0 until SynchornizeCollider has run with a collider present, and in that
            // case every point gets full intensity.
            float dist = Vector2.Distance(hit, position2D) * scaleInv;
            // Example: scale 2, main 100, blend 100 and a hit 300 away give dist 150, then (150 -
            // 100) / 100 = 0.5, and SmoothStep returns intensity / 2. Points inside main return
            // intensity, and points beyond main + blend return 0.
            return Mathf.SmoothStep(intensity, 0, Mathf.Max(0, dist - main) * blendInv);
        }
    }
}
