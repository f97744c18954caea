using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace TalGameCommon.Data.Clan
{
    /// <summary>
    /// A clan as the server describes it to one player: name, message of the day, members,
    /// roles, alliances, and the rights and vote of the player asking.
    /// </summary>
    [ProtoContract]
    public class ClanInfo
    {
        /// <summary>
        /// One member of the clan.
        /// </summary>
        [ProtoContract]
        public class MemberInfo
        {
            /// <summary>
            /// Unique id of the character.
            /// </summary>
            [ProtoMember(1)]
            public long Id;

            [ProtoMember(2)]
            public string Name;

            /// <summary>
            /// Votes for the member to lead the clan.
            /// </summary>
            [ProtoMember(3)]
            public int Votes;

            [ProtoMember(4)]
            public bool IsOnline;

            /// <summary>
            /// Entity id of the member's body while online.
            /// </summary>
            [ProtoMember(5)]
            public int EntityId;

            /// <summary>
            /// The server the member is on.
            /// </summary>
            [ProtoMember(6)]
            public string ServerId;
        }

        [ProtoMember(1)]
        public int Id;

        [ProtoMember(2)]
        public string Name;

        [ProtoMember(3)]
        public string MessageOfTheDay;

        [ProtoMember(4)]
        public int MemberCount;

        /// <summary>
        /// The members; only sent to members of the clan.
        /// </summary>
        [ProtoMember(5)]
        public List<MemberInfo> Members;

        [ProtoMember(6)]
        public long LeaderUniqueId;

        /// <summary>
        /// Members with the recruiter role.
        /// </summary>
        [ProtoMember(7)]
        public List<long> RecruiterUids;

        /// <summary>
        /// Members with the manager role.
        /// </summary>
        [ProtoMember(8)]
        public List<long> ManagerUids;

        /// <summary>
        /// Unique id of the player the info was sent to.
        /// </summary>
        [ProtoMember(9)]
        public long SelfUniqueId;

        /// <summary>
        /// The member the player voted for to lead the clan.
        /// </summary>
        [ProtoMember(10)]
        public long VotedForMemberUniqueId;

        /// <summary>
        /// Rights of the player the info was sent to.
        /// </summary>
        [ProtoMember(11)]
        public List<Clan.ClanRight> Rights;

        [ProtoMember(12)]
        public List<int> AllianceFriendClanIds;

        [ProtoMember(13)]
        public List<int> AllianceEnemyClanIds;

        /// <summary>
        /// Whether the player the info was sent to has the right.
        /// </summary>
        public bool HasRight(Clan.ClanRight right)
        {
            return Rights != null && Rights.Contains(right);
        }

        /// <summary>
        /// Name of the member who leads the clan, or an empty string when the leader is not among
        /// the members sent.
        /// </summary>
        public string GetLeaderName()
        {
            MemberInfo leader = Members != null ? Members.FirstOrDefault(it => it.Id == LeaderUniqueId) : null;
            return leader != null ? leader.Name : "";
        }
    }
}
