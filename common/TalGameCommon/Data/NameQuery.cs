using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// The server's answer to a name query: whether the name belongs to a clan, a player or both.
    /// </summary>
    [ProtoContract]
    public class NameQuery
    {
        /// <summary>
        /// The name as the server knows it.
        /// </summary>
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public bool IsClan;

        /// <summary>
        /// Id of the clan with the name, when IsClan.
        /// </summary>
        [ProtoMember(3)]
        public int ClanId;

        [ProtoMember(4)]
        public bool IsPlayer;
    }
}
