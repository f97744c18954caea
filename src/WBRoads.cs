/*
 * Turns the road graph from the required GraphTool into a MapRoads structure and answers spatial
 * queries against the road's PathTool parts. Export keeps every graph vertex as a node at the same
 * index. It then splits each edge into pieces no longer than the given length and appends those
 * intermediate points as extra nodes. Intersects and ContainsPoint share a cache of each part's
 * bounds. The cache is filled on the first query while it is empty and after that only by an
 * explicit BuildCache call.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TalGameCommon.Data.Map;
using TalGameCommon.Data.Core;
using System.Linq;

[ExecuteInEditMode]
[RequireComponent(typeof(GraphTool))]
public class WBRoads : MonoBehaviour {

    public string Name;

    public float WidthPath;
    public float BorderPath;
    public float MovementSpeedModifier;

    /// <summary>
    /// Snapshot of each road part and its bounds. Parts added or moved later are not seen until
    /// BuildCache runs again. With no parts at all the cache stays empty, so it is rebuilt on every
    /// query.
    /// </summary>
    private List<RoadCacheEntry> cache = new List<RoadCacheEntry>();

    public Bounds Area {
        get {
            return GetComponent<GraphTool>().Area;
        }
    }

    public IEnumerable<PathTool> EnumRoadParts() {
        foreach(PathTool pathTool in gameObject.EnumComponentsDeep<PathTool>()) {
            yield return pathTool;
        }
    }

    /// <summary>
    /// Graph vertices become the first nodes with unchanged indices, so edge.SrcVertexIdx and
    /// edge.DstVertexIdx can index roads.Nodes directly even after split nodes are appended.
    /// </summary>
    public MapRoads Export(float maxRoadPartLength, Vector3 rootPos) {
        MapGraph g = GetComponent<GraphTool>().Export();
        MapRoads roads = new MapRoads();

        // An empty Name falls back to the GameObject's name.
        roads.Name = !string.IsNullOrEmpty(Name) ? Name : name;
        roads.WidthPath = WidthPath;
        roads.BorderPath = BorderPath;

        Vec2 root = InGameUnits.UnityToInGame(rootPos);

        roads.Nodes = g.Vertices.Select(it => new MapRoads.Node() {
            Position = root + new Vec2(it.Point.X, it.Point.Y),
            ConnectedViaIndex = new List<int>()
        }).ToList();

        foreach (var edge in g.Edges) {
            MapRoads.Node a = roads.Nodes[edge.SrcVertexIdx];
            MapRoads.Node b = roads.Nodes[edge.DstVertexIdx];

            // The split list still holds both edge endpoints, and Skip(1).Take(Count-2) drops
            // them. Example with max 50 and a 120-long straight edge: 0,120 becomes 0,60,120, then
            // 0,30,60,120, then 0,30,60,90,120, which leaves 3 interior nodes. With fewer than two
            // points nothing remains.
            List<Vec2> points = SplitWithMaxLengthParts(edge.Points, maxRoadPartLength);
            List<MapRoads.Node> addNodes = points.Skip(1).Take(points.Count - 2).Select(it => new MapRoads.Node() {
                Position = root + it,
                ConnectedViaIndex = new List<int>()
            }).ToList();

            // With no interior points the two vertices link to each other directly, in both
            // directions.
            if (addNodes.Count == 0) {
                a.ConnectedViaIndex.Add(edge.DstVertexIdx);
                b.ConnectedViaIndex.Add(edge.SrcVertexIdx);
            } else {
                // The new nodes take a contiguous index range [start, end]. Vertex a attaches to
                // start and vertex b attaches to end.
                int start = roads.Nodes.Count;
                int end = start + addNodes.Count - 1;

                roads.Nodes.AddRange(addNodes);

                a.ConnectedViaIndex.Add(start);
                roads.Nodes[start].ConnectedViaIndex.Add(edge.SrcVertexIdx);

                b.ConnectedViaIndex.Add(end);
                roads.Nodes[end].ConnectedViaIndex.Add(edge.DstVertexIdx);

                // Forward links along the chain; the loop below adds the backward links, so each
                // interior node ends up with both neighbours.
                for (int i = start; i < end; i++) {
                    roads.Nodes[i].ConnectedViaIndex.Add(i + 1);
                }

                for (int i = end; i > start; i--) {
                    roads.Nodes[i].ConnectedViaIndex.Add(i - 1);
                }
            }
        }

        // Removes repeated links, for example from two short edges that join the same pair of
        // vertices.
        roads.Nodes.ForEach(node => node.ConnectedViaIndex = node.ConnectedViaIndex.Distinct().ToList());

        return roads;
    }

    /// <summary>
    /// Works on a copy, so edge.Points is left unchanged. Each pass inserts the midpoint of the
    /// first segment longer than the limit and then rescans from the start. It stops only when
    /// every segment is within the limit.
    /// </summary>
    private List<Vec2> SplitWithMaxLengthParts(List<Vec2> list, float maxRoadPartLength) {
        List<Vec2> result = list.ToList();

        if (list.Count >= 2) {
            while (true) {
                bool wasOk = true;

                for (int i = 0; i < result.Count - 1; i++) {
                    if (result[i].DistTo(result[i + 1]) > maxRoadPartLength) {
                        result.Insert(i + 1, (result[i] + result[i + 1]) / 2);
                        wasOk = false;

                        break;
                    }
                }

                if (wasOk) {
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns true as soon as any cached part's bounds overlaps the given bounds.
    /// </summary>
    public bool Intersects(Bounds bounds) {
        if(cache.Count == 0) {
            BuildCache();
        }

        foreach(var r in cache) {
            if(r.Area.Intersects(bounds)) {
                return true;
            }
        }

        return false;
    }

    public void BuildCache() {
        cache.Clear();

        foreach(var p in EnumRoadParts()) {
            cache.Add(new RoadCacheEntry() {
                PathTool = p,
                Area = p.Area
            });
        }
    }

    /// <summary>
    /// Broad phase: the part's bounds, grown by WidthPath. Narrow phase: PathTool.IsPointNear in
    /// the part's local space, using half the width and the caller's delta.
    /// </summary>
    public bool ContainsPoint(Vector3 point, float delta) {
        if(cache.Count == 0) {
            BuildCache();
        }

        float w = WidthPath / 2;

        return cache.Any(it => {
            Bounds bounds = it.Area;
            // Bounds is a struct, so expanding this copy leaves the cached Area unchanged. Expand
            // adds WidthPath to the size, which is half of it per side.
            bounds.Expand(WidthPath);

            if (bounds.Contains(point)) {
                Vector3 localPoint = it.PathTool.transform.InverseTransformPoint(point);
                if (it.PathTool.IsPointNear(localPoint, delta, w)) {
                    return true;
                }
            }

            return false;
        });
    }

	/// <summary>
	/// Draws a yellow box around each part's bounds, read live rather than from the cache.
	/// </summary>
	private void OnDrawGizmosSelected() {
        foreach(var it in EnumRoadParts()) {
            Gizmos.color = Color.yellow;
            Bounds b = it.Area;
            Gizmos.DrawWireCube(b.center, b.size);
        }
    }

    private class RoadCacheEntry {
        public PathTool PathTool;
        public Bounds Area;
    }

}
