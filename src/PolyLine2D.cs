/*
 * Holds a 2D outline as local-space points and keeps every linked per-point data component in step
 * with it. Each edit that changes the point count rebuilds the link set by scanning sibling
 * components whose PolyLine2D is this one. It then forwards the same add, insert, remove or clear
 * to them, so their lists stay index-aligned with points. Readers get the points as local or world
 * positions, optionally smoothed with Catmull-Rom curves. Clean-up methods blur, decimate or thin
 * the points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode]
    public class PolyLine2D : MonoBehaviour, IAautoOverridePrefab
    {
        public bool autoOverridePrefab { get; }

        public List<Vector2> points;

        [NonSerialized]
        public Action hugeChange; //Prefer using this

        [NonSerialized]
        public Action minorChange; //Only use this is you really need to

        /// <summary>
        /// Sample count per segment. GetPointsLocalSpace2D writes it just before SubdividedEdge
        /// reads it, so SubdividedEdge called without that step uses a stale value.
        /// </summary>
        private int loops = 0;

        public bool closed = true;

        /// <summary>
        /// Public, but overwritten with 1 / smoothingLevel on every smoothed read, so a value set
        /// in the inspector does not survive one.
        /// </summary>
        public float resolution = 0.5f;

        /// <summary>
        /// Rebuilt from scratch by LinkData on each count-changing edit, so a data component linked
        /// or unlinked since the last edit is picked up then.
        /// </summary>
        public HashSet<IPolyline2DPointData> pointsData;

        /// <summary>
        /// Lower bound applied by RemovePointLimited and RemovePoints; the decimate and distance
        /// clean-ups do not consult it.
        /// </summary>
        private int minimalPoints = 2;

        public int MinimalPoints => minimalPoints;

        /// <summary>
        /// Gives a 10 by 10 square centred on the origin. The linked data lists are cleared first,
        /// and AddPoint appends a value to each.
        /// </summary>
        public void Reset()
        {
            // A fresh list is needed because ClearPoints clears points in place and would throw on
            // a null list.
            points = new List<Vector2>();
            ClearPoints();
            AddPoint(new Vector2(-5, -5));
            AddPoint(new Vector2(-5, 5));
            AddPoint(new Vector2(5, 5));
            AddPoint(new Vector2(5, -5));
        }

        public void Start()
        {
            // Links the data once at start so pointsData is set before the first edit forwards to
            // it.
            LinkData();
        }

        private void LinkData()
        {
            // Only components whose PolyLine2D property is exactly this instance join; others on
            // the same GameObject are left out.
            var scripts = GetComponents<IPolyline2DPointData>();
            pointsData = new HashSet<IPolyline2DPointData>();
            foreach (var script in scripts)
            {
                if (script.PolyLine2D == this)
                {
                    pointsData.Add(script);
                }
            }
        }

        public Vector3[] GetPointsWorldSpace()
        {
            // With no points the link set is rebuilt, and an empty array is still returned.
            if (points.Count == 0)
                LinkData();

            var newPoints = new Vector3[points.Count];
            for (var i = 0; i < points.Count; i++)
            {
                newPoints[i] = transform.TransformPoint(points[i]);
            }

            return newPoints;
        }
        
        public Vector3 GetPointWorldSpace(int id)
        {
            if (points.Count == 0)
                LinkData();

            return transform.TransformPoint(points[id]);
        }

        public Vector3[] GetSmoothPointsWorldSpace()
        {
            if (points.Count == 0)
                LinkData();

            // No level is passed, so this reads level 1 and the world points are the raw points,
            // unsmoothed.
            var smoothedPoints = GetPointsLocalSpace2D();

            var newPoints = new Vector3[smoothedPoints.Length];
            for (var i = 0; i < smoothedPoints.Length; i++)
            {
                newPoints[i] = transform.TransformPoint(smoothedPoints[i]);
            }

            return newPoints;
        }

        public Vector3[] GetPointsLocalSpace3D(int? customSmoothingLevel = null)
        {
            // Null means level 1, the unsmoothed copy; z of each result is 0.
            var smoothingLevel = customSmoothingLevel ?? 1;
            var positions2D = GetPointsLocalSpace2D(smoothingLevel);

            var positions3D = new Vector3[positions2D.Length];

            for (var i = 0; i < positions3D.Length; i++)
                positions3D[i] = positions2D[i];

            return positions3D;
        }

        /// <summary>
        /// Return the list of position of this <see cref="PolyLine2D"/>
        /// </summary>
        /// <param name="customSmoothingLevel">Force the smoothing level of the polyline (1, no smoothing, is the default one)</param>
        /// <returns><see cref="Vector2"/> array with position data</returns>
        public Vector2[] GetPointsLocalSpace2D(int? customSmoothingLevel = null)
        {
            if (points == null)
                return null;

            var smoothingLevel = customSmoothingLevel ?? 1;
     
            //No smoothing
            var count = 0;
            // Level 1 returns a copy, so callers can modify the array without touching points.
            if (smoothingLevel == 1)
            {
                var shorterPoints = new Vector2[points.Count];
                for (var i = 0; i < points.Count; i++)
                {
                    shorterPoints[i] = new Vector2(points[i].x, points[i].y);
                }

                return shorterPoints;
            }

            // For level 4, resolution is 0.25 and loops is 4, so each segment yields samples at t
            // = 0.25, 0.5, 0.75 and 1.0, the last landing on the segment's end point.
            resolution = 1f / smoothingLevel;
            loops = Mathf.FloorToInt(1f / resolution);

            // Closed: one run of smoothingLevel samples per point, wrapping from the last point
            // back to the first. Open: the first segment gets one extra sample for its start and
            // the last point starts no segment. So 5 points at level 4 give 4 + 1 + 3 × 4 = 17,
            // matching 5 × 4 − 4 + 1.
            var newPoints2 = new Vector2[closed ? points.Count * smoothingLevel : points.Count * smoothingLevel - smoothingLevel + 1];
            for (var i = 0; i < points.Count; i++)
            {
                Vector2[] controlPoints;
                if (closed)
                {
                    // Neighbours wrap. For 4 points and i = 3 the control points are indices 2, 3,
                    // 0 and 1, so the curve runs from points[3] to points[0].
                    controlPoints = SubdividedEdge(points[i == 0 ? points.Count - 1 : i - 1], points[i],
                        points[i == points.Count - 1 ? 0 : i + 1],
                        points[i >= points.Count - 2 ? i - (points.Count - 2) : i + 2], smoothingLevel);
                }
                else
                {
                    //Special case for the start of a new polyline
                    if (i == 0)
                    {
                        // Duplicates the first point as p0 so the curve starts at points[0]. With
                        // only 2 points the last one is repeated as p3.
                        controlPoints = SubdividedEdge(points[0], points[0], points[1], points[points.Count > 2 ? 2 : 1], smoothingLevel);
                        {
                            var tempControlPoints = new Vector2[controlPoints.Length + 1];
                            tempControlPoints[0] = points[0];
                            for (var j = 0; j < controlPoints.Length; j++)
                                tempControlPoints[j + 1] = controlPoints[j];
                            controlPoints = tempControlPoints;
                        }
                    }
                    else
                    {
                        //Do not draw the end if it's not a closed polyline
                        if (i == points.Count - 1)
                            continue;

                        if (i == points.Count - 2)
                        {
                            // The second-to-last segment repeats its end point as p3, since no
                            // point follows it.
                            controlPoints = SubdividedEdge(points[i - 1], points[i], points[i + 1], points[i + 1],
                                smoothingLevel);
                        }
                        else
                        {
                            controlPoints = SubdividedEdge(points[i == 0 ? points.Count - 1 : i - 1], points[i],
                                points[i == points.Count - 1 ? 0 : i + 1],
                                points[i >= points.Count - 2 ? i - (points.Count - 2) : i + 2], smoothingLevel);
                        }
                    }
                }

                // count advances across segments, so each segment's samples follow the previous
                // segment's in order.
                for (var j = 0; j < controlPoints.Length; j++)
                    newPoints2[count++] = controlPoints[j];
            }

            return newPoints2;
        }

        public void SetPointsLocalSpace2D(Vector2[] newPoints)
        {
            // Clearing first makes every linked data list restart, so each entry ends up at its
            // default value.
            ClearPoints();
            for (var i = 0; i < newPoints.Length; i++)
            {
                AddPoint(newPoints[i]);
            }
        }

        /// <summary>
        /// Return the list of position of this <see cref="PolyLine2D"/> in world space
        /// </summary>
        /// <returns><see cref="Vector2"/> array with position data</returns>
        public Vector2[] GetPointsWorldSpace2D()
        {
            var array = new Vector2[points.Count];

            for (var i = 0; i < points.Count; i++)
            {
                // TransformPoint gives a Vector3; assigning it to a Vector2 drops the world z.
                array[i] = transform.TransformPoint(points[i]);
            }

            return array;
        }

        private Vector2[] SubdividedEdge(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, int currentSmoothingLevel)
        {
            // Sized by the level but filled by loops; both come from the same smoothingLevel in
            // GetPointsLocalSpace2D.
            var controlPoints = new Vector2[currentSmoothingLevel];
            for (var i = 1; i <= loops; i++)
            {
                var t = i * resolution;
                controlPoints[i - 1] = GetCatmullRomPosition(t, p0, p1, p2, p3);
            }

            return controlPoints;
        }

        /// <summary>
        /// At x = 0 the polynomial gives p1 and at x = 1 it gives p2. Samples therefore lie between
        /// p1 and p2, while p0 and p3 only bend the curve.
        /// </summary>
        private static Vector2 GetCatmullRomPosition(float x, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            //The coefficients of the cubic polynomial (except the 0.5f * which I added later for performance)
            Vector2 a = 2f * p1;
            Vector2 b = p2 - p0;
            Vector2 c = 2f * p0 - 5f * p1 + 4f * p2 - p3;
            Vector2 d = -p0 + 3f * p1 - 3f * p2 + p3;

            //The cubic polynomial: a + b * t + c * t^2 + d * t^3
            Vector2 pos = 0.5f * (a + (b * x) + (c * x * x) + (d * x * x * x));

            return pos;
        }

        public void InsertPointFromPreviousId(int previousPointId, Vector3 inputPosition)
        {
            // The new point goes right after the previous one, and after the last point it goes to
            // index 0. With 5 points, previous 2 gives 3 and previous 4 gives 0.
            var id = previousPointId == points.Count - 1 ? 0 : previousPointId + 1;
            var localSpace = transform.InverseTransformPoint(inputPosition);
            // The depth is dropped so the stored point lies on the polyline's local plane.
            localSpace.z = 0f;
            InsertPoints(id, localSpace);
        }

        public void InsertPointFromPosition(Vector2 localPosition)
        {
            // Inserting at the closest point's index puts the new point just before that point.
            InsertPoints(GetClosestPointID(localPosition), localPosition);
        }

        public int GetClosestPointID(Vector2 localPosition)
        {
            // Strict comparison keeps the first of equally close points; an empty list returns 0.
            var currentDistance = float.MaxValue;
            var id = 0;
            for (var i = 0; i < points.Count; i++)
            {
                var dist = Vector2.Distance(points[i], localPosition);
                if (dist < currentDistance)
                {
                    id = i;
                    currentDistance = dist;
                }
            }

            return id;
        }

        public void InsertPoint(int id, Vector3 inputPosition)
        {
            var localSpace = transform.InverseTransformPoint(inputPosition);
            localSpace.z = 0f;
            InsertPoints(id, localSpace);
        }
        /// <summary>
        /// Add point to this polyline (from a position in world space)
        /// Position in world space need to be transformed to local position
        /// </summary>
        /// <param name="inputPosition"></param>
        public void AddPoint(Vector3 inputPosition)
        {
            var localSpacePos = transform.InverseTransformPoint(inputPosition);
            localSpacePos.z = 0f;
            AddPoint((Vector2)localSpacePos);
        }

        /// <summary>
        /// Add a 2D point (no need to convert to local space)
        /// </summary>
        /// <param name="localPosition">local position of the point (position relative to the <see cref="transform"/> of this component)</param>
        private void AddPoint(Vector2 localPosition)
        {
            // The point is appended before relinking, and every linked data list then appends its
            // default value, keeping indexes aligned.
            points.Add(localPosition);
            LinkData();

            if(pointsData != null)
                foreach (var pointData in pointsData)
                {
                    pointData.AddPoint();
                }
        }

        private void ClearPoints()
        {
            points.Clear();
            LinkData();

            if (pointsData != null)
                foreach (var pointData in pointsData)
                {
                    pointData.ClearPoints();
                }
        }

        private void RemovePointsAt(int id)
        {
            points.RemoveAt(id);
            LinkData();

            if(pointsData != null)
                foreach (var pointData in pointsData)
                {
                    // Data lists remove the same index, so entry id stays paired with the same
                    // point.
                    pointData.RemovePointAt(id);
                }
        }

        private void InsertPoints(int id, Vector2 localPosition)
        {
            points.Insert(id, localPosition);
            LinkData();

            if(pointsData != null)
                foreach (var pointData in pointsData)
                {
                    // Each data list inserts its default at the same index as the new point.
                    pointData.InserPoint(id);
                }
        }

        /// <summary>
        /// Remove one point from the polyline
        /// </summary>
        /// <param name="id"></param>
        public void RemovePointLimited(int id)
        {
            // Removal only happens above MinimalPoints, so 3 points can drop to 2 but 2 stay 2.
            if(points.Count > MinimalPoints)
                RemovePointsAt(id);
        }

        public void RemovePoints(List<int> selectIds)
        {
            // Refuses the whole removal when fewer than MinimalPoints would remain, judged by the
            // number of entries in selectIds: 4 points and 3 ids change nothing.
            if(points.Count - selectIds.Count < MinimalPoints)
                return;

            var newList = new List<Vector2>();

            for (var i = 0; i < points.Count; i++)
            {
                if(selectIds.Contains(i))
                    continue;

                newList.Add(points[i]);
            }

            LinkData();

            if(pointsData != null)
                foreach (var pointData in pointsData)
                {
                    // Data lists drop the same indexes before points is replaced; both work from
                    // the old list's indexes, so the pairing holds.
                    pointData.RemovePoints(selectIds);
                }

            points = newList;
        }

        public void BlurPosition(float intensity, HashSet<int> excluded)
        {
            var newPositions = new Vector2[points.Count];

            var averageWeight = 1f / 3f;
            
            // Runs floor(intensity) + 1 passes weighted intensity, intensity − 1 and so on, and
            // Vector2.Lerp clamps each weight to 0..1. Intensity 1.5 gives a full averaging pass
            // and then a half one. Intensity 0 gives one pass that changes nothing.
            for (int j = (int)(intensity + 1f), i = 0; i < j; i++)
            {
                var lerpValue = intensity - i;

                for (var l = 0; l < points.Count; l++)
                {
                    if (excluded.Contains(l) == false)
                    {
                        // Each point averages with its two neighbours, wrapping at both ends
                        // whether closed or not. Reads come from points, which is only replaced
                        // after the pass, so all points move from the same old positions.
                        var average = (points[l] + points[l == 0 ? points.Count - 1 : l - 1] + points[l == points.Count - 1 ? 0 : l + 1]) * averageWeight;

                        newPositions[l] = Vector2.Lerp(points[l], average, lerpValue);
                    }
                    else
                    {
                        newPositions[l] = points[l];
                    }
                }

                // ToList copies, so the next pass can overwrite newPositions without altering
                // points.
                points = newPositions.ToList();
            }
        }


        /// <summary>
        /// Keeps a point only when the directions into and out of it have a dot product below
        /// tolerance. A straight point has dot 1, so tolerance 1 keeps only bends. Linked data
        /// lists drop the same entries.
        /// </summary>
        public void DecimatePoints(float tolerance, HashSet<int> excluded)
        {
            var shorterPoints = new List<Vector2>();
            var removedIds = new List<int>();

            for (var i = 0; i < points.Count; i++)
            {
                if (excluded.Contains(i) == false)
                {
                    // Neighbours wrap at both ends. A 90-degree corner has dot 0 and a full turn
                    // back has −1. A zero-length edge normalizes to zero, so a repeated point
                    // gives dot 0 and is kept for any tolerance above 0.
                    if (Vector2.Dot((points[i] - points[i == 0 ? points.Count - 1 : i - 1]).normalized, (points[i == points.Count - 1 ? 0 : i + 1] - points[i]).normalized) < tolerance)
                        shorterPoints.Add(points[i]);
                    else
                        removedIds.Add(i);
                }
                else
                {
                    shorterPoints.Add(points[i]);
                }
            }

            LinkData();

            if(pointsData != null)
                foreach (var pointData in pointsData)
                {
                    pointData.RemovePoints(removedIds);
                }

            points = shorterPoints;
        }

        /// <summary>
        /// Drops a point that lies within distanceMin of the original previous point, even if that
        /// point was itself dropped. Linked data lists drop the same entries.
        /// </summary>
        public void DeleteTooClosePoints(float distanceMin, HashSet<int> excluded)
        {
            var shorterPoints = new List<Vector2>();
            var removedIds = new List<int>();

            // Squared lengths are compared: distanceMin 0.5 becomes 0.25, so points 0.3 apart
            // (0.09) are dropped. A gap exactly equal to distanceMin is dropped too.
            var distanceMin2 = distanceMin * distanceMin;

            for (var i = 0; i < points.Count; i++)
            {
                // Point 0 is compared with the last point, so the closing gap counts as well.
                var previous = i == 0 ? points.Count - 1 : i - 1;

                if (excluded.Contains(i))
                {
                    shorterPoints.Add(points[i]);
                    continue;
                }

                //Equivalent of Vector2.Distance, avoid using sqr root
                if (Vector2.SqrMagnitude(points[previous] - points[i]) > distanceMin2)
                {
                    shorterPoints.Add(points[i]);
                }
                else
                {
                    removedIds.Add(i);
                }
            }

            LinkData();

            if(pointsData != null)
                foreach (var pointData in pointsData)
                {
                    pointData.RemovePoints(removedIds);
                }

            points = shorterPoints;
        }
    }
}
