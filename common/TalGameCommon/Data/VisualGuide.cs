using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data
{
    /// <summary>
    /// A marker the server shows to guide the player, at a position or on an entity.
    /// </summary>
    [ProtoContract]
    public class VisualGuide
    {
        /// <summary>
        /// Id to hide it by later.
        /// </summary>
        [ProtoMember(1)]
        public string Id;

        /// <summary>
        /// Kind of marker, e.g. "point".
        /// </summary>
        [ProtoMember(2)]
        public string Type;

        /// <summary>
        /// Entity it sits on, 0 to use Position.
        /// </summary>
        [ProtoMember(3)]
        public int EntityId;

        [ProtoMember(4)]
        public Vec2 Position;

        /// <summary>
        /// Size of the marker.
        /// </summary>
        [ProtoMember(5)]
        public float Number;
    }
}
