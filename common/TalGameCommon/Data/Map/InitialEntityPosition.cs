using System.Collections.Generic;
using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data.Map
{
    /// <summary>
    /// An entity the server places in a zone when the map starts (or in a spawn phase).
    /// </summary>
    [ProtoContract]
    public class InitialEntityPosition
    {
        /// <summary>
        /// A value of the entity's script, kept as text.
        /// </summary>
        [ProtoContract]
        public class ScriptContextValue
        {
            [ProtoMember(1)]
            public string Key;

            [ProtoMember(2)]
            public InitialEntity.ValueType Type;

            [ProtoMember(3)]
            public string Value;
        }

        /// <summary>
        /// Entity template name.
        /// </summary>
        [ProtoMember(1)]
        public string Template;

        /// <summary>
        /// Position within the zone as a fraction of its size (0 to 1 on each axis).
        /// </summary>
        [ProtoMember(2)]
        public Vec2 RelativePosition;

        /// <summary>
        /// Phase in which the entity spawns; empty for the start.
        /// </summary>
        [ProtoMember(3)]
        public string SpawnPhase;

        [ProtoMember(4)]
        public List<ScriptContextValue> ScriptContextValues;
    }
}
