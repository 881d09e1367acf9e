/*
 * Passes an existing Mesh's vertices, triangles, UVs and normals through as the built mesh, tinted
 * by myColor: source colors with one entry per vertex are multiplied by it, and otherwise every
 * vertex gets myColor alone. Without a source it returns null.
 */
using System;
using UnityEngine;

namespace Magic.Visual {
    [System.Serializable]
    [ExecuteInEditMode]
    public class FromMeshBuilder : MeshBuilder {
        public Mesh source;

        public override MeshbuilderMesh BuildMesh() {
            if (source == null) return null;

            Color[] myColors = null;

            // White leaves one-per-vertex source colours unchanged, so no new array is allocated for them.
            if (myColor != Color.white || source.colors == null || source.colors.Length != source.vertices.Length) {
                // The new array has one color per source vertex, whatever the source color count.
                myColors = new Color[source.vertices.Length];
                if (source.colors != null && source.colors.Length == source.vertices.Length) {
                    for (int i = 0; i < myColors.Length; i++) {
                        myColors[i] = source.colors[i] * myColor;
                    }
                }
                else {
                    for (int i = 0; i < myColors.Length; i++) {
                        myColors[i] = myColor;
                    }
                }
            }

            return new MeshbuilderMesh {
                vertices = source.vertices,
                triangles = source.triangles,
                uv = source.uv,
                colors = myColors ?? source.colors,
                normals = source.normals
            };
        }
    }
}
