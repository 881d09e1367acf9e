/*
 * Sweeps a ring of subdivision vertices along the smoothed points of the Polyline2D to build a
 * tube, reading per-point radius and color from SizePoints and ColorPoints components that are
 * added on first access. BuildMesh runs in stages over shared private buffers: a bisector normal
 * for each sample, a ring oriented by that normal, U from accumulated polyline length and V around
 * the ring, and finally triangles stitching consecutive rings. The simple type leaves out the end
 * samples, which serve only as neighbours for the end normals. The loop type rings every sample
 * and appends a copy of the first ring to close the tube.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;
using UnityEngine.Assertions;

namespace Magic.Visual
{
    /// <summary>
    /// Builds a tube mesh along the points of a Polyline2D component, with per-point color and size.
    /// </summary>
    [Serializable]
    [ExecuteInEditMode()]
    public class TubeMeshBuilder : BasePolyline2DMeshBuilder
    {


        /// <summary>
        /// Body form.
        /// </summary>
        public float radius = 1;
        /// <summary>
        /// Ring vertex count; BuildMesh clamps it to 2..10 in place.
        /// </summary>
        public int subdivision= 3;
        /// <summary>
        /// U gained per unit of polyline length.
        /// </summary>
        public float uvScale = 0.2f;


        /// <summary>
        /// Samples per polyline segment requested from GetPointsLocalSpace2D; the ring counts in
        /// BuildMesh depend on it.
        /// </summary>
        [Range(1,6)]
        public int smoothing = 1;





        public sTubeType type;
        public enum sTubeType { simple,loop }

        public float offset;
        /// <summary>
        /// Reverses the V order around each ring.
        /// </summary>
        public bool invertV;
        /// <summary>
        /// Added to every U value.
        /// </summary>
        public float uOffset;


        public bool enableAmbiantColor;
        /// <summary>
        /// When enabled, this gradient is sampled by the direction of each ring's normal.
        /// </summary>
        [GradientUsage(true)]
        public Gradient ambiantColor;

        public bool enableVerticalColor;
        /// <summary>
        /// When enabled, this gradient is sampled across each ring from V 0 to 1.
        /// </summary>
        [GradientUsage(true)]
        public Gradient verticalColor;


        #region Privates
        /// <summary>
        /// Per-build buffers, reallocated by BuildMesh; angleNormals holds one normal per ring.
        /// </summary>
        float[] distances;
        Vector2[] uVs;
        Vector3[] vertices;
        Color[] vertexColors;
        Vector3[] angleNormals;
        List<int> triangles;
        #endregion



        [SerializeField]
        [HideInInspector]
        ColorPoints colorPoints=null;
        [SerializeField]
        [HideInInspector]
        FloatPoints floatPoints=null;
        /// <summary>
        /// Adds a ColorPoints component when none is referenced, and initialises it on the polyline
        /// with FriezeSetting's default color and a label.
        /// </summary>
        public ColorPoints ColorPoints {
            get
            {
                if (colorPoints == null)
                {
                    colorPoints = gameObject.AddComponent<ColorPoints>();
                    colorPoints.Set(Polyline2D, SingletonScriptableObject<Magic.Visual.FriezeSetting>.Instance.defaultColorPoint,"Frieze Color",this);
                }
                return colorPoints;
            }
            set
            {
                colorPoints = value;
            }
        }
        /// <summary>
        /// Same lazy creation, for per-point sizes.
        /// </summary>
        public FloatPoints SizePoints
        {
            get
            {
                if (floatPoints == null)
                {
                    floatPoints = gameObject.AddComponent<FloatPoints>();
                    floatPoints.Set(Polyline2D, SingletonScriptableObject<Magic.Visual.FriezeSetting>.Instance.defaultSizePoint, "Frieze Size",this);
                }
                return floatPoints;
            }
            set
            {
                floatPoints = value;
            }
        }


        /// <summary>
        /// Opens the polyline and resets the per-point colors and sizes, creating those components
        /// if they are missing.
        /// </summary>
        public void Reset()
        {
            base.Reset();
            Polyline2D.closed = false;
            ColorPoints.ResetAllValueToDefault();
            SizePoints.ResetAllValueToDefault();
        }

        public override MeshBuilder.MeshbuilderMesh BuildMesh()
        {
            base.BuildMesh();



            subdivision = Mathf.Clamp(subdivision, 2, 10);
            int numPoints = Polyline2D.points.Count;
            radius = Mathf.Max(0, radius);
            
            // Ring count: simple with 5 points and smoothing 2 gives 3 + 2 × 1 = 5; loop with 5
            // points and smoothing 2 gives 10.
            int numCurve = type == sTubeType.simple ? numPoints - 2 + (numPoints - 3) * (smoothing-1) : numPoints * smoothing;
           
            // The loop type reserves one extra ring for the seam copy: 4 points, smoothing 1 and
            // subdivision 3 give 4 × 3 + 3 = 15 vertices.
            int numVertices = numCurve * subdivision + (type == sTubeType.loop ? subdivision : 0);
            var points2D = new List<Vector2>(
                Polyline2D.GetPointsLocalSpace2D(smoothing));


            int nPoints = points2D.Count;

            vertices = new Vector3[numVertices];
            vertexColors = new Color[numVertices];
            angleNormals = new Vector3[numCurve];
            uVs=new Vector2[numVertices];
            triangles = new List<int>();

            int lineVerticesCount = 0;
            // Simple mode skips smoothing samples at each end, so sample j always has neighbours
            // j-1 and j+1.
            int j = type == sTubeType.simple ? smoothing :0 ;
            while (j < nPoints + (type == sTubeType.simple ? -smoothing : 0))
            {
                Vector2 lastVertice;

                // The loop type wraps neighbours across the ends.
                if (type == sTubeType.loop)
                    lastVertice = points2D[j == 0 ? points2D.Count - 1 : j - 1] - points2D[j];
                else
                    lastVertice = points2D[j - 1] - points2D[j];
                Vector2 nextVertice = type == sTubeType.loop ? points2D[j == points2D.Count - 1 ? 0 :j + 1]- points2D[j]: points2D[j+1] - points2D[j];
                float angle = MagicGeometry.SignedAngleBetween(lastVertice, nextVertice, Vector3.forward);
                // Negative signed angles are mapped into 0..360, so halving measures the bisector
                // from lastVertice in one consistent direction. On a straight run the vectors are
                // 180° apart and the rotation is 90.
                if (angle < 0) angle = 360 - Mathf.Abs(angle);
                angle *= 0.5f;
                var normal = MagicGeometry.RotateWithQuat(lastVertice, angle);
                // Normalised because lastVertice carries the segment length.
                var nextNormal = normal.normalized;
                angleNormals[lineVerticesCount++] = nextNormal;



                j++;
            }

            int vertexCount = 0, vertColorCount = 0, angleNormalCount = 0;
            // V step across a ring: subdivision 3 gives 0, 0.5 and 1.
            float step = 1f / (subdivision - 1);

            // Starts at the same sample as the normal loop, so angleNormalCount stays paired with
            // i.
            int i = type == sTubeType.loop ? 0 : smoothing;
            while (i < nPoints + (type == sTubeType.loop ? 0 : -smoothing))
            {

                Vector3 center = points2D[i];
                // For the loop type with smoothing above 1, the lookup index is shifted by one
                // sample and wraps to 0 at the end; otherwise the sample index is used directly.
                Color constantColor = myColor * GetColor(type==sTubeType.loop? (smoothing==1? i: i == nPoints - 1 ? 0 : i + 1) : i);
                if (enableAmbiantColor)
                {
                   
                    // The value is 0 when the normal points up and 1 when it points down.
                    var ai = Vector2.Angle(angleNormals[angleNormalCount], Vector2.up) / 180;
                    var ambiant = ambiantColor.Evaluate(ai);

                    // Each channel becomes color × (ambient + color), with alpha kept: red 0.5
                    // with ambient red 0.2 gives 0.35.
                    constantColor = constantColor * new Color(ambiant.r + constantColor.r, ambiant.g + constantColor.g, ambiant.b + constantColor.b, constantColor.a);
                }

                // Turns the ring's local Y-Z plane so that local Z follows the normal and local Y
                // the depth axis, placing the ring across the path.
                var targetRotation = Quaternion.LookRotation(angleNormals[angleNormalCount], Vector3.forward);


                float localRadius = GetSize(type == sTubeType.loop? smoothing==1 ? i:i == nPoints-1 ? 0 : i+1 : i) * radius;


                //draw a circle
                for (int k = 0; k < subdivision; k++)
                {
                    // Angles at k/subdivision of a full turn leave no duplicate seam vertex:
                    // subdivision 4 gives 0°, 90°, 180° and 270°.
                    var unitCircleVertex = GetPointOnCircle(((float)k / (float)subdivision) * Mathf.PI * 2, localRadius, center,
                        targetRotation);
                    vertices[vertexCount++] = unitCircleVertex;
                    vertexColors[vertColorCount++] = enableVerticalColor ? verticalColor.Evaluate(step * k)*constantColor : constantColor;
                }

                angleNormalCount++;

                i++;
            }






            //Set triangles
            int lastIndex = numVertices - subdivision;
            int tempNbVerticesTube = 0;
           

            switch (type)
            {
                case sTubeType.simple:
                    // One U distance per ringed polyline point: the interior points for simple,
                    // and every point plus the return for loop.
                    tempNbVerticesTube = numPoints - 2;
                    break;
                case sTubeType.loop:
                    tempNbVerticesTube = numPoints+1;
                    break;
            }


           
            distances = new float[tempNbVerticesTube];            
            
            float dist = 0;
            distances[0] = dist;

            switch (type)
            {
                case sTubeType.simple:
                    for (int k = 1; k < distances.Length; k++)
                    {
                        // For simple, entry k adds the segment from point k to point k+1: points
                        // at x 0, 1, 3 and 6 with uvScale 0.2 give [0, 0.4].
                        dist += Vector2.Distance(Polyline2D.points[k + 1], Polyline2D.points[k]) * uvScale;
                        distances[k] = dist;
                    }
                    if (uOffset != 0)
                    {
                        for (int k = 0; k < distances.Length; k++)
                        {
                            distances[k] += uOffset;
                        }
                    }
                    break;
                case sTubeType.loop:
                    for (int k = 1; k < distances.Length - 1; k++)
                    {
                        // For loop, entries follow the polyline from point 0, and the last entry
                        // adds the closing segment.
                        dist += Vector2.Distance(Polyline2D.points[k - 1], Polyline2D.points[k]) * uvScale;
                        distances[k] = dist;
                    }
                    dist += Vector2.Distance(Polyline2D.points[0], Polyline2D.points[numPoints-1]) * uvScale;
                    distances[distances.Length - 1] = dist;

                    // Rescales so the loop's total U is a whole number of at least 1, letting the
                    // texture meet itself at the seam: a total of 2.6 becomes 2, and 0.4 becomes
                    // 1.
                    float dif = Mathf.Max(1, (int)dist) / dist;
                    for (int k = 0; k < distances.Length; k++)
                    {
                        distances[k] = distances[k] * dif;
                    }
                    if (uOffset != 0)
                    {
                        for (int k = 0; k < distances.Length; k++)
                        {
                            distances[k] += uOffset;
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // k2 counts samples within the current polyline segment and distId indexes that
            // segment, so U steps evenly between the segment's two distances.
            int k2 = 0;
            int distId = 0;
            float lastSegmentUv= 0;
           
            switch (type)
            {
                case sTubeType.simple:
                    for (int l = 0; l < numVertices; l++)
                    {
                        if (k2 == 0)
                        {
                            // Per-sample U step: distances 0 and 0.4 with smoothing 2 give 0 and
                            // 0.2 for the segment's two rings. On the last ring the step is 0.
                            lastSegmentUv = smoothing == 1 ? 0 : (distances[distId + (l < numVertices - subdivision ? 1 : 0)] - distances[distId]) / smoothing;
                        }
                        // Writing from the ring's end reverses V, so vertex k gets 1 - step × k.
                        if (invertV)
                        {
                            int revertl = subdivision - 1;
                            for (int k = 0; k < subdivision; k++)
                            {
                                uVs[l + revertl] = (new Vector2(distances[distId] + k2 * lastSegmentUv, step * k));
                                revertl--;
                            }
                        }
                        else
                        {
                            for (int k = 0; k < subdivision; k++)
                            {
                                uVs[l + k] = (new Vector2(distances[distId] + k2 * lastSegmentUv, step * k));

                            }
                        }

                        k2++;
                        if (k2 >= smoothing)
                        {
                            k2 = 0;
                            distId++;
                        }
                        // Together with the loop's own increment, this advances l by one whole
                        // ring.
                        l += (subdivision-1);
                    }
                    break;
                case sTubeType.loop:
                    // Same UV pass for the loop type.
                    for (int l = 0; l < numVertices; l++)
                    {
                        if (k2 == 0)
                        {
                            lastSegmentUv = smoothing == 1 ? 0 : (distances[distId + (l < numVertices - subdivision ? 1 : 0)] - distances[distId]) / smoothing;
                        }
                        if (invertV)
                        {
                            int revertl = subdivision - 1;
                            for (int k = 0; k < subdivision; k++)
                            {
                                uVs[l + revertl] = (new Vector2(distances[distId] + k2 * lastSegmentUv, step * k));
                                revertl--;
                            }
                        }
                        else
                        {
                            for (int k = 0; k < subdivision; k++)
                            {
                                uVs[l + k] = (new Vector2(distances[distId] + k2 * lastSegmentUv, step * k));

                            }
                        }

                        k2++;
                        if (k2 >= smoothing)
                        {
                            k2 = 0;
                            distId++;
                        }
                        l += (subdivision - 1);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            
            int v0 = 0;
            // Each pair of consecutive rings gets subdivision - 1 quads of two triangles. They are
            // built from vertices v and v+1 of this ring and their counterparts one ring on.
            while (v0 < lastIndex)
            {
                for (int v = 0; v < subdivision - 1; ++v)
                {
                    triangles.Add(v0 + v);
                    triangles.Add(v0 + 1 + v);
                    triangles.Add(v0 + subdivision + v);
                    triangles.Add(v0 + 1 + v);
                    triangles.Add(v0 + 1 + subdivision + v);
                    triangles.Add(v0 + subdivision + v);
                }
                v0 += subdivision;
            }

            //Close the seam of each ring
            int v2 = 0;
            while (v2 < lastIndex)
            {
                // Adds the quad between each ring's last and first vertices and the same pair on
                // the next ring, which the loop above leaves open.
                triangles.Add(subdivision - 1 + v2);
                triangles.Add(subdivision + v2);
                triangles.Add(subdivision * 2 - 1 + v2);
                triangles.Add(subdivision - 1 + v2);

                triangles.Add(v2);
                triangles.Add(subdivision + v2);

                v2 += subdivision;
            }

            if (type == sTubeType.loop)
            {
                // The extra ring takes the first ring's positions and colors but keeps its own
                // UVs, so its U ends at the whole-number total while it sits on the first ring.
                for (int l = 0; l < subdivision; l++)
                {
                    vertices[l + numVertices - subdivision] = vertices[l];
                    vertexColors[l + numVertices - subdivision] = vertexColors[l];
                }

                // Adds triangles between the last ring and ring 0.
                for (int z = 0; z < subdivision - 1; z++)
                {
                    triangles.Add((lastIndex) - subdivision + subdivision + z);
                    triangles.Add(1 + z);
                    triangles.Add(z);
                    triangles.Add((lastIndex) - subdivision + subdivision + z);
                    triangles.Add((lastIndex) - subdivision + 1 + subdivision + z);
                    triangles.Add(1 + z);
                }
            }



            return new MeshBuilder.MeshbuilderMesh()
            {
                vertices = vertices, uv = uVs, triangles = triangles.ToArray(), colors = vertexColors
            };




        }


        /// <summary>
        /// Splits a sample index into a polyline point and a fraction, then smooth-steps between
        /// that point's size and the next, wrapping to point 0 after the last: smoothing 3 and
        /// index 7 give point 2 at 1/3.
        /// </summary>
        float GetSize(int interpolatedID)
        {
            if (smoothing > 1 )
            {
                float value01 = (float)interpolatedID / (float)smoothing;
                int beginId = (int)value01;
                value01 -= beginId;
                return Mathf.SmoothStep(SizePoints.pointsData[beginId], SizePoints.pointsData[beginId == Polyline2D.points.Count - 1 ? 0 : beginId + 1], value01);
            }
            return SizePoints.pointsData[interpolatedID];
        }
        Vector3 GetPointOnCircle(float angle, float localRadius, Vector2 center, Quaternion normRot)
        {
            // Places the ring point in the local Y-Z plane and then rotates it.
            Vector3 circleLocalPos = normRot * new Vector3(0, localRadius * Mathf.Cos(angle), localRadius * Mathf.Sin(angle));
            // Only x and y are offset by the 2D center; z stays as rotated.
            circleLocalPos = new Vector3(center.x + circleLocalPos.x, center.y + circleLocalPos.y, circleLocalPos.z);
            return circleLocalPos;
        }


        /// <summary>
        /// Uses the same split as GetSize, but blends the colors linearly.
        /// </summary>
        Color GetColor(int interpolatedId)
        {
            if (smoothing > 1)
            {
                float value01 = (float)interpolatedId / (float)smoothing;
                int beginId = (int)value01;
                value01 -= beginId;
                return Color.Lerp(ColorPoints.pointsData[beginId], ColorPoints.pointsData[beginId==Polyline2D.points.Count-1 ? 0: beginId + 1], value01);
            }
            return ColorPoints.pointsData[interpolatedId];
        }
    }
}
