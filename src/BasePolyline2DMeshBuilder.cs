/*
 * Holds a 2D polyline and the settings for a polygon collider, and builds no mesh (BuildMesh
 * returns null).
 */
using UnityEngine;

namespace Magic.Visual
{
    public class BasePolyline2DMeshBuilder : MeshBuilder
    {
        [SerializeField, HideInInspector]
        public int smoothingCollider = 1;

        PolyLine2D lastPolyline;

        [SerializeField, HideInInspector] private PolyLine2D polyline2D;
        [SerializeField, HideInInspector] public PolygonCollider2D polygonCollider2D;
        [SerializeField, HideInInspector] public bool isTrigger;
        [SerializeField, HideInInspector] public bool UsedByEffector;
        [SerializeField, HideInInspector] public float offsetCollider;

        public PolyLine2D Polyline2D
        {
            get
            {
                if (polyline2D == null)
                {
                    // The first read adds a PolyLine2D component when none is assigned, so this
                    // getter never returns null and can change the GameObject.
                    polyline2D = gameObject.AddComponent<PolyLine2D>();
                }

                return polyline2D;
            }
            set
            {
                // A null assignment is ignored, so the property can replace the stored polyline
                // but never clear it.
                if (value == null) return;
                polyline2D = value;
            }
        }


        public override MeshBuilder.MeshbuilderMesh BuildMesh() => null;
    }
}
