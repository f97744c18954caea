using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// Someone the player can give respect to: a player, the player's clan, or both.
    /// </summary>
    [ProtoContract]
    public class GiveRespectInfo
    {
        [ProtoMember(1)]
        public string PlayerName;

        /// <summary>
        /// Whether the player can be given respect.
        /// </summary>
        [ProtoMember(2)]
        public bool IsPlayer;

        /// <summary>
        /// Respect points a donation would give the player.
        /// </summary>
        [ProtoMember(3)]
        public int PlayerPoints;

        [ProtoMember(4)]
        public string ClanName;

        /// <summary>
        /// Whether the clan can be given respect.
        /// </summary>
        [ProtoMember(5)]
        public bool IsClan;

        /// <summary>
        /// Respect points a donation would give the clan.
        /// </summary>
        [ProtoMember(6)]
        public int ClanPoints;
    }
}
