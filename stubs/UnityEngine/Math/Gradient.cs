// Stand-in for UnityEngine's Gradient (with GradientColorKey / GradientAlphaKey): colour and alpha keys
// blended linearly by Evaluate. A new Gradient is white and opaque from 0 to 1, as in the engine.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys;
        private GradientAlphaKey[] m_AlphaKeys;

        public Gradient()
        {
            m_ColorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            m_AlphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set
            {
                m_ColorKeys = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
                Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set
            {
                m_AlphaKeys = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone();
                Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>
        /// Evaluate always blends linearly between neighbouring keys; the engine's Gradient can
        /// also be set to a fixed, stepped mode, which this stub has no way to select.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = EvaluateColor(time);
            c.a = EvaluateAlpha(time);
            return c;
        }

        private Color EvaluateColor(float time)
        {
            GradientColorKey[] k = m_ColorKeys;
            int n = k.Length;
            if (n == 0) return Color.white;
            if (time <= k[0].time) return k[0].color;
            if (time >= k[n - 1].time) return k[n - 1].color;
            for (int i = 0; i < n - 1; i++)
            {
                if (time <= k[i + 1].time)
                {
                    float dt = k[i + 1].time - k[i].time;
                    float t = dt > 0f ? (time - k[i].time) / dt : 1f;
                    return Color.Lerp(k[i].color, k[i + 1].color, t);
                }
            }
            return k[n - 1].color;
        }

        private float EvaluateAlpha(float time)
        {
            GradientAlphaKey[] k = m_AlphaKeys;
            int n = k.Length;
            if (n == 0) return 1f;
            if (time <= k[0].time) return k[0].alpha;
            if (time >= k[n - 1].time) return k[n - 1].alpha;
            for (int i = 0; i < n - 1; i++)
            {
                if (time <= k[i + 1].time)
                {
                    float dt = k[i + 1].time - k[i].time;
                    float t = dt > 0f ? (time - k[i].time) / dt : 1f;
                    return Mathf.Lerp(k[i].alpha, k[i + 1].alpha, t);
                }
            }
            return k[n - 1].alpha;
        }
    }
}
