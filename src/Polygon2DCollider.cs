/*
 * Keeps a polygon in the XZ plane of this object's transform (vertex x maps to local x, vertex y
 * to local z) and treats it as a footprint extruded upward. Rebuild fills HullInLocalSpace by
 * gift-wrapping the child mesh vertices that fall inside the FilterMinY..FilterMaxY band, and most
 * other methods read that list, so it should be built or assigned first. Triangulation throughout
 * tries Farseer's Delauny partition and falls back to Earclip. CreateMesh turns the footprint into
 * walls plus bottom and top caps, while OnDrawGizmosSelected draws it in the scene view in a mode
 * chosen by the editor flags.
 */
#pragma warning disable 0618

using System;
using System.Collections.Generic;
using System.Linq;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using log4net;
using UnityEngine;
using UnityEngine.Serialization;

public class Polygon2DCollider : MonoBehaviour
{
	/// <summary>
	/// Band of world-space Y, inclusive at both ends, that Rebuild uses to pick mesh vertices;
	/// CalculateBoundsInWorldSpace reuses both values as local Y for the first vertex.
	/// </summary>
	public float FilterMinY = 0.0f;

	public float FilterMaxY = 10.0f;

	/// <summary>
	/// Gizmos draw the top outline at this absolute world height, while CreateMesh adds it to
	/// StartHeight as the prism's thickness.
	/// </summary>
	public float Height = 2;

	/// <summary>
	/// Step limit handed to UKPolygonMath.IntersectPolygonWithAABB when drawing in LimitToRect
	/// mode.
	/// </summary>
	public int MaxSteps;

	/// <summary>
	/// Tolerance passed to the polygon self-intersection test.
	/// </summary>
	private const float EPSILON = 0.0001f;

	private static readonly ILog log = LogManager.GetLogger(typeof(Polygon2DCollider));

	[NonSerialized]
	public bool _IsEditingEnabled = false;

	[NonSerialized]
	public bool _IsConnectionModeEnabled = false;

	/// <summary>
	/// Pairs of indices into HullInLocalSpace, drawn as magenta segments in connection mode; both
	/// indices must be in range or the drawing throws.
	/// </summary>
	[NonSerialized]
	public List<UKTuple<int, int>> _Connections = new List<UKTuple<int, int>>();

	[NonSerialized]
	public int _SelectForFlippingIdx = -1;

	[NonSerialized]
	public int _SelectForConnectingIdx = -1;

	public bool ShowTriangulation;

	public bool ShowRasterization = false;

	public bool ShowBounds = false;

	public bool LimitToRect;

	/// <summary>
	/// Rectangle in local XZ coordinates that the polygon is clipped against for drawing when
	/// LimitToRect is set.
	/// </summary>
	public Rect LimitRect;

	public TriangulationAlgorithm TriangulationAlgorithm;

	/// <summary>
	/// Base height for gizmos (absolute world Y) and for CreateMesh (local Y of the bottom cap).
	/// </summary>
	public float StartHeight;

	/// <summary>
	/// Starts at 1 and is changed in this class only by MarkChanged.
	/// </summary>
	[NonSerialized]
	/// <summary>
	/// Statemachine edit and render loop prevention 
	/// </summary>
	public int Changes = 1;

	/// <summary>
	/// Data serialized under the name given in the attribute also loads into this field; the
	/// vertices are the polygon corners in order.
	/// </summary>
	[FormerlySerializedAs("ConvexHullInLocalSpace")]
	public List<Vector2> HullInLocalSpace = null;

	/// <summary>
	/// Plain average of the vertices, not the area centroid, so densely sampled sides pull it
	/// toward them; for (0,0),(2,0),(2,2),(0,2) it gives (1,1), and a null or empty hull gives the
	/// zero vector.
	/// </summary>
	public Vector2 HullCenter
	{
		get
		{
			Vector2 center2 = Vector2.zero;

			if (HullInLocalSpace != null && HullInLocalSpace.Count > 0)
			{
				foreach (Vector2 v in HullInLocalSpace)
				{
					center2 += v;
				}

				center2 /= HullInLocalSpace.Count;
			}

			return center2;
		}
	}

	/// <summary>
	/// Seeds a zero-size Bounds at the first vertex and grows it over the rest; a null hull returns
	/// an empty Rect, and an empty hull leaves the default Bounds, which also yields an all-zero
	/// Rect.
	/// </summary>
	public Rect CalculateEnclosingAABBInLocalSpace()
	{
		var res = new Bounds();

		if (this.HullInLocalSpace == null)
		{
			return default(Rect);
		}

		var first = true;

		foreach (var v in this.HullInLocalSpace)
		{
			if (first)
			{
				first = false;
				res = new Bounds(new Vector3(v.x, v.y, 0), Vector3.zero);
			}
			else
			{
				res.Encapsulate(new Vector3(v.x, v.y, 0));
			}
		}

		return new Rect(res.min.x, res.min.y, res.size.x, res.size.y);
	}

	/// <summary>
	/// Centers the circle on the enclosing rectangle and uses half its diagonal as radius, so a 6
	/// by 8 rectangle gives radius 5; it encloses the rectangle, not the tightest circle around the
	/// polygon.
	/// </summary>
	public UKTuple<Vector2, float> CalculateEnclosingSphereInLocalSpace()
	{
		var rCenterSize = this.CalculateEnclosingAABBInLocalSpace();
		var radius = Mathf.Sqrt(rCenterSize.width * rCenterSize.width + rCenterSize.height * rCenterSize.height) / 2;

		return new UKTuple<Vector2, float>(rCenterSize.center, radius);
	}

	/// <summary>
	/// Height plays no part: the world point is moved into local space and only its x and z are
	/// tested against the polygon.
	/// </summary>
	public bool ContainsPoint(Vector3 worldPos)
	{
		var localPosTrafo =
			this.transform.InverseTransformPoint(worldPos);

		var localPos = new Vector2(localPosTrafo.x, localPosTrafo.z);

		return UKPolygonMath.SimplePolygonContainsPoint(this.HullInLocalSpace, localPos);
	}

	/// <summary>
	/// The first vertex seeds the box with local Y from FilterMinY to FilterMaxY; the rest are
	/// added at local Y 0, so the vertical extent comes from the filter band. A null or empty hull
	/// gives a zero-size box at the world origin.
	/// </summary>
	public Bounds CalculateBoundsInWorldSpace()
	{
		var bounds = new Bounds();

		if (this.HullInLocalSpace != null
			&& this.HullInLocalSpace.Count > 0)
		{
			for (var i = 0; i < this.HullInLocalSpace.Count; i++)
			{
				var v = this.HullInLocalSpace[i];

				if (i == 0)
				{
					bounds.min = this.transform.TransformPoint(new Vector3(v.x, FilterMinY, v.y));
					bounds.max = this.transform.TransformPoint(new Vector3(v.x, FilterMaxY, v.y));
				}
				else
				{
					bounds.Encapsulate(this.transform.TransformPoint(new Vector3(v.x, 0, v.y)));
				}
			}
		}

		return bounds;
	}

	/// <summary>
	/// Unity calls this only while the object is selected; selection markers are drawn first, then
	/// optional bounds, then the polygon in the current mode.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		MarkPoint(_SelectForConnectingIdx);

		MarkPoint(_SelectForFlippingIdx);

		if (ShowBounds)
		{
			DrawBounds();
		}

		DrawPolygon();
	}

	/// <summary>
	/// Mark a point with a sphere to locate it in scene view
	/// </summary>
	/// <param name="idx"></param>
	private void MarkPoint(int idx)
	{
		// Negative indices such as the -1 default and indices past the end draw nothing.
		if (idx >= 0)
		{
			if (this.HullInLocalSpace != null)
			{
				if (idx < this.HullInLocalSpace.Count)
				{
					Gizmos.color = Color.magenta;
					var v = this.HullInLocalSpace[idx];
					Gizmos.DrawWireSphere(this.transform.TransformPoint(new Vector3(v.x, 0, v.y)), 0.5f);
				}
			}
		}
	}

	private void DrawBounds()
	{
		if (this.HullInLocalSpace == null)
		{
			return;
		}

		Gizmos.color = Color.magenta;
		var bb = CalculateBoundsInWorldSpace();
		Gizmos.DrawWireCube(bb.center, bb.size);
	}

	/// <summary>
	/// 2D cross product, positive when b turns counterclockwise from a; for a=(1,0) and b=(0,1) it
	/// gives 1, and it is 0 for parallel vectors.
	/// </summary>
	public static float Cross(ref Vector2 a, ref Vector2 b)
	{
		return a.x * b.y - a.y * b.x;
	}

	/// <summary>
	/// Gift-wrapping convex hull: lists of three or fewer points come back as the same list
	/// instance, unchanged, while larger lists give a new list of hull points in wrapping order.
	/// </summary>
	public static List<Vector2> GetConvexHull(List<Vector2> vertices)
	{
		if (vertices.Count <= 3)
		{
			return vertices;
		}

		// Find the right most point on the hull
		int rightMost = 0;
		// The walk must start on the hull, and the point with greatest x, taking the smallest y
		// among ties, always lies on it.
		float highestXCoord = vertices[0].x;
		for (int i = 1; i < vertices.Count; ++i)
		{
			float x = vertices[i].x;
			if (x > highestXCoord)
			{
				highestXCoord = x;
				rightMost = i;
			}
			// if matching x then take farthest negative y
			else if (x == highestXCoord)
			{
				if (vertices[i].y < vertices[rightMost].y)
				{
					rightMost = i;
				}
			}
		}

		// A hull can't hold more points than the input, so this array is large enough for the
		// whole walk.
		int[] hull = new int[vertices.Count];
		int outCount = 0;
		int indexHull = rightMost;

		for (; ; )
		{
			hull[outCount] = indexHull;

			// Search for next index that wraps around the hull
			// by computing cross products to find the most counter-clockwise
			// vertex in the set, given the previos hull index
			int nextHullIndex = 0;
			// Candidate 0 is swapped for 1 when it is the current vertex; after that, each point
			// lying clockwise of the candidate edge replaces it, so the winner has every point on
			// its counterclockwise side.
			for (int i = 1; i < vertices.Count; ++i)
			{
				// Skip if same coordinate as we need three unique points in the set to perform a cross product
				if (nextHullIndex == indexHull)
				{
					nextHullIndex = i;
					continue;
				}

				// Cross every set of three unique vertices
				// Record each counter clockwise third vertex and add to the output hull
				// See : http://www.oocities.org/pcgpe/math2d.html
				Vector2 e1 = vertices[nextHullIndex] - vertices[hull[outCount]];
				Vector2 e2 = vertices[i] - vertices[hull[outCount]];
				float c = Cross(ref e1, ref e2);
				if (c < 0.0f)
				{
					nextHullIndex = i;
				}

				// Cross product is zero then e vectors are on same line
				// therefore want to record vertex farthest along that line
				if (c == 0.0f && e2.sqrMagnitude > e1.sqrMagnitude)
				{
					nextHullIndex = i;
				}
			}

			++outCount;
			indexHull = nextHullIndex;

			// Conclude algorithm upon wrap-around
			if (nextHullIndex == rightMost)
			{
				break;
			}
		}

		var hullPoints = new List<Vector2>();
		for (int c = 0; c < outCount; ++c)
		{
			hullPoints.Add(vertices[hull[c]]);
		}

		return hullPoints;
	}

	/// <summary>
	/// Draw polygon in scene view
	/// </summary>
	/// <param name="polygon"></param>
	/// <param name="color"></param>
	/// <param name="onlyBaseLine"></param>
	private void DrawPolygon(List<Vector2> polygon, Color color, bool onlyBaseLine)
	{
		// Uses this component's StartHeight and Height together with its own transform.
		DrawPolygonHelper(base.transform, StartHeight, Height, polygon, color, onlyBaseLine);
	}

	/// <summary>
	/// Each vertex is taken to world space and only its world x and z are kept, so startHeight and
	/// height are absolute world heights whatever the transform's Y; the modulo index closes the
	/// outline from the last vertex back to the first.
	/// </summary>
	public static void DrawPolygonHelper(Transform t, float startHeight, float height, List<Vector2> polygon, Color color, bool onlyBaseLine)
	{
		if (polygon == null)
		{
			return;
		}

		var ts = polygon.Select(it => new Vector3(it.x, 0, it.y)).Select(it => t.TransformPoint(it)).Select(it => new Vector2(it.x, it.z)).ToList();

		Gizmos.color = color;

		for (int i = 0; i < ts.Count; i++)
		{
			var t0 = ts[(i + 0) % ts.Count];
			var t1 = ts[(i + 1) % ts.Count];

			Gizmos.DrawLine(new Vector3(t0.x, startHeight, t0.y), new Vector3(t1.x, startHeight, t1.y));
			Gizmos.DrawSphere(new Vector3(t0.x, startHeight, t0.y), 0.25f);

			// Full mode adds the top ring, a vertical post at each vertex and both diagonals of
			// each side face, making an X on every wall.
			if (!onlyBaseLine)
			{
				Gizmos.DrawLine(new Vector3(t0.x, height, t0.y), new Vector3(t1.x, height, t1.y));
			}

			if (!onlyBaseLine)
			{
				Gizmos.DrawLine(
					new Vector3(t0.x, startHeight, t0.y),
					new Vector3(t0.x, height, t0.y));
			}

			if (!onlyBaseLine)
			{
				Gizmos.DrawLine(
					new Vector3(t0.x, startHeight, t0.y),
					new Vector3(t1.x, height, t1.y));
			}

			if (!onlyBaseLine)
			{
				Gizmos.DrawLine(
					new Vector3(t0.x, height, t0.y),
					new Vector3(t1.x, startHeight, t1.y));
			}
		}
	}

	public bool IsConvex()
	{
		return UKPolygonMath.IsConvex(this.HullInLocalSpace);
	}

	/// <summary>
	/// Modes are checked in order and the first two return early: triangulation view, then the
	/// LimitToRect clipping view; otherwise the outline is drawn in connection or normal mode,
	/// followed by markers at self-intersections.
	/// </summary>
	private void DrawPolygon()
	{
		if (this.HullInLocalSpace == null)
		{
			return;
		}

		// Rasterized cells below are placed relative to this world position only, without the
		// transform's rotation or scale.
		var rootPos = this.transform.position;

		if (ShowTriangulation)
		{
			var list = FarseerPhysics.Common.Decomposition.Triangulate.ConvexPartition(
				new Vertices(this.HullInLocalSpace.Select(it => new Microsoft.Xna.Framework.Vector2(it.x, it.y))),
				TriangulationAlgorithm,
				true,
				0.001f);

			foreach (var l in list)
			{
				var points = l.Select(i => new Vector2(i.X, i.Y)).ToList();

				DrawPolygon(points, Color.blue, true);

				// Only three-point pieces are rasterized, sampled at a 0.25 step.
				if (ShowRasterization)
				{
					if (points.Count == 3)
					{
						UKRasterization.RasterTriangle2D(points[0], points[1], points[2], 0.25f, (x, y) =>
						{
							Gizmos.DrawSphere(rootPos + new Vector3(x, StartHeight, y), 0.1f);
						});
					}
				}
			}

			return;
		}

		if (LimitToRect)
		{
			Gizmos.color = Color.gray;
			Gizmos.DrawWireCube(
				this.transform.TransformPoint(new Vector3(this.LimitRect.center.x, 0, this.LimitRect.center.y)),
				new Vector3(this.LimitRect.size.x, 0, this.LimitRect.size.y));

			if (_IsEditingEnabled)
			{
				DrawPolygon(this.HullInLocalSpace, Color.red.SetA(0.5f), true);
			}

			// The triangulation hook in UKPolygonMath is static, so the current one is saved here
			// and put back after the clipped pieces are drawn.
			var currentOverrider = UKPolygonMath.OverrideTriangulateAlgorithm;

			// Builds one triangle per partition piece from its first three vertices, or logs and
			// returns an empty list when both algorithms throw.
			UKPolygonMath.OverrideTriangulateAlgorithm = (points) =>
			{
				var vertices = new Vertices(points.Select(it => new Microsoft.Xna.Framework.Vector2(it.x, it.y)));
				List<Vertices> result = null;

				try
				{
					// if we cant triangulate this polygon with delauny triangle net then try something else
					if (result == null)
					{ result = FarseerPhysics.Common.Decomposition.Triangulate.ConvexPartition(vertices, TriangulationAlgorithm.Delauny, true, 0.001f); }
				}
				catch
				{
				}

				try
				{
					if (result == null)
					{ result = FarseerPhysics.Common.Decomposition.Triangulate.ConvexPartition(vertices, TriangulationAlgorithm.Earclip, true, 0.001f); }
				}
				catch
				{
				}

				if (result == null)
				{
					Debug.LogError("no working triangulation found", this);

					return new List<UKPolygonMath.Triangle>();
				}

				return result
					.Select(it => new UKPolygonMath.Triangle(
						new Vector2(it[0].X, it[0].Y),
						new Vector2(it[1].X, it[1].Y),
						new Vector2(it[2].X, it[2].Y)
					)).ToList();
			};

			int debugIdx = 0;
			// Each clipped piece gets its own debug color by index.
			foreach (var p in UKPolygonMath.IntersectPolygonWithAABB(this.HullInLocalSpace, LimitRect, EPSILON, MaxSteps))
			{
				DrawPolygon(p.Points, UKDebug.GetColor(debugIdx), true);
				debugIdx++;
			}

			UKPolygonMath.OverrideTriangulateAlgorithm = currentOverrider;

			return;
		}

		// Connection mode draws a faded outline plus one two-point outline per connection at
		// height 0, which traces each segment both ways.
		if (_IsConnectionModeEnabled)
		{
			DrawPolygon(this.HullInLocalSpace, Color.gray.SetA(0.5f), true);

			foreach (var c in _Connections)
			{
				var pA = this.HullInLocalSpace[c.a];
				var pB = this.HullInLocalSpace[c.b];
				DrawPolygonHelper(this.transform, 0, 0, new List<Vector2>() { pA, pB }, Color.magenta, true);
			}
		}
		else
		{
			// Red marks a self-intersecting polygon, green one without.
			DrawPolygon(this.HullInLocalSpace, HasIntersections() ? Color.red : Color.green, false);
		}

		// draw sphere where lines intersect
		for (int i = 0; i < this.HullInLocalSpace.Count; i++)
		{
			// Each pair of edges i and j>i is tested once, with wrapped indices closing the
			// polygon.
			for (int j = i + 1; j < this.HullInLocalSpace.Count; j++)
			{
				var inter = UKMathHelper.IntersectLines(
					UKMathHelper.GetWrapped(this.HullInLocalSpace, i),
					UKMathHelper.GetWrapped(this.HullInLocalSpace, i + 1),
					UKMathHelper.GetWrapped(this.HullInLocalSpace, j),
					UKMathHelper.GetWrapped(this.HullInLocalSpace, j + 1),
					true);

				if (inter != null)
				{
					var v = inter.Value;

					// Crossings at an edge endpoint are skipped, since neighbouring edges always
					// meet at their shared vertex.
					if (v == UKMathHelper.GetWrapped(this.HullInLocalSpace, i))
					{
						continue;
					}

					if (v == UKMathHelper.GetWrapped(this.HullInLocalSpace, i + 1))
					{
						continue;
					}

					if (v == UKMathHelper.GetWrapped(this.HullInLocalSpace, j))
					{
						continue;
					}

					if (v == UKMathHelper.GetWrapped(this.HullInLocalSpace, j + 1))
					{
						continue;
					}

					Gizmos.color = Color.red;
					Gizmos.DrawSphere(this.transform.TransformPoint(new Vector3(v.x, 0, v.y)), 0.5f);
				}
			}
		}
	}

	/// <summary>
	/// GetComponentInChildren also finds a MeshFilter on this object itself; vertices go from mesh
	/// space to world, are filtered by world Y, then move into this transform's local space and are
	/// flattened to x and z before wrapping. Without a MeshFilter the existing hull stays unchanged
	/// and an error is logged.
	/// </summary>
	public void Rebuild()
	{
		if (HullInLocalSpace == null)
		{
			HullInLocalSpace = new List<Vector2>();
		}

		var mf = this.gameObject.GetComponentInChildren<MeshFilter>();

		if (mf != null)
		{
			this.HullInLocalSpace.Clear();

			var points = mf.sharedMesh.vertices
				.Select(it => mf.transform.TransformPoint(it))
				.Where(it => FilterMinY <= it.y && it.y <= FilterMaxY)
				.Select(it => base.transform.InverseTransformPoint(it))
				.Select(it => new Vector2(it.x, it.z)).ToList();

			this.HullInLocalSpace.AddRange(GetConvexHull(points));

			return;
		}

		if (log.IsErrorEnabled)
		{
			log.Error("no mesh filter information to generate hull");
		}
	}

	private static void AddTriangle(ref List<Vector3> vs, ref List<int> tris, Vector3 a, Vector3 b, Vector3 c)
	{
		// Vertices are never shared: each call appends three new ones. idx equals vs.Count only
		// while both lists grow together, as in CreateMesh where both start empty; the second call
		// there uses indices 3, 4 and 5.
		var idx = tris.Count;
		vs.Add(a);
		vs.Add(b);
		vs.Add(c);
		tris.Add(idx);
		tris.Add(idx + 1);
		tris.Add(idx + 2);
	}

	/// <summary>
	/// Drops Y, mapping x to X and z to Y.
	/// </summary>
	private static Vertices VectorXZToVertices(IEnumerable<Vector3> l)
	{
		var result = new Vertices();
		foreach (var v in l)
		{
			result.Add(new Microsoft.Xna.Framework.Vector2(v.x, v.z));
		}

		return result;
	}

	/// <summary>
	/// Creates a polygon
	/// e.g. ^^^^^^^
	///      |     |
	///      |     |
	///      +-----+
	/// And then extrudes the polygon up a certain height giving a volume.
	/// </summary>
	/// <param name="bottomHeight">The bottom height.</param>
	/// <param name="height">The height.</param>
	/// <param name="polygon">The polygon.</param>
	/// <param name="context">The context for error reporting.</param>
	public static Mesh CreateMesh(float bottomHeight, float height, IEnumerable<Vector2> polygon, MonoBehaviour context)
	{
		// Walls get two triangles per edge and caps get a bottom triangle and a flipped top one
		// per piece, with no shared vertices, so a square with two cap triangles yields 3 × (8 +
		// 4) = 36 vertices.
		var result = new Mesh();

		var vertices = new List<Vector3>();
		var tris = new List<int>();

		var tmp = polygon.ToList();

		// Forcing counterclockwise order gives every wall the same winding; the input is copied
		// first and is not modified.
		if (UKPolygonMath.IsClockwise(tmp)) { tmp.Reverse(); }

		var hull = tmp.Select(it => new Vector3(it.x, bottomHeight, it.y)).ToList();

		// Height is relative here: bottomHeight 1 and height 2 put the top cap at y 3.
		var topOffset = new Vector3(0, height, 0);

		for (int i = 0; i < hull.Count; i++)
		{
			var h0 = hull[(i + 0) % hull.Count];
			var h1 = hull[(i + 1) % hull.Count];

			AddTriangle(ref vertices, ref tris, h0, h1 + topOffset, h1);
			AddTriangle(ref vertices, ref tris, h0, h0 + topOffset, h1 + topOffset);
		}

		// A triangulation failure throws out of this method; each piece is read as a triangle from
		// its first three points.
		foreach (var l in TriangulateXZ(hull, context))
		{
			var v0 = new Vector3(l[0].X, bottomHeight, l[0].Y);
			var v1 = new Vector3(l[1].X, bottomHeight, l[1].Y);
			var v2 = new Vector3(l[2].X, bottomHeight, l[2].Y);

			AddTriangle(ref vertices, ref tris, v0, v1, v2);
			// Swapping v1 and v2 reverses the winding so the top cap faces opposite the bottom
			// cap.
			AddTriangle(ref vertices, ref tris, v0 + topOffset, v2 + topOffset, v1 + topOffset);
		}

		result.vertices = vertices.ToArray();
		result.triangles = tris.ToArray();
		result.RecalculateBounds();

		return result;
	}

	/// <summary>
	/// Gets a list of triangles from the given set of points (in order)
	/// i.e. where three points are a triangle.
	/// </summary>
	/// <param name="l">The l.</param>
	/// <param name="context">Context used for debugging.</param>
	/// <exception cref="Exception">all triangulation algorithms failed</exception>
	public static List<Vertices> TriangulateXZ(IEnumerable<Vector3> l, MonoBehaviour context)
	{
		// Delauny runs first; any exception is logged as a warning and Earclip is tried, and the
		// method throws only when both fail.
		var points = VectorXZToVertices(l);

		try
		{
			return FarseerPhysics.Common.Decomposition.Triangulate.ConvexPartition(points, TriangulationAlgorithm.Delauny, true, 0.001f);
		}
		catch
		{
			Debug.LogWarning("Delauny triangulation failed", context);
		}

		try
		{
			return FarseerPhysics.Common.Decomposition.Triangulate.ConvexPartition(points, TriangulationAlgorithm.Earclip, true, 0.001f);
		}
		catch
		{
			Debug.LogWarning("Earclip triangulation failed", context);
		}

		throw new Exception("all triangulation algorithms failed");
	}

	public Mesh CreateMesh()
	{
		return CreateMesh(StartHeight, Height, this.HullInLocalSpace, this);
	}

	/// <summary>
	/// Moves the horizontal part of localPosition into the vertices; for example localPosition (4,
	/// 1, 6) with no rotation and scale (2, 1, 2) gives offset (2, 0, 3), so every vertex shifts by
	/// (2, 3) and localPosition becomes (0, 1, 0).
	/// </summary>
	public void ZeroTransformAndKeepPolygon()
	{
		var lp = this.transform.localPosition;
		var ls = this.transform.localScale;
		// Undoing rotation and then scale expresses the offset in the polygon's own axes; offset.y
		// is dropped because vertices have no height, and it is 0 when the rotation is about Y
		// only. A zero scale component divides by zero.
		var offset = Quaternion.Inverse(this.transform.localRotation) * new Vector3(lp.x, 0, lp.z);
		offset = new Vector3(offset.x / ls.x, offset.y / ls.y, offset.z / ls.z);
		for (int i = 0; i < this.HullInLocalSpace.Count; i++)
		{
			this.HullInLocalSpace[i] += new Vector2(offset.x, offset.z);
		}

		this.transform.localPosition = new Vector3(0, lp.y, 0);
	}

	/// <summary>
	/// The same transform returns a copy of the list; otherwise each vertex passes through world
	/// space at local Y 0 and only the other transform's local x and z are kept.
	/// </summary>
	public List<Vector2> GetHullInOtherLocalSpace(Transform other)
	{
		if (other == this.transform)
		{
			return this.HullInLocalSpace.ToList();
		}
		else
		{
			return this.HullInLocalSpace.Select(it =>
			  new Vector3(it.x, 0, it.y)).Select(it =>
			  this.transform.TransformPoint(it)).Select(it =>
			  other.InverseTransformPoint(it)).Select(it =>
			  new Vector2(it.x, it.z)).ToList();
		}
	}

	/// <summary>
	/// Vertices are placed at local Y 0 before transforming.
	/// </summary>
	public List<Vector3> GetHullInWorldSpace()
	{
		return this.HullInLocalSpace.Select(it => new Vector3(it.x, 0, it.y)).Select(it => base.transform.TransformPoint(it)).ToList();
	}

	/// <summary>
	/// Replaces the vertices in place, so HullInLocalSpace must already exist; each world point's
	/// local y is discarded.
	/// </summary>
	public void SetHullFromWorldSpace(List<Vector3> hull)
	{
		this.HullInLocalSpace.Clear();
		this.HullInLocalSpace.AddRange(
			hull.Select(it => base.transform.InverseTransformPoint(it)).Select(it => new Vector2(it.x, it.z)));
	}

	public bool HasIntersections()
	{
		return UKPolygonMath.HasPolygonIntersections(this.HullInLocalSpace, EPSILON);
	}

	/// <summary>
	/// Single 2-opt style pass: when the edge ending at vertex i crosses the edge starting at
	/// vertex i+1, swapping vertices i and i+1 replaces both with edges that don't cross. Later
	/// steps see the swapped order, and crossings elsewhere can remain.
	/// </summary>
	public void TryToUnwind()
	{
		for (int i = 0; i < this.HullInLocalSpace.Count - 1; i++)
		{
			var a = this.HullInLocalSpace.GetWrapped(i - 1);
			var b = this.HullInLocalSpace.GetWrapped(i);

			var c = this.HullInLocalSpace.GetWrapped(i + 1);
			var d = this.HullInLocalSpace.GetWrapped(i + 2);

			var inter = UKMathHelper.IntersectLines(a, b, c, d, true);

			if (inter != null)
			{
				this.HullInLocalSpace[i + 0] = c;
				this.HullInLocalSpace[i + 1] = b;
			}
		}
	}

	/// <summary>
	/// Lazy iterator: the partition runs only when enumeration starts, exceptions from both
	/// algorithms are swallowed, and a total failure yields nothing; pieces come out as local XZ
	/// points at Y 0.
	/// </summary>
	public IEnumerable<List<Vector3>> Triangulate()
	{
		var input = new Vertices(this.HullInLocalSpace.Select(it => new Microsoft.Xna.Framework.Vector2(it.x, it.y)));
		List<Vertices> result = null;

		try
		{
			// if we cant triangulate this polygon with delauny triangle net then try something else
			if (result == null)
			{ result = FarseerPhysics.Common.Decomposition.Triangulate.ConvexPartition(input, TriangulationAlgorithm.Delauny, true, 0.001f); }
		}
		catch
		{
		}

		try
		{
			if (result == null)
			{ result = FarseerPhysics.Common.Decomposition.Triangulate.ConvexPartition(input, TriangulationAlgorithm.Earclip, true, 0.001f); }
		}
		catch
		{
		}

		if (result != null)
		{
			foreach (var l in result)
			{
				yield return l.Select(i => new Vector3(i.X, 0, i.Y)).ToList();
			}
		}
	}

	/// <summary>
	/// Reversing the order flips the winding that IsClockwise reports.
	/// </summary>
	public void Flip()
	{
		if (this.HullInLocalSpace != null)
		{
			this.HullInLocalSpace.Reverse();
		}
	}

	public bool IsClockwise()
	{
		return this.HullInLocalSpace != null && UKPolygonMath.IsClockwise(this.HullInLocalSpace);
	}

	/// <summary>
	/// Wraps at 10000, so the counter stays in 0..9999 and 9999 becomes 0.
	/// </summary>
	public void MarkChanged()
	{
		this.Changes = (this.Changes + 1) % 10000;
	}
}
