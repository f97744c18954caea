using System;
using ProtoBuf;

namespace TalGameCommon.Data.Core
{
    /// <summary>
    /// An axis-aligned rectangle in game units, stored by its edges: Left and Top are the minimum
    /// X and Y, Right and Bottom the maximum. It is built either from the corners
    /// (left, top, right, bottom) or from a centre and the half size (extents).
    /// </summary>
    [ProtoContract]
    public struct Rect2
    {
        [ProtoMember(1)]
        public float Left;

        [ProtoMember(2)]
        public float Top;

        [ProtoMember(3)]
        public float Right;

        [ProtoMember(4)]
        public float Bottom;

        /// <summary>
        /// A rectangle from its minimum corner (left, top) and maximum corner (right, bottom).
        /// </summary>
        public Rect2(float left, float top, float right, float bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        /// <summary>
        /// A rectangle around center reaching extents (the half size) to each side.
        /// </summary>
        public Rect2(Vec2 center, Vec2 extents)
            : this(center.X - extents.X, center.Y - extents.Y, center.X + extents.X, center.Y + extents.Y)
        {
        }

        public float Width
        {
            get { return Right - Left; }
        }

        public float Height
        {
            get { return Bottom - Top; }
        }

        /// <summary>
        /// The minimum corner (Left, Top).
        /// </summary>
        public Vec2 Min
        {
            get { return new Vec2(Left, Top); }
        }

        /// <summary>
        /// The maximum corner (Right, Bottom).
        /// </summary>
        public Vec2 Max
        {
            get { return new Vec2(Right, Bottom); }
        }

        /// <summary>
        /// Full width and height.
        /// </summary>
        public Vec2 Size
        {
            get { return new Vec2(Width, Height); }
        }

        /// <summary>
        /// Half the size: the distance from the centre to the edges.
        /// </summary>
        public Vec2 Extents
        {
            get { return new Vec2(Width / 2f, Height / 2f); }
        }

        /// <summary>
        /// The middle of the rectangle. Setting it moves the rectangle and keeps its size.
        /// </summary>
        public Vec2 Center
        {
            get { return new Vec2((Left + Right) / 2f, (Top + Bottom) / 2f); }
            set
            {
                Vec2 extents = Extents;
                Left = value.X - extents.X;
                Right = value.X + extents.X;
                Top = value.Y - extents.Y;
                Bottom = value.Y + extents.Y;
            }
        }

        /// <summary>
        /// Whether p lies inside or on the edge of the rectangle.
        /// </summary>
        public bool Contains(Vec2 p)
        {
            return p.X >= Left && p.X <= Right && p.Y >= Top && p.Y <= Bottom;
        }

        /// <summary>
        /// Linear blend of the edges of a and b: t = 0 gives a, t = 1 gives b.
        /// </summary>
        public static Rect2 Lerp(Rect2 a, Rect2 b, float t)
        {
            return new Rect2(
                a.Left + (b.Left - a.Left) * t,
                a.Top + (b.Top - a.Top) * t,
                a.Right + (b.Right - a.Right) * t,
                a.Bottom + (b.Bottom - a.Bottom) * t);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "[{0:0.###}, {1:0.###} - {2:0.###}, {3:0.###}]", Left, Top, Right, Bottom);
        }
    }
}
