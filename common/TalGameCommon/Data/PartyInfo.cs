using System.Collections.Generic;
using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// The party the player is in.
    /// </summary>
    [ProtoContract]
    public class PartyInfo
    {
        /// <summary>
        /// Names of the members, the player included.
        /// </summary>
        [ProtoMember(1)]
        public List<string> MemberNames;
    }
}
