using System.Collections.Generic;
using ProtoBuf;

namespace TalGameCommon.Data.Clan
{
    /// <summary>
    /// The clans a clan declares as friends and as enemies; sent to change them.
    /// </summary>
    [ProtoContract]
    public class ClanAlliance
    {
        /// <summary>
        /// The clan that declares them.
        /// </summary>
        [ProtoMember(1)]
        public int Id;

        [ProtoMember(2)]
        public List<int> AllianceFriendClanIds;

        [ProtoMember(3)]
        public List<int> AllianceEnemyClanIds;
    }
}
