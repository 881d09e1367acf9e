// Part of the plain Unity stand-in: stands in for UnityEngine.Renderer, MeshRenderer, SpriteRenderer and MeshFilter.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        // Arrays are replaced, never written in place, so a field-copied clone never shares changes.
        // Visibility and owned material copies are stamped with this renderer's instance id, so a
        // clone made by Instantiate starts invisible and makes its own copies, as in Unity.
        Material[] _materials = new Material[0];
        Material[] _instances = new Material[0];
        int _instancesOwner, _visibleFor;

        public bool enabled { get; set; } = true;
        public bool isVisible { get => _visibleFor != 0 && _visibleFor == GetInstanceID(); internal set => _visibleFor = value ? GetInstanceID() : 0; }

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                var m = _materials.Length > 0 ? (Material[])_materials.Clone() : new Material[1];
                m[0] = value;
                _materials = m;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set => _materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // Reading material gives this renderer its own copy of the shared one, made once, as Unity does.
        public Material material { get => Instance(0); set => sharedMaterial = value; }

        Material Instance(int index)
        {
            if (index >= _materials.Length) return null;
            var shared = _materials[index];
            if (_instancesOwner != GetInstanceID())
            {
                _instances = new Material[0];
                _instancesOwner = GetInstanceID();
            }
            if (shared == null || Array.IndexOf(_instances, shared) >= 0) return shared;
            var copy = new Material(shared) { name = shared.name + " (Instance)" };
            var m = (Material[])_materials.Clone();
            m[index] = copy;
            _materials = m;
            var inst = new Material[_instances.Length + 1];
            _instances.CopyTo(inst, 0);
            inst[_instances.Length] = copy;
            _instances = inst;
            return copy;
        }

        // World axis-aligned bounds of the local bounds' eight corners.
        public Bounds bounds
        {
            get
            {
                var tr = transform;
                if (!TryGetLocalBounds(out var local)) return new Bounds(tr.position, new Vector3(0f, 0f, 0f));
                var m = tr.localToWorldMatrix;
                Vector3 c = local.center, e = local.extents;
                float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
                float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
                for (var i = 0; i < 8; i++)
                {
                    var p = m.MultiplyPoint(new Vector3(c.x + ((i & 1) == 0 ? -e.x : e.x), c.y + ((i & 2) == 0 ? -e.y : e.y),
                        c.z + ((i & 4) == 0 ? -e.z : e.z)));
                    minX = Math.Min(minX, p.x); minY = Math.Min(minY, p.y); minZ = Math.Min(minZ, p.z);
                    maxX = Math.Max(maxX, p.x); maxY = Math.Max(maxY, p.y); maxZ = Math.Max(maxZ, p.z);
                }
                return new Bounds(new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, (minZ + maxZ) * 0.5f),
                    new Vector3(maxX - minX, maxY - minY, maxZ - minZ));
            }
        }

        internal virtual bool TryGetLocalBounds(out Bounds local)
        {
            local = default;
            return false;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool TryGetLocalBounds(out Bounds local)
        {
            var filter = GetComponent<MeshFilter>();
            var mesh = filter != null ? filter.sharedMesh : null;
            local = mesh != null ? mesh.bounds : default;
            return mesh != null;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public bool flipX { get; set; }
        public bool flipY { get; set; }

        internal override bool TryGetLocalBounds(out Bounds local)
        {
            local = default;
            if (sprite == null) return false;
            var b = sprite.bounds;
            var c = b.center;
            local = new Bounds(new Vector3(flipX ? -c.x : c.x, flipY ? -c.y : c.y, c.z), b.size);
            return true;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh _instance;
        int _instanceOwner;

        public Mesh sharedMesh { get; set; }

        // Reading mesh gives this filter its own copy of the shared mesh (a new empty one if none), made once.
        public Mesh mesh
        {
            get
            {
                var shared = sharedMesh;
                if (shared != null && ReferenceEquals(shared, _instance) && _instanceOwner == GetInstanceID()) return shared;
                _instance = shared != null ? (Mesh)shared.Copy() : new Mesh();
                if (shared != null) _instance.name = shared.name + " Instance";
                _instanceOwner = GetInstanceID();
                sharedMesh = _instance;
                return _instance;
            }
            set => sharedMesh = value;
        }
    }
}
