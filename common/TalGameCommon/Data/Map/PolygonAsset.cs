using System.Collections.Generic;
using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data.Map
{
    /// <summary>
    /// An asset placed once in a zone that covers a polygon, e.g. a field or a lake.
    /// </summary>
    [ProtoContract]
    public class PolygonAsset
    {
        /// <summary>
        /// Prefab name.
        /// </summary>
        [ProtoMember(1)]
        public string Asset;

        /// <summary>
        /// X and Y as fractions of the zone size (0 to 1), Z the height in game units.
        /// </summary>
        [ProtoMember(2)]
        public Vec3 RelativePositionWithHeight;

        /// <summary>
        /// Rotation in Euler degrees.
        /// </summary>
        [ProtoMember(3)]
        public Vec3 Rotation;

        [ProtoMember(4)]
        public Vec3 Scale;

        /// <summary>
        /// Corners of the polygon, relative to the asset's position.
        /// </summary>
        [ProtoMember(5)]
        public List<Vec2> PolygonHull;
    }
}
