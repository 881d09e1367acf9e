// Stand-in for Unity's Vector2Int (part of the plain Unity stand-in in stubs/UnityEngine).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Vector2Int
    {
        public int x;
        public int y;

        public Vector2Int(int x, int y) { this.x = x; this.y = y; }

        public override string ToString() => "(" + x + ", " + y + ")";
    }
}
