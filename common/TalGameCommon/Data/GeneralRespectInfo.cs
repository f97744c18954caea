using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// The state of the respect phase for the player.
    /// </summary>
    [ProtoContract]
    public class GeneralRespectInfo
    {
        [ProtoMember(1)]
        public int UnixTimestampEndOfRespectPhase;

        /// <summary>
        /// How many more times the player can give respect.
        /// </summary>
        [ProtoMember(2)]
        public int DonationTokensLeft;

        [ProtoMember(3)]
        public bool IsDonationPossible;

        /// <summary>
        /// Active experience still to earn until the next donation token.
        /// </summary>
        [ProtoMember(4)]
        public int ActiveXpTillNextToken;

        /// <summary>
        /// Whether the player already gave respect in the current round.
        /// </summary>
        [ProtoMember(5)]
        public bool HasDonatedThisRound;
    }
}
