using UnityEngine;

/// <summary>
/// Colour matching and image filters for the map generator steps, which read their layers as
/// coloured images.
/// </summary>
public static class MapGeneratorHelper
{
    /// <summary>
    /// Euclidean distance of the colours in RGB, alpha left out: 0 for equal colours, about 1.73
    /// from black to white.
    /// </summary>
    public static float ColorDist(Color a, Color b)
    {
        float dr = a.r - b.r;
        float dg = a.g - b.g;
        float db = a.b - b.b;
        return Mathf.Sqrt(dr * dr + dg * dg + db * db);
    }

    /// <summary>
    /// Whether the colours lie within epsilon of each other (see ColorDist).
    /// </summary>
    public static bool ColorEq(Color a, Color b, float epsilon = 0.1f)
    {
        return ColorDist(a, b) <= epsilon;
    }

    /// <summary>
    /// A box blur run in two passes, along x and then along y, each pixel becoming the mean of the
    /// pixels up to the radius away on that axis (edge pixels repeat past the border). Running it
    /// several times approaches a Gaussian blur.
    /// </summary>
    public class LinearBlur
    {
        /// <summary>
        /// A blurred copy of image (same size, name, filter and wrap mode); all four channels are
        /// blurred.
        /// </summary>
        public Texture2D Blur(Texture2D image, int radius, int iterations)
        {
            int w = image.width;
            int h = image.height;
            Color[] pixels = image.GetPixels();
            var buffer = new Color[pixels.Length];
            for (int i = 0; i < iterations; i++)
            {
                BlurPass(pixels, buffer, w, h, radius, true);
                BlurPass(buffer, pixels, w, h, radius, false);
            }

            var result = new Texture2D(w, h, TextureFormat.RGBA32, false, true);
            result.name = image.name;
            result.filterMode = image.filterMode;
            result.wrapMode = image.wrapMode;
            result.SetPixels(pixels);
            result.Apply();
            return result;
        }

        /// <summary>
        /// One pass along x (horizontal) or y with a running sum over the 2 * radius + 1 window.
        /// </summary>
        private static void BlurPass(Color[] source, Color[] target, int w, int h, int radius, bool horizontal)
        {
            int lines = horizontal ? h : w;
            int length = horizontal ? w : h;
            float count = 2 * radius + 1;
            for (int line = 0; line < lines; line++)
            {
                Color sum = new Color(0, 0, 0, 0);
                for (int k = -radius; k <= radius; k++)
                {
                    sum += source[Index(line, Mathf.Clamp(k, 0, length - 1), w, horizontal)];
                }
                for (int pos = 0; pos < length; pos++)
                {
                    target[Index(line, pos, w, horizontal)] = sum / count;
                    int leaving = Mathf.Clamp(pos - radius, 0, length - 1);
                    int entering = Mathf.Clamp(pos + radius + 1, 0, length - 1);
                    sum += source[Index(line, entering, w, horizontal)] - source[Index(line, leaving, w, horizontal)];
                }
            }
        }

        private static int Index(int line, int pos, int w, bool horizontal)
        {
            return horizontal ? line * w + pos : pos * w + line;
        }
    }
}
