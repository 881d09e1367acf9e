using System.Collections.Generic;
using UnityEngine;

namespace Magic.Helpers
{
    /// <summary>
    /// Ear clipping of a simple polygon given in either winding. The triangles index the given list
    /// and are all wound clockwise in the xy plane, the front face for a camera looking along +z,
    /// like the other mesh builders' triangles.
    /// </summary>
    public class MagicTriangulator
    {
        private readonly List<Vector2> points;

        public MagicTriangulator(List<Vector2> points)
        {
            this.points = points;
        }

        public int[] Triangulate()
        {
            int n = points == null ? 0 : points.Count;
            if (n < 3) return new int[0];

            // The outline still to cut, counter-clockwise.
            bool counterClockwise = SignedArea() >= 0f;
            var remaining = new List<int>(n);
            for (int i = 0; i < n; i++)
                remaining.Add(counterClockwise ? i : n - 1 - i);

            var triangles = new List<int>((n - 2) * 3);
            int start = 0;
            while (remaining.Count >= 3)
            {
                int count = remaining.Count;
                int clip = -1;
                for (int k = 0; k < count && clip < 0; k++)
                {
                    int i = (start + k) % count;
                    if (IsEar(remaining, i)) clip = i;
                }

                bool flat = false;
                if (clip < 0)
                {
                    // No clean ear (collinear or repeated points, or a crossing outline): drop a
                    // flat corner without a triangle, else cut the most convex corner, so the loop
                    // always ends.
                    float best = float.MinValue;
                    for (int i = 0; i < count; i++)
                    {
                        if (IsFlat(remaining, i))
                        {
                            clip = i;
                            flat = true;
                            break;
                        }

                        float turn = Turn(remaining, i);
                        if (turn > best)
                        {
                            best = turn;
                            clip = i;
                        }
                    }
                }

                if (!flat)
                {
                    int a = remaining[(clip + count - 1) % count];
                    int b = remaining[clip];
                    int c = remaining[(clip + 1) % count];
                    // a, b, c turn counter-clockwise, so a, c, b is clockwise.
                    if (Turn(remaining, clip) >= 0f)
                    {
                        triangles.Add(a);
                        triangles.Add(c);
                        triangles.Add(b);
                    }
                    else
                    {
                        triangles.Add(a);
                        triangles.Add(b);
                        triangles.Add(c);
                    }
                }

                remaining.RemoveAt(clip);
                start = clip;
            }

            return triangles.ToArray();
        }

        /// <summary>
        /// Twice the signed area, positive for a counter-clockwise outline.
        /// </summary>
        private float SignedArea()
        {
            float area = 0f;
            for (int i = 0, j = points.Count - 1; i < points.Count; j = i++)
                area += points[j].x * points[i].y - points[i].x * points[j].y;
            return area;
        }

        private static float Cross(Vector2 u, Vector2 v)
        {
            return u.x * v.y - u.y * v.x;
        }

        /// <summary>
        /// Cross product of the edges into and out of the corner i: positive when it turns left.
        /// </summary>
        private float Turn(List<int> remaining, int i)
        {
            int count = remaining.Count;
            Vector2 a = points[remaining[(i + count - 1) % count]];
            Vector2 b = points[remaining[i]];
            Vector2 c = points[remaining[(i + 1) % count]];
            return Cross(b - a, c - b);
        }

        /// <summary>
        /// A corner whose edges are aligned (sine of the turn under 1e-6) or of no length.
        /// </summary>
        private bool IsFlat(List<int> remaining, int i)
        {
            int count = remaining.Count;
            Vector2 a = points[remaining[(i + count - 1) % count]];
            Vector2 b = points[remaining[i]];
            Vector2 c = points[remaining[(i + 1) % count]];
            Vector2 u = b - a;
            Vector2 v = c - b;
            float lengths = Mathf.Sqrt((u.x * u.x + u.y * u.y) * (v.x * v.x + v.y * v.y));
            return Mathf.Abs(Cross(u, v)) <= lengths * 1e-6f;
        }

        private bool IsEar(List<int> remaining, int i)
        {
            if (IsFlat(remaining, i) || Turn(remaining, i) <= 0f) return false;

            int count = remaining.Count;
            int ia = remaining[(i + count - 1) % count];
            int ib = remaining[i];
            int ic = remaining[(i + 1) % count];
            Vector2 a = points[ia];
            Vector2 b = points[ib];
            Vector2 c = points[ic];

            for (int k = 0; k < count; k++)
            {
                int j = remaining[k];
                if (j == ia || j == ib || j == ic) continue;

                Vector2 p = points[j];
                // Repeats of the corners themselves do not block the ear.
                if (p == a || p == b || p == c) continue;

                if (Cross(b - a, p - a) >= 0f && Cross(c - b, p - b) >= 0f && Cross(a - c, p - c) >= 0f)
                    return false;
            }

            return true;
        }
    }
}
