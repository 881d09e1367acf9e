/*
 * Runs a foreground camera pass. Before rendering, it fills its own target texture from the
 * currently active render texture through the alpha-reset material. After rendering, it blurs that
 * target with the sibling BlurPostProcess and optionally copies the result into another camera's
 * target. The camera does not clear, so the pre-render copy stays under what it draws.
 */
using Magic;
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode()]
    [RequireComponent(typeof(BlurPostProcess))]
    [RequireComponent(typeof(Camera))]
    public class DepthOfFieldForegroundPass : MonoBehaviour
    {
        public DepthOfField dof;
        [HideInInspector]
        public BlurPostProcess postprocessForeground;
        public Shader blitRGBAlphaReset;
        Material matBlitRGAlphaReset;

        private Camera thisCam;
        public Camera copyResultToCamera;

        public void Start()
        {
            postprocessForeground = GetComponent<BlurPostProcess>();
            thisCam = GetComponent<Camera>();
            thisCam.clearFlags = CameraClearFlags.Nothing;
            matBlitRGAlphaReset = new Material(blitRGBAlphaReset);
        }
        private void OnDestroy()
        {
            DestroyImmediate(matBlitRGAlphaReset);
        }
        // Called by camera before it renders the scene
        private void OnPreRender()
        {
            // The source is handed to the material as _MainTex, and the Blit itself passes null.
            matBlitRGAlphaReset.SetTexture("_MainTex", RenderTexture.active);
            Graphics.Blit(null, thisCam.targetTexture, matBlitRGAlphaReset);
        }
        // Called by camera after it has finished rendering the scene
        private void OnPostRender()
        {
            if (postprocessForeground)
            {
                // The parameterless overload blurs this camera's target in place with the
                // component's current pass count and offset.
                postprocessForeground.ApplyPostProcess();
            }
            if (copyResultToCamera)
            {
                Graphics.Blit(thisCam.targetTexture, copyResultToCamera.targetTexture);
            }
        }
    }
}
