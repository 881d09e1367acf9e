/*
 * Before this object's camera renders, draws the background camera's target texture into the
 * active render target through a material built from the assigned shader. The material is created
 * on enable and destroyed on disable, and the component runs in edit mode too.
 */
using UnityEngine;
namespace Magic.Visual.Fluid
{
    [ExecuteInEditMode]
    public class BackgroundFromRT : MonoBehaviour
    {
        public Shader shader;
        
        private Material clearMat;
        
        public Camera cameraBackground;

        private static readonly int MainTex = Shader.PropertyToID("_MainTex");

        private void OnEnable()
        {
            clearMat = new Material(shader);
        }
        
        private void OnDisable()
        {
            // The material exists only between enable and disable, so it is destroyed here and not
            // left behind.
            if (clearMat)
            {
                DestroyImmediate(clearMat);
            }
        }
        
        private void OnPreRender()
        {
            // The texture is set first because the blit right after draws whatever this material
            // holds.
            clearMat.SetTexture(MainTex, cameraBackground.targetTexture);
            Graphics.Blit(null, RenderTexture.active, clearMat);
        }
    }
}
