// Part of the plain Unity stand-in: stands in for UnityEngine.Mesh, MeshTopology and Rendering.IndexFormat.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3 }

    public sealed class Mesh : Object
    {
        sealed class SubMesh
        {
            public int[] indices = new int[0];
            public MeshTopology topology = MeshTopology.Triangles;
        }

        // Arrays and submeshes are replaced, never written in place, so Object.Instantiate's
        // member-wise copy gives an independent mesh.
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Color[] _colors = new Color[0];
        SubMesh[] _subMeshes = { new SubMesh() };

        public Mesh() { }

        public Bounds bounds { get; set; }
        // UInt16, the default, can address vertices 0 to 65535 only.
        public Rendering.IndexFormat indexFormat { get; set; }
        public int vertexCount => _vertices.Length;

        public Vector3[] vertices
        {
            get => Copy(_vertices);
            set
            {
                var v = value == null ? new Vector3[0] : Copy(value);
                if (v.Length != _vertices.Length)
                {
                    _normals = Resize(_normals, v.Length);
                    _uv = Resize(_uv, v.Length);
                    _colors = Resize(_colors, v.Length);
                }
                // Unity logs an error when a shorter array leaves triangles pointing past its end;
                // this stub makes no such check, so old indices can go out of range.
                _vertices = v;
            }
        }

        public Vector3[] normals { get => Copy(_normals); set => _normals = Channel(value, "normals") ?? _normals; }
        public Vector2[] uv { get => Copy(_uv); set => _uv = Channel(value, "uv") ?? _uv; }
        public Color[] colors { get => Copy(_colors); set => _colors = Channel(value, "colors") ?? _colors; }

        public int subMeshCount
        {
            get => _subMeshes.Length;
            set
            {
                if (value < 0) { Debug.LogError("Mesh.subMeshCount can't be negative"); return; }
                var s = new SubMesh[value];
                for (var i = 0; i < value; i++) s[i] = i < _subMeshes.Length ? _subMeshes[i] : new SubMesh();
                _subMeshes = s;
            }
        }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var s in _subMeshes)
                    if (s.topology == MeshTopology.Triangles) all.AddRange(s.indices);
                return all.ToArray();
            }
            set
            {
                var t = value ?? new int[0];
                if (!ValidIndices(t, MeshTopology.Triangles, "Mesh.triangles")) return;
                _subMeshes = new[] { new SubMesh { indices = Copy(t) } };
                RecalculateBounds();
            }
        }

        public int[] GetTriangles(int submesh)
        {
            if (!ValidSubMesh(submesh, "Failed getting triangles")) return new int[0];
            var s = _subMeshes[submesh];
            return s.topology == MeshTopology.Triangles ? Copy(s.indices) : new int[0];
        }

        public int[] GetIndices(int submesh) =>
            ValidSubMesh(submesh, "Failed getting indices") ? Copy(_subMeshes[submesh].indices) : new int[0];

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true) =>
            SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds);

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true)
        {
            var t = indices ?? new int[0];
            if (!ValidSubMesh(submesh, "Failed setting indices") || !ValidIndices(t, topology, "Mesh.SetIndices")) return;
            var s = (SubMesh[])_subMeshes.Clone();
            s[submesh] = new SubMesh { indices = Copy(t), topology = topology };
            _subMeshes = s;
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
            foreach (var v in _vertices)
            {
                minX = Math.Min(minX, v.x); minY = Math.Min(minY, v.y); minZ = Math.Min(minZ, v.z);
                maxX = Math.Max(maxX, v.x); maxY = Math.Max(maxY, v.y); maxZ = Math.Max(maxZ, v.z);
            }
            bounds = new Bounds(new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, (minZ + maxZ) * 0.5f),
                new Vector3(maxX - minX, maxY - minY, maxZ - minZ));
        }

        // Each vertex gets the normalized sum of the unit normals of the triangles using it. Unity's
        // winding is clockwise seen from the front, so a quad facing a camera at -z gets (0, 0, -1).
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            foreach (var s in _subMeshes)
            {
                if (s.topology != MeshTopology.Triangles) continue;
                for (var i = 0; i + 2 < s.indices.Length; i += 3)
                {
                    int a = s.indices[i], b = s.indices[i + 1], c = s.indices[i + 2];
                    Vector3 va = _vertices[a], vb = _vertices[b], vc = _vertices[c];
                    float ux = vb.x - va.x, uy = vb.y - va.y, uz = vb.z - va.z;
                    float wx = vc.x - va.x, wy = vc.y - va.y, wz = vc.z - va.z;
                    var f = new Vector3(uy * wz - uz * wy, uz * wx - ux * wz, ux * wy - uy * wx);
                    var len = (float)Math.Sqrt(f.x * f.x + f.y * f.y + f.z * f.z);
                    if (len <= 0f) continue;
                    f = new Vector3(f.x / len, f.y / len, f.z / len);
                    n[a] = Add(n[a], f); n[b] = Add(n[b], f); n[c] = Add(n[c], f);
                }
            }
            for (var i = 0; i < n.Length; i++)
            {
                var len = (float)Math.Sqrt(n[i].x * n[i].x + n[i].y * n[i].y + n[i].z * n[i].z);
                n[i] = len > 0f ? new Vector3(n[i].x / len, n[i].y / len, n[i].z / len) : new Vector3(0f, 0f, 0f);
            }
            _normals = n;
        }

        /// <summary>
        /// keepVertexLayout is ignored here; in Unity it only decides whether the vertex attribute
        /// layout survives, and the data is cleared either way.
        /// </summary>
        public void Clear(bool keepVertexLayout = true)
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _uv = new Vector2[0];
            _colors = new Color[0];
            _subMeshes = new[] { new SubMesh() };
            bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        static Vector3 Add(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        static T[] Copy<T>(T[] a) => a == null ? null : (T[])a.Clone();

        static T[] Resize<T>(T[] a, int length)
        {
            if (a.Length == 0) return a;
            var r = new T[length];
            Array.Copy(a, r, Math.Min(a.Length, length));
            return r;
        }

        T[] Channel<T>(T[] value, string what)
        {
            if (value == null || value.Length == 0) return new T[0];
            if (value.Length == _vertices.Length) return Copy(value);
            Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
            return null;
        }

        bool ValidSubMesh(int submesh, string what)
        {
            if (submesh >= 0 && submesh < _subMeshes.Length) return true;
            Debug.LogError(what + ". Submesh index is out of bounds.");
            return false;
        }

        bool ValidIndices(int[] indices, MeshTopology topology, string what)
        {
            var per = topology == MeshTopology.Triangles ? 3 : topology == MeshTopology.Quads ? 4 : topology == MeshTopology.Lines ? 2 : 1;
            if (indices.Length % per != 0)
            {
                Debug.LogError(what + ": the number of indices must be a multiple of " + per + ".");
                return false;
            }
            foreach (var i in indices)
            {
                if (i > ushort.MaxValue && indexFormat == Rendering.IndexFormat.UInt16)
                {
                    Debug.LogError(what + ": index " + i + " is beyond the 16 bit index format.");
                    return false;
                }
                if (i >= 0 && i < _vertices.Length) continue;
                Debug.LogError(what + ": some indices are referencing out of bounds vertices.");
                return false;
            }
            return true;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}
