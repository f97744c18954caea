using System;
using System.Collections.Generic;
using System.Diagnostics;
using log4net;
using UnityEngine;

/// <summary>
/// Debug drawing and timing. The Draw methods draw wire shapes with Debug.DrawLine that stay
/// visible for a given number of seconds, and draw nothing while IsDebugVisible is false.
/// </summary>
public static class UKDebug
{
    private static readonly ILog log = LogManager.GetLogger(typeof(UKDebug));

    /// <summary>
    /// Switches the debug shapes on and off; on by default.
    /// </summary>
    public static bool IsDebugVisible = true;

    private const int CircleSegments = 16;

    /// <summary>
    /// A colour for an index, e.g. an area or polygon number: neighbouring indexes get clearly
    /// different hues and the same index always the same colour.
    /// </summary>
    public static Color GetColor(int index)
    {
        // Golden ratio steps spread the hues evenly for any number of indexes.
        double hue = (index * 0.618033988749895) % 1.0;
        if (hue < 0)
        {
            hue += 1.0;
        }
        return FromHsv((float)hue, 0.75f, 0.95f);
    }

    /// <summary>
    /// A wire sphere of three circles around the axes.
    /// </summary>
    public static void DrawSphere(Vector3 center, float radius, Color color, float duration)
    {
        if (!IsDebugVisible)
        {
            return;
        }
        DrawCircle(center, Vector3.right * radius, Vector3.up * radius, color, duration);
        DrawCircle(center, Vector3.right * radius, Vector3.forward * radius, color, duration);
        DrawCircle(center, Vector3.up * radius, Vector3.forward * radius, color, duration);
    }

    /// <summary>
    /// A line through the points in order; fewer than two points draw nothing.
    /// </summary>
    public static void DrawLines(List<Vector3> points, Color color, float duration)
    {
        if (!IsDebugVisible || points == null)
        {
            return;
        }
        for (int i = 0; i + 1 < points.Count; i++)
        {
            UnityEngine.Debug.DrawLine(points[i], points[i + 1], color, duration);
        }
    }

    /// <summary>
    /// The wire box with the opposite corners a and b, edges along the axes.
    /// </summary>
    public static void DrawCube(Vector3 a, Vector3 b, Color color, float duration)
    {
        if (!IsDebugVisible)
        {
            return;
        }
        var min = new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
        var max = new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
        var c = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            c[i] = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
        }
        // Each corner connects to the corners that differ in exactly one axis bit.
        for (int i = 0; i < 8; i++)
        {
            for (int bit = 1; bit < 8; bit <<= 1)
            {
                if ((i & bit) == 0)
                {
                    UnityEngine.Debug.DrawLine(c[i], c[i | bit], color, duration);
                }
            }
        }
    }

    private static void DrawCircle(Vector3 center, Vector3 axisA, Vector3 axisB, Color color, float duration)
    {
        Vector3 previous = center + axisA;
        for (int i = 1; i <= CircleSegments; i++)
        {
            float angle = i * Mathf.PI * 2f / CircleSegments;
            Vector3 next = center + axisA * Mathf.Cos(angle) + axisB * Mathf.Sin(angle);
            UnityEngine.Debug.DrawLine(previous, next, color, duration);
            previous = next;
        }
    }

    private static Color FromHsv(float h, float s, float v)
    {
        float h6 = h * 6f;
        int sector = (int)Math.Floor(h6) % 6;
        float f = h6 - (float)Math.Floor(h6);
        float p = v * (1f - s);
        float q = v * (1f - s * f);
        float t = v * (1f - s * (1f - f));
        switch (sector)
        {
            case 0: return new Color(v, t, p, 1f);
            case 1: return new Color(q, v, p, 1f);
            case 2: return new Color(p, v, t, 1f);
            case 3: return new Color(p, q, v, 1f);
            case 4: return new Color(t, p, v, 1f);
            default: return new Color(v, p, q, 1f);
        }
    }

    /// <summary>
    /// Times a block: using (new UKDebug.Sample("AddLineT")) { ... }. Calls and total time are
    /// summed per name and logged at debug level every SampleLogInterval calls of that name.
    /// </summary>
    public class Sample : IDisposable
    {
        public const int SampleLogInterval = 1000;

        private static readonly Dictionary<string, Total> totals = new Dictionary<string, Total>();

        private class Total
        {
            public long Calls;
            public long Ticks;
        }

        private readonly string name;
        private readonly Stopwatch stopwatch;

        public Sample(string name)
        {
            this.name = name;
            this.stopwatch = Stopwatch.StartNew();
        }

        public void Dispose()
        {
            stopwatch.Stop();
            Total total;
            lock (totals)
            {
                if (!totals.TryGetValue(name, out total))
                {
                    total = new Total();
                    totals[name] = total;
                }
                total.Calls++;
                total.Ticks += stopwatch.ElapsedTicks;
            }
            if (total.Calls % SampleLogInterval == 0 && log.IsDebugEnabled)
            {
                double ms = total.Ticks * 1000.0 / Stopwatch.Frequency;
                log.DebugFormat("sample {0}: {1} calls, {2:0.###} ms total, {3:0.#####} ms each", name, total.Calls, ms, ms / total.Calls);
            }
        }
    }
}
