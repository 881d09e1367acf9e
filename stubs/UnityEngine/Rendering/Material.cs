// Part of the plain Unity stand-in: stands in for UnityEngine.Material (a shader and the property values set on it).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        Dictionary<int, float> _floats = new Dictionary<int, float>();
        Dictionary<int, Vector4> _vectors = new Dictionary<int, Vector4>();
        Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();

        internal Material() { }

        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException(nameof(shader));
            this.shader = shader;
        }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            shader = source.shader;
            name = source.name;
            _floats = new Dictionary<int, float>(source._floats);
            _vectors = new Dictionary<int, Vector4>(source._vectors);
            _textures = new Dictionary<int, Texture>(source._textures);
        }

        internal override Object Copy()
        {
            var copy = (Material)base.Copy();
            copy._floats = new Dictionary<int, float>(_floats);
            copy._vectors = new Dictionary<int, Vector4>(_vectors);
            copy._textures = new Dictionary<int, Texture>(_textures);
            return copy;
        }

        public Shader shader { get; set; }

        public Texture mainTexture { get => GetTexture(MainTexId); set => SetTexture(MainTexId, value); }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        /// <summary>
        /// Unity asks the shader which properties it declares; here a property exists only once a
        /// value for it was set on this material or copied from its source.
        /// </summary>
        public bool HasProperty(int nameID) => _floats.ContainsKey(nameID) || _vectors.ContainsKey(nameID) || _textures.ContainsKey(nameID);

        public void SetFloat(int nameID, float value) => _floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        /// <summary>
        /// Unset ids read as 0 here, not as the shader's default value as in Unity.
        /// </summary>
        public float GetFloat(int nameID) => _floats.TryGetValue(nameID, out var v) ? v : 0f;

        public void SetVector(int nameID, Vector4 value) => _vectors[nameID] = value;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => _vectors.TryGetValue(nameID, out var v) ? v : new Vector4(0f, 0f, 0f, 0f);

        public void SetColor(int nameID, Color value) => _vectors[nameID] = new Vector4(value.r, value.g, value.b, value.a);

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => _textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => _textures.TryGetValue(nameID, out var t) ? t : null;
    }
}
