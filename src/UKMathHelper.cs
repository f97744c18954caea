using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small geometry and interpolation helpers on the engine's vector types. MapIntoRange and
/// GetWrapped are also extension methods, e.g. frac.MapIntoRange(0f, 1f, -r, r).
/// </summary>
public static class UKMathHelper
{
    /// <summary>
    /// Maps v linearly from the range fromMin..fromMax onto toMin..toMax, without clamping: values
    /// outside the source range land outside the target range. For example 6 in 2..10 onto 1..0
    /// gives 0.5, and 12 gives -0.25. An empty source range (fromMin == fromMax) gives toMin.
    /// </summary>
    public static float MapIntoRange(this float v, float fromMin, float fromMax, float toMin, float toMax)
    {
        float range = fromMax - fromMin;
        if (range == 0f)
        {
            return toMin;
        }
        return toMin + (v - fromMin) / range * (toMax - toMin);
    }

    /// <summary>
    /// Double precision variant of MapIntoRange, for game times.
    /// </summary>
    public static double MapIntoRange(this double v, double fromMin, double fromMax, double toMin, double toMax)
    {
        double range = fromMax - fromMin;
        if (range == 0.0)
        {
            return toMin;
        }
        return toMin + (v - fromMin) / range * (toMax - toMin);
    }

    /// <summary>
    /// Maps a game time (double) onto a float range, e.g. the elapsed fraction 0..1 of a cast.
    /// </summary>
    public static float MapIntoRange(this double v, double fromMin, double fromMax, float toMin, float toMax)
    {
        return (float)MapIntoRange(v, fromMin, fromMax, (double)toMin, (double)toMax);
    }

    /// <summary>
    /// Moves current towards target by at most maxDelta, without overshooting.
    /// </summary>
    public static double MoveTowards(double current, double target, double maxDelta)
    {
        if (System.Math.Abs(target - current) <= maxDelta)
        {
            return target;
        }
        return current + System.Math.Sign(target - current) * maxDelta;
    }

    public static float MoveTowards(float current, float target, float maxDelta)
    {
        if (Mathf.Abs(target - current) <= maxDelta)
        {
            return target;
        }
        return current + Mathf.Sign(target - current) * maxDelta;
    }

    /// <summary>
    /// The element at index i of a closed sequence such as a polygon hull: indexes wrap around in
    /// both directions, so -1 is the last element and Count is the first.
    /// </summary>
    public static T GetWrapped<T>(this IList<T> list, int i)
    {
        int n = list.Count;
        int idx = i % n;
        if (idx < 0)
        {
            idx += n;
        }
        return list[idx];
    }

    /// <summary>
    /// Intersection of the line through a and b with the line through c and d. With onlySegments
    /// the point must lie on both segments a-b and c-d (ends included). Parallel lines give null.
    /// </summary>
    public static Vector2? IntersectLines(Vector2 a, Vector2 b, Vector2 c, Vector2 d, bool onlySegments)
    {
        Vector2 r = b - a;
        Vector2 s = d - c;
        float denominator = r.x * s.y - r.y * s.x;
        if (Mathf.Abs(denominator) < 1e-12f)
        {
            return null;
        }
        Vector2 ac = c - a;
        // a + t * r == c + u * s
        float t = (ac.x * s.y - ac.y * s.x) / denominator;
        float u = (ac.x * r.y - ac.y * r.x) / denominator;
        if (onlySegments && (t < 0f || t > 1f || u < 0f || u > 1f))
        {
            return null;
        }
        return a + r * t;
    }

    /// <summary>
    /// Where the segment from start to end enters the rectangle, or null when it misses it. A
    /// segment that starts inside the rectangle hits at start. side tells which side was crossed:
    /// 0 xMin, 1 xMax, 2 yMin, 3 yMax, -1 when start is inside or nothing is hit.
    /// </summary>
    public static Vector2? IntersectLineRect(Vector2 start, Vector2 end, Rect rect, out int side)
    {
        side = -1;
        Vector2 dir = end - start;
        float tEnter = 0f;
        float tExit = 1f;
        int enterSide = -1;

        if (!ClipSlab(start.x, dir.x, rect.xMin, rect.xMax, 0, 1, ref tEnter, ref tExit, ref enterSide))
        {
            return null;
        }
        if (!ClipSlab(start.y, dir.y, rect.yMin, rect.yMax, 2, 3, ref tEnter, ref tExit, ref enterSide))
        {
            return null;
        }
        side = enterSide;
        return start + dir * tEnter;
    }

    private static bool ClipSlab(float origin, float dir, float min, float max, int minSide, int maxSide,
        ref float tEnter, ref float tExit, ref int enterSide)
    {
        if (Mathf.Abs(dir) < 1e-12f)
        {
            return origin >= min && origin <= max;
        }
        float t0 = (min - origin) / dir;
        float t1 = (max - origin) / dir;
        int side0 = minSide;
        if (t0 > t1)
        {
            float tmp = t0;
            t0 = t1;
            t1 = tmp;
            side0 = maxSide;
        }
        if (t0 > tEnter)
        {
            tEnter = t0;
            enterSide = side0;
        }
        if (t1 < tExit)
        {
            tExit = t1;
        }
        return tEnter <= tExit;
    }

    /// <summary>
    /// The point of the line through linePoint along lineDir that is closest to point. A zero
    /// direction gives linePoint.
    /// </summary>
    public static Vector3 ProjectOntoLine(Vector3 point, Vector3 linePoint, Vector3 lineDir)
    {
        float lengthSqr = lineDir.sqrMagnitude;
        if (lengthSqr < 1e-12f)
        {
            return linePoint;
        }
        return linePoint + lineDir * (Vector3.Dot(point - linePoint, lineDir) / lengthSqr);
    }

    /// <summary>
    /// v with its component along normal removed, e.g. a forward vector flattened onto the ground
    /// for normal up. A zero normal leaves v unchanged.
    /// </summary>
    public static Vector3 ProjectOntoPlane(Vector3 v, Vector3 normal)
    {
        float lengthSqr = normal.sqrMagnitude;
        if (lengthSqr < 1e-12f)
        {
            return v;
        }
        return v - normal * (Vector3.Dot(v, normal) / lengthSqr);
    }

    /// <summary>
    /// Angle in degrees, 0 up to below 360, by which a turns counter-clockwise into b, seen from
    /// the tip of up looking down (for up = Vector3.up: x to the right, z to the top). Both
    /// vectors are first flattened onto the plane of up. For example a = x, b = z gives 90 and
    /// a = z, b = x gives 270.
    /// </summary>
    public static float CalcAngleBetweenCCW360(Vector3 a, Vector3 b, Vector3 up)
    {
        Vector3 fa = ProjectOntoPlane(a, up);
        Vector3 fb = ProjectOntoPlane(b, up);
        if (fa.sqrMagnitude < 1e-12f || fb.sqrMagnitude < 1e-12f)
        {
            return 0f;
        }
        float angle = Vector3.Angle(fa, fb);
        // The engine's left-handed cross product points down for a counter-clockwise turn seen
        // from above.
        if (Vector3.Dot(Vector3.Cross(fa, fb), up) > 0f)
        {
            angle = 360f - angle;
        }
        if (angle >= 360f)
        {
            angle -= 360f;
        }
        return angle;
    }

    /// <summary>
    /// Some unit vector perpendicular to v; for v = Vector3.up it lies in the ground plane.
    /// </summary>
    public static Vector3 GetOrthogonalUnitVector(Vector3 v)
    {
        Vector3 other = Mathf.Abs(Vector3.Dot(v.normalized, Vector3.right)) < 0.9f ? Vector3.right : Vector3.forward;
        return Vector3.Cross(v, other).normalized;
    }

    /// <summary>
    /// from, from + step, ... while below to, and then to itself, so both ends are included and
    /// no gap is wider than step. For example -30..30 by 25 gives -30, -5, 20, 30. A step of zero or
    /// less gives just the two ends.
    /// </summary>
    public static IEnumerable<float> EnumValuesBetween(float from, float to, float step)
    {
        if (step > 0f)
        {
            // Values are computed from the index rather than summed, and one closer to the end
            // than a thousandth step is left out, so rounding adds no sliver before to.
            for (int i = 0; ; i++)
            {
                float v = from + i * step;
                if (v >= to - step * 0.001f)
                {
                    break;
                }
                yield return v;
            }
        }
        else if (from < to)
        {
            yield return from;
        }
        yield return to;
    }
}
