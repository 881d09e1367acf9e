/*
 * Composites this camera's rendered image with another camera's target texture through a custom
 * shader, passing them as _TextureA and _TextureB and blitting straight to the destination.
 * ExecuteInEditMode lets it run in the editor too.
 */
using UnityEngine;

namespace Magic.Visual.Fluid
{
    [ExecuteInEditMode]
    public class ForegroundFromRT : MonoBehaviour
    {
        public Camera targetRenderSource;
        public Shader shader;
        private Material mat;

        /// <summary>
        /// The material is created on first use and created again after OnDisable destroys it.
        /// </summary>
        protected Material Mat
        {
            get
            {
                if (mat == null)
                {
                    mat = new Material(shader);
                }

                return mat;
            }
        }

        private void OnDisable()
        {
            if (mat)
            {
                DestroyImmediate(mat);
            }
        }

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            Mat.SetTexture("_TextureA", source);
            Mat.SetTexture("_TextureB", targetRenderSource.targetTexture);
            Graphics.Blit(null, destination, Mat);
        }
    }
}
