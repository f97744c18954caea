using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// Facts about the game server the client entered, sent while loading.
    /// </summary>
    [ProtoContract]
    public class ServerInfo
    {
        /// <summary>
        /// Whether the server is only open at certain hours.
        /// </summary>
        [ProtoMember(1)]
        public bool UsesOpenTime;

        /// <summary>
        /// Hour of the day (UTC) the server opens.
        /// </summary>
        [ProtoMember(2)]
        public int OpenTimeStart;

        /// <summary>
        /// Last hour of the day (UTC) the server is open.
        /// </summary>
        [ProtoMember(3)]
        public int OpenTimeEnd;
    }
}
