// Part of the plain Unity stand-in: stands in for UnityEngine.Rendering's RenderPipelineManager,
// ScriptableRenderContext and the Volume framework (Volume, VolumeProfile, VolumeComponent, parameters).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera[]> beginFrameRendering;
        public static event Action<ScriptableRenderContext, Camera[]> endFrameRendering;

        internal static void InvokeBeginFrameRendering(ScriptableRenderContext context, Camera[] cameras) =>
            Invoke(beginFrameRendering, context, cameras);

        internal static void InvokeEndFrameRendering(ScriptableRenderContext context, Camera[] cameras) =>
            Invoke(endFrameRendering, context, cameras);

        // Drops every handler (the host's world reset; Unity's domain reload does the same).
        internal static void ClearHandlers()
        {
            beginFrameRendering = null;
            endFrameRendering = null;
        }

        // Each handler runs even if an earlier one throws; the exception is logged.
        static void Invoke(Action<ScriptableRenderContext, Camera[]> handlers, ScriptableRenderContext context, Camera[] cameras)
        {
            if (handlers == null) return;
            foreach (Action<ScriptableRenderContext, Camera[]> handler in handlers.GetInvocationList())
            {
                try { handler(context, cameras); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile sharedProfile;
        VolumeProfile instanceProfile;

        // The profile set on this volume, else the shared one, else a new empty one.
        // (Unity clones the shared profile here; the stand-in hands out the shared one itself.)
        public VolumeProfile profile
        {
            get
            {
                if (instanceProfile != null) return instanceProfile;
                if (sharedProfile != null) return sharedProfile;
                return instanceProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            }
            set => instanceProfile = value;
        }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>() where T : VolumeComponent, new()
        {
            var component = CreateInstance<T>();
            components.Add(component);
            return component;
        }
    }

    public class VolumeComponent : ScriptableObject { }

    [Serializable]
    public class VolumeParameter<T>
    {
        [SerializeField] protected T m_Value;
        [SerializeField] bool m_OverrideState;

        public VolumeParameter() { }

        public VolumeParameter(T value, bool overrideState = false)
        {
            m_Value = value;
            m_OverrideState = overrideState;
        }

        public virtual T value { get => m_Value; set => m_Value = value; }
        public bool overrideState { get => m_OverrideState; set => m_OverrideState = value; }
    }

    [Serializable]
    public class TextureParameter : VolumeParameter<Texture>
    {
        public TextureParameter(Texture value, bool overrideState = false) : base(value, overrideState) { }
    }
}
