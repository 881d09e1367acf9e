/*
 * Builds a ribbon mesh along the component's smoothed 2D polyline, where each kept smoothed point
 * becomes a ring of `subdivision` vertices spread across the width along a corner-bisecting
 * normal. BuildMesh runs fixed stages over shared private arrays: per-ring normals first, then
 * ring positions and colors (through GetColor and GetSize over the ColorPoints and SizePoints
 * components), then cumulative control-point distances, then UVs from those distances, then quads
 * between consecutive rings. The type picks an open strip (simple), a closed ring whose first ring
 * is repeated at the end (loop), or an open strip with separately mapped end caps (ending). Any
 * exception during the build is logged and BuildMesh returns null.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual {
    [Serializable]
    [ExecuteInEditMode]
    public class FriezeMeshBuilder : BasePolyline2DMeshBuilder {
        /// <summary>
        /// Created on first read: a ColorPoints component is added to this GameObject and set up
        /// with the polyline and the setting's default color, and the serialized backing field
        /// keeps that component for later reads.
        /// </summary>
        public ColorPoints ColorPoints {
            get {
                if (colorPoints != null) return colorPoints;
                colorPoints = gameObject.AddComponent<ColorPoints>();
                colorPoints.Set(Polyline2D, FriezeSetting.Instance.defaultColorPoint, "Frieze Color", this);

                return colorPoints;
            }
            set => colorPoints = value;
        }

        /// <summary>
        /// Same lazy pattern as ColorPoints, holding the per-point size that GetSize turns into
        /// each ring's half-width.
        /// </summary>
        public FloatPoints SizePoints {
            get {
                if (floatPoints != null) return floatPoints;
                floatPoints = gameObject.AddComponent<FloatPoints>();
                floatPoints.Set(Polyline2D, FriezeSetting.Instance.defaultSizePoint, "Frieze Size", this);

                return floatPoints;
            }
            set => floatPoints = value;
        }

        /// <summary>
        /// Distance each ring is moved back along its normal; it is subtracted from every vertex of
        /// the ring and is not scaled by the size points.
        /// </summary>
        public float offset;

        /// <summary>
        /// Reverses V within each ring by writing the same V values from the last vertex of the
        /// ring backward.
        /// </summary>
        public bool invertV;
        /// <summary>
        /// Added to every U distance for the simple and loop types; the ending type does not use
        /// it.
        /// </summary>
        public float uOffset;

        public bool enableProfil;
        /// <summary>
        /// Sampled at 0..1 across each ring to give every vertex its Z, so the ribbon can rise out
        /// of the plane.
        /// </summary>
        public AnimationCurve profil;

        public bool enableAmbiantColor;
        /// <summary>
        /// Sampled by normal direction: a normal pointing up reads the gradient at 0, one pointing
        /// down reads it at 1.
        /// </summary>
        [GradientUsage(true)]
        public Gradient ambiantColor;

        public bool enableVerticalColor;
        /// <summary>
        /// Sampled at 0..1 across each ring and multiplied into that vertex's color.
        /// </summary>
        [GradientUsage(true)]
        public Gradient verticalColor;

        /// <summary>
        /// Cumulative U value at each control point in the span the type maps, used to place ring
        /// UVs.
        /// </summary>
        private float[] distances;
        private Vector2[] uVs;
        private Vector3[] vertices;
        private Color[] vertexColors;
        /// <summary>
        /// Unit bisector normal for each ring, indexed by ring rather than by smoothed point index.
        /// </summary>
        private Vector3[] angleNormals;
        private List<int> triangles;

        [SerializeField] [HideInInspector] private ColorPoints colorPoints;
        [SerializeField] [HideInInspector] private FloatPoints floatPoints;

        /// <summary>
        /// Resets both point components to their defaults and gives profil a new curve built from
        /// the setting's keys, so later edits to this curve leave the shared default untouched.
        /// </summary>
        public void Reset() {
            base.Reset();

            ColorPoints.ResetAllValueToDefault();
            SizePoints.ResetAllValueToDefault();
            profil = new AnimationCurve(FriezeSetting.Instance.defaultFriezeProfil.keys);
        }

        public override MeshBuilder.MeshbuilderMesh BuildMesh() {
            base.BuildMesh();

            try {
                // Clamping keeps intervale = 1/(subdivision - 1) finite and bounds the ring size;
                // a negative width is raised to 0.
                subdivision = Mathf.Clamp(subdivision, 2, 10);
                var polyPointCount = Polyline2D.points.Count;
                width = Mathf.Max(0f, width);

                // compute how many vertices
                var totalSmoothingPointCount =
                    type != sFriezeType.loop
                        ? polyPointCount - 2 + (polyPointCount - 3) * (smoothing - 1)
                        : polyPointCount * smoothing;
                // Open types keep polyPointCount - 2 + (polyPointCount - 3) × (smoothing - 1)
                // rings, so 6 points with smoothing 2 give 4 + 3 = 7 rings; a loop keeps
                // polyPointCount × smoothing rings plus one spare ring slot that later receives a
                // copy of ring 0.
                var totalVerticesCount = totalSmoothingPointCount * subdivision +
                                         (type == sFriezeType.loop ? subdivision : 0);


                // The ending type duplicates one ring at the start cap boundary and, with more
                // than five control points, another at the end cap boundary, each adding
                // subdivision vertices.
                if (type == sFriezeType.ending) {
                    if (polyPointCount > 5) {
                        totalVerticesCount += subdivision * 2;
                    } else {
                        totalVerticesCount += subdivision;
                    }
                }

                // get all smoothed points from polyline2D
                var smoothedPoyline = new List<Vector2>(Polyline2D.GetPointsLocalSpace2D(smoothing));
                var smoothedPointCount = smoothedPoyline.Count;

                vertices = new Vector3[totalVerticesCount];
                vertexColors = new Color[totalVerticesCount];
                // angleNormals holds one entry per ring, while the vertex, color and UV arrays
                // hold one per ring vertex.
                angleNormals = new Vector3[totalSmoothingPointCount];
                uVs = new Vector2[totalVerticesCount];
                triangles = new List<int>();

                // n counts rings as the normal loop advances; open types skip smoothing smoothed
                // points at each end, which keeps i - 1 and i + 1 in range, while the loop type
                // wraps its neighbours around the list ends.
                var n = 0;

                // Record data that vary along the polyline
                for (var i = type != sFriezeType.loop ? smoothing : 0;
                    i < smoothedPointCount + (type != sFriezeType.loop ? -smoothing : 0);
                    i++) {
                    Vector2 prevDiff;

                    if (type == sFriezeType.loop)
                        prevDiff = smoothedPoyline[i == 0 ? smoothedPoyline.Count - 1 : i - 1] - smoothedPoyline[i];
                    else
                        prevDiff = smoothedPoyline[i - 1] - smoothedPoyline[i];

                    var nextDiff = type != sFriezeType.loop
                        ? smoothedPoyline[i + 1] - smoothedPoyline[i]
                        : smoothedPoyline[i == smoothedPoyline.Count - 1 ? 0 : i + 1] - smoothedPoyline[i];

                    // The signed angle from prevDiff to nextDiff is folded into 0..360 and halved,
                    // so rotating prevDiff by it aims along the corner's bisector; on a straight
                    // run the two differences are opposite, the angle is 180, and the 90 degree
                    // turn makes the normal perpendicular to the line.
                    float angle = MagicGeometry.SignedAngleBetween(prevDiff, nextDiff, Vector3.forward);

                    if (angle < 0) angle = 360f - Mathf.Abs(angle);
                    angle *= 0.5f;

                    var normal = MagicGeometry.RotateWithQuat(prevDiff, angle);
                    var normalN = normal.normalized;

                    angleNormals[n++] = normalN;
                }

                // cuId and colId advance together through the vertex and color arrays, while uID
                // picks the current ring's normal.
                var cuId = 0;
                var colId = 0;
                var uID = 0;

                // Across-ring step: subdivision 3 gives 0.5, so p = 0, 1, 2 sample t = 0, 0.5, 1
                // and Lerp(width, -width) places the vertices at +width, 0 and -width along the
                // scaled normal.
                var intervale = 1f / (subdivision - 1f);
                // Smoothed point indices where the ending type writes its duplicate rings: index 2
                // × smoothing, and the index 2 × smoothing before the last smoothed point.
                var pointEndingSecondPart = 2 * smoothing;
                var pointEndingSecondPart2 = smoothedPointCount - 1 - smoothing * 2;

                // process vertices position and color from smoothed polyline
                for (var i = type == sFriezeType.loop ? 0 : smoothing;
                    i < smoothedPointCount + (type == sFriezeType.loop ? 0 : -smoothing);
                    i++) {
                    var pos = (Vector3) smoothedPoyline[i];
                    // For the loop type with smoothing above 1, the color and size index is
                    // shifted one ahead and the last smoothed point wraps to 0; every other case
                    // reads index i directly.
                    var color = myColor * GetColor(type != sFriezeType.loop || smoothing == 1
                        ? i
                        : i == smoothedPointCount - 1
                            ? 0
                            : i + 1);

                    if (enableAmbiantColor) {
                        // Vector2.Angle gives 0..180 degrees, and 0.0055556 is about 1/180, which
                        // maps that range onto the gradient's 0..1.
                        var ambColor = ambiantColor.Evaluate(
                            Vector2.Angle(angleNormals[uID], Vector2.up) * 0.0055556f);
                        // Each RGB channel becomes color × (ambient + color), so the gradient
                        // brightens the ring, while the alpha factor passed in is color.a.
                        color *= new Color(ambColor.r + color.r, ambColor.g + color.g, ambColor.b + color.b,
                            color.a);
                    }

                    // Per-ring half-width vector: the unit normal scaled by the interpolated size
                    // point.
                    var offsetMultiplier = angleNormals[uID] * GetSize(type != sFriezeType.loop || smoothing == 1
                        ? i
                        : i == smoothedPointCount - 1
                            ? 0
                            : i + 1);
                    var invertOffset = angleNormals[uID] * offset;

                    for (var p = 0; p < subdivision; p++) {
                        // Each vertex is the ring center, moved across by ±width × size, lifted in
                        // Z by the profile when enabled, and pulled back by offset along the
                        // normal.
                        vertices[cuId++] = pos
                                         + offsetMultiplier * Mathf.Lerp(width, -width, intervale * p)
                                         + new Vector3(0, 0, enableProfil ? profil.Evaluate(intervale * p) : 0)
                                         - invertOffset;
                        vertexColors[colId++] = enableVerticalColor
                            ? verticalColor.Evaluate(intervale * p) * color
                            : color;
                    }

                    // add second subdivision
                    if (type == sFriezeType.ending) {
                        // Writing the same ring twice gives the cap and the body separate vertices
                        // at one position so they can carry different UVs; the triangle pass skips
                        // the quad between the two copies.
                        if (i == pointEndingSecondPart) {
                            for (var p = 0; p < subdivision; p++) {
                                vertices[cuId++] = pos
                                                 + offsetMultiplier *
                                                 Mathf.Lerp(width, -width, intervale * p)
                                                 + new Vector3(0, 0,
                                                       enableProfil ? profil.Evaluate(intervale * p) : 0)
                                                 - invertOffset;
                                vertexColors[colId++] = enableVerticalColor
                                    ? verticalColor.Evaluate(intervale * p) * color
                                    : color;
                            }
                        }

                        // Only with more than five control points does the end cap get its own
                        // duplicate ring, matching the extra subdivision counted earlier.
                        if (polyPointCount > 5 && i == pointEndingSecondPart2) {
                            for (var p = 0; p < subdivision; p++) {
                                vertices[cuId++] = pos
                                                 + offsetMultiplier *
                                                 Mathf.Lerp(width, -width, intervale * p)
                                                 + new Vector3(0, 0,
                                                       enableProfil ? profil.Evaluate(intervale * p) : 0)
                                                 - invertOffset;
                                vertexColors[colId++] = enableVerticalColor
                                    ? verticalColor.Evaluate(intervale * p) * color
                                    : color;
                            }
                        }
                    }

                    uID++;
                }

                // compute uvs points

                // vertices count without the last segment
                var vertCountButLast = totalVerticesCount - subdivision;

                // distances compute
                switch (type) {
                    // Distances are measured between control points, not smoothed points: simple
                    // covers control points 1 to polyPointCount - 2, loop every control point plus
                    // a closing entry, and ending control points 2 to polyPointCount - 3.
                    case sFriezeType.simple:
                        distances = new float[polyPointCount - 2];
                        break;
                    case sFriezeType.loop:
                        distances = new float[polyPointCount + 1];
                        break;
                    case sFriezeType.ending:
                        distances = new float[polyPointCount - 4];
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                
                var totalDistance = 0f;
                // Throws IndexOutOfRange when the array has length 0 (for example ending with 4
                // points); the catch below logs it and builds nothing.
                distances[0] = totalDistance;

                switch (type) {
                    case sFriezeType.simple:
                        for (var i = 1; i < distances.Length; i++) {
                            // Adds the segment from control point i to i + 1, scaled by uvScale,
                            // so distances[i] holds the U at control point i + 1.
                            totalDistance +=
                                Vector2.Distance(Polyline2D.points[i + 1], Polyline2D.points[i]) * uvScale;
                            distances[i] = totalDistance;
                        }

                        if (uOffset != 0f)
                            for (var i = 0; i < distances.Length; i++) {
                                distances[i] += uOffset;
                            }

                        break;
                    case sFriezeType.loop:
                        // Entries 1 to length - 2 accumulate segments up to control point i; the
                        // closing segment back to point 0 fills the final entry below.
                        for (var i = 1; i < distances.Length - 1; i++) {
                            totalDistance +=
                                Vector2.Distance(Polyline2D.points[i - 1], Polyline2D.points[i]) * uvScale;
                            distances[i] = totalDistance;
                        }

                        totalDistance += Vector2.Distance(Polyline2D.points[0], Polyline2D.points[polyPointCount - 1]) *
                                         uvScale;
                        distances[distances.Length - 1] = totalDistance;

                        // Rescales so the seam lands on a whole number of U repeats, at least 1: a
                        // total of 3.7 gives a ratio of 3 / 3.7 and a final U of 3, which matches
                        // ring 0's U of 0 in a repeating texture.
                        var distRatio = Mathf.Max(1, (int) totalDistance) / totalDistance;
                        for (var i = 0; i < distances.Length; i++) {
                            distances[i] = distances[i] * distRatio;
                        }

                        if (uOffset != 0f)
                            for (var i = 0; i < distances.Length; i++) {
                                distances[i] += uOffset;
                            }

                        break;
                    case sFriezeType.ending:
                        for (var i = 1; i < distances.Length; i++) {
                            totalDistance +=
                                Vector2.Distance(Polyline2D.points[i + 2], Polyline2D.points[i + 1]) * uvScale;
                            distances[i] = totalDistance;
                        }

                        // Rounding to a whole number of repeats (at least 1) lets the end cap meet a
                        // complete tile; a zero length body keeps its zero distances.
                        var distRatio2 = totalDistance > 0 ? Mathf.Max(1, Mathf.FloorToInt(totalDistance)) / totalDistance : 0;
                        for (var i = 0; i < distances.Length; i++) {
                            distances[i] *= distRatio2;
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                var indexDist = 0;
                var sIndex = 0;
                var incIndex = 0f;

                // For the ending caps, uvInterval makes smoothing × subdivision vertex steps span
                // 0.5 in U, and intervalV makes a ring span 0.5 in V, so the caps use V 0..0.5
                // (start cap at U 0..0.5, end cap at U 0.5..1) while the body uses V 0.5..1.
                var uvInterval = 1f / (smoothing * 2f * subdivision);
                var intervalV = intervale * 0.5f;
                // First vertex of the start cap's last ring; the ring after it is its duplicate,
                // which starts the body.
                var endingStartVertex = smoothing * subdivision;
                // First vertex of the ring whose duplicate follows it to start the end cap,
                // smoothing + 2 rings before the end of the array.
                var endingEndVertex = totalVerticesCount - smoothing * subdivision - subdivision * 2;

                // process uvs from smoothed points
                switch (type) {
                    case sFriezeType.simple:
                        for (var i = 0; i < totalVerticesCount; i += subdivision) {
                            // At the first ring of each control point span, incIndex becomes the
                            // gap to the next distance divided by smoothing, so smoothing 2 with
                            // distances 0 and 1 gives rings at U 0, 0.5 and then 1; the last ring
                            // reuses its own distance so the read stays inside the array.
                            if (sIndex == 0) {
                                incIndex = smoothing == 1
                                    ? 0
                                    : (distances[indexDist + (i < totalVerticesCount - subdivision ? 1 : 0)] -
                                       distances[indexDist]) / smoothing;
                            }

                            // V runs 0..1 across the ring, and invertV stores the same values
                            // starting from the far vertex.
                            if (invertV) {
                                int sub = subdivision - 1;
                                for (var u = 0; u < subdivision; u++) {
                                    uVs[i + sub] = new Vector2(distances[indexDist] + sIndex * incIndex,
                                        intervale * u);
                                    sub--;
                                }
                            }
                            else {
                                for (var u = 0; u < subdivision; u++) {
                                    uVs[i + u] = new Vector2(distances[indexDist] + sIndex * incIndex,
                                        intervale * u);
                                }
                            }

                            // indexDist moves to the next control point after every smoothing
                            // rings.
                            sIndex++;
                            if (sIndex >= smoothing) {
                                sIndex = 0;
                                indexDist++;
                            }
                        }

                        break;
                    case sFriezeType.loop:
                        // Same mapping as simple; for the loop, the spare last ring reaches the
                        // final distances entry, so its U is the rounded total.
                        for (var i = 0; i < totalVerticesCount; i += subdivision) {
                            if (sIndex == 0) {
                                incIndex = smoothing == 1
                                    ? 0
                                    : (distances[indexDist + (i < totalVerticesCount - subdivision ? 1 : 0)] -
                                       distances[indexDist]) / smoothing;
                            }

                            if (invertV) {
                                int sub = subdivision - 1;
                                for (var u = 0; u < subdivision; u++) {
                                    uVs[i + sub] = new Vector2(distances[indexDist] + sIndex * incIndex,
                                        intervale * u);
                                    sub--;
                                }
                            }
                            else {
                                for (var u = 0; u < subdivision; u++) {
                                    uVs[i + u] = new Vector2(distances[indexDist] + sIndex * incIndex,
                                        intervale * u);
                                }
                            }

                            sIndex++;
                            if (sIndex >= smoothing) {
                                sIndex = 0;
                                indexDist++;
                            }
                        }

                        break;
                    case sFriezeType.ending:

                        // Start cap rings, up to and including the ring at endingStartVertex, get
                        // U from 0 to 0.5 by vertex step: smoothing 1 and subdivision 3 give
                        // uvInterval 1/6, so the two rings sit at U 0 and 0.5.
                        for (var i = 0; i <= endingStartVertex; i += subdivision) {
                            var u = i * uvInterval;
                            if (invertV) {
                                int sub = subdivision - 1;
                                for (var p = 0; p < subdivision; p++) {
                                    uVs[i + sub] = new Vector2(u, intervalV * p);
                                    sub--;
                                }
                            }
                            else {
                                for (var p = 0; p < subdivision; p++) {
                                    uVs[i + p] = new Vector2(u, intervalV * p);
                                }
                            }
                        }

                        if (invertV) {
                            // End cap rings, from the duplicate ring onward, run U 0.5..1 with V
                            // 0..0.5.
                            for (var i = endingEndVertex + subdivision; i < totalVerticesCount;
                                i += subdivision) {
                                int sub = subdivision - 1;
                                var u = (i - endingEndVertex - subdivision) * uvInterval + 0.5f;
                                for (var p = 0; p < subdivision; p++) {
                                    uVs[i + sub] = new Vector2(u, intervalV * p);
                                    sub--;
                                }
                            }
                        }
                        else {
                            for (var i = endingEndVertex + subdivision; i < totalVerticesCount;
                                i += subdivision) {
                                var u = (i - endingEndVertex - subdivision) * uvInterval + 0.5f;
                                for (var p = 0; p < subdivision; p++) {
                                    uVs[i + p] = new Vector2(u, intervalV * p);
                                }
                            }
                        }

                        // Body rings between the two cap boundaries use the distance mapping with
                        // V squeezed into 0.5..1, and the incIndex bound is checked on indexDist
                        // so the read stays inside distances.
                        for (var i = endingStartVertex + subdivision;
                            i < endingEndVertex + subdivision;
                            i += subdivision) {
                            if (sIndex == 0) {
                                incIndex = smoothing == 1
                                    ? 0
                                    : (distances[indexDist + (indexDist < distances.Length - 1 ? 1 : 0)] -
                                       distances[indexDist]) / smoothing;
                            }

                            if (invertV) {
                                int sub = subdivision - 1;
                                for (var u = 0; u < subdivision; u++) {
                                    var d = distances[indexDist] + sIndex * incIndex;

                                    uVs[i + sub] = new Vector2(d, intervale * u * 0.5f + 0.5f);
                                    sub--;
                                }
                            }
                            else {
                                for (var u = 0; u < subdivision; u++) {
                                    var d = distances[indexDist] + sIndex * incIndex;
                                    uVs[i + u] = new Vector2(d, intervale * u * 0.5f + 0.5f);
                                }
                            }

                            sIndex++;
                            if (sIndex >= smoothing) {
                                sIndex = 0;
                                indexDist++;
                            }
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // triangles points
                // create the mesh by assigning the triangles connection
                for (var i = 0; i < vertCountButLast; i += subdivision) {
                    // Skipping the quad from each ending boundary ring to its duplicate leaves the
                    // caps and the body as separate UV islands that meet only at coincident
                    // vertices.
                    if (type == sFriezeType.ending)
                        if (i == endingStartVertex || i == endingEndVertex)
                            continue;


                    // Each quad between ring i and the next becomes two triangles, (i+s, i+s+1,
                    // next+s) and (i+s+1, next+s+1, next+s).
                    for (var s = 0; s < subdivision - 1; s++) {
                        triangles.Add(i + s);
                        triangles.Add(i + 1 + s);
                        triangles.Add(i + subdivision + s);
                        triangles.Add(i + 1 + s);
                        triangles.Add(i + 1 + subdivision + s);
                        triangles.Add(i + subdivision + s);
                    }
                }

                // if loop copy first subdivision to close the mesh
                if (type == sFriezeType.loop) {
                    // The spare last ring takes ring 0's positions and colors but keeps its own
                    // UVs, so the closing quads reach ring 0's geometry at U equal to the rounded
                    // total instead of 0.
                    for (var i = 0; i < subdivision; i++) {
                        vertices[i + totalVerticesCount - subdivision] = vertices[i];
                        vertexColors[i + totalVerticesCount - subdivision] = vertexColors[i];
                    }

                    for (var s = 0; s < subdivision - 1; s++) {
                        triangles.Add(vertCountButLast - subdivision + subdivision + s);
                        triangles.Add(1 + s);
                        triangles.Add(0 + s);
                        triangles.Add(vertCountButLast - subdivision + subdivision + s);
                        triangles.Add(vertCountButLast - subdivision + 1 + subdivision + s);
                        triangles.Add(1 + s);
                    }
                }
            }
            catch (Exception e) {
                // Errors are logged and no mesh is returned, rather than partly filled arrays.
                MagicDebug.DebugLogError(e.Message);
                return null;
            }

            // Arrays are handed over as built, with no normals, and the triangle list becomes an
            // array.
            return new MeshBuilder.MeshbuilderMesh {
                vertices = vertices,
                uv = uVs,
                triangles = triangles.ToArray(),
                colors = vertexColors
            };
        }

        /// <summary>
        /// The smoothed index divided by smoothing gives a control point and a fraction: smoothing
        /// 3 and index 4 give point 1 at 1/3, eased by SmoothStep toward point 2, and past the last
        /// control point it blends toward point 0; with smoothing 1 the index is already a control
        /// point index.
        /// </summary>
        private float GetSize(int interpolatedID) {
            if (smoothing > 1) {
                var ratio = interpolatedID / (float) smoothing;
                var floor = (int) ratio;
                ratio -= floor;
                return Mathf.SmoothStep(SizePoints.pointsData[floor],
                    SizePoints.pointsData[floor == Polyline2D.points.Count - 1 ? 0 : floor + 1], ratio);
            }

            return SizePoints.pointsData[interpolatedID];
        }

        /// <summary>
        /// Same split as GetSize, but the color points are blended linearly with Color.Lerp.
        /// </summary>
        private Color GetColor(int interpolatedId) {
            if (smoothing > 1) {
                var ratio = interpolatedId / (float) smoothing;
                var floor = (int) ratio;
                ratio -= floor;
                return Color.Lerp(ColorPoints.pointsData[floor],
                    ColorPoints.pointsData[floor == Polyline2D.points.Count - 1 ? 0 : floor + 1], ratio);
            }

            return ColorPoints.pointsData[interpolatedId];
        }

        /// <summary>
        /// simple is an open strip, loop a closed ring, and ending an open strip whose first and
        /// last smoothing rings map to separate cap regions of the texture.
        /// </summary>
        public enum sFriezeType {
            simple,
            loop,
            ending
        };

        public sFriezeType type = sFriezeType.loop;
        public float width = 1.0f;
        /// <summary>
        /// Clamped to 2..10 in BuildMesh.
        /// </summary>
        public int subdivision = 3;
        /// <summary>
        /// Multiplies control point distances to give U, so 0.2 repeats the texture once every 5
        /// units of polyline length.
        /// </summary>
        public float uvScale = 0.2f;
        [Range(1, 6)] public int smoothing = 1;
    }
}
