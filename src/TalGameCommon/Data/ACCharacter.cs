using Artemis.Interface;
using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data
{
    /// <summary>
    /// A character of a WorldRuntime: a disc of Radius at Position on the ground plane, in game
    /// units, drawn in Color.
    /// </summary>
    [ProtoContract]
    public class ACCharacter : IComponent
    {
        [ProtoMember(1)]
        public Vec2 Position;

        [ProtoMember(2)]
        public float Radius;

        [ProtoMember(3)]
        public Col4 Color;
    }
}
