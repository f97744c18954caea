using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns the coloured raster layers of the map generator into vectors. BuildPaths reads the pixels
/// a filter accepts, groups them into cells of RasterConfig.CellSize pixels and thins the cells to
/// lines one cell wide: through the middle of the shapes (paths, roads) or, with
/// RasterConfig.IsOutline, along their outlines (areas). The lines come back as point lists in
/// pixel coordinates (pixel (x, y) at (x, y)), with connections where lines meet and the colour
/// of each line. CreateNodes makes a graph of linked nodes from them, CreateAreas the polygons they
/// enclose; both place a point (x, y) at axisX * x + axisY * y.
/// </summary>
public static class UKImageVectorization
{
    /// <summary>
    /// How a layer is vectorized.
    /// </summary>
    [Serializable]
    public class RasterConfig
    {
        [Tooltip("pixels per cell (side length); lines run through the cells' centres")]
        public int CellSize = 1;

        [Tooltip("lines follow the outlines of the shapes (areas) instead of their middle (paths)")]
        public bool IsOutline;

        [Tooltip("in cells: points closer than this to the straight line between their neighbours are dropped")]
        public float SimplifyTolerance = 0.75f;
    }

    /// <summary>
    /// Two line points that are linked although they don't follow each other in one line, e.g.
    /// where a branch meets another line or where a ring closes.
    /// </summary>
    public class Connection
    {
        public int LineIndexA;
        public int PointIndexA;
        public int LineIndexB;
        public int PointIndexB;
    }

    /// <summary>
    /// A point of a line graph with its neighbours; links run both ways.
    /// </summary>
    public class Node
    {
        public int Id;
        public Vector3 Position;

        /// <summary>
        /// Position on the ground plane: (x, z) of Position.
        /// </summary>
        public Vector2 OldPosition2D;

        public List<Node> Connected;

        /// <summary>
        /// The first neighbour other than node, e.g. where a path goes on after arriving from
        /// node; null when there is none.
        /// </summary>
        public Node GetOtherConnected(Node node)
        {
            foreach (Node it in Connected)
            {
                if (it != node)
                {
                    return it;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A polygon enclosed by lines, its corners running counter-clockwise on the ground plane.
    /// The Old members give the same points on the ground plane: (x, z).
    /// </summary>
    public class Area
    {
        public List<Vector3> Points;
        public List<Vector2> PointsOld;
        public Vector3 Center;
        public Vector2 CenterOld;
        public Color Color;
    }

    public static UKTuple<List<List<Vector2>>, List<Connection>, List<Color>> BuildPaths(Texture2D texture, RasterConfig config, Action<int[], Color?[]> debug, Func<int, int, Color, bool> where)
    {
        return BuildPaths(texture.GetPixels(), texture.width, texture.height, config, debug, where);
    }

    /// <summary>
    /// Vectorizes the pixels (w by h, row by row from the bottom) that where(x, y, colour) accepts.
    /// debug, when given, receives the distance of each accepted pixel to the nearest other pixel
    /// (1 on a shape's outline, 0 outside shapes) and the colour of each cell that holds the shape
    /// (cells w / CellSize by h / CellSize; a partial cell at the right or top edge is left out).
    /// </summary>
    public static UKTuple<List<List<Vector2>>, List<Connection>, List<Color>> BuildPaths(Color[] pixels, int w, int h, RasterConfig config, Action<int[], Color?[]> debug, Func<int, int, Color, bool> where)
    {
        int cellSize = Math.Max(1, config.CellSize);
        int[] distance = DistanceToOutside(pixels, w, h, where);

        // cells with their colour: that of the pixel deepest inside the shape
        int cw = w / cellSize;
        int ch = h / cellSize;
        var cells = new Color?[cw * ch];
        var on = new bool[cw * ch];
        for (int cy = 0; cy < ch; cy++)
        {
            for (int cx = 0; cx < cw; cx++)
            {
                int deepest = 0;
                bool hasLine = false;
                for (int y = cy * cellSize; y < (cy + 1) * cellSize; y++)
                {
                    for (int x = cx * cellSize; x < (cx + 1) * cellSize; x++)
                    {
                        int d = distance[y * w + x];
                        if (d > deepest)
                        {
                            deepest = d;
                            cells[cy * cw + cx] = pixels[y * w + x];
                        }
                        hasLine |= config.IsOutline ? d == 1 : d > 0;
                    }
                }
                on[cy * cw + cx] = hasLine;
            }
        }
        if (debug != null)
        {
            debug(distance, cells);
        }

        Thin(on, cw, ch);

        // the graph of the remaining cells: a diagonal link only where no straight path joins them
        var ids = new int[cw * ch];
        var points = new List<Vector2>();
        var pointColors = new List<Color>();
        for (int i = 0; i < on.Length; i++)
        {
            ids[i] = -1;
            if (on[i])
            {
                ids[i] = points.Count;
                float offset = (cellSize - 1) / 2f;
                points.Add(new Vector2(i % cw * cellSize + offset, i / cw * cellSize + offset));
                pointColors.Add(cells[i] ?? new Color(0f, 0f, 0f, 0f));
            }
        }
        var links = new List<List<int>>();
        for (int i = 0; i < points.Count; i++)
        {
            links.Add(new List<int>());
        }
        Func<int, int, bool> isOn = (x, y) => x >= 0 && y >= 0 && x < cw && y < ch && on[y * cw + x];
        // each link once: to the right, up, and the two upper diagonals
        int[,] steps = { { 1, 0 }, { 0, 1 }, { 1, 1 }, { -1, 1 } };
        for (int i = 0; i < on.Length; i++)
        {
            if (!on[i])
            {
                continue;
            }
            int x = i % cw;
            int y = i / cw;
            for (int s = 0; s < 4; s++)
            {
                int dx = steps[s, 0];
                int dy = steps[s, 1];
                if (!isOn(x + dx, y + dy))
                {
                    continue;
                }
                if (dx != 0 && dy != 0 && (isOn(x + dx, y) || isOn(x, y + dy)))
                {
                    continue;
                }
                int a = ids[i];
                int b = ids[(y + dy) * cw + x + dx];
                links[a].Add(b);
                links[b].Add(a);
            }
        }

        var result = CoverWithLines(points, pointColors, links);
        Simplify(result.a, result.b, config.SimplifyTolerance * cellSize);
        return result;
    }

    /// <summary>
    /// One node per line point, linked to the points before and after it in its line and to the
    /// points its connections name.
    /// </summary>
    public static List<Node> CreateNodes(List<List<Vector2>> lines, List<Connection> connections, Vector3 axisX, Vector3 axisY)
    {
        var nodes = new List<Node>();
        var firstId = new List<int>();
        foreach (var line in lines)
        {
            firstId.Add(nodes.Count);
            for (int i = 0; i < line.Count; i++)
            {
                Vector3 position = axisX * line[i].x + axisY * line[i].y;
                var node = new Node
                {
                    Id = nodes.Count,
                    Position = position,
                    OldPosition2D = new Vector2(position.x, position.z),
                    Connected = new List<Node>()
                };
                if (i > 0)
                {
                    Link(nodes[nodes.Count - 1], node);
                }
                nodes.Add(node);
            }
        }
        foreach (var connection in connections)
        {
            Link(nodes[firstId[connection.LineIndexA] + connection.PointIndexA], nodes[firstId[connection.LineIndexB] + connection.PointIndexB]);
        }
        return nodes;
    }

    /// <summary>
    /// The polygons the lines enclose (the faces of their graph; the outside of a shape and lines
    /// enclosing nothing give none), coloured as the line they start on. Polygons of up to one
    /// pixel in area are left out.
    /// </summary>
    public static List<Area> CreateAreas(List<List<Vector2>> lines, List<Connection> connections, List<Color> colors, Vector3 axisX, Vector3 axisY)
    {
        List<Node> nodes = CreateNodes(lines, connections, Vector3.right, Vector3.forward);
        var lineOf = new List<int>();
        for (int l = 0; l < lines.Count; l++)
        {
            for (int i = 0; i < lines[l].Count; i++)
            {
                lineOf.Add(l);
            }
        }

        // neighbours ordered by angle, counter-clockwise
        foreach (var node in nodes)
        {
            Vector2 p = node.OldPosition2D;
            node.Connected.Sort((a, b) => Angle(a.OldPosition2D - p).CompareTo(Angle(b.OldPosition2D - p)));
        }

        // walking an edge and turning at each node to the next neighbour clockwise keeps a face on
        // the left: inner faces come out counter-clockwise, the outside of each shape clockwise
        var walked = new HashSet<long>();
        var areas = new List<Area>();
        foreach (var start in nodes)
        {
            foreach (var first in start.Connected)
            {
                if (walked.Contains(EdgeKey(start, first)))
                {
                    continue;
                }
                var face = new List<Vector2>();
                Node from = start;
                Node to = first;
                while (walked.Add(EdgeKey(from, to)))
                {
                    face.Add(from.OldPosition2D);
                    int index = to.Connected.IndexOf(from);
                    Node next = to.Connected[(index - 1 + to.Connected.Count) % to.Connected.Count];
                    from = to;
                    to = next;
                }

                float area = UKPolygonMath.SignedArea(face);
                if (area <= 1f)
                {
                    continue;
                }
                areas.Add(MakeArea(face, area, colors[lineOf[start.Id]], axisX, axisY));
            }
        }
        return areas;
    }

    /// <summary>
    /// Fills holes in the shape of colour fill (pixels within 0.1 of it): runs times, every other
    /// pixel that has a fill pixel at most scanBoxExtend pixels away in at least closeThreshold of
    /// the four directions (left, right, down, up) becomes fill. With isFillingEnclosed, other
    /// pixels that can't reach the image's edge without crossing fill pixels become fill too.
    /// </summary>
    public static void RemoveHoles(Color[] pixels, int w, int h, Color fill, int scanBoxExtend, int closeThreshold, int runs, bool isFillingEnclosed = false)
    {
        Func<int, bool> isFill = i => pixels[i].a > 0.5f && MapGeneratorHelper.ColorEq(pixels[i], fill, 0.1f);
        int[,] directions = { { -1, 0 }, { 1, 0 }, { 0, -1 }, { 0, 1 } };
        for (int run = 0; run < runs; run++)
        {
            var toFill = new List<int>();
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    if (isFill(y * w + x))
                    {
                        continue;
                    }
                    int closed = 0;
                    for (int d = 0; d < 4; d++)
                    {
                        for (int step = 1; step <= scanBoxExtend; step++)
                        {
                            int nx = x + directions[d, 0] * step;
                            int ny = y + directions[d, 1] * step;
                            if (nx < 0 || ny < 0 || nx >= w || ny >= h)
                            {
                                break;
                            }
                            if (isFill(ny * w + nx))
                            {
                                closed++;
                                break;
                            }
                        }
                    }
                    if (closed >= closeThreshold)
                    {
                        toFill.Add(y * w + x);
                    }
                }
            }
            foreach (int i in toFill)
            {
                pixels[i] = fill;
            }
        }

        if (!isFillingEnclosed)
        {
            return;
        }
        var open = new bool[w * h];
        var todo = new Stack<int>();
        for (int i = 0; i < w * h; i++)
        {
            int x = i % w;
            int y = i / w;
            if ((x == 0 || y == 0 || x == w - 1 || y == h - 1) && !isFill(i))
            {
                open[i] = true;
                todo.Push(i);
            }
        }
        while (todo.Count > 0)
        {
            int i = todo.Pop();
            for (int d = 0; d < 4; d++)
            {
                int nx = i % w + directions[d, 0];
                int ny = i / w + directions[d, 1];
                int n = ny * w + nx;
                if (nx >= 0 && ny >= 0 && nx < w && ny < h && !open[n] && !isFill(n))
                {
                    open[n] = true;
                    todo.Push(n);
                }
            }
        }
        for (int i = 0; i < w * h; i++)
        {
            if (!open[i] && !isFill(i))
            {
                pixels[i] = fill;
            }
        }
    }

    /// <summary>
    /// Steps (left, right, down, up) from each accepted pixel to the nearest pixel that is not
    /// accepted, the image's outside counting as not accepted; 0 for pixels not accepted.
    /// </summary>
    private static int[] DistanceToOutside(Color[] pixels, int w, int h, Func<int, int, Color, bool> where)
    {
        var distance = new int[w * h];
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                int i = y * w + x;
                if (!where(x, y, pixels[i]))
                {
                    continue;
                }
                int left = x > 0 ? distance[i - 1] : 0;
                int down = y > 0 ? distance[i - w] : 0;
                distance[i] = Math.Min(left, down) + 1;
            }
        }
        for (int y = h - 1; y >= 0; y--)
        {
            for (int x = w - 1; x >= 0; x--)
            {
                int i = y * w + x;
                if (distance[i] == 0)
                {
                    continue;
                }
                int right = x < w - 1 ? distance[i + 1] : 0;
                int up = y < h - 1 ? distance[i + w] : 0;
                distance[i] = Math.Min(distance[i], Math.Min(right, up) + 1);
            }
        }
        return distance;
    }

    /// <summary>
    /// Zhang-Suen thinning: peels cells off the shapes' edges in two alternating passes until every
    /// shape is one cell wide, keeping shapes connected and rings closed.
    /// </summary>
    private static void Thin(bool[] on, int w, int h)
    {
        Func<int, int, int> at = (x, y) => x >= 0 && y >= 0 && x < w && y < h && on[y * w + x] ? 1 : 0;
        bool changed = true;
        while (changed)
        {
            changed = false;
            for (int pass = 0; pass < 2; pass++)
            {
                var remove = new List<int>();
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        if (!on[y * w + x])
                        {
                            continue;
                        }
                        // neighbours clockwise from above
                        int[] p = { at(x, y + 1), at(x + 1, y + 1), at(x + 1, y), at(x + 1, y - 1), at(x, y - 1), at(x - 1, y - 1), at(x - 1, y), at(x - 1, y + 1) };
                        int count = 0;
                        int rises = 0;
                        for (int k = 0; k < 8; k++)
                        {
                            count += p[k];
                            if (p[k] == 0 && p[(k + 1) % 8] == 1)
                            {
                                rises++;
                            }
                        }
                        if (count < 2 || count > 6 || rises != 1)
                        {
                            continue;
                        }
                        bool keep = pass == 0
                            ? p[0] * p[2] * p[4] != 0 || p[2] * p[4] * p[6] != 0
                            : p[0] * p[2] * p[6] != 0 || p[0] * p[4] * p[6] != 0;
                        if (!keep)
                        {
                            remove.Add(y * w + x);
                        }
                    }
                }
                foreach (int i in remove)
                {
                    on[i] = false;
                }
                changed |= remove.Count > 0;
            }
        }
    }

    /// <summary>
    /// Splits the graph into lines: each starts at a free end (else a fork, else anywhere on a
    /// ring) and follows unvisited neighbours both ways; every link not inside a line becomes a
    /// connection. A line takes the colour of its first point.
    /// </summary>
    private static UKTuple<List<List<Vector2>>, List<Connection>, List<Color>> CoverWithLines(List<Vector2> points, List<Color> pointColors, List<List<int>> links)
    {
        var lineOf = new int[points.Count];
        var indexInLine = new int[points.Count];
        var lineIds = new List<List<int>>();
        for (int i = 0; i < points.Count; i++)
        {
            lineOf[i] = -1;
        }

        var starts = new List<int>();
        for (int i = 0; i < points.Count; i++)
        {
            if (links[i].Count <= 1) starts.Add(i);
        }
        for (int i = 0; i < points.Count; i++)
        {
            if (links[i].Count >= 3) starts.Add(i);
        }
        for (int i = 0; i < points.Count; i++)
        {
            if (links[i].Count == 2) starts.Add(i);
        }

        foreach (int start in starts)
        {
            if (lineOf[start] >= 0)
            {
                continue;
            }
            int line = lineIds.Count;
            lineOf[start] = line;
            var forward = Walk(start, links, lineOf, line);
            var backward = Walk(start, links, lineOf, line);
            backward.Reverse();
            backward.Add(start);
            backward.AddRange(forward);
            lineIds.Add(backward);
        }

        var lines = new List<List<Vector2>>();
        var colors = new List<Color>();
        foreach (var ids in lineIds)
        {
            var line = new List<Vector2>();
            for (int k = 0; k < ids.Count; k++)
            {
                indexInLine[ids[k]] = k;
                line.Add(points[ids[k]]);
            }
            lines.Add(line);
            colors.Add(pointColors[ids[0]]);
        }

        var connections = new List<Connection>();
        for (int a = 0; a < points.Count; a++)
        {
            foreach (int b in links[a])
            {
                bool inLine = lineOf[a] == lineOf[b] && Math.Abs(indexInLine[a] - indexInLine[b]) == 1;
                if (a < b && !inLine)
                {
                    connections.Add(new Connection { LineIndexA = lineOf[a], PointIndexA = indexInLine[a], LineIndexB = lineOf[b], PointIndexB = indexInLine[b] });
                }
            }
        }
        return new UKTuple<List<List<Vector2>>, List<Connection>, List<Color>>(lines, connections, colors);
    }

    /// <summary>
    /// From start, steps to unvisited neighbours (those with two links first, to stay on the
    /// line) until there is none; the points stepped on, which join line.
    /// </summary>
    private static List<int> Walk(int start, List<List<int>> links, int[] lineOf, int line)
    {
        var walked = new List<int>();
        int current = start;
        while (true)
        {
            int next = -1;
            foreach (int n in links[current])
            {
                if (lineOf[n] < 0 && (next < 0 || (links[n].Count == 2 && links[next].Count != 2)))
                {
                    next = n;
                }
            }
            if (next < 0)
            {
                return walked;
            }
            lineOf[next] = line;
            walked.Add(next);
            current = next;
        }
    }

    /// <summary>
    /// Douglas-Peucker on each line: drops points within tolerance of the straight line between
    /// the points kept around them. Ends and points named by connections are kept, and the
    /// connections are renumbered.
    /// </summary>
    private static void Simplify(List<List<Vector2>> lines, List<Connection> connections, float tolerance)
    {
        if (tolerance <= 0f)
        {
            return;
        }
        for (int l = 0; l < lines.Count; l++)
        {
            var line = lines[l];
            var keep = new bool[line.Count];
            keep[0] = true;
            keep[line.Count - 1] = true;
            foreach (var c in connections)
            {
                if (c.LineIndexA == l) keep[c.PointIndexA] = true;
                if (c.LineIndexB == l) keep[c.PointIndexB] = true;
            }
            int last = 0;
            for (int i = 1; i < line.Count; i++)
            {
                if (keep[i])
                {
                    KeepFarthest(line, keep, last, i, tolerance);
                    last = i;
                }
            }

            var newIndex = new int[line.Count];
            var simplified = new List<Vector2>();
            for (int i = 0; i < line.Count; i++)
            {
                newIndex[i] = simplified.Count;
                if (keep[i])
                {
                    simplified.Add(line[i]);
                }
            }
            lines[l] = simplified;
            foreach (var c in connections)
            {
                if (c.LineIndexA == l) c.PointIndexA = newIndex[c.PointIndexA];
                if (c.LineIndexB == l) c.PointIndexB = newIndex[c.PointIndexB];
            }
        }
    }

    private static void KeepFarthest(List<Vector2> line, bool[] keep, int from, int to, float tolerance)
    {
        int farthest = -1;
        float farthestDistance = tolerance;
        Vector2 a = line[from];
        Vector2 b = line[to];
        for (int i = from + 1; i < to; i++)
        {
            float d = DistanceToSegment(line[i], a, b);
            if (d > farthestDistance)
            {
                farthest = i;
                farthestDistance = d;
            }
        }
        if (farthest >= 0)
        {
            keep[farthest] = true;
            KeepFarthest(line, keep, from, farthest, tolerance);
            KeepFarthest(line, keep, farthest, to, tolerance);
        }
    }

    private static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
    {
        Vector2 ab = b - a;
        Vector2 ap = p - a;
        float lengthSq = ab.sqrMagnitude;
        float t = lengthSq > 0f ? Mathf.Clamp01((ap.x * ab.x + ap.y * ab.y) / lengthSq) : 0f;
        return Vector2.Distance(p, a + ab * t);
    }

    private static Area MakeArea(List<Vector2> face, float signedArea, Color color, Vector3 axisX, Vector3 axisY)
    {
        // centroid of the polygon
        double cx = 0;
        double cy = 0;
        for (int i = 0; i < face.Count; i++)
        {
            Vector2 a = face[i];
            Vector2 b = face[(i + 1) % face.Count];
            double cross = (double)a.x * b.y - (double)b.x * a.y;
            cx += (a.x + b.x) * cross;
            cy += (a.y + b.y) * cross;
        }
        var center = new Vector2((float)(cx / (6 * signedArea)), (float)(cy / (6 * signedArea)));

        var area = new Area { Points = new List<Vector3>(), PointsOld = new List<Vector2>(), Color = color };
        foreach (Vector2 p in face)
        {
            Vector3 point = axisX * p.x + axisY * p.y;
            area.Points.Add(point);
            area.PointsOld.Add(new Vector2(point.x, point.z));
        }
        area.Center = axisX * center.x + axisY * center.y;
        area.CenterOld = new Vector2(area.Center.x, area.Center.z);
        return area;
    }

    private static void Link(Node a, Node b)
    {
        if (a != b && !a.Connected.Contains(b))
        {
            a.Connected.Add(b);
            b.Connected.Add(a);
        }
    }

    private static float Angle(Vector2 v)
    {
        return Mathf.Atan2(v.y, v.x);
    }

    private static long EdgeKey(Node from, Node to)
    {
        return ((long)from.Id << 32) | (uint)to.Id;
    }
}
