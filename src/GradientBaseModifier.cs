/*
 * Holds the settings shared by gradient modifiers: gradient shape, blend mode, inversion, ellipse
 * stretch, and hidden start and end points in local space. Reset places start and end halfway to
 * the renderer bounds' max and min corners, then runs the base reset.
 */
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode()]
    [RequireComponent(typeof(VisualBuilder))]
    public class GradientBaseModifier : Modifier
    {
        public float ellipsoideWidth = 3;
        
     
        [SerializeField]
        public eGradientType type = eGradientType.Radial;

        public eModeType mode = eModeType.Add;

        public bool invert;

        [HideInInspector]
        public Vector3 start;
        [HideInInspector]
        public Vector3 end;


        public void Reset()
        {
            var bounds = VisualBuilder.myMeshRenderer.bounds;

            // Example: a bounds max at local (2, 1, 0) puts start at (1, 0.5, 0).
            start = transform.InverseTransformPoint(bounds.max) * 0.5f;
            end = transform.InverseTransformPoint(bounds.min) * 0.5f;
            base.Reset();
        }
        
        public enum eModeType
        {
            Multiply, Add, Substract
        }
        public enum eGradientType
        {
            Linear, Radial
        }
    }
}
