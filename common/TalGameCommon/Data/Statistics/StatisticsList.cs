using System.Collections.Generic;
using ProtoBuf;

namespace TalGameCommon.Data.Statistics
{
    /// <summary>
    /// A leaderboard page: its rows, the own row if the player (or clan) is ranked, and when it
    /// was fetched.
    /// </summary>
    [ProtoContract]
    public class StatisticsList
    {
        [ProtoMember(1)]
        public List<StatisticsListEntry> Entries;

        /// <summary>
        /// The own row, or null.
        /// </summary>
        [ProtoMember(2)]
        public StatisticsListEntry Self;

        [ProtoMember(3)]
        public int UnixTimestampOfLastUpdate;
    }
}
