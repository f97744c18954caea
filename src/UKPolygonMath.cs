using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Geometry of simple polygons given as corner lists (x right, y up): orientation, convexity,
/// point containment, self intersection, triangulation and clipping by a rectangle.
/// </summary>
public static class UKPolygonMath
{
    /// <summary>
    /// A triangle of three corners.
    /// </summary>
    public class Triangle
    {
        public Vector2 A;
        public Vector2 B;
        public Vector2 C;

        public Triangle(Vector2 a, Vector2 b, Vector2 c)
        {
            A = a;
            B = b;
            C = c;
        }
    }

    /// <summary>
    /// A polygon made by an operation such as IntersectPolygonWithAABB.
    /// </summary>
    public class Polygon
    {
        public List<Vector2> Points;

        public Polygon(List<Vector2> points)
        {
            Points = points;
        }
    }

    /// <summary>
    /// When set, Triangulate hands polygons to it instead of clipping ears itself.
    /// </summary>
    public static Func<List<Vector2>, List<Triangle>> OverrideTriangulateAlgorithm;

    /// <summary>
    /// The shoelace area: positive when the corners run counter-clockwise.
    /// </summary>
    public static float SignedArea(List<Vector2> polygon)
    {
        double area = 0;
        for (int i = 0; i < polygon.Count; i++)
        {
            Vector2 a = polygon[i];
            Vector2 b = polygon.GetWrapped(i + 1);
            area += (double)a.x * b.y - (double)b.x * a.y;
        }
        return (float)(area / 2);
    }

    public static bool IsClockwise(List<Vector2> polygon)
    {
        return SignedArea(polygon) < 0;
    }

    /// <summary>
    /// Whether every corner turns the same way; corners on a straight line don't count. Fewer than
    /// three corners make no convex polygon.
    /// </summary>
    public static bool IsConvex(List<Vector2> polygon)
    {
        if (polygon == null || polygon.Count < 3)
        {
            return false;
        }
        int sign = 0;
        for (int i = 0; i < polygon.Count; i++)
        {
            float cross = Cross(polygon.GetWrapped(i - 1), polygon[i], polygon.GetWrapped(i + 1));
            int s = cross > 0 ? 1 : (cross < 0 ? -1 : 0);
            if (s != 0)
            {
                if (sign != 0 && s != sign)
                {
                    return false;
                }
                sign = s;
            }
        }
        return sign != 0;
    }

    /// <summary>
    /// Even-odd test: a ray from point crosses the outline an odd number of times when point is
    /// inside. A null outline or one of fewer than three corners contains nothing.
    /// </summary>
    public static bool SimplePolygonContainsPoint(List<Vector2> polygon, Vector2 point)
    {
        if (polygon == null || polygon.Count < 3)
        {
            return false;
        }
        bool inside = false;
        for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
        {
            Vector2 a = polygon[i];
            Vector2 b = polygon[j];
            if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
            {
                inside = !inside;
            }
        }
        return inside;
    }

    /// <summary>
    /// Whether two edges that don't follow each other touch or cross; epsilon widens the edges'
    /// ends so that a corner lying on another edge counts.
    /// </summary>
    public static bool HasPolygonIntersections(List<Vector2> polygon, float epsilon)
    {
        if (polygon == null || polygon.Count < 4)
        {
            return false;
        }
        int n = polygon.Count;
        for (int i = 0; i < n; i++)
        {
            for (int j = i + 2; j < n; j++)
            {
                if (i == 0 && j == n - 1)
                {
                    continue;
                }
                if (SegmentsTouch(polygon[i], polygon.GetWrapped(i + 1), polygon[j], polygon.GetWrapped(j + 1), epsilon))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Triangles covering the polygon, through OverrideTriangulateAlgorithm when set, else by
    /// clipping ears (none for a polygon that crosses itself).
    /// </summary>
    public static List<Triangle> Triangulate(List<Vector2> polygon)
    {
        if (OverrideTriangulateAlgorithm != null)
        {
            return OverrideTriangulateAlgorithm(polygon);
        }

        var result = new List<Triangle>();
        var points = new List<Vector2>(polygon);
        if (IsClockwise(points))
        {
            points.Reverse();
        }
        while (points.Count > 3)
        {
            int ear = -1;
            for (int i = 0; i < points.Count && ear < 0; i++)
            {
                Vector2 a = points.GetWrapped(i - 1);
                Vector2 b = points[i];
                Vector2 c = points.GetWrapped(i + 1);
                if (Cross(a, b, c) <= 0)
                {
                    continue;
                }
                bool empty = true;
                for (int k = 0; k < points.Count && empty; k++)
                {
                    Vector2 p = points[k];
                    empty = p == a || p == b || p == c || !(Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0);
                }
                if (empty)
                {
                    ear = i;
                }
            }
            if (ear < 0)
            {
                return new List<Triangle>();
            }
            result.Add(new Triangle(points.GetWrapped(ear - 1), points[ear], points.GetWrapped(ear + 1)));
            points.RemoveAt(ear);
        }
        if (points.Count == 3)
        {
            result.Add(new Triangle(points[0], points[1], points[2]));
        }
        return result;
    }

    /// <summary>
    /// The parts of the polygon inside rect: each triangle of the polygon clipped to rect, parts
    /// with an area up to epsilon left out. maxSteps above 0 stops after that many parts.
    /// </summary>
    public static IEnumerable<Polygon> IntersectPolygonWithAABB(List<Vector2> polygon, Rect rect, float epsilon, int maxSteps)
    {
        int steps = 0;
        foreach (Triangle triangle in Triangulate(polygon))
        {
            var part = new List<Vector2> { triangle.A, triangle.B, triangle.C };
            part = ClipByHalfPlane(part, p => p.x - rect.xMin, rect.xMin, true);
            part = ClipByHalfPlane(part, p => rect.xMax - p.x, rect.xMax, true);
            part = ClipByHalfPlane(part, p => p.y - rect.yMin, rect.yMin, false);
            part = ClipByHalfPlane(part, p => rect.yMax - p.y, rect.yMax, false);
            if (part.Count < 3 || Mathf.Abs(SignedArea(part)) <= epsilon)
            {
                continue;
            }
            yield return new Polygon(part);
            steps++;
            if (maxSteps > 0 && steps >= maxSteps)
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// One Sutherland-Hodgman pass: keeps the part where inside(p) >= 0, cutting edges at the line
    /// x = at (alongX) or y = at.
    /// </summary>
    private static List<Vector2> ClipByHalfPlane(List<Vector2> polygon, Func<Vector2, float> inside, float at, bool alongX)
    {
        var result = new List<Vector2>();
        for (int i = 0; i < polygon.Count; i++)
        {
            Vector2 cur = polygon[i];
            Vector2 next = polygon.GetWrapped(i + 1);
            float dc = inside(cur);
            float dn = inside(next);
            if (dc >= 0)
            {
                result.Add(cur);
            }
            if ((dc >= 0) != (dn >= 0))
            {
                float t = alongX ? (at - cur.x) / (next.x - cur.x) : (at - cur.y) / (next.y - cur.y);
                result.Add(cur + (next - cur) * t);
            }
        }
        return result;
    }

    private static float Cross(Vector2 a, Vector2 b, Vector2 c)
    {
        return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
    }

    private static bool SegmentsTouch(Vector2 a, Vector2 b, Vector2 c, Vector2 d, float epsilon)
    {
        Vector2 r = b - a;
        Vector2 s = d - c;
        float denominator = r.x * s.y - r.y * s.x;
        if (Mathf.Abs(denominator) < 1e-12f)
        {
            return false;
        }
        Vector2 ac = c - a;
        float t = (ac.x * s.y - ac.y * s.x) / denominator;
        float u = (ac.x * r.y - ac.y * r.x) / denominator;
        return t >= -epsilon && t <= 1 + epsilon && u >= -epsilon && u <= 1 + epsilon;
    }
}
