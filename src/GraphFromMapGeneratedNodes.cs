/*
 * Converts a graph of connected nodes into a MapGraph and imports it into the sibling GraphTool.
 * Nodes with exactly two neighbours are treated as bends inside an edge. Every other node becomes
 * a vertex. Each edge is found by walking from a vertex through the bend nodes until another
 * vertex is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security.Permissions;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Map;
using UnityEngine;
using static UKImageVectorization;

[RequireComponent(typeof(GraphTool))]
public class GraphFromMapGeneratedNodes : FromMapGenerated
{
    public static MapGraph ConvertNodesToMapGraph(List<Node> nodes, string name)
    {
        MapGraph returnedGraph = new MapGraph();
        returnedGraph.Name = name;

        // Vertex indices follow this list's order, which is what the IndexOf calls below rely on.
        List<Node> vertices = nodes.Where(node => node.Connected.Count != 2).ToList();
        
        returnedGraph.Vertices = vertices.Select((node, index) => new MapGraph.Vertex()
        {
            Point = InGameUnits.UnityToInGame(node.Position),
            OutEdgeIdxs = new List<int>()
        }).ToList();
        returnedGraph.Edges = new List<MapGraph.Edge>();
        // Visits each unordered pair of nodes once, so the work grows with the square of the node
        // count.
        for (int i = 0; i < nodes.Count; i++)
        {
            for (int j = i + 1; j < nodes.Count; j++)
            {
                Node source = nodes[i];
                Node dest = nodes[j];
                if (source.Connected.Count == 2 || dest.Connected.Count == 2)
                    continue;

                // Null means no chain of bend nodes links the two nodes. An empty list means they
                // are direct neighbours.
                List<Node> points = CalculateDirectNodesBetween(source, dest);
                if (points == null)
                    continue;
                
                // The result becomes the full polyline from source to dest. Edge points keep only
                // x and z from each node's position.
                points.Insert(0, source);
                points.Add(dest);

                returnedGraph.Edges.Add(new MapGraph.Edge()
                {
                    SrcVertexIdx = vertices.IndexOf(source),
                    DstVertexIdx = vertices.IndexOf(dest),
                    Length = 1f,
                    Weight = 1f,
                    Points = points.Select(it => new Vec2(it.Position.x, it.Position.z)).ToList()
                });
            }
        }


        return returnedGraph;
    }
    /// <summary>
    /// Renames this GameObject after its parent first, so the graph is named after the parent too.
    /// </summary>
    public override void MapGeneratorInitNodes(List<Node> nodes)
    {
        gameObject.name = transform.parent.name;
        MapGraph graph = ConvertNodesToMapGraph(nodes, name);
        graph.Name = name;
        GetComponent<GraphTool>().Import(graph);
    }

    /// <summary>
    /// Tries each neighbour of a in turn and returns the bend nodes of the first chain that ends at
    /// b. For a–p–q–b with p and q of degree two, the walk adds p, then q, stops at b and returns
    /// [p, q]. The same list is cleared and refilled on each try.
    /// </summary>
    private static List<Node> CalculateDirectNodesBetween(Node a, Node b)
    {
        List<Node> atemp = new List<Node>();
        foreach (Node it in a.Connected)
        {
            atemp.Clear();
            if (FindEndOfPath(a, it, atemp) == b)
                return atemp;
        }

        return null;
    }

    /// <summary>
    /// Recurses once per bend node, so the stack depth equals the chain length. A node with a null
    /// neighbour list counts as an end point.
    /// </summary>
    private static Node FindEndOfPath(Node start, Node connected, List<Node> inbetweenNodes)
    {
        if (connected.Connected == null || connected.Connected.Count != 2)
            return connected;

        inbetweenNodes.Add(connected);
        Node other = connected.GetOtherConnected(start);
        return FindEndOfPath(connected, other, inbetweenNodes);
    }
}
