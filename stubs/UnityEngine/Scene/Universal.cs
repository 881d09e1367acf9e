// Part of the plain Unity stand-in: stands in for URP's UniversalAdditionalCameraData and ColorLookup.
using System;
using UnityEngine;

namespace UnityEngine.Rendering.Universal
{
    [RequireComponent(typeof(Camera))]
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        [SerializeField] bool m_RenderShadows = true;
        [SerializeField] int m_RendererIndex = -1;

        public bool renderShadows { get => m_RenderShadows; set => m_RenderShadows = value; }

        // Picks a renderer of the pipeline asset's list; -1 is the default renderer.
        public void SetRenderer(int index) => m_RendererIndex = index;
    }

    [Serializable]
    public sealed class ColorLookup : VolumeComponent
    {
        public TextureParameter texture = new TextureParameter(null);
    }
}
