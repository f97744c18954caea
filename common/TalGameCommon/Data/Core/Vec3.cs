using System;
using ProtoBuf;

namespace TalGameCommon.Data.Core
{
    /// <summary>
    /// Three floats as stored in map files: a position with height (X, Y on the ground plane, Z
    /// up), a rotation in Euler degrees or a scale.
    /// </summary>
    [ProtoContract]
    public struct Vec3
    {
        [ProtoMember(1)]
        public float X;

        [ProtoMember(2)]
        public float Y;

        [ProtoMember(3)]
        public float Z;

        public Vec3(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        /// <summary>
        /// The ground plane part (X, Y) without the height.
        /// </summary>
        public Vec2 XY
        {
            get { return new Vec2(X, Y); }
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", X, Y, Z);
        }
    }
}
