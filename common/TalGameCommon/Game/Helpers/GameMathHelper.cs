using System;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Game.Helpers
{
    /// <summary>
    /// Plane geometry in game units for target previews and hit tests: lines, tapes (a line with a
    /// width) and symmetric trapezoids (a centre line whose width grows or shrinks linearly from
    /// one end to the other). Widths are full widths, half of it lies on each side of the line.
    /// </summary>
    public static class GameMathHelper
    {
        /// <summary>
        /// The point of the line through from and to that is closest to p (a), and where it lies on
        /// that line (b): 0 at from, 1 at to, below 0 before from and above 1 beyond to. When from
        /// and to coincide the point is from at 0.
        /// </summary>
        public static UKTuple<Vec2, float> GetProjectedPointOnLine(Vec2 p, Vec2 from, Vec2 to)
        {
            var dir = to - from;
            var sqLength = dir.X * dir.X + dir.Y * dir.Y;
            if (sqLength <= 0f)
            {
                return new UKTuple<Vec2, float>(from, 0f);
            }
            var rel = p - from;
            var t = (rel.X * dir.X + rel.Y * dir.Y) / sqLength;
            return new UKTuple<Vec2, float>(from + dir * t, t);
        }

        /// <summary>
        /// True when p lies inside the trapezoid around the segment from..to that is fromSize wide at
        /// from and toSize wide at to (edges included).
        /// </summary>
        public static bool IsInsideSymetricTrapezoid(Vec2 p, Vec2 from, Vec2 to, float fromSize, float toSize)
        {
            var projected = GetProjectedPointOnLine(p, from, to);
            var t = projected.b;
            if (t < 0f || t > 1f)
            {
                return false;
            }
            var halfWidth = (fromSize + (toSize - fromSize) * t) / 2f;
            return projected.a.DistTo(p) <= halfWidth;
        }

        /// <summary>
        /// A circle, centre (a) and radius (b), that contains the whole trapezoid: centred on the
        /// middle of the segment and reaching its farthest corner.
        /// </summary>
        public static UKTuple<Vec2, float> GetSymetricTrapezoidEnclosingSphere(Vec2 from, Vec2 to, float fromSize, float toSize)
        {
            var center = (from + to) / 2f;
            var halfLength = from.DistTo(to) / 2f;
            var halfWidth = Math.Max(Math.Abs(fromSize), Math.Abs(toSize)) / 2f;
            var radius = (float)Math.Sqrt(halfLength * halfLength + halfWidth * halfWidth);
            return new UKTuple<Vec2, float>(center, radius);
        }

        /// <summary>
        /// True when the circle around p with radius touches the tape, the rectangle around the
        /// segment from..to that is width wide (its ends are cut square at from and to).
        /// </summary>
        public static bool IsSphereOverlappingTape(Vec2 p, float radius, Vec2 from, Vec2 to, float width)
        {
            var dir = to - from;
            var length = dir.Length;
            var rel = p - from;
            float along;
            float across;
            if (length <= 0f)
            {
                along = 0f;
                across = rel.Length;
            }
            else
            {
                var unit = dir / length;
                along = rel.X * unit.X + rel.Y * unit.Y;
                across = Math.Abs(rel.X * -unit.Y + rel.Y * unit.X);
            }

            // Distance from p to the rectangle, 0 when p is inside it.
            var dx = Math.Max(0f, Math.Max(-along, along - length));
            var dy = Math.Max(0f, across - width / 2f);
            return dx * dx + dy * dy <= radius * radius;
        }
    }
}
