/*
 * Base for components that produce a MeshbuilderMesh for a VisualBuilder on the same GameObject,
 * which is fetched or added on first use. Setting MyColor, or asking for bounds before any mesh
 * exists, calls VisualBuilder.Build, and GetBoundMinMax then reads the mesh field. LocalTransform
 * stores an offset position, rotation and scale, with an isEnable flag that marks whether the
 * offset differs from identity.
 */
using System;
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual
{
    [Serializable]
    public abstract class MeshBuilder : MonoBehaviour, IMeshBuilderColor
    {
        [Serializable]
        public class LocalTransform
        {
            [HideInInspector] public bool isEnable;
            public Vector3 position = Vector3.zero;
            public Quaternion rotation = Quaternion.identity;
            public Vector3 scale = Vector3.one;

            /// <summary>
            /// Nothing else updates isEnable, so this must run after the fields are edited; any one
            /// of position, scale or rotation differing from identity enables the offset.
            /// </summary>
            public void OnLocalTransformChange()
            {
                isEnable = position != Vector3.zero ||
                           scale != Vector3.one ||
                           rotation != Quaternion.identity;
            }

            /// <summary>
            /// Re-expresses this offset, taken as local to from, as local to target, keeping the
            /// same world placement. Scale goes through the lossy scales axis by axis: a from scale
            /// of 2, a target scale of 4 and a stored x of 1 give x = 1 * 2 / 4 = 0.5.
            /// </summary>
            public void SetLocalInto(Transform from, Transform target)
            {
                position = target.InverseTransformPoint(@from.TransformPoint(position));
                var fscale = @from.lossyScale;
                var tScale = target.lossyScale;
                scale.x = scale.x * fscale.x / tScale.x;
                scale.y = scale.y * fscale.y / tScale.y;
                scale.z = scale.z * fscale.z / tScale.z;
                // The rotation is taken to world by from.rotation, then into target's frame by the
                // inverse of target.rotation; quaternion products depend on this order.
                rotation = Quaternion.Inverse(target.rotation) * (@from.rotation * rotation);

                OnLocalTransformChange();
            }
        }

        public class MeshbuilderMesh
        {
            public int trianglesId;
            public Vector2[] uv;
            public Vector3[] vertices;
            public int[] triangles;
            public Color[] colors;
            public Vector3[] normals;
        }

        public bool lockEdition;

        [ColorUsage(true, true)] public Color myColor = Color.white;
        public bool isEnable = true;

        public Color MyColor
        {
            get => myColor;
            set
            {
                myColor = value;
                // Every assignment rebuilds, even when the colour has not changed.
                VisualBuilder.Build();
            }
        }

        /// <summary>
        /// Returns the XY bounding box of the mesh as four world-space corners, ordered
        /// (minX,minY), (minX,maxY), (maxX,maxY), (maxX,minY), transformed by the VisualBuilder's
        /// transform.
        /// </summary>
        public Vector3[] GetBoundMinMax()
        {
            if (mesh == null)
            {
                VisualBuilder.Build();
            }

            // When the build leaves no mesh or no vertices, there are no bounds to give.
            if (mesh?.vertices == null)
            {
                return null;
            }


            // With an empty vertex array these extremes stay at float.MaxValue and float.MinValue,
            // and the corners are built from them.
            var minX = float.MaxValue;
            var minY = float.MaxValue;
            var maxX = float.MinValue;
            var maxY = float.MinValue;
            for (var n = 0; n < mesh.vertices.Length; n++)
            {
                var vertex = mesh.vertices[n];
                if (vertex.x < minX) minX = vertex.x;
                if (vertex.y < minY) minY = vertex.y;
                if (vertex.x > maxX) maxX = vertex.x;
                if (vertex.y > maxY) maxY = vertex.y;
            }

            return new Vector3[]
            {
                VisualBuilder.transform.TransformPoint(new Vector2(minX, minY)),
                VisualBuilder.transform.TransformPoint(new Vector2(minX, maxY)),
                VisualBuilder.transform.TransformPoint(new Vector2(maxX, maxY)),
                VisualBuilder.transform.TransformPoint(new Vector2(maxX, minY))
            };
        }

        public LocalTransform localTransform;
        public Material materialReference;
        public Texture textureReference;
        [HideInInspector] public MeshbuilderMesh mesh;
        [HideInInspector] public DateTime timeCreation;
        [SerializeField, HideInInspector] private VisualBuilder visualBuilder;

        public VisualBuilder VisualBuilder
        {
            get
            {
                if (visualBuilder == null)
                {
                    // GetAddComponent's result is cached in the serialized field, so later reads
                    // skip the lookup.
                    visualBuilder = gameObject.GetAddComponent<VisualBuilder>();
                }

                return visualBuilder;
            }
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset from the Inspector; it takes
        /// colour and material from VisualBuilderSetting.Instance, stamps the creation time and
        /// starts with an identity LocalTransform.
        /// </summary>
        public void Reset()
        {
            myColor = VisualBuilderSetting.Instance.DefaultColor;
            materialReference = VisualBuilderSetting.Instance.defaultMaterial;
            VisualBuilder.MeshBuilders = null;
            timeCreation = DateTime.Now;
            localTransform = new LocalTransform();
        }


        /// <summary>
        /// Each subclass returns its mesh data; the polyline and sprite builders shown return null.
        /// </summary>
        public abstract MeshbuilderMesh BuildMesh();
    }
}
