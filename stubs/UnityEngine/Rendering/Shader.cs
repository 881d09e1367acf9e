// Part of the plain Unity stand-in: stands in for UnityEngine.Shader (a name, property ids, global values).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();
        static readonly Dictionary<int, float> s_Floats = new Dictionary<int, float>();
        static readonly Dictionary<int, Vector4> s_Vectors = new Dictionary<int, Vector4>();
        static readonly Dictionary<int, Texture> s_Textures = new Dictionary<int, Texture>();

        internal Shader() { }

        // Any name resolves: the stand-in has no shader files, so each name gets one Shader object.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!s_Found.TryGetValue(name, out var shader) || shader == null)
                s_Found[name] = shader = new Shader { name = name };
            return shader;
        }

        public static int PropertyToID(string name)
        {
            name ??= "";
            if (s_Ids.TryGetValue(name, out var id)) return id;
            id = s_Ids.Count + 1;
            s_Ids[name] = id;
            return id;
        }

        public static void SetGlobalFloat(string name, float value) => s_Floats[PropertyToID(name)] = value;
        public static void SetGlobalFloat(int nameID, float value) => s_Floats[nameID] = value;
        public static float GetGlobalFloat(string name) => GetGlobalFloat(PropertyToID(name));
        public static float GetGlobalFloat(int nameID) => s_Floats.TryGetValue(nameID, out var v) ? v : 0f;

        public static void SetGlobalTexture(string name, Texture value) => s_Textures[PropertyToID(name)] = value;
        public static void SetGlobalTexture(int nameID, Texture value) => s_Textures[nameID] = value;
        public static Texture GetGlobalTexture(string name) => GetGlobalTexture(PropertyToID(name));
        public static Texture GetGlobalTexture(int nameID) => s_Textures.TryGetValue(nameID, out var t) ? t : null;

        // Property ids stay stable (callers cache them in static fields); the values and found shaders go.
        internal static void ResetGlobals()
        {
            s_Floats.Clear();
            s_Vectors.Clear();
            s_Textures.Clear();
            s_Found.Clear();
        }
    }
}
