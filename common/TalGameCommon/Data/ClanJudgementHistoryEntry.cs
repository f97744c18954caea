using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// One round of clan judgement (an attack on the clan) in the clan's history.
    /// </summary>
    [ProtoContract]
    public class ClanJudgementHistoryEntry
    {
        /// <summary>
        /// Number of the round, counted from 0.
        /// </summary>
        [ProtoMember(1)]
        public int Round;

        /// <summary>
        /// When the round is or was judged.
        /// </summary>
        [ProtoMember(2)]
        public int UnixTimestamp;

        /// <summary>
        /// Whether the round still lies ahead.
        /// </summary>
        [ProtoMember(3)]
        public bool IsInFuture;

        /// <summary>
        /// Whether the round was judged (it may have been skipped).
        /// </summary>
        [ProtoMember(4)]
        public bool WasJudged;

        /// <summary>
        /// Points the clan got in the round.
        /// </summary>
        [ProtoMember(5)]
        public int Points;

        /// <summary>
        /// Rank of the clan in the round.
        /// </summary>
        [ProtoMember(6)]
        public int Rank;
    }
}
