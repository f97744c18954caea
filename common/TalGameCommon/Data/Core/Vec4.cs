using ProtoBuf;

namespace TalGameCommon.Data.Core
{
    /// <summary>
    /// Four floats as stored in map files, e.g. shader parameters of a zone's ground.
    /// </summary>
    [ProtoContract]
    public struct Vec4
    {
        [ProtoMember(1)]
        public float X;

        [ProtoMember(2)]
        public float Y;

        [ProtoMember(3)]
        public float Z;

        [ProtoMember(4)]
        public float W;

        public Vec4(float x, float y, float z, float w)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.W = w;
        }
    }
}
