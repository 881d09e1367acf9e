// Stand-in for Unity's LayerMask (part of the plain Unity stand-in in stubs/UnityEngine).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private int m_Mask;

        // Layer names a host may fill in; empty slots fall back to Unity's built-in layers.
        public static readonly string[] layerNames = new string[32];

        private static readonly string[] s_BuiltIn =
            { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= 32) return "";
            if (!string.IsNullOrEmpty(layerNames[layer])) return layerNames[layer];
            return layer < s_BuiltIn.Length && s_BuiltIn[layer] != null ? s_BuiltIn[layer] : "";
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < 32; i++)
                if (LayerToName(i) == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (var name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
