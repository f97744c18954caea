using ProtoBuf;

namespace TalGameCommon.Data.Statistics
{
    /// <summary>
    /// One row of a leaderboard page.
    /// </summary>
    [ProtoContract]
    public class StatisticsListEntry
    {
        [ProtoMember(1)]
        public int Id;

        /// <summary>
        /// Place on the leaderboard, counted from 1.
        /// </summary>
        [ProtoMember(2)]
        public int Rank;

        [ProtoMember(3)]
        public int Score;

        /// <summary>
        /// Name of the player or clan.
        /// </summary>
        [ProtoMember(4)]
        public string Text;
    }
}
