using System.Collections.Generic;
using ProtoBuf;
using TalGameCommon.Data.Core;

namespace TalGameCommon.Data.Map
{
    /// <summary>
    /// A graph of vertices connected by edges that run along point lists, e.g. a road network.
    /// </summary>
    [ProtoContract]
    public class MapGraph
    {
        [ProtoContract]
        public class Vertex
        {
            [ProtoMember(1)]
            public Vec2 Point;

            /// <summary>
            /// Indices of the edges leaving the vertex.
            /// </summary>
            [ProtoMember(2)]
            public List<int> OutEdgeIdxs;
        }

        [ProtoContract]
        public class Edge
        {
            /// <summary>
            /// The points the edge runs along, from its source to its destination vertex.
            /// </summary>
            [ProtoMember(1)]
            public List<Vec2> Points;

            [ProtoMember(2)]
            public float Weight;

            [ProtoMember(3)]
            public float Length;

            /// <summary>
            /// Index of the vertex the edge starts at, -1 for none.
            /// </summary>
            [ProtoMember(4)]
            public int SrcVertexIdx;

            /// <summary>
            /// Index of the vertex the edge ends at, -1 for none.
            /// </summary>
            [ProtoMember(5)]
            public int DstVertexIdx;
        }

        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public List<Vertex> Vertices;

        [ProtoMember(3)]
        public List<Edge> Edges;

        /// <summary>
        /// Index of the vertex nearest to point, or -1 when there are no vertices.
        /// </summary>
        public int FindVertexIdxNear(Vec2 point)
        {
            int best = -1;
            float bestDist = float.MaxValue;
            if (Vertices == null)
            {
                return best;
            }
            for (int i = 0; i < Vertices.Count; i++)
            {
                if (Vertices[i] == null)
                {
                    continue;
                }
                float dist = Vertices[i].Point.SqDistTo(point);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = i;
                }
            }
            return best;
        }
    }
}
