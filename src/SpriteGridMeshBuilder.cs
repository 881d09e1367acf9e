/*
 * Builds a sprite as a regular grid of quads over its texture rect, with positions in units
 * derived from pixelsPerUnit, UVs inside the rect's atlas region, and one color everywhere. Before
 * each build, UpdateResolution picks the grid size. It uses 2×2 when no Modifier on the object is
 * enabled; otherwise it divides the sprite's pixel size by pixelsByQuad, weights it by ratio, and
 * clamps it to 3..resolutionMax. The version field decides how uvOffset is read, and
 * UpgradeComponentIfNeeded records the texture size that version 2 offsets are measured against.
 */
using System;
using UnityEngine;
using Random = System.Random;
using Magic.Helpers;

namespace Magic.Visual
{
    [ExecuteInEditMode()]
    public class SpriteGridMeshBuilder : BaseSpriteMeshBuilder
    {
        /// <summary>
        /// Upper bound on the vertex count per axis while a modifier is enabled.
        /// </summary>
        [Range(RESOLUTION_MIN, 30)]
        public int resolutionMax = 8;
        
        
        /// <summary>
        /// Vertex counts per axis, recomputed by UpdateResolution on every CreatePlane call.
        /// </summary>
        private int resolutionX = RESOLUTION_MIN;
        
        private int resolutionY = RESOLUTION_MIN;
        [Range(5, 512)]
        public float pixelsByQuad = 40;

        public Vector2 uvScale = Vector2.one;
        
        /// <summary>
        /// Shifts density between the axes: the width count is multiplied by 1 - ratio and the
        /// height count by 1 + ratio.
        /// </summary>
        [Range(-1, 1)]
        public float ratio = 0;
        
        public Vector2 uvOffset;

        [HideInInspector]
        public int version=1;

        [HideInInspector]
        public Vector2 textureSizeV1;
        
        private const int RESOLUTION_MIN = 3;
        public override MeshBuilder.MeshbuilderMesh BuildMesh()
        {
            return  CreatePlane(VisualBuilder);
        }

        /// <summary>
        /// Without a sprite nothing changes. Otherwise version 1 is upgraded once, and force
        /// re-captures the size even at version 2.
        /// </summary>
        public void UpgradeComponentIfNeeded(bool force=false)
        {
            Sprite sprite = Sprite;
            if (sprite == null)
                return;
            if (force || version == 1)
            {
                
                textureSizeV1 = new Vector2(sprite.texture.width,sprite.texture.height);
                version = 2;
            }
        }

        /// <summary>
        /// Back at version 1, uvOffset is a plain UV shift again; textureSizeV1 is kept.
        /// </summary>
        public void Downgrad()
        {
            version = 1;
        }
        
        
        MeshBuilder.MeshbuilderMesh CreatePlane(VisualBuilder visualBuilder)
        {
            var sprite = Sprite;
            if (sprite == null) return null;
            textureReference = sprite.texture;
            UpdateResolution();
            Rect rect = sprite.textureRect;
            int numVertices = resolutionX * resolutionY;
            // UV step per grid index: with 5 columns it is 0.25.
            Vector2 uvQuanti = new Vector2(1f / (resolutionX-1), 1f / (resolutionY-1));
            var vertices = new Vector3[numVertices];
            var uVs = new Vector2[numVertices];
            Color[] colors = new Color[numVertices];
            int[] triangles = new int[numVertices * 6];
            
            Color color = myColor;
            // World size of one quad: a 128-pixel-wide rect at 100 pixels per unit over 5 columns
            // gives 1.28 / 4 = 0.32.
            Vector2 quad = new Vector2((rect.width) / sprite.pixelsPerUnit / ((float)resolutionX-1), rect.height / sprite.pixelsPerUnit / ((float)resolutionY-1));

            // Share of the atlas that the rect covers, multiplied by the user's uvScale.
            Vector2 uvScale = new Vector2(rect.width / sprite.texture.width, rect.height / sprite.texture.height);
            uvScale = uvScale * this.uvScale;


            Vector2 uvStart = Vector2.zero;
            switch (version)
            {
                case 1:
                    uvStart = new Vector2(rect.position.x / sprite.texture.width, rect.position.y / sprite.texture.height) + uvOffset;
                    break;
                case 2:
                    Vector2 offsetV2 = new Vector2(uvOffset.x * sprite.texture.width, uvOffset.y * sprite.texture.height);
                    // The offset becomes uvOffset times the recorded texture size in pixels, then
                    // is divided by the current size. A recorded width of 256 and uvOffset.x of
                    // 0.1 give 25.6 pixels, whatever the texture now measures.
                    uvStart = new Vector2((rect.position.x+offsetV2.x*(textureSizeV1.x / sprite.texture.width))/sprite.texture.width, (rect.position.y + offsetV2.y * (textureSizeV1.y / sprite.texture.height)) / sprite.texture.height);
                    break;
            }
            
            
            var offset = sprite.textureRectOffset / sprite.pixelsPerUnit;
            // Pivot in units from the trimmed rect's corner. On a flipped axis it is mirrored
            // across the rect (rect size minus the unflipped value), so the grid flips about the
            // sprite's pivot.
            Vector3 pivot = new Vector3(flipX ? -sprite.pivot.x / sprite.pixelsPerUnit + rect.width / sprite.pixelsPerUnit + offset.x : sprite.pivot.x / sprite.pixelsPerUnit - offset.x, flipY ? -sprite.pivot.y / sprite.pixelsPerUnit + rect.height / sprite.pixelsPerUnit + offset.y : sprite.pivot.y / sprite.pixelsPerUnit - offset.y, 0);
            


            //Make grid
            for (int j = 0; j < resolutionX; j++)
            {
                for (int i = 0; i < resolutionY; i++)
                {
                    Vector3 pos = new Vector3(j*quad.x, i*quad.y, 0) - pivot;
                    // Flipping reverses the grid index used for UVs rather than the positions.
                    Vector2 uV = new Vector2((flipX ? j * -1 + resolutionX - 1 : j) * uvScale.x * uvQuanti.x + uvStart.x, (flipY ? i * -1 + resolutionY - 1 : i) * uvScale.y * uvQuanti.y + uvStart.y);
                    // Row-major index: column j, row i, with rows of resolutionX vertices.
                    int id = j + i * (resolutionX);
                    uVs[id] = uV;
                    vertices[id] = pos;
                    colors[id] = color;
                }
            }
            
            //Make triangles
            int c = 0;
            for (int j = 0; j < resolutionX - 1; j++)
            {
                for (int i = 0; i < resolutionY - 1; i++)
                {
                    // Each cell gets two triangles: (j,i),(j,i+1),(j+1,i) and
                    // (j,i+1),(j+1,i+1),(j+1,i).
                    triangles[c++] = (j) + (i) * resolutionX;
                    triangles[c++] = (j) + (i + 1) * resolutionX;
                    triangles[c++] = (j + 1) + (i) * resolutionX;
                    triangles[c++] = (j) + (i + 1) * resolutionX;
                    triangles[c++] = (j + 1) + (i + 1) * resolutionX;
                    triangles[c++] = (j + 1) + (i) * resolutionX;
                }
            }

            return new MeshBuilder.MeshbuilderMesh()
            {
                vertices = vertices, uv = uVs, triangles = triangles, colors = colors
            };
        }
        
        
        /// <summary>
        /// Returns true when the grid size changed.
        /// </summary>
        bool UpdateResolution()
        {
            if(Sprite ==null) return false;
            Modifier[] comps = GetComponents<Modifier>();
            bool modif = false;
            for (int i=0;i<comps.Length;i++) {
                if (comps[i].enableModifier) {
                    modif = true;
                    break;
                }
            }

            // With no enabled modifier, the grid drops to its four corners, below RESOLUTION_MIN.
            if (!modif)
            {
                if (resolutionX != 2 || resolutionY != 2)
                {
                    resolutionX = 2;
                    resolutionY = 2;
                    return true;
                }
                return false;
            }
            // Example: a 200-pixel-wide rect at 40 pixels per quad and ratio 0 gives 5. Ratio 0.5
            // gives 2.5, which is truncated to 2 and then clamped up to 3.
            float w = Sprite.textureRect.width / pixelsByQuad * (ratio*-1f+1f);
            float h = Sprite.textureRect.height / pixelsByQuad * (ratio+ 1f);
            int x =Mathf.Clamp((int)w, RESOLUTION_MIN, resolutionMax);
            int y =Mathf.Clamp((int)h, RESOLUTION_MIN, resolutionMax);
            if (x != resolutionX ||y != resolutionY )
            {
                resolutionX = x;
                resolutionY = y;
                return true;
            }
            return false;
        }
    }
}
