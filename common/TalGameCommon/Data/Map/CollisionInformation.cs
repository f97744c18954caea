using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data.Map
{
    /// <summary>
    /// An obstacle: a polygon, or a circle of CollisionRadius when it has no hull.
    /// </summary>
    [ProtoContract]
    public class CollisionInformation
    {
        /// <summary>
        /// Corners of the polygon, relative to the zone's minimum corner (or to the asset
        /// instance it belongs to).
        /// </summary>
        [ProtoMember(1)]
        public Vec2[] CollisionHull;

        /// <summary>
        /// Radius of the obstacle when it has no hull.
        /// </summary>
        [ProtoMember(2)]
        public float CollisionRadius;

        /// <summary>
        /// Low obstacles block movement but not sight or projectiles.
        /// </summary>
        [ProtoMember(3)]
        public bool IsLow;
    }
}
