using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data
{
    /// <summary>
    /// A large group of enemies the server detected near the player.
    /// </summary>
    [ProtoContract]
    public class ZergInfo
    {
        [ProtoMember(1)]
        public Vec2 Position;

        /// <summary>
        /// How dangerous the group is; higher is worse.
        /// </summary>
        [ProtoMember(2)]
        public int ThreatLevel;

        /// <summary>
        /// Client time the notification arrived; set by the client, not sent.
        /// </summary>
        public float TimeOfLastUpdate;
    }
}
