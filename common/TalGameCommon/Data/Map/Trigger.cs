using System.Collections.Generic;
using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data.Map
{
    /// <summary>
    /// A trigger area in a zone: a convex polygon around a point; entering it fires the trigger
    /// on the server.
    /// </summary>
    [ProtoContract]
    public class Trigger
    {
        [ProtoMember(1)]
        public string Name;

        /// <summary>
        /// Position within the zone as a fraction of its size (0 to 1 on each axis).
        /// </summary>
        [ProtoMember(2)]
        public Vec2 RelativePosition;

        /// <summary>
        /// Corners of the polygon, relative to the trigger's position, in game units.
        /// </summary>
        [ProtoMember(3)]
        public List<Vec2> ConvexHull;
    }
}
