using System.Collections.Generic;
using ProtoBuf;

namespace TalGameCommon.Data
{
    /// <summary>
    /// The effects active on the locally controlled body.
    /// </summary>
    [ProtoContract]
    public class Effects
    {
        /// <summary>
        /// One active effect and the game time it ends at.
        /// </summary>
        [ProtoContract]
        public class ActiveEffect
        {
            [ProtoMember(1)]
            public EffectType Type;

            [ProtoMember(2)]
            public double ActiveUntilTime;
        }

        [ProtoMember(1)]
        public List<ActiveEffect> List;
    }
}
