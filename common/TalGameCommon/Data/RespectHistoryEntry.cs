using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// One respect donation in a player's or clan's history.
    /// </summary>
    [ProtoContract]
    public class RespectHistoryEntry
    {
        /// <summary>
        /// Who gave or got the respect.
        /// </summary>
        [ProtoMember(1)]
        public string Name;

        /// <summary>
        /// Whether Name is a player (else a clan).
        /// </summary>
        [ProtoMember(2)]
        public bool IsPlayer;

        /// <summary>
        /// Whether the donation went to the clan.
        /// </summary>
        [ProtoMember(3)]
        public bool IsClan;

        /// <summary>
        /// Whether the receiver was chosen at random.
        /// </summary>
        [ProtoMember(4)]
        public bool IsRandom;

        [ProtoMember(5)]
        public int Points;

        [ProtoMember(6)]
        public int UnixTimestamp;
    }
}
