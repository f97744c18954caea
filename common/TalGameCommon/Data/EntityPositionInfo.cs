using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data
{
    /// <summary>
    /// Where an entity is, e.g. the respawn point of a character.
    /// </summary>
    [ProtoContract]
    public class EntityPositionInfo
    {
        [ProtoMember(1)]
        public Vec2 Position;
    }
}
