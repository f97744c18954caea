/*
 * Builds a graph from the PathTool components under this object. Path endpoints that lie within a
 * radius of each other share one connection point. Export turns connection points into vertices
 * and the distinct paths into edges, with points offset by each path's position. Import creates
 * PathTool children from a graph's edges and then rebuilds the connection points from their ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Map;
using UnityEngine;

public class GraphTool : MonoBehaviour {
	[Serializable]
	public class ConnectionPoint {
		public Vector2 Point;
		public List<PathTool> Paths;
		public float Radius;
	}

	public List<ConnectionPoint> ConnectionPoints;
	
	
	public float DefaultRadius = 5;

	[NonSerialized]
	public List<Vec2> GizmosDrawPoints;


	public Bounds Area {
		get {
			try {
				// If there is no PathTool, First throws and the catch returns a zero-size bounds
				// at this transform's position.
				var fst = this.gameObject.EnumComponentsDeep<PathTool>().First().Area;
				foreach (var p in this.gameObject.EnumComponentsDeep<PathTool>().Skip(1)) {
					fst.Encapsulate(p.Area);
				}
				return fst;
			}
			catch {
				var bounds = new Bounds();
				bounds.SetMinMax(transform.position, transform.position);
				return bounds;
			}
		}
	}


	/// <summary>
	/// So '<see cref="localPos"/> + <see cref="pt"/>'s root' is a possible connection point
	/// so, if it isn't yet there, then add a new ConnectionPoint and set path to this
	/// otherwise just add the connection
	/// </summary>
	public void TryToAddConnectionPoint(Vector2 localPos, PathTool pt) {
        // The endpoint is local to its path, so the path's position, converted to in-game
        // coordinates, is added before matching.
        var worldPos = (InGameUnits.UnityToInGame(pt.transform.position).ToVector2() + localPos);
        var conPt = FindConnectionPointAt(worldPos);
        if (conPt == null) {
            ConnectionPoints.Add(new ConnectionPoint() {Point = worldPos, Radius = DefaultRadius, Paths = new List<PathTool>() {pt}});
        } else {
            if (!conPt.Paths.Contains(pt)) {
                conPt.Paths.Add(pt);
            }
        }
	}

	private ConnectionPoint FindConnectionPointAt(Vector2 pos) {
		// Returns the first point whose own radius covers pos, so list order decides between
		// overlapping points.
		return ConnectionPoints.FirstOrDefault(it => Vector2.Distance(it.Point, pos) <= it.Radius);
	}

	public MapGraph Export() {
		var map = new MapGraph();

		var cps = ConnectionPoints.ToList();

		// Distinct makes a path that is listed at both of its ends one edge; its index here
		// becomes its edge index.
		var pts = cps
			.SelectMany(it => it.Paths)
			.Distinct()
			.ToList();

		map.Vertices = cps
			.Select(it => new MapGraph.Vertex() {Point = new Vec2(it.Point.x, it.Point.y), OutEdgeIdxs = new List<int>()})
			.ToList();

		map.Edges = pts
			.Select(it => {
                // Length is summed over the local points, since a shared offset doesn't change the
                // distances.
                float length = 0;
                for (int i = 0; i < it.Points.Count - 1; i++) {
					length +=Vector2.Distance(it.Points[i], it.Points[i+1]);
                }
				return new MapGraph.Edge() {
					Points = it.Points.Select(p => p + InGameUnits.UnityToInGame(it.transform.position).ToVector2()).Select(p => new Vec2(p.x, p.y)).ToList(),
					Weight = 1,
					Length = length,
					SrcVertexIdx = -1,
					DstVertexIdx = -1
				};
			})
			.ToList();

		for (var i = 0; i < map.Vertices.Count; i++) {
			var cp = cps[i];
			// Out edges are indexes into pts, which line up with map.Edges.
			map.Vertices[i].OutEdgeIdxs = cp.Paths.Select(it => pts.IndexOf(it)).ToList();
		}

		for (var i = 0; i < map.Edges.Count; i++) {
			var edge = map.Edges[i];
			// Each edge's source and destination vertices are looked up from its first and last
			// offset points.
			edge.SrcVertexIdx = map.FindVertexIdxNear(edge.Points[0]);
			edge.DstVertexIdx = map.FindVertexIdxNear(edge.Points[edge.Points.Count-1]);
		}

		return map;
	}

	public void Import(MapGraph graph) {
		var cnt = 0;

		foreach (var edge in graph.Edges) {
			var pt = gameObject.CreateChild("edge_" + cnt).AddComponent<PathTool>();
			// Edge points are copied unchanged into the new child.
			pt.Points = edge.Points.Select(it => it.ToVector2()).ToList();

			cnt++;
		}
		
		AddMissingConnectionPoints();
	}

	public void AddMissingConnectionPoints() {
		if (ConnectionPoints == null) ConnectionPoints = new List<ConnectionPoint>();

		foreach (var pt in gameObject.EnumComponentsDeep<PathTool>()) {
			// Looping paths have no free ends, so they add no connection points.
			if (pt.IsLooping) continue;
			TryToAddConnectionPoint(pt.Points[0], pt);
			TryToAddConnectionPoint(pt.Points[pt.Points.Count-1], pt);
		}
	}
}
