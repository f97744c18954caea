using System.Collections.Generic;
using ProtoBuf;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Scripting;

namespace TalGameCommon.Data
{
    /// <summary>
    /// A static entity of the world (a building, a resource, a sign) with its info text.
    /// </summary>
    [ProtoContract]
    public class Static
    {
        /// <summary>
        /// Entity id.
        /// </summary>
        [ProtoMember(1)]
        public int Id;

        /// <summary>
        /// Prefab of its look.
        /// </summary>
        [ProtoMember(2)]
        public string Asset;

        [ProtoMember(3)]
        public Vec2 Position;

        [ProtoMember(4)]
        public float Radius;

        [ProtoMember(5)]
        public int HealthCurrent;

        [ProtoMember(6)]
        public int HealthMax;

        /// <summary>
        /// Text shown for it.
        /// </summary>
        [ProtoMember(7)]
        public string InfoText;

        /// <summary>
        /// UI template the info text is shown in.
        /// </summary>
        [ProtoMember(8)]
        public string InfoTextTemplate;

        /// <summary>
        /// Values the template shows.
        /// </summary>
        [ProtoMember(9)]
        public Dictionary<string, Value> InfoTextKeyValueMap;
    }
}
