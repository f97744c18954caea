using System;
using ProtoBuf;

namespace TalGameCommon.Data.Core
{
    /// <summary>
    /// A position or direction on the game's ground plane, in game units. The server and the
    /// client exchange positions in this form; the client maps X to Unity's x and Y to Unity's z.
    /// </summary>
    [ProtoContract]
    public struct Vec2
    {
        [ProtoMember(1)]
        public float X;

        [ProtoMember(2)]
        public float Y;

        public static readonly Vec2 Zero = new Vec2(0f, 0f);
        public static readonly Vec2 One = new Vec2(1f, 1f);

        public Vec2(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Length of the vector.
        /// </summary>
        public float Length
        {
            get { return (float)Math.Sqrt(X * X + Y * Y); }
        }

        /// <summary>
        /// Squared length of the vector, cheaper than Length for comparisons.
        /// </summary>
        public float SqLength
        {
            get { return X * X + Y * Y; }
        }

        /// <summary>
        /// The vector turned by 90 degrees counter-clockwise: (x, y) becomes (-y, x).
        /// </summary>
        public Vec2 Perpendicular
        {
            get { return new Vec2(-Y, X); }
        }

        /// <summary>
        /// The vector scaled to length 1, or Zero when it has no length to scale.
        /// </summary>
        public Vec2 NormalizeOrZero
        {
            get
            {
                float length = Length;
                return length > 0f ? new Vec2(X / length, Y / length) : Zero;
            }
        }

        /// <summary>
        /// Distance between this point and other.
        /// </summary>
        public float DistTo(Vec2 other)
        {
            return (other - this).Length;
        }

        /// <summary>
        /// Squared distance between this point and other.
        /// </summary>
        public float SqDistTo(Vec2 other)
        {
            return (other - this).SqLength;
        }

        /// <summary>
        /// The vector that leads from this point to target.
        /// </summary>
        public Vec2 To(Vec2 target)
        {
            return target - this;
        }

        /// <summary>
        /// The vector with its direction kept and its length cut to at most maxLength; shorter
        /// vectors are returned unchanged.
        /// </summary>
        public Vec2 ClampToLength(float maxLength)
        {
            float length = Length;
            if (length <= maxLength || length <= 0f)
            {
                return this;
            }
            return this * (maxLength / length);
        }

        /// <summary>
        /// The larger of the two components.
        /// </summary>
        public float Max()
        {
            return Math.Max(X, Y);
        }

        /// <summary>
        /// Distance between the points a and b.
        /// </summary>
        public static float Dist(Vec2 a, Vec2 b)
        {
            return a.DistTo(b);
        }

        /// <summary>
        /// Unsigned angle between the directions a and b in degrees, 0 to 180. A zero-length
        /// vector has no direction and gives 0.
        /// </summary>
        public static float AngleInDegBetween(Vec2 a, Vec2 b)
        {
            float lengths = a.Length * b.Length;
            if (lengths <= 0f)
            {
                return 0f;
            }
            double cos = (a.X * b.X + a.Y * b.Y) / lengths;
            cos = Math.Max(-1.0, Math.Min(1.0, cos));
            return (float)(Math.Acos(cos) * 180.0 / Math.PI);
        }

        public static Vec2 operator +(Vec2 a, Vec2 b)
        {
            return new Vec2(a.X + b.X, a.Y + b.Y);
        }

        public static Vec2 operator -(Vec2 a, Vec2 b)
        {
            return new Vec2(a.X - b.X, a.Y - b.Y);
        }

        public static Vec2 operator -(Vec2 a)
        {
            return new Vec2(-a.X, -a.Y);
        }

        public static Vec2 operator *(Vec2 a, float f)
        {
            return new Vec2(a.X * f, a.Y * f);
        }

        public static Vec2 operator *(float f, Vec2 a)
        {
            return new Vec2(a.X * f, a.Y * f);
        }

        public static Vec2 operator /(Vec2 a, float f)
        {
            return new Vec2(a.X / f, a.Y / f);
        }

        public static bool operator ==(Vec2 a, Vec2 b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(Vec2 a, Vec2 b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Vec2 && this == (Vec2)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() << 2);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###})", X, Y);
        }
    }
}
