// Stand-in for Unity's Gradient and its key types (part of the plain Unity stand-in in stubs/UnityEngine).
using System;

namespace UnityEngine
{
    public enum GradientMode { Blend = 0, Fixed = 1 }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys =
            { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_AlphaKeys =
            { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; } = GradientMode.Blend;

        /// <summary>
        /// Unity allows at most eight color keys and eight alpha keys, but these setters accept any
        /// number.
        /// </summary>
        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set => m_ColorKeys = SortedCopy(value, k => k.time);
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set => m_AlphaKeys = SortedCopy(value, k => k.time);
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        private static T[] SortedCopy<T>(T[] keys, Func<T, float> time)
        {
            if (keys == null) return new T[0];
            var copy = (T[])keys.Clone();
            var order = new int[copy.Length];
            for (int i = 0; i < order.Length; i++) order[i] = i;
            Array.Sort(order, (p, q) => { int c = time(copy[p]).CompareTo(time(copy[q])); return c != 0 ? c : p.CompareTo(q); });
            var sorted = new T[copy.Length];
            for (int i = 0; i < order.Length; i++) sorted[i] = copy[order[i]];
            return sorted;
        }

        public Color Evaluate(float time)
        {
            Color c = EvaluateColor(time);
            c.a = EvaluateAlpha(time);
            return c;
        }

        private Color EvaluateColor(float t)
        {
            var k = m_ColorKeys;
            if (k.Length == 0) return Color.white;
            if (t <= k[0].time) return k[0].color;
            if (t >= k[k.Length - 1].time) return k[k.Length - 1].color;
            int i = 1;
            while (k[i].time < t) i++;
            if (mode == GradientMode.Fixed) return k[i].color;
            float dt = k[i].time - k[i - 1].time;
            float s = dt > 0f ? (t - k[i - 1].time) / dt : 1f;
            return Color.LerpUnclamped(k[i - 1].color, k[i].color, s);
        }

        private float EvaluateAlpha(float t)
        {
            var k = m_AlphaKeys;
            if (k.Length == 0) return 1f;
            if (t <= k[0].time) return k[0].alpha;
            if (t >= k[k.Length - 1].time) return k[k.Length - 1].alpha;
            int i = 1;
            while (k[i].time < t) i++;
            if (mode == GradientMode.Fixed) return k[i].alpha;
            float dt = k[i].time - k[i - 1].time;
            float s = dt > 0f ? (t - k[i - 1].time) / dt : 1f;
            return k[i - 1].alpha + (k[i].alpha - k[i - 1].alpha) * s;
        }
    }
}
