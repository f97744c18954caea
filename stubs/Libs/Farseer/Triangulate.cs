// Stand-in for Farseer Physics' polygon decomposition (namespace
// FarseerPhysics.Common.Decomposition): Triangulate.ConvexPartition with the two algorithms the
// client asks for, both giving triangles. Earclip clips ears off the polygon; Delauny clips ears
// and then flips inner edges until every triangle pair meets the Delaunay condition (the polygon's
// own edges are kept). Only the members the client calls.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common.Decomposition
{
    public enum TriangulationAlgorithm
    {
        Earclip,
        Delauny,
    }

    public static class Triangulate
    {
        /// <summary>
        /// Splits a simple polygon (corners in either order) into triangles that run in the same
        /// order as the polygon. A polygon of three or fewer corners comes back as it is. With
        /// discardAndFixInvalid, triangles of an area up to tolerance are left out. Throws when the
        /// polygon has no area or can't be split (it crosses itself).
        /// </summary>
        public static List<Vertices> ConvexPartition(Vertices vertices, TriangulationAlgorithm algorithm, bool discardAndFixInvalid = true, float tolerance = 0.001f)
        {
            if (vertices.Count <= 3)
            {
                return new List<Vertices> { vertices };
            }

            // corners without repeats, counter-clockwise
            var points = new List<Vector2>();
            foreach (var v in vertices)
            {
                if (points.Count == 0 || DistSq(points[points.Count - 1], v) > tolerance * tolerance)
                {
                    points.Add(v);
                }
            }
            if (points.Count > 1 && DistSq(points[0], points[points.Count - 1]) <= tolerance * tolerance)
            {
                points.RemoveAt(points.Count - 1);
            }
            var area = new Vertices(points).GetSignedArea();
            if (points.Count < 3 || Math.Abs(area) <= tolerance)
            {
                throw new InvalidOperationException("the polygon has no area");
            }
            bool reversed = area < 0;
            if (reversed)
            {
                points.Reverse();
            }

            var triangles = EarClip(points);
            if (algorithm == TriangulationAlgorithm.Delauny)
            {
                FlipToDelaunay(points, triangles);
            }

            var result = new List<Vertices>();
            foreach (var t in triangles)
            {
                var triangle = reversed
                    ? new Vertices { points[t[0]], points[t[2]], points[t[1]] }
                    : new Vertices { points[t[0]], points[t[1]], points[t[2]] };
                if (discardAndFixInvalid && Math.Abs(triangle.GetSignedArea()) <= tolerance)
                {
                    continue;
                }
                result.Add(triangle);
            }
            return result;
        }

        /// <summary>
        /// Triangles (indices into points, counter-clockwise) of a counter-clockwise polygon.
        /// </summary>
        private static List<int[]> EarClip(List<Vector2> points)
        {
            var left = new List<int>();
            for (int i = 0; i < points.Count; i++)
            {
                left.Add(i);
            }

            var triangles = new List<int[]>();
            while (left.Count > 3)
            {
                bool clipped = false;
                for (int i = 0; i < left.Count && !clipped; i++)
                {
                    int prev = left[(i + left.Count - 1) % left.Count];
                    int cur = left[i];
                    int next = left[(i + 1) % left.Count];
                    if (Cross(points[prev], points[cur], points[next]) <= 0)
                    {
                        continue;
                    }
                    bool empty = true;
                    foreach (int other in left)
                    {
                        if (other != prev && other != cur && other != next && InTriangle(points[other], points[prev], points[cur], points[next]))
                        {
                            empty = false;
                            break;
                        }
                    }
                    if (empty)
                    {
                        triangles.Add(new[] { prev, cur, next });
                        left.RemoveAt(i);
                        clipped = true;
                    }
                }
                if (!clipped)
                {
                    throw new InvalidOperationException("no ear left: the polygon crosses itself");
                }
            }
            triangles.Add(new[] { left[0], left[1], left[2] });
            return triangles;
        }

        /// <summary>
        /// Flips the edge two triangles share while the fourth corner lies inside the other
        /// triangle's circumcircle and the pair forms a convex quad.
        /// </summary>
        private static void FlipToDelaunay(List<Vector2> points, List<int[]> triangles)
        {
            int guard = triangles.Count * triangles.Count + 10;
            bool flipped = true;
            while (flipped && guard-- > 0)
            {
                flipped = false;
                for (int i = 0; i < triangles.Count && !flipped; i++)
                {
                    for (int e = 0; e < 3 && !flipped; e++)
                    {
                        int a = triangles[i][e];
                        int b = triangles[i][(e + 1) % 3];
                        int c = triangles[i][(e + 2) % 3];
                        for (int j = 0; j < triangles.Count && !flipped; j++)
                        {
                            int d = j == i ? -1 : OppositeCorner(triangles[j], b, a);
                            if (d < 0)
                            {
                                continue;
                            }
                            var pa = points[a];
                            var pb = points[b];
                            var pc = points[c];
                            var pd = points[d];
                            bool convex = Cross(pa, pd, pb) > 0 && Cross(pd, pb, pc) > 0 && Cross(pb, pc, pa) > 0 && Cross(pc, pa, pd) > 0;
                            if (convex && InCircle(pa, pb, pc, pd))
                            {
                                triangles[i] = new[] { a, d, c };
                                triangles[j] = new[] { d, b, c };
                                flipped = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The corner of triangle t that follows the edge from -> to, or -1 when t has no such edge.
        /// </summary>
        private static int OppositeCorner(int[] t, int from, int to)
        {
            for (int k = 0; k < 3; k++)
            {
                if (t[k] == from && t[(k + 1) % 3] == to)
                {
                    return t[(k + 2) % 3];
                }
            }
            return -1;
        }

        private static float DistSq(Vector2 a, Vector2 b)
        {
            var d = a - b;
            return d.X * d.X + d.Y * d.Y;
        }

        /// <summary>
        /// Twice the signed area of a, b, c: positive when they turn left.
        /// </summary>
        private static double Cross(Vector2 a, Vector2 b, Vector2 c)
        {
            return ((double)b.X - a.X) * ((double)c.Y - a.Y) - ((double)b.Y - a.Y) * ((double)c.X - a.X);
        }

        /// <summary>
        /// Whether p lies in the counter-clockwise triangle a, b, c or on its edges.
        /// </summary>
        private static bool InTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            return Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;
        }

        /// <summary>
        /// Whether d lies inside the circumcircle of the counter-clockwise triangle a, b, c.
        /// </summary>
        private static bool InCircle(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            double ax = a.X - d.X, ay = a.Y - d.Y;
            double bx = b.X - d.X, by = b.Y - d.Y;
            double cx = c.X - d.X, cy = c.Y - d.Y;
            double det = (ax * ax + ay * ay) * (bx * cy - cx * by)
                       - (bx * bx + by * by) * (ax * cy - cx * ay)
                       + (cx * cx + cy * cy) * (ax * by - bx * ay);
            return det > 1e-9;
        }
    }
}
