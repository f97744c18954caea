using ProtoBuf;
using TalGame.Common.Api;

namespace TalGameCommon.Data.Clan
{
    /// <summary>
    /// The clan finder's entry of the player's own clan, and whether the player may change it.
    /// </summary>
    [ProtoContract]
    public class ClanFinderInfo
    {
        /// <summary>
        /// Whether the clan has an entry in the finder yet.
        /// </summary>
        [ProtoMember(1)]
        public bool IsDataAvailable;

        /// <summary>
        /// Whether the player's rights allow changing the entry.
        /// </summary>
        [ProtoMember(2)]
        public bool IsAllowedToSet;

        [ProtoMember(3)]
        public ApiFinderSync.ClanEntry ClanEntry;
    }
}
