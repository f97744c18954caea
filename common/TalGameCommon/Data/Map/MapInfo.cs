using ProtoBuf;

namespace TalGameCommon.Data.Map
{
    /// <summary>
    /// Which map the server runs and where the client can get it.
    /// </summary>
    [ProtoContract]
    public class MapInfo
    {
        [ProtoMember(1)]
        public int Id;

        /// <summary>
        /// Hash of the map file, to check a cached or downloaded copy; 0 when unknown.
        /// </summary>
        [ProtoMember(2)]
        public uint BinaryHash;

        /// <summary>
        /// Whether the client downloads the map from Url instead of asking the server for it.
        /// </summary>
        [ProtoMember(3)]
        public bool IsDownloadable;

        [ProtoMember(4)]
        public string Url;

        /// <summary>
        /// Whether a cached copy must not be used.
        /// </summary>
        [ProtoMember(5)]
        public bool ForceRedownload;
    }
}
