using System.Collections.Generic;
using ProtoBuf;

namespace TalGame.Common.Api
{
    /// <summary>
    /// What the clan finder and its clients exchange (over the game server's finder operations).
    /// </summary>
    public static class ApiFinderSync
    {
        /// <summary>
        /// A clan as the finder lists it; a value, as the finder list's spacer rows (which carry
        /// none) read its fields.
        /// </summary>
        [ProtoContract]
        public struct ClanEntry
        {
            [ProtoMember(1)]
            public int ClanId;

            [ProtoMember(2)]
            public string Name;

            /// <summary>
            /// App id of the clan's main server.
            /// </summary>
            [ProtoMember(3)]
            public string MainServerId;

            [ProtoMember(4)]
            public int NumberOfActiveChars;

            /// <summary>
            /// Comma-separated language codes, e.g. "en,,de".
            /// </summary>
            [ProtoMember(5)]
            public string Languages;

            /// <summary>
            /// Prime time hours in GMT; both below 0 when the clan set none.
            /// </summary>
            [ProtoMember(6)]
            public int PrimeTimeStart;

            [ProtoMember(7)]
            public int PrimeTimeEnd;

            [ProtoMember(8)]
            public bool IsRecruiting;

            /// <summary>
            /// 0 closed, 1 on application, 2 open to anyone.
            /// </summary>
            [ProtoMember(9)]
            public int JoinMode;

            [ProtoMember(10)]
            public bool IsListed;

            [ProtoMember(11)]
            public string Homepage;

            [ProtoMember(12)]
            public string Forum;

            [ProtoMember(13)]
            public string VoiceChat;

            [ProtoMember(14)]
            public string About;
        }

        /// <summary>
        /// One page of the finder's list and how many clans it holds in all.
        /// </summary>
        [ProtoContract]
        public class ClanListResult
        {
            [ProtoMember(1)]
            public List<ClanEntry> List;

            [ProtoMember(2)]
            public int Total;
        }
    }
}
