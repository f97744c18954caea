using System;
using ProtoBuf;

namespace TalGameCommon.Data.Core
{
    /// <summary>
    /// The movement of the locally controlled body since the last send, as the client sends it to
    /// the server. The server answers each one with an <see cref="TalGameCommon.Data.InputAck"/> carrying the same
    /// SeqNr.
    /// </summary>
    [ProtoContract]
    public struct BodyMovement
    {
        /// <summary>
        /// Rises by one per message; the server acknowledges positions by this number.
        /// </summary>
        [ProtoMember(1)]
        public int SeqNr;

        /// <summary>
        /// Set on the first message after the client took control of a body or reset its
        /// prediction; the server then starts counting from this SeqNr.
        /// </summary>
        [ProtoMember(2)]
        public bool RestartSequenceNr;

        /// <summary>
        /// The displacement summed up over all frames since the last message.
        /// </summary>
        [ProtoMember(3)]
        public Vec2 PositionChange;

        /// <summary>
        /// Where the body stood after the last frame of this message.
        /// </summary>
        [ProtoMember(4)]
        public Vec2 PositionAfterChange;

        /// <summary>
        /// The movement input of the last frame (a direction, not a distance).
        /// </summary>
        [ProtoMember(5)]
        public Vec2 LastMovementDirection;

        /// <summary>
        /// The point the body looks at.
        /// </summary>
        [ProtoMember(6)]
        public Vec2 LookAt;

        /// <summary>
        /// Seconds of movement summed up in this message.
        /// </summary>
        [ProtoMember(7)]
        public float DeltaTime;

        /// <summary>
        /// Entity id of the body nearest to the look-at point, 0 for none.
        /// </summary>
        [ProtoMember(8)]
        public int PreferredTargetEntityId;
    }
}
