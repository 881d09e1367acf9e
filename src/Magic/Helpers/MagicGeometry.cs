using UnityEngine;

namespace Magic.Helpers
{
    /// <summary>
    /// Plane geometry helpers. Angles follow Unity's z rotation: positive turns x toward y.
    /// </summary>
    public static class MagicGeometry
    {
        /// <summary>
        /// Angle of v from the x axis, in -180..180 degrees (or -PI..PI radians).
        /// </summary>
        public static float AngleFromVector2(Vector2 v, bool inDegrees)
        {
            float angle = Mathf.Atan2(v.y, v.x);
            return inDegrees ? angle * Mathf.Rad2Deg : angle;
        }

        /// <summary>
        /// The point of segment a-b nearest to p; a when the segment has no length.
        /// </summary>
        public static Vector3 ClosestPointOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float lengthSqr = Vector3.Dot(ab, ab);
            if (lengthSqr == 0f) return a;

            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSqr);
            return a + ab * t;
        }

        /// <summary>
        /// Angle from a to b in -180..180 degrees, positive when it turns counter-clockwise about
        /// normal (with Vector3.forward, from x toward y).
        /// </summary>
        public static float SignedAngleBetween(Vector3 a, Vector3 b, Vector3 normal)
        {
            Vector3 cross = Vector3.Cross(a, b);
            float angle = Mathf.Atan2(cross.magnitude, Vector3.Dot(a, b)) * Mathf.Rad2Deg;
            return Vector3.Dot(normal, cross) < 0f ? -angle : angle;
        }

        /// <summary>
        /// v rotated about the z axis by degrees.
        /// </summary>
        public static Vector3 RotateWithQuat(Vector3 v, float degrees)
        {
            return Quaternion.Euler(0f, 0f, degrees) * v;
        }
    }
}
