// Stand-in for Unity's UnityEngine.AnimationCurve, Keyframe, Gradient, GradientColorKey and GradientAlphaKey (plain re-implementation for the host; not Unity's code).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keyframe in this stub has no inWeight, outWeight or weightedMode, unlike Unity's, so every
    /// segment in AnimationCurve.Evaluate is an unweighted Hermite curve.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0; outTangent = 0; }
    }

    /// <summary>
    /// This stub has no preWrapMode or postWrapMode, so times outside the keys always take the end
    /// key's value, where Unity can also loop or ping-pong.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set { m_Keys = new List<Keyframe>(value ?? new Keyframe[0]); m_Keys.Sort((a, b) => a.time.CompareTo(b.time)); }
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (n == 1) return m_Keys[0].value;
            // Clamped outside the keys.
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            Keyframe a = m_Keys[i - 1], b = m_Keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            // Cubic Hermite with the keys' tangents scaled by the segment length.
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            float h00 = 2 * s3 - 3 * s2 + 1, h10 = s3 - 2 * s2 + s, h01 = -2 * s3 + 3 * s2, h11 = s3 - s2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }
    }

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

    /// <summary>
    /// Always blends linearly between neighbouring keys, like Unity's Blend mode; this stub has no
    /// mode property, so Unity's Fixed stepping is not available.
    /// </summary>
    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set
            {
                var k = new GradientColorKey[value.Length];
                for (int i = 0; i < k.Length; i++) k[i] = new GradientColorKey(value[i].color, Mathf.Clamp01(value[i].time));
                Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
                m_ColorKeys = k;
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set
            {
                var k = new GradientAlphaKey[value.Length];
                for (int i = 0; i < k.Length; i++) k[i] = new GradientAlphaKey(Mathf.Clamp01(value[i].alpha), Mathf.Clamp01(value[i].time));
                Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
                m_AlphaKeys = k;
            }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = Segment(n, k => m_ColorKeys[k].time, time, out float f);
                c = i + 1 >= n ? m_ColorKeys[i].color : Color.LerpUnclamped(m_ColorKeys[i].color, m_ColorKeys[i + 1].color, f);
            }
            int m = m_AlphaKeys.Length;
            if (m > 0)
            {
                int i = Segment(m, k => m_AlphaKeys[k].time, time, out float f);
                c.a = i + 1 >= m ? m_AlphaKeys[i].alpha : Mathf.LerpUnclamped(m_AlphaKeys[i].alpha, m_AlphaKeys[i + 1].alpha, f);
            }
            else c.a = 1f;
            return c;
        }

        // Index of the key at or before time (clamped to the ends) and the fraction toward the next key.
        static int Segment(int n, Func<int, float> timeOf, float time, out float f)
        {
            f = 0f;
            if (time <= timeOf(0)) return 0;
            if (time >= timeOf(n - 1)) return n - 1;
            int i = 0;
            while (i + 1 < n && timeOf(i + 1) < time) i++;
            float a = timeOf(i), b = timeOf(i + 1);
            f = b > a ? (time - a) / (b - a) : 1f;
            return i;
        }
    }
}
