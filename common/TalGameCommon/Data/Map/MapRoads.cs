using System.Collections.Generic;
using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data.Map
{
    /// <summary>
    /// A road network: nodes linked to their neighbours, drawn as a path of the given width and
    /// border.
    /// </summary>
    [ProtoContract]
    public class MapRoads
    {
        [ProtoContract]
        public class Node
        {
            [ProtoMember(1)]
            public Vec2 Position;

            /// <summary>
            /// Indices (into Nodes) of the nodes this one is linked to.
            /// </summary>
            [ProtoMember(2)]
            public List<int> ConnectedViaIndex;
        }

        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public float WidthPath;

        [ProtoMember(3)]
        public float BorderPath;

        [ProtoMember(4)]
        public List<Node> Nodes;
    }
}
