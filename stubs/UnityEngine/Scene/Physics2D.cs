// Part of the plain Unity stand-in: stands in for 2D physics (Physics2D queries, RaycastHit2D,
// Collider2D, CircleCollider2D, PolygonCollider2D, Rigidbody2D). Only circles take part in queries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        Collider2D m_Collider;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance)
        {
            m_Collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        // A zero direction is a point query (every circle containing origin, distance 0); otherwise a
        // ray up to distance, hits sorted by distance. A ray starting inside a circle hits it at 0.
        // Triggers are hit. Returns how many hits were written into results.
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results,
            float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            float dirLength = MathF.Sqrt(direction.x * direction.x + direction.y * direction.y);
            bool pointQuery = dirLength == 0f;
            float dx = pointQuery ? 0f : direction.x / dirLength, dy = pointQuery ? 0f : direction.y / dirLength;
            var hits = new List<RaycastHit2D>();
            foreach (var circle in Object.FindObjectsOfType<CircleCollider2D>())
            {
                if (circle == null || !circle.isActiveAndEnabled || (layerMask & (1 << circle.gameObject.layer)) == 0)
                    continue;
                var t = circle.transform;
                Vector3 center = t.TransformPoint(new Vector3(circle.offset.x, circle.offset.y, 0f));
                Vector3 scale = t.lossyScale;
                float r = circle.radius * MathF.Max(MathF.Abs(scale.x), MathF.Abs(scale.y));
                float ox = origin.x - center.x, oy = origin.y - center.y;
                float c = ox * ox + oy * oy - r * r;
                if (c <= 0f)
                {
                    hits.Add(new RaycastHit2D(circle, origin, new Vector2(-dx, -dy), 0f));
                    continue;
                }
                if (pointQuery) continue;
                float b = ox * dx + oy * dy;
                float disc = b * b - c;
                if (b > 0f || disc < 0f) continue;
                float along = -b - MathF.Sqrt(disc);
                if (along > distance) continue;
                var p = new Vector2(origin.x + dx * along, origin.y + dy * along);
                var n = r > 0f ? new Vector2((p.x - center.x) / r, (p.y - center.y) / r) : new Vector2(-dx, -dy);
                hits.Add(new RaycastHit2D(circle, p, n, along));
            }
            int count = Math.Min(hits.Count, results.Length), i = 0;
            foreach (var hit in hits.OrderBy(h => h.distance)) // stable: equal distances keep scene order
            {
                if (i == count) break;
                results[i++] = hit;
            }
            return count;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public class PolygonCollider2D : Collider2D { }

    // Moves apply at once: the body's pose is its transform's x, y and z rotation.
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        float m_Rotation;

        public Vector2 position
        {
            get { var p = transform.position; return new Vector2(p.x, p.y); }
            set { var p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }

        // Degrees, unwrapped as set (e.g. 370) while the transform still agrees with it.
        public float rotation
        {
            get
            {
                float z = transform.rotation.eulerAngles.z;
                float d = (z - m_Rotation) % 360f;
                if (d < 0f) d += 360f;
                return d < 1e-3f || d > 360f - 1e-3f ? m_Rotation : z;
            }
            set
            {
                m_Rotation = value;
                var e = transform.rotation.eulerAngles;
                transform.rotation = Quaternion.Euler(new Vector3(e.x, e.y, value));
            }
        }

        public void MovePosition(Vector2 position) => this.position = position;

        public void MoveRotation(float angle) => rotation = angle;
    }
}
