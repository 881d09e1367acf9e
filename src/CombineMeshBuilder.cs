#if UNITY_EDITOR
using System;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Rendering;

namespace Magic.Visual
{
    [DisallowMultipleComponent]
    public class CombineMeshBuilder : MonoBehaviour
    {
        enum eHideMode
        {
            Build,
            DestroyGO,
            DestroyRenderer
        }

        private eHideMode hideMode;

        public Vector3 scale = Vector3.one;

        public float OrderingOffset = 0f;

        [SerializeField]
        [HideInInspector]
        bool isDestroyed = false;

        public void FinalizeCombine()
        {
            hideMode = eHideMode.Build;
            CombineMesh();
            DestroyImmediate(this);
        }

        void TestCombineMesh()
        {
            hideMode = eHideMode.DestroyGO;
            CombineMesh();
            hideMode = eHideMode.Build;
        }

        public void CombineMesh()
        {
            MagicGameObject.SetLocalTransformWithoutAffectingChildrens(transform, scale);
            if (isDestroyed && !Application.isPlaying)
            {
                //Destroy itself
                if (GetComponent<MeshRenderer>() != null)
                {
                    DestroyImmediate(GetComponent<MeshRenderer>());
                    DestroyImmediate(GetComponent<MeshFilter>().sharedMesh);
                    DestroyImmediate(GetComponent<MeshFilter>());
                }
                //Destroy all combined part
                foreach (var meshRenderer in gameObject.GetComponentsInChildren<MeshRenderer>())
                {
                    if (meshRenderer.name.Length > 9)
                    {
                        if (meshRenderer.name.Substring(0, 9) == "Combined_")
                        {
                            DestroyImmediate(meshRenderer.GetComponent<MeshFilter>().sharedMesh);

                            DestroyImmediate(meshRenderer.gameObject);
                        }
                    }
                }

                //Set visible all child components
                var components = gameObject.GetComponentsInChildren<MeshRenderer>(true);
                switch (hideMode)
                {
                    case eHideMode.Build:

                        break;
                    case eHideMode.DestroyGO:
                        for (var i = 0; i < components.Length; i++)
                        {
                            components[i].gameObject.SetActive(true);
                        }
                        break;
                    case eHideMode.DestroyRenderer:
                        for (var i = 0; i < components.Length; i++)
                        {
                            components[i].enabled = true;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (!isDestroyed)
            {
                //Combine the child meshes per shared material, in this object's space
                var originals = gameObject.GetComponentsInChildren<MeshRenderer>();
                var combines = new Dictionary<Material, List<MeshCombineUtility.MeshInstance>>();
                foreach (var meshRenderer in originals)
                {
                    if (meshRenderer.transform == transform)
                        continue;
                    var mesh = meshRenderer.GetComponent<MeshFilter>().sharedMesh;
                    var materials = meshRenderer.sharedMaterials;
                    for (var i = 0; i < materials.Length && mesh && i < mesh.subMeshCount; i++)
                    {
                        if (!combines.ContainsKey(materials[i]))
                            combines[materials[i]] = new List<MeshCombineUtility.MeshInstance>();
                        combines[materials[i]].Add(new MeshCombineUtility.MeshInstance
                        {
                            mesh = mesh,
                            subMeshIndex = i,
                            transform = transform.worldToLocalMatrix * meshRenderer.transform.localToWorldMatrix
                        });
                    }
                }

                foreach (var combine in combines)
                {
                    var combined = new GameObject("Combined_" + combine.Key.name);
                    combined.transform.SetParent(transform, false);
                    combined.AddComponent<MeshFilter>().sharedMesh = MeshCombineUtility.Combine(combine.Value.ToArray());
                    combined.AddComponent<MeshRenderer>().sharedMaterial = combine.Key;
                }

                //Hide the originals
                foreach (var meshRenderer in originals)
                {
                    if (!meshRenderer || meshRenderer.transform == transform)
                        continue;
                    switch (hideMode)
                    {
                        case eHideMode.Build:
                            MagicGameObject.Destroy(meshRenderer.gameObject, false);
                            break;
                        case eHideMode.DestroyGO:
                            meshRenderer.gameObject.SetActive(false);
                            break;
                        case eHideMode.DestroyRenderer:
                            meshRenderer.enabled = false;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            isDestroyed = !isDestroyed;
        }

        public void BuildCombine()
        {
            if (!isDestroyed)
                CombineMesh();
        }
    }

    public class MeshCombineUtility
    {
        public struct MeshInstance
        {
            public Mesh mesh;
            public int subMeshIndex;
            public Matrix4x4 transform;
        }

        public static Mesh Combine(MeshInstance[] combines)
        {
            var vertexCount = 0;
            var triangleCount = 0;

            foreach (var combine in combines)
                if (combine.mesh)
                    vertexCount += combine.mesh.vertexCount;

            foreach (var combine in combines)
                if (combine.mesh)
                    triangleCount += combine.mesh.GetTriangles(combine.subMeshIndex).Length;
            var vertices = new Vector3[vertexCount];
            var uvs = new Vector2[vertexCount];
            var colors = new Color[vertexCount];
            var triangles = new int[triangleCount];
            var offset = 0;
            foreach (var combine in combines)
                if (combine.mesh)
                    Copy(combine.mesh.vertexCount, combine.mesh.vertices, vertices, ref offset, combine.transform);
            offset = 0;
            foreach (var combine in combines)
                if (combine.mesh)
                    Copy(combine.mesh.vertexCount, combine.mesh.uv, uvs, ref offset);
            offset = 0;
            foreach (var combine in combines)
                if (combine.mesh)
                    Copy(combine.mesh.vertexCount, combine.mesh.colors, colors, ref offset);

            var triangleOffset = 0;
            var vertexOffset = 0;
            foreach (var combine in combines)
            {
                if (combine.mesh)
                {
                    var currentTriangles = combine.mesh.GetTriangles(combine.subMeshIndex);
                    for (var j = 0; j < currentTriangles.Length; j++)
                        triangles[j + triangleOffset] = currentTriangles[j] + vertexOffset;
                    triangleOffset += currentTriangles.Length;
                    vertexOffset += combine.mesh.vertexCount;
                }
            }

            var mesh = new Mesh
            {
                name = "Combined Mesh",
                indexFormat = vertexCount > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16,
                vertices = vertices,
                     colors = colors,
                uv = uvs,
                triangles = triangles
            };

            return mesh;
        }

        private static void Copy(int vertexcount, IReadOnlyList<Vector3> src, IList<Vector3> dst, ref int offset, Matrix4x4 transform)
        {
            for (var i = 0; i < src.Count; i++)
                dst[i + offset] = transform.MultiplyPoint(src[i]);
            offset += vertexcount;
        }

        private static void CopyNormal(int vertexcount, IReadOnlyList<Vector3> src, IList<Vector3> dst, ref int offset, Matrix4x4 transform)
        {
            for (var i = 0; i < src.Count; i++)
                dst[i + offset] = transform.MultiplyVector(src[i]).normalized;
            offset += vertexcount;
        }

        private static void Copy(int vertexcount, IReadOnlyList<Vector2> src, IList<Vector2> dst, ref int offset)
        {
            for (var i = 0; i < src.Count; i++)
                dst[i + offset] = src[i];
            offset += vertexcount;
        }

        // A mesh without colours shows white, so its vertices get white.
        private static void Copy(int vertexcount, IReadOnlyList<Color> src, IList<Color> dst, ref int offset)
        {
            for (var i = 0; i < vertexcount; i++)
                dst[i + offset] = src.Count == 0 ? Color.white : src[i];
            offset += vertexcount;
        }
    }
}
#endif
