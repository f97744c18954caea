using System;
using System.Collections.Generic;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Game.Spatial
{
    /// <summary>
    /// Static collision of a map as a grid of cells over an area in game units. Each cell holds a
    /// value (0 is free; other values say what blocks it, e.g. GridTags.Terrain) and a shape: 0
    /// fills the whole cell, 1 to 4 fill half of it, cut along a diagonal, as left by Smooth on the
    /// corners of blocked areas: 1 the lower-left half, 2 the lower-right, 3 the upper-right, 4 the
    /// upper-left ("lower" is the smaller Y).
    ///
    /// Queries take a threshold: a cell blocks when its value is not 0 and at least the threshold.
    /// Touching a blocked cell is no collision, only overlapping it. Everything outside the area is
    /// free. Cell (x, y) covers the area's minimum corner plus x and y times the cell size.
    /// </summary>
    public class GridCollision
    {
        private const float Epsilon = 1e-4f;

        private readonly Rect2 area;
        private readonly int cellsX;
        private readonly int cellsY;
        private readonly Vec2 cellSize;
        private readonly byte[] values;
        private readonly byte[] shapes;

        public GridCollision(Rect2 area, int cellsX, int cellsY)
        {
            this.area = area;
            this.cellsX = Math.Max(1, cellsX);
            this.cellsY = Math.Max(1, cellsY);
            this.cellSize = new Vec2(area.Width / this.cellsX, area.Height / this.cellsY);
            this.values = new byte[this.cellsX * this.cellsY];
            this.shapes = new byte[this.cellsX * this.cellsY];
        }

        public Rect2 Area
        {
            get { return area; }
        }

        public int CellsX
        {
            get { return cellsX; }
        }

        public int CellsY
        {
            get { return cellsY; }
        }

        public Vec2 CellSize
        {
            get { return cellSize; }
        }

        /// <summary>
        /// The larger side of a cell.
        /// </summary>
        public float CellSizeMax
        {
            get { return Math.Max(cellSize.X, cellSize.Y); }
        }

        // --- cells -------------------------------------------------------------------------------

        public void SetCell(int x, int y, byte value)
        {
            SetCell(x, y, value, 0);
        }

        /// <summary>
        /// Sets value and shape (0 to 4) of a cell; cells outside the grid are ignored.
        /// </summary>
        public void SetCell(int x, int y, byte value, int shape)
        {
            if (!IsInside(x, y))
            {
                return;
            }
            values[x + y * cellsX] = value;
            shapes[x + y * cellsX] = (byte)(shape >= 0 && shape <= 4 ? shape : 0);
        }

        /// <summary>
        /// Value (a) and shape (b) of a cell; a cell outside the grid is free, (0, 0).
        /// </summary>
        public UKTuple<byte, byte> GetCell(int x, int y)
        {
            if (!IsInside(x, y))
            {
                return new UKTuple<byte, byte>(0, 0);
            }
            return new UKTuple<byte, byte>(values[x + y * cellsX], shapes[x + y * cellsX]);
        }

        /// <summary>
        /// The area of a cell in game units.
        /// </summary>
        public Rect2 GetCellRect(int x, int y)
        {
            var left = area.Left + x * cellSize.X;
            var top = area.Top + y * cellSize.Y;
            return new Rect2(left, top, left + cellSize.X, top + cellSize.Y);
        }

        /// <summary>
        /// Every cell of the grid that lies at least partly within min..max, as cell area (a),
        /// value (b) and shape (c), row by row.
        /// </summary>
        public IEnumerable<UKTuple<Rect2, byte, byte>> EnumGridArea(Vec2 min, Vec2 max)
        {
            int x0, y0, x1, y1;
            CellRange(new Rect2(Math.Min(min.X, max.X), Math.Min(min.Y, max.Y), Math.Max(min.X, max.X), Math.Max(min.Y, max.Y)), out x0, out y0, out x1, out y1);
            for (int y = y0; y <= y1; y++)
            {
                for (int x = x0; x <= x1; x++)
                {
                    int i = x + y * cellsX;
                    yield return new UKTuple<Rect2, byte, byte>(GetCellRect(x, y), values[i], shapes[i]);
                }
            }
        }

        /// <summary>
        /// Fills the cells whose centre lies inside a polygon with value (whole cells; a cell keeps
        /// a higher value it already has) and gives the number of cells filled. The hull is given in
        /// the polygon's own space and placed by scaling it, turning it by rotation degrees
        /// counter-clockwise and moving it to position. The inside test works for convex and concave
        /// hulls alike, so isConvex only describes the hull.
        /// </summary>
        public int AddGridPolygon(Vec2 position, float rotation, Vec2 scale, Vec2[] hull, bool isConvex, byte value)
        {
            if (hull == null || hull.Length < 3)
            {
                return 0;
            }

            var rad = rotation * Math.PI / 180.0;
            var cos = (float)Math.Cos(rad);
            var sin = (float)Math.Sin(rad);
            var points = new Vec2[hull.Length];
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            for (int i = 0; i < hull.Length; i++)
            {
                var sx = hull[i].X * scale.X;
                var sy = hull[i].Y * scale.Y;
                var p = new Vec2(position.X + sx * cos - sy * sin, position.Y + sx * sin + sy * cos);
                points[i] = p;
                minX = Math.Min(minX, p.X);
                minY = Math.Min(minY, p.Y);
                maxX = Math.Max(maxX, p.X);
                maxY = Math.Max(maxY, p.Y);
            }

            int filled = 0;
            int x0, y0, x1, y1;
            CellRange(new Rect2(minX, minY, maxX, maxY), out x0, out y0, out x1, out y1);
            for (int y = y0; y <= y1; y++)
            {
                for (int x = x0; x <= x1; x++)
                {
                    if (IsInsidePolygon(GetCellRect(x, y).Center, points))
                    {
                        Fill(x, y, value);
                        filled++;
                    }
                }
            }
            return filled;
        }

        /// <summary>
        /// Fills the cells whose centre lies within radius of center with value, like
        /// AddGridPolygon, and gives the number of cells filled.
        /// </summary>
        public int AddGridCircle(Vec2 center, float radius, byte value)
        {
            if (radius <= 0f)
            {
                return 0;
            }
            int filled = 0;
            int x0, y0, x1, y1;
            CellRange(new Rect2(center, new Vec2(radius, radius)), out x0, out y0, out x1, out y1);
            for (int y = y0; y <= y1; y++)
            {
                for (int x = x0; x <= x1; x++)
                {
                    if (GetCellRect(x, y).Center.SqDistTo(center) <= radius * radius)
                    {
                        Fill(x, y, value);
                        filled++;
                    }
                }
            }
            return filled;
        }

        /// <summary>
        /// Cuts the stair steps of blocked areas: a free cell whose neighbours on two adjacent sides
        /// (e.g. left and below) are fully blocked and whose other two neighbours are free gets the
        /// half towards the blocked ones, with the smaller of their values. All cells are judged on
        /// the grid as it was before the call.
        /// </summary>
        public void Smooth()
        {
            var oldValues = (byte[])values.Clone();
            var oldShapes = (byte[])shapes.Clone();
            Func<int, int, byte> full = (x, y) =>
            {
                if (!IsInside(x, y))
                {
                    return 0;
                }
                int i = x + y * cellsX;
                return oldShapes[i] == 0 ? oldValues[i] : (byte)0;
            };

            for (int y = 0; y < cellsY; y++)
            {
                for (int x = 0; x < cellsX; x++)
                {
                    if (oldValues[x + y * cellsX] != 0)
                    {
                        continue;
                    }
                    var left = full(x - 1, y);
                    var right = full(x + 1, y);
                    var down = full(x, y - 1);
                    var up = full(x, y + 1);
                    if (left != 0 && down != 0 && right == 0 && up == 0)
                    {
                        SetCell(x, y, Math.Min(left, down), 1);
                    }
                    else if (right != 0 && down != 0 && left == 0 && up == 0)
                    {
                        SetCell(x, y, Math.Min(right, down), 2);
                    }
                    else if (right != 0 && up != 0 && left == 0 && down == 0)
                    {
                        SetCell(x, y, Math.Min(right, up), 3);
                    }
                    else if (left != 0 && up != 0 && right == 0 && down == 0)
                    {
                        SetCell(x, y, Math.Min(left, up), 4);
                    }
                }
            }
        }

        // --- overlap -----------------------------------------------------------------------------

        /// <summary>
        /// True when rect overlaps a blocking cell, halves of cells counted exactly.
        /// </summary>
        public bool HasCollisionDetailed(Rect2 rect, byte threshold)
        {
            int x0, y0, x1, y1;
            CellRange(rect, out x0, out y0, out x1, out y1);
            for (int y = y0; y <= y1; y++)
            {
                for (int x = x0; x <= x1; x++)
                {
                    if (Blocks(x, y, threshold) && Penetration(rect, x, y) > Epsilon)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// <see cref="ResolveCollision(Rect2, byte, Vec2, bool, out bool)"/> against the cells of one
        /// tag; playSlideSfx is set to true when rect had to be moved, and left as it is otherwise.
        /// </summary>
        public Vec2 ResolveCollision(Rect2 rect, GridTags tag, Vec2 back, bool shortestPush, ref bool playSlideSfx)
        {
            bool overlap;
            var correction = ResolveCollision(rect, (byte)tag, back, shortestPush, out overlap);
            if (correction.X != 0f || correction.Y != 0f)
            {
                playSlideSfx = true;
            }
            return correction;
        }

        /// <summary>
        /// The translation that moves rect out of all blocking cells (zero when it is free), found
        /// by pushing it out of the deepest overlap along the shortest way, a few times over.
        /// back is the way rect came from (the reverse of its movement): unless shortestPush is set,
        /// pushes that would move rect further along its movement are only used when no other push
        /// frees it, so a body slides along walls instead of being pushed through them. overlap
        /// tells whether rect overlapped anything at all.
        /// </summary>
        public Vec2 ResolveCollision(Rect2 rect, byte threshold, Vec2 back, bool shortestPush, out bool overlap)
        {
            overlap = false;
            var total = Vec2.Zero;
            var current = rect;
            for (int iteration = 0; iteration < 8; iteration++)
            {
                Vec2 push;
                if (!FindPush(current, threshold, shortestPush ? Vec2.Zero : back, out push))
                {
                    break;
                }
                overlap = true;
                var length = push.Length;
                if (length > 0f)
                {
                    push = push + push / length * Epsilon;
                }
                total = total + push;
                current = Move(rect, total);
            }
            return total;
        }

        /// <summary>
        /// Sweeps rect along dir and stops it before the first blocking cell it would overlap. Gives
        /// the rect where it stopped (a) and whether it was stopped (b). A rect that overlaps a
        /// blocking cell at its start counts as stopped there when stopAtStart is set; otherwise
        /// such overlaps are ignored until the rect has left them.
        /// </summary>
        public UKTuple<Rect2, bool> MyBoxcast(Rect2 rect, Vec2 dir, byte threshold, bool stopAtStart)
        {
            var length = dir.Length;
            bool startsInside = HasCollisionDetailed(rect, threshold);
            if (startsInside && stopAtStart)
            {
                return new UKTuple<Rect2, bool>(rect, true);
            }
            if (length <= 0f)
            {
                return new UKTuple<Rect2, bool>(rect, false);
            }

            var stepLength = Math.Max(Epsilon, Math.Min(Math.Min(cellSize.X, cellSize.Y), Math.Min(rect.Width, rect.Height)) / 4f);
            int steps = (int)Math.Ceiling(length / stepLength);
            float free = 0f;
            bool leftStart = !startsInside;
            for (int i = 1; i <= steps; i++)
            {
                float t = Math.Min(1f, i / (float)steps);
                bool hit = HasCollisionDetailed(Move(rect, dir * t), threshold);
                if (!leftStart)
                {
                    if (!hit)
                    {
                        leftStart = true;
                        free = t;
                    }
                    continue;
                }
                if (!hit)
                {
                    free = t;
                    continue;
                }

                // Narrows the stop down between the last free and the first blocked position.
                float blocked = t;
                for (int j = 0; j < 12; j++)
                {
                    float mid = (free + blocked) / 2f;
                    if (HasCollisionDetailed(Move(rect, dir * mid), threshold))
                    {
                        blocked = mid;
                    }
                    else
                    {
                        free = mid;
                    }
                }
                return new UKTuple<Rect2, bool>(Move(rect, dir * free), true);
            }
            return new UKTuple<Rect2, bool>(Move(rect, dir), false);
        }

        // --- rays --------------------------------------------------------------------------------

        /// <summary>
        /// Follows the segment from start to end cell by cell and gives the first point where it
        /// enters a blocking cell or half cell (a), its fraction of the way from start to end (b) and
        /// whether something was hit (c); without a hit the result is end, 1, false.
        ///
        /// Unless stopAtStart is set, blocking cells that contain start are passed through until the
        /// ray has left them, so a ray from inside a wall can leave it. head is set to the number of
        /// cells entered before the ray stopped; steps is increased by the number of cells looked at.
        /// </summary>
        public UKTuple<Vec2, float, bool> MyRaycast(Vec2 start, Vec2 end, byte threshold, bool stopAtStart, ref int head, ref int steps)
        {
            int hitX, hitY;
            return Raycast(start, end, threshold, stopAtStart, ref head, ref steps, out hitX, out hitY);
        }

        /// <summary>
        /// The ray of MyRaycast that also tells the cell where the ray stopped (the end cell without
        /// a hit; it may lie outside the grid).
        /// </summary>
        internal UKTuple<Vec2, float, bool> Raycast(Vec2 start, Vec2 end, byte threshold, bool stopAtStart, ref int head, ref int steps, out int cellX, out int cellY)
        {
            var dir = end - start;
            int x = CellX(start.X);
            int y = CellY(start.Y);
            int endX = CellX(end.X);
            int endY = CellY(end.Y);

            int stepX = dir.X > 0 ? 1 : (dir.X < 0 ? -1 : 0);
            int stepY = dir.Y > 0 ? 1 : (dir.Y < 0 ? -1 : 0);
            float tDeltaX = stepX != 0 ? Math.Abs(cellSize.X / dir.X) : float.MaxValue;
            float tDeltaY = stepY != 0 ? Math.Abs(cellSize.Y / dir.Y) : float.MaxValue;
            float tMaxX = stepX != 0 ? (area.Left + (x + (stepX > 0 ? 1 : 0)) * cellSize.X - start.X) / dir.X : float.MaxValue;
            float tMaxY = stepY != 0 ? (area.Top + (y + (stepY > 0 ? 1 : 0)) * cellSize.Y - start.Y) / dir.Y : float.MaxValue;

            bool ignoring = !stopAtStart;
            float tEnter = 0f;
            int entered = 0;
            int maxCells = Math.Abs(endX - x) + Math.Abs(endY - y) + 1;
            for (int n = 0; n < maxCells; n++)
            {
                steps++;
                float tExit = Math.Min(1f, Math.Min(tMaxX, tMaxY));
                float tHit = 0f;
                bool blocked = Blocks(x, y, threshold) && SegmentHitsCell(start, dir, x, y, tEnter, tExit, out tHit);
                if (ignoring && !blocked)
                {
                    ignoring = false;
                }
                else if (blocked && !ignoring)
                {
                    head = entered;
                    cellX = x;
                    cellY = y;
                    return new UKTuple<Vec2, float, bool>(start + dir * tHit, tHit, true);
                }

                if (x == endX && y == endY)
                {
                    break;
                }
                if (tMaxX < tMaxY)
                {
                    tEnter = tMaxX;
                    tMaxX += tDeltaX;
                    x += stepX;
                }
                else
                {
                    tEnter = tMaxY;
                    tMaxY += tDeltaY;
                    y += stepY;
                }
                entered++;
            }

            head = entered;
            cellX = endX;
            cellY = endY;
            return new UKTuple<Vec2, float, bool>(end, 1f, false);
        }

        // --- geometry ----------------------------------------------------------------------------

        /// <summary>
        /// Makes a cell a whole blocked cell of at least value.
        /// </summary>
        private void Fill(int x, int y, byte value)
        {
            int i = x + y * cellsX;
            values[i] = shapes[i] == 0 ? Math.Max(values[i], value) : value;
            shapes[i] = 0;
        }

        private bool IsInside(int x, int y)
        {
            return x >= 0 && y >= 0 && x < cellsX && y < cellsY;
        }

        private int CellX(float worldX)
        {
            return (int)Math.Floor((worldX - area.Left) / cellSize.X);
        }

        private int CellY(float worldY)
        {
            return (int)Math.Floor((worldY - area.Top) / cellSize.Y);
        }

        /// <summary>
        /// The grid cells a rect touches, clamped to the grid; an empty range (x0 > x1) when it lies
        /// outside.
        /// </summary>
        private void CellRange(Rect2 rect, out int x0, out int y0, out int x1, out int y1)
        {
            x0 = Math.Max(0, CellX(rect.Left));
            y0 = Math.Max(0, CellY(rect.Top));
            x1 = Math.Min(cellsX - 1, CellX(rect.Right));
            y1 = Math.Min(cellsY - 1, CellY(rect.Bottom));
        }

        private bool Blocks(int x, int y, byte threshold)
        {
            if (!IsInside(x, y))
            {
                return false;
            }
            var value = values[x + y * cellsX];
            return value != 0 && value >= threshold;
        }

        /// <summary>
        /// The diagonal of a half cell as the inequality a * u + b * v &lt;= 0 that its blocked half
        /// fulfils, u and v being the position relative to the cell centre in half cell sizes (-1 to
        /// 1).
        /// </summary>
        private static void HalfPlane(int shape, out float a, out float b)
        {
            switch (shape)
            {
                case 1:
                    a = 1f;
                    b = 1f;
                    break;
                case 2:
                    a = -1f;
                    b = 1f;
                    break;
                case 3:
                    a = -1f;
                    b = -1f;
                    break;
                default:
                    a = 1f;
                    b = -1f;
                    break;
            }
        }

        /// <summary>
        /// How deep rect reaches into the blocked part of a cell, measured along the shortest way
        /// out (0 or less when it does not overlap it).
        /// </summary>
        private float Penetration(Rect2 rect, int x, int y)
        {
            var cell = GetCellRect(x, y);
            var left = Math.Max(rect.Left, cell.Left);
            var right = Math.Min(rect.Right, cell.Right);
            var top = Math.Max(rect.Top, cell.Top);
            var bottom = Math.Min(rect.Bottom, cell.Bottom);
            if (right <= left || bottom <= top)
            {
                return 0f;
            }
            var depth = Math.Min(right - left, bottom - top);
            var shape = shapes[x + y * cellsX];
            if (shape == 0)
            {
                return depth;
            }

            float a, b;
            HalfPlane(shape, out a, out b);
            var hw = cellSize.X / 2f;
            var hh = cellSize.Y / 2f;
            var center = cell.Center;
            // The corner of the overlap deepest on the blocked side decides; g < 0 is inside.
            var u = (a > 0 ? left : right) - center.X;
            var v = (b > 0 ? top : bottom) - center.Y;
            var g = a * u / hw + b * v / hh;
            if (g >= 0f)
            {
                return 0f;
            }
            var gradient = (float)Math.Sqrt(1f / (hw * hw) + 1f / (hh * hh));
            return Math.Min(depth, -g / gradient);
        }

        /// <summary>
        /// Chooses the next push out of the blocking cells rect overlaps. Each overlapped cell
        /// offers pushes that clear it (along X, along Y and, for half cells, across the diagonal);
        /// the smallest push that leaves rect free of all cells wins, so a rect caught in a corner
        /// is not pushed from one wall into the other. When no single push frees it, the smallest
        /// push out of the deepest overlap is taken and the caller repeats. Pushes against back are
        /// avoided as described at ResolveCollision. False when rect is free.
        /// </summary>
        private bool FindPush(Rect2 rect, byte threshold, Vec2 back, out Vec2 push)
        {
            push = Vec2.Zero;
            float deepest = Epsilon;
            List<Vec2> deepestCandidates = null;
            var all = new List<Vec2>();
            int x0, y0, x1, y1;
            CellRange(rect, out x0, out y0, out x1, out y1);
            for (int y = y0; y <= y1; y++)
            {
                for (int x = x0; x <= x1; x++)
                {
                    if (!Blocks(x, y, threshold))
                    {
                        continue;
                    }
                    var depth = Penetration(rect, x, y);
                    if (depth <= Epsilon)
                    {
                        continue;
                    }
                    var candidates = PushCandidates(rect, x, y);
                    all.AddRange(candidates);
                    if (depth > deepest)
                    {
                        deepest = depth;
                        deepestCandidates = candidates;
                    }
                }
            }
            if (deepestCandidates == null)
            {
                return false;
            }

            var freeing = new List<Vec2>();
            foreach (var candidate in all)
            {
                var length = candidate.Length;
                var moved = length > 0f ? candidate + candidate / length * Epsilon : candidate;
                if (!HasCollisionDetailed(Move(rect, moved), threshold))
                {
                    freeing.Add(candidate);
                }
            }
            push = ChoosePush(freeing.Count > 0 ? freeing : deepestCandidates, back);
            return true;
        }

        private List<Vec2> PushCandidates(Rect2 rect, int x, int y)
        {
            var cell = GetCellRect(x, y);
            var candidates = new List<Vec2>
            {
                new Vec2(cell.Right - rect.Left, 0f),
                new Vec2(cell.Left - rect.Right, 0f),
                new Vec2(0f, cell.Bottom - rect.Top),
                new Vec2(0f, cell.Top - rect.Bottom),
            };

            var shape = shapes[x + y * cellsX];
            if (shape != 0)
            {
                float a, b;
                HalfPlane(shape, out a, out b);
                var hw = cellSize.X / 2f;
                var hh = cellSize.Y / 2f;
                var center = cell.Center;
                var left = Math.Max(rect.Left, cell.Left);
                var right = Math.Min(rect.Right, cell.Right);
                var top = Math.Max(rect.Top, cell.Top);
                var bottom = Math.Min(rect.Bottom, cell.Bottom);
                var u = (a > 0 ? left : right) - center.X;
                var v = (b > 0 ? top : bottom) - center.Y;
                var g = a * u / hw + b * v / hh;
                // Moving by d changes g by a * d.X / hw + b * d.Y / hh; these pushes bring the
                // deepest corner onto the diagonal, along X, along Y and straight across it.
                candidates[a > 0 ? 0 : 1] = new Vec2(-g * hw / a, 0f);
                candidates[b > 0 ? 2 : 3] = new Vec2(0f, -g * hh / b);
                var gx = a / hw;
                var gy = b / hh;
                var sq = gx * gx + gy * gy;
                candidates.Add(new Vec2(-g * gx / sq, -g * gy / sq));
            }
            return candidates;
        }

        private static Vec2 ChoosePush(List<Vec2> candidates, Vec2 back)
        {
            bool useBack = back.X != 0f || back.Y != 0f;
            Vec2 best = Vec2.Zero;
            float bestLength = float.MaxValue;
            bool bestAgainstMovement = true;
            foreach (var candidate in candidates)
            {
                var length = candidate.SqLength;
                bool againstMovement = useBack && candidate.X * back.X + candidate.Y * back.Y < -Epsilon * Epsilon;
                // A push along the movement only wins when every push is along the movement.
                if (againstMovement && !bestAgainstMovement)
                {
                    continue;
                }
                if ((bestAgainstMovement && !againstMovement) || length < bestLength)
                {
                    best = candidate;
                    bestLength = length;
                    bestAgainstMovement = againstMovement;
                }
            }
            return best;
        }

        /// <summary>
        /// Finds where the segment start + dir * t, t in tEnter..tExit, first lies in the blocked
        /// part of cell (x, y).
        /// </summary>
        private bool SegmentHitsCell(Vec2 start, Vec2 dir, int x, int y, float tEnter, float tExit, out float tHit)
        {
            tHit = Math.Max(0f, tEnter);
            var shape = shapes[x + y * cellsX];
            if (shape == 0)
            {
                return tHit <= tExit;
            }

            float a, b;
            HalfPlane(shape, out a, out b);
            var center = GetCellRect(x, y).Center;
            var hw = cellSize.X / 2f;
            var hh = cellSize.Y / 2f;
            Func<float, float> g = t =>
            {
                var p = start + dir * t;
                return a * (p.X - center.X) / hw + b * (p.Y - center.Y) / hh;
            };
            var g0 = g(tHit);
            if (g0 <= 0f)
            {
                return true;
            }
            var g1 = g(tExit);
            if (g1 > 0f)
            {
                return false;
            }
            tHit = tHit + (tExit - tHit) * g0 / (g0 - g1);
            return true;
        }

        private static Rect2 Move(Rect2 rect, Vec2 by)
        {
            return new Rect2(rect.Left + by.X, rect.Top + by.Y, rect.Right + by.X, rect.Bottom + by.Y);
        }

        private static bool IsInsidePolygon(Vec2 p, Vec2[] polygon)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                var a = polygon[i];
                var b = polygon[j];
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }

    /// <summary>
    /// The older form of the grid ray used by the collision test scene, which receives the cell
    /// where the ray stopped.
    /// </summary>
    public static class GridCollisionExtensions
    {
        /// <summary>
        /// <see cref="GridCollision.MyRaycast"/>, giving the cell (cellX, cellY) where the ray hit
        /// or ended.
        /// </summary>
        public static UKTuple<Vec2, float, bool> MyRaycast(this GridCollision grid, Vec2 start, Vec2 end, byte threshold, bool stopAtStart, out int cellX, out int cellY)
        {
            int head = 0;
            int steps = 0;
            return grid.Raycast(start, end, threshold, stopAtStart, ref head, ref steps, out cellX, out cellY);
        }
    }
}
