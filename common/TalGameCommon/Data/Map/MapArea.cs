using System.Collections.Generic;
using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data.Map
{
    /// <summary>
    /// A named polygon on the map, e.g. a region.
    /// </summary>
    [ProtoContract]
    public class MapArea
    {
        [ProtoMember(1)]
        public string Name;

        /// <summary>
        /// Kind of area.
        /// </summary>
        [ProtoMember(2)]
        public string Type;

        /// <summary>
        /// The corners of the polygon.
        /// </summary>
        [ProtoMember(3)]
        public List<Vec2> Points;
    }
}
