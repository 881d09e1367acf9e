/*
 * Before the attached camera renders, fills the camera's target texture with the texture returned
 * by GetTexture, drawn through clearMat.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
namespace Magic.Visual.Fluid
{
    public class CustomClearFlag : MonoBehaviour
    {
        public Material clearMat;
        
        private Camera thisCam;

        /// <summary>
        /// Called on every pre-render, so it must be assigned before the camera first renders.
        /// </summary>
        [CanBeNull] public Func<RenderTexture> GetTexture = null;

        private void OnEnable()
        {
            thisCam = GetComponent<Camera>();
        }

        private void OnPreRender()
        {
            clearMat.SetTexture("_MainTex", GetTexture());
            Graphics.Blit(null, thisCam.targetTexture, clearMat);
        }
    }
}
