/*
 * Builds a filled polygon from the polyline, which it forces closed, after smoothing it at the
 * chosen level. A nonzero offset moves the outline along corner-bisecting normals,
 * MagicTriangulator fills the interior unless noFill is set, and a nonzero feather adds an outer
 * ring of transparent vertices joined to the outline by a strip. UVs are planar, taken from each
 * vertex's X and Y. GetSize and GetOffset read the SizePoints and OffsetPoints components, created
 * on first use, and rely on invSmoothLevel being set earlier in BuildMesh.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual {
    [ExecuteInEditMode]
    public class SmoothPolyMesBuilder : BasePolyline2DMeshBuilder {
        /// <summary>
        /// Created on first read like the frieze's point components; the per-point size scales both
        /// the offset and the feather width.
        /// </summary>
        public FloatPoints SizePoints {
            get {
                if (floatPoints != null) return floatPoints;
                floatPoints = gameObject.AddComponent<FloatPoints>();
                floatPoints.Set(Polyline2D, FriezeSetting.Instance.defaultSizePoint, "Poly Size", this);

                return floatPoints;
            }
            set => floatPoints = value;
        }

        /// <summary>
        /// Per-point offset added to offset, taking effect only while offset is nonzero.
        /// </summary>
        public FloatPoints OffsetPoints {
            get {
                if (floatOffsetPoints != null) return floatOffsetPoints;
                floatOffsetPoints = gameObject.AddComponent<FloatPoints>();
                floatOffsetPoints.Set(Polyline2D, FriezeSetting.Instance.defaultOffsetPoint, "Poly Offset", this);

                return floatOffsetPoints;
            }
            set => floatOffsetPoints = value;
        }

        /// <summary>
        /// Scaled by 0.1 in BuildMesh, so the default 10 gives a feather band 1 unit wide times the
        /// size point.
        /// </summary>
        [Range(0,100)]
        public float featherOffset = 10f;

        public float offset;

        [Range(1e-45f, 10)]
        public float uvScale = 0.005f;

        [Range(0, 10)]
        public float uvRatio = 1f;

        [Range(1, 6)]
        public int smoothing = 1;

        public bool noFill = false;

        [Range (0,1)]
        public float uvOffsetX = 0f;

        [Range (0,1)]
        public float uvOffsetY = 0f;
        
        /// <summary>
        /// 1 / smoothing, set in BuildMesh before any GetFloatPoint call.
        /// </summary>
        private float invSmoothLevel;

        [SerializeField] [HideInInspector] private FloatPoints floatPoints;
        [SerializeField] [HideInInspector] private FloatPoints floatOffsetPoints;

        public override MeshBuilder.MeshbuilderMesh BuildMesh() {
            base.BuildMesh();

            Polyline2D.closed = true;

            var points = new List<Vector2>(Polyline2D.GetPointsLocalSpace2D(smoothing));
            var point_count = points.Count;

            // The second half of vertices and colors holds the feather ring and is allocated only
            // when featherOffset is nonzero.
            var vertices = new Vector3[featherOffset != 0 ? point_count * 2 : point_count];
            var colors = new Color[featherOffset != 0 ? point_count * 2 : point_count];
            var normals = new Vector2[point_count];

            var featheroff = featherOffset * 0.1f;
            var triangles = new List<int>();

            // Normals are computed only when a feather or an offset will use them; otherwise the
            // array stays zero.
            if (featheroff > 0f || featheroff != 0f || offset != 0f) {
                for (int i = 0; i < points.Count; i++) {
                    var prevDiff = points[i == 0 ? point_count - 1 : i - 1] - points[i];
                    var nextDiff = points[i == points.Count - 1 ? 0 : i + 1] - points[i];

                    float angle = MagicGeometry.SignedAngleBetween(prevDiff, nextDiff, Vector3.forward);

                    if (angle < 0) angle = 360f - Mathf.Abs(angle);
                    angle /= 2f;

                    var normal = MagicGeometry.RotateWithQuat(prevDiff, angle);
                    var normalN = normal.normalized;
                    normals[i] = normalN;
                }
            }
            invSmoothLevel = 1f / smoothing;
            if (offset != 0f) {
                for (int i = 0; i < points.Count; i++) {
                    // Each point moves 0.1 × size × (offset + offset point) along its normal; the
                    // normals come from the unshifted outline, while the fill below is
                    // triangulated from the shifted points.
                    points[i] = points[i] + 0.1f * GetSize(i) * (offset + GetOffset(i)) * normals[i];
                }
            }

            if (!noFill) {
                var tri = new MagicTriangulator(points);
                triangles.AddRange(tri.Triangulate());
            }

            for (int i = 0; i < point_count; i++) {
                vertices[i] = new Vector3(points[i].x, points[i].y, 0);
                colors[i] = myColor;
            }

            if (featheroff != 0f) {

                var edgeColor = new Color(myColor.r, myColor.g, myColor.b, 0);

                for (int i = 0; i < normals.Length; i++) {
                    // The sign flip makes the edge ring move against the normal by |featheroff| ×
                    // size for either sign of featheroff.
                    float mult = featheroff < 0 ? 1 : -1;
                    var normSolid = normals[i].normalized * mult;
                    var edgePos = (Vector3)normSolid;
                    vertices[i + point_count] = vertices[i] + featheroff * GetSize(i) * edgePos;
                    colors[i + point_count] = edgeColor;
                }

                var lastId = point_count - 1;
                // Each outline edge and its matching edge ring edge form two triangles, and the
                // last edge wraps to vertices 0 and point_count.
                for (int i = 0; i < point_count; i++) {
                    if (i < lastId) {
                        triangles.Add(i);
                        triangles.Add(i + point_count);
                        triangles.Add(i + 1);

                        triangles.Add(i + 1);
                        triangles.Add(i + point_count);
                        triangles.Add(i + point_count + 1);
                    }
                    else {
                        triangles.Add(i);
                        triangles.Add(i + point_count);
                        triangles.Add(0);

                        triangles.Add(point_count);
                        triangles.Add(0);
                        triangles.Add(point_count + i);
                    }
                }
            }

            var uvs = new Vector2[vertices.Length];

            for (int i = 0; i < vertices.Length; i++) {
                // Planar mapping: with uvScale 0.005 and uvRatio 1, a vertex at x = 200 gets u = 1
                // plus uvOffsetX; uvRatio stretches U only.
                uvs[i] = new Vector2(vertices[i].x * uvScale * uvRatio + uvOffsetX, vertices[i].y * uvScale + uvOffsetY);
            }

            return new MeshBuilder.MeshbuilderMesh {
                vertices = vertices,
                triangles = triangles.ToArray(),
                colors = colors,
                uv = uvs
            };
        }

        private float GetSize(int interpolatedID) {
            return GetFloatPoint(interpolatedID, SizePoints);
        }

        private float GetOffset(int interpolatedID) {
            return GetFloatPoint(interpolatedID, OffsetPoints);
        }

        /// <summary>
        /// Same control-point split as the frieze builder, but t is advanced by invSmoothLevel and
        /// Mathf.SmoothStep clamps it to 0..1: smoothing 2 with index 3 gives point 1 at 0.5 + 0.5
        /// = 1, which is point 2's value.
        /// </summary>
        private float GetFloatPoint(int interpolatedID, FloatPoints f) {
            if (smoothing > 1) {
                var ratio = interpolatedID / (float)smoothing;
                var floor = (int)ratio;
                ratio -= floor;
                return Mathf.SmoothStep(f.pointsData[floor], f.pointsData[floor == Polyline2D.points.Count - 1 ? 0 : floor + 1], ratio + invSmoothLevel);
            }

            return f.pointsData[interpolatedID];
        }
    }
}
