using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data
{
    /// <summary>
    /// A projectile flying from PositionStart to PositionEnd between the game times TimeStart and\nTimeEnd.
    /// </summary>
    [ProtoContract]
    public class Projectile
    {
        /// <summary>
        /// Entity id.
        /// </summary>
        [ProtoMember(1)]
        public int Id;

        /// <summary>
        /// The entity that shot it, 0 for none.
        /// </summary>
        [ProtoMember(2)]
        public int SourceEntityId;

        /// <summary>
        /// Prefab of its look.
        /// </summary>
        [ProtoMember(3)]
        public string Asset;

        [ProtoMember(4)]
        public Vec2 PositionStart;

        [ProtoMember(5)]
        public Vec2 PositionEnd;

        [ProtoMember(6)]
        public double TimeStart;

        [ProtoMember(7)]
        public double TimeEnd;

        [ProtoMember(8)]
        public float Radius;

        /// <summary>
        /// Whether it is removed when it hits something before reaching PositionEnd.
        /// </summary>
        [ProtoMember(9)]
        public bool DestroyOnCollision;
    }
}
