/*
 * Converts a hue, saturation, value colour with alpha into a Unity Color using the six-sector hue
 * wheel.
 */
using UnityEngine;

namespace UnityExtensions
{
    /// <summary>
    /// A colour as hue, saturation and value, each 0..1 (hue wraps).
    /// </summary>
    public struct HSV
    {
        public float H;
        public float S;
        public float V;
        public float A;

        public HSV(float h, float s, float v, float a = 1f)
        {
            H = h;
            S = s;
            V = v;
            A = a;
        }

        public Color ToRGB()
        {
            // Keeps only the fractional part of H, so 1.25 becomes 0.25 and -0.25 becomes 0.75,
            // then scales it to 0..6.
            var h = (H - Mathf.Floor(H)) * 6f;
            // The % 6 folds a value rounded up to 6 back into sector 0.
            var sector = (int)Mathf.Floor(h) % 6;
            var f = h - Mathf.Floor(h);
            var p = V * (1f - S);
            var q = V * (1f - S * f);
            var t = V * (1f - S * (1f - f));
            // Example: H 0.5, S 1 and V 1 give sector 3, f 0, p 0 and q 1, so the result is (0, 1,
            // 1), cyan.
            switch (sector)
            {
                case 0: return new Color(V, t, p, A);
                case 1: return new Color(q, V, p, A);
                case 2: return new Color(p, V, t, A);
                case 3: return new Color(p, q, V, A);
                case 4: return new Color(t, p, V, A);
                default: return new Color(V, p, q, A);
            }
        }
    }
}
