using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data
{
    /// <summary>
    /// An event on the game's schedule, e.g. a settlement fight.
    /// </summary>
    [ProtoContract]
    public class EventScheduled
    {
        [ProtoMember(1)]
        public string Id;

        /// <summary>
        /// Kind of event; the schedule picks its icon and colour by it.
        /// </summary>
        [ProtoMember(2)]
        public string Type;

        /// <summary>
        /// Unix time the event starts.
        /// </summary>
        [ProtoMember(3)]
        public int Timestamp;

        [ProtoMember(4)]
        public string TextShort;

        [ProtoMember(5)]
        public string TextLong;

        /// <summary>
        /// Whether Position is set.
        /// </summary>
        [ProtoMember(6)]
        public bool HasPosition;

        [ProtoMember(7)]
        public Vec2 Position;
    }
}
