/*
 * Test harness for UKImageVectorization. BuildPaths or BuildAreas vectorizes Tex into lines and
 * connections, then into nodes or areas, and keeps the intermediate buffer and cells through a
 * callback. OnDrawGizmosSelected draws whichever stages the Show flags enable, mapping image
 * coordinates to world space as Root + AxisX*x + AxisY*y. BuildMeshPath turns the nodes into a
 * mesh, so BuildPaths has to run first.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using ProceduralToolkit;

public class Test : MonoBehaviour {

	public GameObject ObjPath;
	public GameObject ObjZone;

	public Texture2D Tex;

	public Vector3 Root;
	public Vector3 AxisX;
	public Vector3 AxisY;
	public Vector3 AxisUp;

	public float Radius = 0.1f;
	public float ShowPercentage = 0.1f;

	public float PathWidth = 5f;
	public float PathBorder = 1f;

	public bool ShowRaster = false;
	public bool ShowBuffer = false;
	public bool ShowBufferMax = false;
	public bool ShowCells = false;
	public bool ShowLines = false;
	public bool ShowConnections = false;
	public bool ShowNodes = false;
	public bool ShowAreas = false;
	public bool ShowAreaIds = false;

	public List<Vector3> Path;
	List<List<Vector2>> lines;
	List<UKImageVectorization.Connection> connections;
	public List<UKImageVectorization.Node> nodes;
	int[] buffer;
	int bufferMax;
	Color?[] cells;

	List<UKImageVectorization.Area> areas;
	List<Color> colors;
	public List<Color> WhereColors;

	public RasterConfig RasterConfig;
	public int[] AreaIds;

	/// <summary>
	/// Euclidean distance in RGB that ignores alpha; white to black is about 1.73.
	/// </summary>
	public float Dist( Color a, Color b ) {
		return Vector3.Distance( new Vector3( a.r, a.g, a.b ), new Vector3( b.r, b.g, b.b ) );
	}

	/// <summary>
	/// Returns the largest buffer value in the (2d+1) by (2d+1) square around (x, y) and skips
	/// cells outside the w by h grid. With d = 1 at corner (0, 0) only four cells are read; it
	/// returns 0 if no value is positive.
	/// </summary>
	public int GetMax( int[] buffer, int w, int h, int x, int y, int d ) {
		int max = 0;
		for( int xx = -d; xx <= d; xx++ ) {
			for( int yy = -d; yy <= d; yy++ ) {
				int nx = x + xx;
				int ny = y + yy;
				if( nx >= 0 && nx < w && ny >= 0 && ny < h ) {
					max = Mathf.Max( max, buffer[ ny * w + nx ] );
				}
			}
		}
		return max;
	}

	void OnDrawGizmosSelected() {
		if( ShowRaster ) {
			Color[] pixels = Tex.GetPixels();
			for( var y = 0; y < Tex.height; y++ ) {
				for( var x = 0; x < Tex.width; x++ ) {
					int idx = y * Tex.width + x;
					var tex = pixels[ idx ];
					// Random sampling draws about ShowPercentage of the pixels on each repaint, so
					// 0.1 gives roughly one in ten.
					if( Random.value > ShowPercentage ) {
						continue;
					}
					// Pixels within 0.1 of white in RGB are skipped as background.
					if( Dist( Color.white, tex ) < 0.1f ) {
						continue;
					}
					Gizmos.color = pixels[ idx ];
					Gizmos.DrawSphere( Root + AxisX * x + AxisY * y, Radius );
				}
			}
		}

		if( ShowBuffer && buffer != null ) {
			for( var y = 0; y < Tex.height; y++ ) {
				for( var x = 0; x < Tex.width; x++ ) {
					int idx = y * Tex.width + x;
					int buff = buffer[ idx ];
					if( Random.value > ShowPercentage ) {
						continue;
					}
					if( buff <= 0 ) {
						continue;
					}
					Gizmos.color = Color.Lerp( Color.green, Color.red, buff / (float)bufferMax );
					Gizmos.DrawSphere( Root + AxisX * x + AxisY * y, Radius );
				}
			}
		}

		if( ShowBufferMax && buffer != null ) {
			Gizmos.color = Color.magenta;
			// skip first and last lines
			int h = Tex.height;
			int w = Tex.width;
			// Marks each pixel whose positive buffer value is at least that of each of its four
			// direct neighbours in x and y, a local maximum; the loop bounds keep those neighbour
			// reads inside the array.
			for( var y = 1; y < h - 1; y++ ) {
				for( var x = 1; x < w - 1; x++ ) {
					int idx = y * w + x;
					int buff = buffer[ idx ];
					if( buff <= 0 ) {
						continue;
					}
					if( Random.value > ShowPercentage ) {
						continue;
					}
					int left = buffer[ ( y - 1 ) * w + x ];
					int right = buffer[ ( y + 1 ) * w + x ];
					int down = buffer[ y * w + ( x - 1 ) ];
					int up = buffer[ y * w + ( x + 1 ) ];
					int max = Mathf.Max( Mathf.Max( left, right ), Mathf.Max( down, up ) );
					if( max <= buff ) {
						Gizmos.DrawSphere( Root + AxisX * x + AxisY * y, Radius );
					}
				}
			}
		}

		if( ShowCells && cells != null ) {
			// Integer division drops partial cells, so a 100-pixel width with CellSize 8 gives 12
			// columns; cells are drawn at cell coordinates and are not scaled back to pixels.
			int cw = Tex.width / RasterConfig.Config.CellSize;
			int ch = Tex.height / RasterConfig.Config.CellSize;
			for( var cy = 0; cy < ch; cy++ ) {
				for( var cx = 0; cx < cw; cx++ ) {
					int idx = cy * cw + cx;
					if( !cells[ idx ].HasValue ) {
						continue;
					}
					Gizmos.color = cells[ idx ].Value;
					Gizmos.DrawSphere( Root + AxisX * cx + AxisY * cy, Radius );
				}
			}
		}

		if( ShowLines && lines != null ) {
			foreach( var line in lines ) {
				for( var l = 1; l < line.Count; l++ ) {
					var p = line[ l ];
					var op = line[ l - 1 ];
					// Each segment's colour is lerped from green toward red by its index, mapped
					// through UKMathHelper.MapIntoRange from 1..Count-1 onto 0..1.
					Gizmos.color = Color.Lerp( Color.green, Color.red, UKMathHelper.MapIntoRange( l, 1, line.Count - 1, 0, 1 ) );
					Gizmos.DrawLine( Root + AxisX * p.x + AxisY * p.y, Root + AxisX * op.x + AxisY * op.y );
				}
			}
		}

		if( ShowConnections && connections != null ) {
			foreach( var conn in connections ) {
				Gizmos.color = Color.red;
				// Connection indices point into lines, so both must come from the same build; each
				// build method replaces them together.
				var p = lines[ conn.LineIndexA ][ conn.PointIndexA ];
				var op = lines[ conn.LineIndexB ][ conn.PointIndexB ];
				Gizmos.DrawLine( Root + AxisX * p.x + AxisY * p.y, Root + AxisX * op.x + AxisY * op.y );
			}
		}

		if( ShowAreas && areas != null && areas.Count > 0 ) {
			for( int i = 0; i < areas.Count; i++ ) {
				UKImageVectorization.Area area = areas[ i ];
				Gizmos.color = area.Color;
				Gizmos.DrawSphere( area.Center, 1 );
				for( int l = 0; l < area.Points.Count; l++ ) {
					// The modulo wraps the last point back to the first, closing each outline.
					Gizmos.DrawLine( area.Points[ l ], area.Points[ ( l + 1 ) % area.Points.Count ] );
				}
			}
		}

		if( ShowAreaIds && AreaIds != null && AreaIds.Length > 0 ) {
			for( var y = 0; y < Tex.height; y++ ) {
				for( var x = 0; x < Tex.width; x++ ) {
					// Only the region up to 100 pixels in x and y is drawn.
					if( y > 100 || x > 100 ) continue;
					int idx = y * Tex.width + x;
					Gizmos.color = UKDebug.GetColor( AreaIds[ idx ] );
					Gizmos.DrawSphere( Root + AxisX * x + AxisY * y, Radius );
				}
			}
		}

		if( ShowNodes && nodes != null && nodes.Count > 0 ) {
			foreach( UKImageVectorization.Node node in nodes ) {
				Gizmos.color = Color.red;
				Gizmos.DrawSphere( node.Position, Radius );
				foreach( var con in node.Connected ) {
					// Draws a link only from the node with the larger Id, so a pair listed on both
					// nodes appears once.
					if( con.Id < node.Id ) {
						Gizmos.DrawLine( node.Position, con.Position );
					}
				}
			}
		}

		// Needs at least four points. The first two and the next two define lines intersected in
		// the XZ plane, and any hit is drawn at height 0.
		if( Path != null && Path.Count > 3 ) {
			Gizmos.color = Color.red;
			Gizmos.DrawSphere( Path[ 0 ], 0.5f );
			Gizmos.color = Color.green;
			Gizmos.DrawSphere( Path[ 1 ], 0.5f );
			Gizmos.color = Color.blue;
			Gizmos.DrawSphere( Path[ 2 ], 0.5f );
			Gizmos.DrawLine( Path[ 0 ], Path[ 1 ] );
			Gizmos.DrawLine( Path[ 2 ], Path[ 3 ] );
			Vector2? intersect = UKMathHelper.IntersectLines(
				new Vector2( Path[ 0 ].x, Path[ 0 ].z ),
				new Vector2( Path[ 1 ].x, Path[ 1 ].z ),
				new Vector2( Path[ 2 ].x, Path[ 2 ].z ),
				new Vector2( Path[ 3 ].x, Path[ 3 ].z ), true
				);
			if( intersect.HasValue ) {
				Gizmos.color = Color.yellow;
				Gizmos.DrawSphere( new Vector3( intersect.Value.x, 0, intersect.Value.y ), 0.5f );
			}
		}
	}

	Vector3 LineTo3D( Vector2 v ) {
		return Root + AxisX * v.x + AxisY * v.y;
	}

	public static void AssignMesh( MeshFilter filter, MeshDraft draft ) {
		// Destroys the mesh the filter currently holds before assigning the new one, so rebuilds
		// do not leave earlier meshes behind.
		if( filter.mesh != null ) {
			Destroy( filter.mesh );
			filter.mesh = null;
		}

		filter.mesh = draft.ToMesh();
	}

	public void BuildMeshZone() {
		MeshDraft draft = new MeshDraft();
		Vector2 size = new Vector2( 50, 50 );
		int segments = 50;
		// A 50 by 50 plane split into 50 segments along each side.
		draft.Add( MeshDraft.Plane( size.x, size.y, segments, segments ) );

		AssignMesh( ObjZone.GetComponent<MeshFilter>(), draft );
	}

	public void BuildMeshPath() {
		var draft = PathMeshGenerator.BuildMeshPath( AxisUp, PathWidth, PathBorder, nodes );

		AssignMesh( ObjPath.GetComponent<MeshFilter>(), draft );
	}

	bool ColorWhere( int x, int y, Color c ) {
		// Accepts a pixel when alpha exceeds 0.5 and either WhereColors is empty, meaning any
		// colour, or the pixel matches an entry under MapGeneratorHelper.ColorEq.
		return c.a > 0.5f && ( WhereColors.Count == 0 || WhereColors.Any( it => MapGeneratorHelper.ColorEq( it, c ) ) );
	}

	public void BuildPaths() {
		// The callback stores the intermediate buffer and cells for the gizmo views.
		var t = UKImageVectorization.BuildPaths( Tex, RasterConfig.Config, ( buffer, cells ) => {
			this.buffer = buffer;
			this.cells = cells;
		}, ColorWhere );
		lines = t.a;
		connections = t.b;

		nodes = UKImageVectorization.CreateNodes( lines, connections, AxisX, AxisY );
	}

	/// <summary>
	/// Resets lines, connections, nodes and the buffer; cells, areas and colors keep their last
	/// values.
	/// </summary>
	public void Clear() {
		if( lines != null ) lines.Clear();
		if( connections != null ) connections.Clear();
		if( nodes != null ) nodes.Clear();
		buffer = null;
		bufferMax = 0;
	}

	public void BuildAreas() {
		Clear();
		// GetPixels returns a copy, so RemoveHoles edits this array and not the texture.
		Color[] pixels = Tex.GetPixels();
		int w = Tex.width;
		int h = Tex.height;

		if( WhereColors != null && WhereColors.Count > 0 ) {
			// The first WhereColors entry is the fill colour, and hole removal runs only when
			// filter colours exist.
			Color fill = WhereColors.First();
			int minDist = 1;
			int removeTop = 2;
			int removeBot = 2;
			UKImageVectorization.RemoveHoles( pixels, w, h, fill, minDist, removeTop, removeBot );
		}
		// This overload builds from the edited pixel array and also returns a colour list, which
		// is passed on to CreateAreas.
		var t = UKImageVectorization.BuildPaths( pixels, w, h, RasterConfig.Config, ( buffer, cells ) => {
			this.buffer = buffer;
			this.cells = cells;
		}, ColorWhere );
		lines = t.a;
		connections = t.b;
		colors = t.c;

		areas = UKImageVectorization.CreateAreas( lines, connections, colors, AxisX, AxisY );
	}
}
