/*
 * Builds a flat grid of resolutionX × resolutionY vertices spanning 100 units on each axis for the
 * assigned texture, independent of its pixel size, and returns null when no texture is set. UVs
 * start at offsetU/offsetV and cover tileX/tileY repeats, optionally flipped per axis. The pivot
 * is a fraction of the grid's extent.
 */
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode()]
    public class TextureGridMeshBuilder : MeshBuilder
    {
        /// <summary>
        /// Number of texture repeats across the grid.
        /// </summary>
        [Range(0, 10)]
        public float tileX=1;
        [Range(0, 10)]
        public float tileY = 1;
        [Header("UV")]
        public bool flipX;
        public bool flipY;
        [Range(0, 1)]
        public float offsetU;
        [Range(0, 1)]
        public float offsetV;

        [Header("Center")]
        [Range(0, 1)]
        public float pivotX= 0.5f;
        [Range(0, 1)]
        public float pivotY= 0.5f;

        [Header("Grid")]
        [Range(2, 30)]
        public int resolutionX = 2;
        [Range(2, 30)]
        public int resolutionY = 2;

        public override MeshBuilder.MeshbuilderMesh BuildMesh()
        {
            if (textureReference == null) return null;


            int numVertices = resolutionX * resolutionY;
            var vertices = new Vector3[numVertices];
            var uVs = new Vector2[numVertices];
            Color[] colors = new Color[numVertices];
            int[] triangles = new int[numVertices * 6];

            Vector2 quanti = new Vector2(1f / ((float)resolutionX-1), 1f / ((float)resolutionY-1));
            // Quad size is 100 units divided by the cell count, so resolution 5 gives 25.
            Vector2 quad = new Vector2((1f / ((float)resolutionX-1))*100f, (1f / ((float)resolutionY-1))*100f);
            // A texture's texelSize is one over its size, so these products reduce to tileX and
            // tileY.
            Vector2 uvScale = new Vector2(textureReference.width*textureReference.texelSize.x* tileX, textureReference.height* textureReference.texelSize.y* tileY);
            // A pivot of 0.5 on both axes centres the grid, spanning -50 to 50.
            Vector3 pivot = new Vector3((pivotX) * quad.x * (resolutionX-1), (pivotY) * quad.y * (resolutionY - 1), 0);
            Vector2 uvOffset = new Vector2(offsetU,offsetV);
            Color color = myColor;


            //Make grid
            for (int j = 0; j < resolutionX; j++)
            {
                for (int i = 0; i < resolutionY; i++)
                {
                    Vector3 pos = new Vector3(j * quad.x, i*quad.y, 0) - pivot;
                    // Flipping reverses the index used for UVs, and the offset is added after
                    // scaling.
                    Vector2 uV = new Vector2((flipX ? j * -1 + resolutionX - 1 : j) * uvScale.x * quanti.x + uvOffset.x, (flipY ? i * -1 + resolutionY - 1 : i) * uvScale.y * quanti.y + uvOffset.y);
                    // Row-major index with rows of resolutionX vertices.
                    int id = j + i*(resolutionX);
                    uVs[id] = uV;
                    vertices[id] = pos;
                    colors[id] = color;
                }
            }

            //Make triangles
            int t = 0;
            for (int j = 0; j < resolutionX - 1; j++)
            {
                for (int i = 0; i < resolutionY - 1; i++)
                {
                    // Two triangles per cell: (j,i),(j,i+1),(j+1,i) and (j,i+1),(j+1,i+1),(j+1,i).
                    triangles[t++] = (j) + (i) * resolutionX;
                    triangles[t++] = (j) + (i + 1) * resolutionX;
                    triangles[t++] = (j + 1) + ( i) * resolutionX;
                    triangles[t++] = (j) + (i + 1) * resolutionX;
                    triangles[t++] = (j + 1) + (i + 1) * resolutionX;
                    triangles[t++] = (j + 1) + ( i) * resolutionX;
                }
            }


            return new MeshBuilder.MeshbuilderMesh()
            {
                vertices = vertices, uv = uVs,triangles = triangles,colors=colors
            };



        }
    }


}
