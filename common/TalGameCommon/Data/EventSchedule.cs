using System.Collections.Generic;
using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// The events scheduled on the server.
    /// </summary>
    [ProtoContract]
    public class EventSchedule
    {
        [ProtoMember(1)]
        public List<EventScheduled> Events;
    }
}
