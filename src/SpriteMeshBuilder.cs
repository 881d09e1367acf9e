/*
 * Builds a mesh directly from the sprite's own vertices, triangles and UVs, with one color on
 * every vertex. Flipping negates coordinates about the sprite's origin. When exactly one axis is
 * flipped, each triangle's last two indices are swapped to restore the winding.
 */
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode()]
    public class SpriteMeshBuilder : BaseSpriteMeshBuilder
    {
        public override MeshBuilder.MeshbuilderMesh BuildMesh()
        {
            var sprite = Sprite;
            if (sprite == null) return null;
            textureReference = sprite.texture;
            var vertices = Magic.Helpers.MagicUtility.toVector3Array(sprite.vertices);

            for (int i = 0; i < vertices.Length; i++)
            {
                if (flipX)
                {
                    vertices[i].x *= -1;
                }
                if (flipY)
                {
                    vertices[i].y *= -1;
                }
            }

            var colors = new Color[vertices.Length];
            for (int i = 0; i < vertices.Length; i++) colors[i] = myColor;


            //inverse triangle order
            var triangles = sprite.triangles;
            // Mirroring one axis reverses the winding; flipping both is a half-turn, which keeps
            // it.
            if (flipX && !flipY || !flipX && flipY)
            {
                for (int i = 0; i < triangles.Length; i += 3)
                {
                    var t = triangles[i + 1];
                    triangles[i + 1] = triangles[i + 2];
                    triangles[i + 2] = t;
                }
            }


            return new MeshBuilder.MeshbuilderMesh()
            {
                vertices = vertices,
                triangles = Magic.Helpers.MagicUtility.ToInt(triangles),
                colors = colors,
                uv = sprite.uv
            };

        }


    }
}
