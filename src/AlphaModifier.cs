/*
 * Rewrites the alpha of every vertex color in a custom mesh as a gradient running from the
 * inherited start point to the end point, then applies a contrast curve around 0.5 and copies RGB
 * unchanged. The Linear case projects each vertex onto the start–end segment. The Radial case
 * stretches the vertex offset across the gradient axis by ellipsoideWidth before measuring its
 * distance from start. Distances are scaled by the inverse start–end length, so start maps to 0
 * and end to 1, and the new array replaces the mesh's colors.
 */
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode()]
    [RequireComponent(typeof(VisualBuilder))]
    public class AlphaModifier : GradientBaseModifier, IMeshModifer
    {
        public int Priority
        {
            get { return 20; }
        }

        public float contrast= 1;
        /// <summary>
        /// Add an alpha gradient mask on a shape
        /// </summary>
        public void ApplyModification(ref VisualBuilder.CustomMesh customMesh)
        {
            // When disabled, the mesh and its colors stay as they were.
            if (!enableModifier) return;
            var colors = customMesh.colors;
            var vertices = customMesh.vertices;
            var colorArray=new Color[colors.Length];

            Quaternion myOrientation = transform.rotation;
            Quaternion revertMyOrientation = Quaternion.Inverse(myOrientation);
            Vector3 scalar = transform.localScale;

            Vector3 startPoint = revertMyOrientation * start;
            Vector3 endPoint = revertMyOrientation* end;


           
            
            // The reciprocal length turns distances into fractions: with start and end 4 apart, a
            // vertex 2 away from start gets 0.5. If the two points coincide, the division by zero
            // yields infinity.
            float gradDistance = 1/Vector2.Distance(startPoint,endPoint);
            float rotationStartToEnd = MagicGeometry.AngleFromVector2(startPoint-endPoint, true);
            rotationStartToEnd += myOrientation.eulerAngles.z;
            // The two rotations turn the gradient axis onto x and back again; only the Radial case
            // uses them.
            Quaternion oppositeRotation = Quaternion.Euler(0, 0, -rotationStartToEnd), verticalNormRotation= Quaternion.Euler(0, 0, rotationStartToEnd);

         
            // contrast 2 maps alpha a to (a-0.5)*2+0.5, spreading alpha around the midpoint 0.5.

            switch (type)
            {
                case eGradientType.Linear:
                    
                    for (int i = 0; i < colorArray.Length; ++i)
                    {
                        // Projecting onto the segment clamps vertices beyond either end to a
                        // fraction of 0 or 1.
                        float dist = Vector2.Distance(start, MagicGeometry.ClosestPointOnSegment(start, end, vertices[i])) * gradDistance;
                        if (invert)
                            dist = dist * -1 + 1;
                        Color col = colors[i];
                        // Example: alpha 0.8 at fraction 0.5 gives 0.4; contrast 2 turns that into
                        // 0.3, while contrast 1 leaves it at 0.4.
                        colorArray[i] = new Color(col.r, col.g, col.b, Mathf.Clamp01((Mathf.Clamp01(col.a * dist) - 0.5f) * contrast + 0.5f));

                    }


                    break;


                case eGradientType.Radial:

                    for (int i = 0; i < colorArray.Length; ++i)
                    {
                        // Rotations keep length, so only the y scaling changes the measured
                        // distance: with width 3, a vertex 1 unit across the axis from start
                        // counts as 3 units away.
                        Vector3 ellipsoideVO = vertices[i] - start;
                        ellipsoideVO = oppositeRotation * ellipsoideVO;
                        ellipsoideVO.y *= ellipsoideWidth;
                        ellipsoideVO = verticalNormRotation * ellipsoideVO;
                        ellipsoideVO = ellipsoideVO + start;

                        // This fraction is not clamped and can exceed 1; the Clamp01 on alpha
                        // below caps the result.
                        float dist = Vector2.Distance(ellipsoideVO, start) * gradDistance;
                        if (invert)
                            dist = dist * -1 + 1;
                        Color col = colors[i];
                        colorArray[i] = new Color(col.r, col.g, col.b, Mathf.Clamp01((Mathf.Clamp01(col.a * dist) - 0.5f) * contrast + 0.5f));

                    }
                    break;
            }



            
            customMesh.colors = colorArray;
        }






    }
}
