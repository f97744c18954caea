using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data
{
    /// <summary>
    /// A call for attention at an entity or place, as the server passes it on. A value, as
    /// DataServiceClientCalling keeps and clears it in place (a default one calls no entity).
    /// </summary>
    [ProtoContract]
    public struct ClientCallingEvent
    {
        [ProtoMember(1)]
        public string Command;

        /// <summary>
        /// The entity that is called.
        /// </summary>
        [ProtoMember(2)]
        public int EntityId;

        [ProtoMember(3)]
        public Vec2 Position;

        /// <summary>
        /// The entity that called.
        /// </summary>
        [ProtoMember(4)]
        public int SenderEntityId;
    }
}
