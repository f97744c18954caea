using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// The player's place in the queue for a full server, and the server's opening hours.
    /// </summary>
    [ProtoContract]
    public class WaitingQueueInfo
    {
        /// <summary>
        /// Place in the queue, 1 for the next to enter.
        /// </summary>
        [ProtoMember(1)]
        public int Position;

        /// <summary>
        /// Estimated time until entering.
        /// </summary>
        [ProtoMember(2)]
        public int WaitingTimeSeconds;

        /// <summary>
        /// Whether the server is only open at certain hours.
        /// </summary>
        [ProtoMember(3)]
        public bool UsesOpenTime;

        /// <summary>
        /// Hour of the day the server opens.
        /// </summary>
        [ProtoMember(4)]
        public int OpenTimeStart;

        /// <summary>
        /// Hour of the day the server closes.
        /// </summary>
        [ProtoMember(5)]
        public int OpenTimeEnd;

        /// <summary>
        /// The hour of the day now, in the server's time.
        /// </summary>
        [ProtoMember(6)]
        public int OpenNowHour;
    }
}
