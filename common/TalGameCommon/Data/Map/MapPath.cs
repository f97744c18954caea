using System.Collections.Generic;
using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data.Map
{
    /// <summary>
    /// A named line through the map, e.g. a river or a border.
    /// </summary>
    [ProtoContract]
    public class MapPath
    {
        [ProtoMember(1)]
        public string Name;

        /// <summary>
        /// Kind of path.
        /// </summary>
        [ProtoMember(2)]
        public string Type;

        [ProtoMember(3)]
        public List<Vec2> Points;
    }
}
