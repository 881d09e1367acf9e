/*
 * Mirrors each polyline point with a child Transform under an "Animated Points" root, so animating
 * those Transforms reshapes the polyline. While the renderer is visible, Update first matches the
 * Transform count to the point count. If the count changed, the Transforms move to the points;
 * otherwise the points are read back from the Transforms. The attached IBuild then rebuilds. A
 * minorChange on the polyline pushes its points to the Transforms.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(PolyLine2D))]
    [ExecuteInEditMode]
    public class Polyline2DAnimator : MonoBehaviour
    {
        [SerializeField]
        public List<Transform> points;
        public GameObject prefabPoint;

        [SerializeField]
        [HideInInspector]
        private Transform root; //Parent of all points
        private const string rootName = "Animated Points";

        PolyLine2D polyLine2D;
        Renderer rend;

        void OnEnable()
        {
            // Start runs here too, so the references and the points list exist before the handler
            // is hooked, including on each re-enable.
            Start();
            
            if (polyLine2D)
                polyLine2D.minorChange += OnPolylineChange;
        }

        private void OnDisable()
        {
            if (polyLine2D)
                polyLine2D.minorChange -= OnPolylineChange;
        }

        void Start()
        {
            // Only a null list, such as on first setup, builds a new root and point set; a
            // serialized list keeps its Transforms.
            var resetMode = points == null;

            if (!polyLine2D)
                polyLine2D = GetComponent<PolyLine2D>();

            if (points == null)
                points = new List<Transform>();

            if (rend == null)
                rend = GetComponent<Renderer>();

            if (visualBuilder == null)
                visualBuilder = GetComponent<IBuild>();

            if (resetMode)
                ResetPoints();
        }

        public void ResetPoints()
        {
            // The old root goes with every point under it, so no stale Transforms remain beside
            // the new set.
            if (root)
                MagicGameObject.Destroy(root.gameObject, false);

            if (points == null)
                points = new List<Transform>();
            else
                points.Clear();

            root = new GameObject(rootName).transform;
            root.SetParent(transform, false);

            SynchronizeData();

            SetPositionFromPolyline2D();
        }

        /// <summary>
        /// Periodically evaluate the polyline, and resynchronize with points (if the visual componentd are visibles)
        /// </summary>
        void Update()
        {
            if (!rend)
                return;
            
            if (!rend.isVisible)
                return;

            // A count change makes the polyline authoritative; otherwise the Transforms are, so
            // moving them in an animation moves the points.
            if (SynchronizeData())
                SetPositionFromPolyline2D();
            else
                SynchronizePositions();

            // Build runs on every visible frame, even when nothing moved.
            visualBuilder.Build(false, false);
        }

        void OnPolylineChange()
        {
            SetPositionFromPolyline2D();
        }

        private IBuild visualBuilder;

        /// <summary>
        /// Check if the <see cref="PolyLine2D"/> has the same amount of points
        /// </summary>
        /// <returns>True if the number of points in this script and the polyline are not equals (and thus something has been done on the map)
        /// If true, the points of this script have been corrected to match the number of points of the polyline</returns>
        bool SynchronizeData()
        {
            if (!polyLine2D || polyLine2D.points == null)
                return false;

            var changed = false;

            // Adds or removes Transforms at the end one at a time until the counts match;
            // points[i] relies on this to pair with polyLine2D.points[i].
            while (polyLine2D.points.Count > points.Count)
            {
                AddPoint();
                changed = true;
            }

            while (polyLine2D.points.Count < points.Count)
            {
                RemovePoint();
                changed = true;
            }

            return changed;
        }

        private void SynchronizePositions()
        {
            if (!transform || !polyLine2D || polyLine2D.points == null)
                return;

            // Only the object's position is removed, not its rotation or scale. With the object at
            // (10, 0) and a Transform at (11, 2, 5), the point becomes (1, 2).
            var pos = transform.position;

            for (var i = 0; i < polyLine2D.points.Count; i++)
            {
                //Remove position & convert to 2d
                polyLine2D.points[i] = (Vector2)(points[i].position - pos);
            }
        }

        private void SetPositionFromPolyline2D()
        {
            if (!transform || !polyLine2D || polyLine2D.points == null)
                return;

            // Inverse of SynchronizePositions: point (1, 2) with the object at (10, 0) puts the
            // Transform at (11, 2) with z 0.
            var pos = (Vector2)transform.position;

            for (var i = 0; i < polyLine2D.points.Count; i++)
            {
                points[i].position = polyLine2D.points[i] + pos;
            }
        }

        void AddPoint()
        {
            Transform newPoint;
            // A prefab copy starts at the world origin under root until SetPositionFromPolyline2D
            // moves it after the count change; a plain point is named by its index.
            if (prefabPoint)
                newPoint = Instantiate(prefabPoint, Vector3.zero, Quaternion.identity, root).transform;
            else
            {
                newPoint = new GameObject(points.Count.ToString()).transform;
                newPoint.SetParent(root, false);
            }

            points.Add(newPoint);
        }
        
        void RemovePoint()
        {
            // Only the last Transform goes, matching removal from the end of the list.
            MagicGameObject.Destroy(points[points.Count - 1].gameObject, false);
            points.RemoveAt(points.Count - 1);
        }
    }
}
