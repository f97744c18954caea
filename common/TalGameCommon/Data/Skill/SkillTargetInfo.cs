using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data.Skill
{
    /// <summary>
    /// Where a skill is aimed, sent with the request to start a cast.
    /// </summary>
    [ProtoContract]
    public class SkillTargetInfo
    {
        /// <summary>
        /// Whether the caster targets itself.
        /// </summary>
        [ProtoMember(1)]
        public bool IsSelf;

        /// <summary>
        /// The aimed point.
        /// </summary>
        [ProtoMember(2)]
        public Vec2 Position;

        /// <summary>
        /// The entity nearest to the aimed point, 0 for none.
        /// </summary>
        [ProtoMember(3)]
        public int UniqueEntityId;
    }
}
