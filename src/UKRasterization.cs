using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns shapes into the grid points they cover.
/// </summary>
public static class UKRasterization
{
    /// <summary>
    /// The cells (x, y) of a disc: those whose distance to the centre is at most radius. A radius
    /// of 0 gives the centre cell only.
    /// </summary>
    public static IEnumerable<UKTuple<int, int>> CircleFilled(int centerX, int centerY, int radius)
    {
        for (int y = -radius; y <= radius; y++)
        {
            for (int x = -radius; x <= radius; x++)
            {
                if (x * x + y * y <= radius * radius)
                {
                    yield return new UKTuple<int, int>(centerX + x, centerY + y);
                }
            }
        }
    }

    /// <summary>
    /// Calls fun(x, y) for every point of the grid of spacing step (multiples of step on both
    /// axes) inside the triangle a, b, c or on its edges.
    /// </summary>
    public static void RasterTriangle2D(Vector2 a, Vector2 b, Vector2 c, float step, Action<float, float> fun)
    {
        if (step <= 0f)
        {
            return;
        }
        float minX = Mathf.Min(a.x, Mathf.Min(b.x, c.x));
        float maxX = Mathf.Max(a.x, Mathf.Max(b.x, c.x));
        float minY = Mathf.Min(a.y, Mathf.Min(b.y, c.y));
        float maxY = Mathf.Max(a.y, Mathf.Max(b.y, c.y));
        float area = Cross(a, b, c);
        if (area == 0f)
        {
            return;
        }
        for (int iy = Mathf.CeilToInt(minY / step); iy * step <= maxY; iy++)
        {
            for (int ix = Mathf.CeilToInt(minX / step); ix * step <= maxX; ix++)
            {
                var p = new Vector2(ix * step, iy * step);
                // the point's barycentric weights all share the triangle's orientation sign
                float w0 = Cross(b, c, p) / area;
                float w1 = Cross(c, a, p) / area;
                float w2 = Cross(a, b, p) / area;
                if (w0 >= 0f && w1 >= 0f && w2 >= 0f)
                {
                    fun(p.x, p.y);
                }
            }
        }
    }

    private static float Cross(Vector2 a, Vector2 b, Vector2 c)
    {
        return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
    }
}
