/*
 * Blurs render textures with repeated four-tap passes through a material built lazily from
 * blurShader. The overload that takes textures derives the pass count and tap offset from a 0–1
 * factor, blurs the source in place and writes the result to a target. The parameterless overload
 * blurs the camera's target texture in place, using whatever pass count and offset the fields
 * hold.
 */
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode()]
    public class BlurPostProcess : MonoBehaviour
    {
        /// <summary>
        /// Factor 0 selects the "min" constants (offset 0.5, 8 passes), and factor 1 selects the
        /// "max" ones (offset 0.05, 1 pass).
        /// </summary>
        const float maxOffset = 0.05f;
        const float minOffset = 0.5f;

        const float maxIteration = 1f;
        const float minIteration = 8f;
        public float offset = 0.295f;
        public int iterationBlur = 2;

        private Vector2[] blitBuffer = new Vector2[4];

        RenderTexture targetRt;
        public Shader blurShader;
        Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material(blurShader);
                    // DontSave keeps the material out of the saved scene; OnDisable destroys it.
                    m_Material.hideFlags = HideFlags.DontSave;
                }

                return m_Material;
            }
        }
        Material m_Material;

        protected void OnDisable()
        {
            if (m_Material)
            {
                DestroyImmediate(m_Material);
            }
        }

        void Blur(RenderTexture source, RenderTexture dest)
        {
            // Passes the four diagonal corners at ±offset as the tap positions for the blur
            // shader.
            blitBuffer[0].x = -offset; blitBuffer[0].y = -offset;
            blitBuffer[1].x = -offset; blitBuffer[1].y = offset;
            blitBuffer[2].x = offset; blitBuffer[2].y = offset;
            blitBuffer[3].x = offset; blitBuffer[3].y = -offset;
            Graphics.BlitMultiTap(source, dest, material, blitBuffer);
        }

        public void ApplyPostProcess(RenderTexture sourceRt, RenderTexture targetRt, float resolutionAdjust)
        {
            // Example: a factor of 0.5 gives Lerp(8, 1, 0.5) = 4.5, truncated to 4 passes, and an
            // offset of 0.275. Both values overwrite the public fields that the parameterless
            // overload reuses.
            iterationBlur = (int)(Mathf.Lerp(minIteration, maxIteration, resolutionAdjust));
            offset = Mathf.Lerp(minOffset, maxOffset, resolutionAdjust);
            RenderTexture tempRt = RenderTexture.GetTemporary(sourceRt.width, sourceRt.height, 0);
            
            for (int i = 0; i < iterationBlur; i++)
            {
                // Each pass blurs into temp and copies back, so sourceRt itself ends up blurred;
                // the final copy to targetRt comes from temp, which holds the last pass.
                Blur(sourceRt, tempRt);
                Graphics.Blit(tempRt, sourceRt);
            }
            Graphics.Blit(tempRt, targetRt);
            RenderTexture.ReleaseTemporary(tempRt);
        }

        public void ApplyPostProcess()
        {
            if (targetRt == null)
            {
                // The camera's target texture is cached on first use; with no target texture the
                // call does nothing.
                targetRt = GetComponent<Camera>().targetTexture;
                if (!targetRt)
                {
                    return;
                }
            }
            // Skips a texture that has no size yet.
            if (targetRt.width == 0)
            {
                return;
            }
            RenderTexture blurTexture = RenderTexture.GetTemporary(targetRt.width, targetRt.height, 0);
            for (int i = 0; i < iterationBlur; i++)
            {
                Blur(targetRt, blurTexture);
                Graphics.Blit(blurTexture, targetRt);
            }
            RenderTexture.ReleaseTemporary(blurTexture);
        }
    }
}
