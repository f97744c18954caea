using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data
{
    /// <summary>
    /// A call for attention at an entity, as the client sends it.
    /// </summary>
    [ProtoContract]
    public class ClientCalling
    {
        /// <summary>
        /// Who calls: the player or someone neutral to the entity.
        /// </summary>
        public enum ClientCallingType
        {
            FromMe,
            FromNeutral,
        }

        [ProtoMember(1)]
        public string Command;

        /// <summary>
        /// The entity that is called.
        /// </summary>
        [ProtoMember(2)]
        public int EntityId;

        [ProtoMember(3)]
        public Vec2 Position;

        [ProtoMember(4)]
        public ClientCallingType Type;
    }
}
